using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Data.Commands.MSSQL;
using DocumentBuilder.Data.Commands.MySQL;
using DocumentBuilder.Data.Queries.MSSQL;
using DocumentBuilder.Data.Queries.MySQL;
using TELTATRO.Common.Logging;
using Microsoft.Extensions.DependencyInjection;

namespace DocumentBuilder.Builder.StartupExtensions
{
    public static class ApplicationSetup
    {
        /// <summary>
        /// Each service is built once here with the connection string, so changing the database
        /// settings takes effect only after the container is rebuilt.
        /// </summary>
        public static void SetupDocumentBuilderDatabaseDirectQueriesAndCommands(this IServiceCollection services, IDocumentBuilderDataConfiguration dataConfiguration, IErrorLogger errorLogger)
        {
            switch (dataConfiguration.DbProvider)
            {
                case DbProvider.MySQL:
                    services.AddSingleton<ITemplateQueries>(new MySQLTemplateQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateCommands>(new MySQLTemplateCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentQueries>(new MySQLTemplateContentQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentCommands>(new MySQLTemplateContentCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryQueries>(new MySQLDocumentResultHistoryQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryCommands>(new MySQLDocumentResultHistoryCommands(dataConfiguration.DatabaseConnectionString));
                    break;
                case DbProvider.MSSQL:
                    services.AddSingleton<ITemplateQueries>(new MSSQLTemplateQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateCommands>(new MSSQLTemplateCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentQueries>(new MSSQLTemplateContentQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentCommands>(new MSSQLTemplateContentCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryQueries>(new MSSQLDocumentResultHistoryQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryCommands>(new MSSQLDocumentResultHistoryCommands(dataConfiguration.DatabaseConnectionString));
                    break;
                default:
                    // Any provider other than MySQL or MSSQL stops registration at startup instead
                    // of failing on the first query.
                    throw new InvalidOperationException($"Db provider '{dataConfiguration.DbProvider}' is not supported");
            }

            // This sits outside the switch so it is registered for both providers, and the
            // container builds it from its constructor dependencies.
            services.AddSingleton<ITemplateContentWithTemplateQueries, TemplateContentWithTemplateQueries>();
        }
    }
}
