/*
 * Exposes the database provider and connection string that repository registration switches on.
 */
using DocumentBuilder.Core.Configuration;
using TELTATRO.ServiceInfrastructure.Configuration;

namespace DocumentBuilder.Builder.Configuration
{
    public interface IDocumentBuilderDataConfiguration
    {
        DbProvider DbProvider { get; set; }
        string DatabaseConnectionString { get; set; }

    }
}
