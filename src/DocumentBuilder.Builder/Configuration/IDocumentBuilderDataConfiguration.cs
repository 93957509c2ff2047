/*
 * Connection string and provider; service registration accepts only MySQL and MSSQL.
 */
using DocumentBuilder.Core.Configuration;

namespace DocumentBuilder.Builder.Configuration
{
    public interface IDocumentBuilderDataConfiguration
    {
        public string? DatabaseConnectionString { get; set; }
        public DbProvider DbProvider { get; set; }
    }
}
