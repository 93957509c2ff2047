/*
 * Registers the template, template-content and email-template repositories for the database
 * provider chosen in configuration. It is called once during startup with the data configuration.
 */
using System;
using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Data.Repositories.MySQL;
using DocumentBuilder.Data.Repositories.SQL;
using Microsoft.Extensions.DependencyInjection;

namespace DocumentBuilder.Builder.StartupExtensions
{
    public static class ApplicationSetup
    {
        public static void SetupDocumentBuilderRepositories(this IServiceCollection services,
            IDocumentBuilderDataConfiguration dataConfiguration)
        {
            // Only MySQL and SQL Server have repository sets. Anything else stops startup here
            // instead of leaving the repositories unregistered.
            switch (dataConfiguration.DbProvider)
            {
                case DbProvider.MySQL:
                    // Each repository is created right here with the connection string and
                    // registered as a singleton instance. All requests then share these three
                    // objects, and the container never constructs them itself.
                    services.AddSingleton<ITemplateRepository>(new MySQLTemplateRepository(dataConfiguration.DatabaseConnectionString));
                    services.AddSingleton<ITemplateContentRepository>(
                        new MySQLTemplateContentRepository(dataConfiguration.DatabaseConnectionString));
                    services.AddSingleton<IEmailTemplateRepository>(
                        new MySQLEmailTemplateRepository(dataConfiguration.DatabaseConnectionString));
                    break;
                case DbProvider.SqlServer:
                    services.AddSingleton<ITemplateRepository>(new SQLTemplateRepository(dataConfiguration.DatabaseConnectionString));
                    services.AddSingleton<ITemplateContentRepository>(new SQLTemplateContentRepository(dataConfiguration.DatabaseConnectionString));
                    services.AddSingleton<IEmailTemplateRepository>(new SQLEmailTemplateRepository(dataConfiguration.DatabaseConnectionString));
                    break;
                // Postgres is listed next to default so that it throws the same
                // unsupported-provider error.
                case DbProvider.Postgres:
                default:
                    throw new InvalidOperationException($"Db provider '{dataConfiguration.DbProvider}' is not supported");
            }
        }
    }
}
