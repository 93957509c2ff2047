/*
 * Lists two database providers: MySQL and Microsoft SQL Server.
 */
namespace DocumentBuilder.Core.Configuration
{
    public enum DbProvider
    {
        MySQL,
        MSSQL
    }
}
