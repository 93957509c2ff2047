/*
 * Data settings plus the folder holding Templates and TemplateContents seed subfolders.
 */
using DocumentBuilder.Core.Configuration;

namespace DocumentBuilder.Builder.Configuration
{
    public interface IAppConfiguration : IDocumentBuilderDataConfiguration
    {
        public string? SeedTemplateFolderPath { get; set; }
    }
}
