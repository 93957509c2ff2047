/*
 * Combines the database settings with the shared service settings and adds the seed template
 * folder path.
 */
using DocumentBuilder.Core.Configuration;
using TELTATRO.ServiceInfrastructure.Configuration;

namespace DocumentBuilder.Builder.Configuration
{
    public interface IAppConfiguration : IDocumentBuilderDataConfiguration, IServiceConfiguration
    {
        string SeedTemplateFolderPath { get; set; }
    }
}
