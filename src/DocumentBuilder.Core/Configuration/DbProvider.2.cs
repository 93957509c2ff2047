namespace DocumentBuilder.Core.Configuration
{
    public enum DbProvider
    {
        MySQL,
        MSSQL
    }
}
