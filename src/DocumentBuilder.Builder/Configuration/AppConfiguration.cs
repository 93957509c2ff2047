/*
 * Holds the settings for the document-builder service: its fixed service name, run environment,
 * route prefix, authorization and debug switches, database provider and connection string, and the
 * seed template folder.
 */
using DocumentBuilder.Core.Configuration;

namespace DocumentBuilder.Builder.Configuration
{
    public sealed class AppConfiguration : IAppConfiguration
    {
        public string ServiceName => "document-builder";
        public string RunEnvironment { get; set; }
        public string APIRoutePrefix { get; set; }

        public bool DisableAuthorizationRequirement { get; set; }

        public bool DebugMode { get; set; }

        public DbProvider DbProvider { get; set; }
        public string DatabaseConnectionString { get; set; }

        public string SeedTemplateFolderPath { get; set; }
    }
}
