/*
 * Registers the document builder's services in a dependency-injection container at startup.
 * AddDocumentBuilder first migrates the database with FluentMigrator, then registers the
 * provider's query and command singletons, the shared services, a seeder over the seed folder and
 * one file handler. Provider classes are built here with the connection string, while the shared
 * services, seeder and file handler are built by the container on first resolution. Dapper's type
 * handler table, which is process-wide, is also changed.
 */
using DocumentBuilder.Builder.Configuration;
using Dapper;
using DocumentBuilder.Builder.Infrastructure;
using DocumentBuilder.Core;
using DocumentBuilder.Core.Commands;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Model.Template.Parts;
using DocumentBuilder.Core.Queries;
using DocumentBuilder.Core.Repositories;
using DocumentBuilder.Core.Seeder;
using DocumentBuilder.Data.Commands.MSSQL;
using DocumentBuilder.Data.Commands.MySQL;
using DocumentBuilder.Data.Queries.MSSQL;
using DocumentBuilder.Data.Queries.MySQL;
using DocumentBuilder.Data.Repositories.File;
using DocumentBuilder.Data.Repositories.MySQL;
using DocumentBuilder.Data.Repositories.SQL;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using TELTATRO.Common.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace DocumentBuilder.Builder.StartupExtensions
{
    public static class ApplicationSetup
    {
        /// <summary>
        /// Registers data access only; unlike AddDocumentBuilder it runs no migration.
        /// </summary>
        public static void SetupDocumentBuilderDatabaseDirectQueriesAndCommands(this IServiceCollection services, IDocumentBuilderDataConfiguration dataConfiguration, IErrorLogger errorLogger)
        {
            // Both cases register the same seven interfaces, each as one instance built here with
            // this connection string and kept for the container's lifetime.
            switch (dataConfiguration.DbProvider)
            {
                case DbProvider.MySQL:
                    services.AddSingleton<ITemplateQueries>(new MySQLTemplateQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateCommands>(new MySQLTemplateCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentQueries>(new MySQLTemplateContentQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentCommands>(new MySQLTemplateContentCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryQueries>(new MySQLDocumentResultHistoryQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryCommands>(new MySQLDocumentResultHistoryCommands(dataConfiguration.DatabaseConnectionString));
                    services.AddSingleton<IEmailTemplateRepository>(new MySQLEmailTemplateRepository(dataConfiguration.DatabaseConnectionString));
                    break;
                case DbProvider.MSSQL:
                    services.AddSingleton<ITemplateQueries>(new MSSQLTemplateQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateCommands>(new MSSQLTemplateCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentQueries>(new MSSQLTemplateContentQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<ITemplateContentCommands>(new MSSQLTemplateContentCommands(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryQueries>(new MSSQLDocumentResultHistoryQueries(dataConfiguration.DatabaseConnectionString, errorLogger));
                    services.AddSingleton<IDocumentResultHistoryCommands>(new MSSQLDocumentResultHistoryCommands(dataConfiguration.DatabaseConnectionString));
                    services.AddSingleton<IEmailTemplateRepository>(new SQLEmailTemplateRepository(dataConfiguration.DatabaseConnectionString));
                    break;
                default:
                    // Thrown for any other DbProvider value, before the shared services below are
                    // added.
                    throw new InvalidOperationException($"Db provider '{dataConfiguration.DbProvider}' is not supported");
            }

            // These sit outside the switch so they are registered for both providers; the
            // container builds each from its constructor dependencies.
            services.AddSingleton<ITemplateContentWithTemplateQueries, TemplateContentWithTemplateQueries>();
            services.AddSingleton<ITemplateContentWithTemplateCommands, TemplateContentWithTemplateCommands>();
            services.AddSingleton<IMergeSampleQueries, MergeSampleQueries>();
            // Registered as its concrete type, so it is resolved as BuilderCommands, not through
            // an interface.
            services.AddSingleton<BuilderCommands>();
            services.AddHttpClient();
            // Added only if no IErrorLogger is registered yet, so a logger the host registered
            // earlier is kept.
            services.TryAddSingleton(errorLogger);
            // Dapper keeps type handlers in static state, so this applies to every Dapper query in
            // the process.
            SqlMapper.AddTypeHandler(new MergeFieldsTypeHandler());
        }

        /// <summary>
        /// The start work every host shares: migrates the database, then registers the queries and
        /// commands, the seeder over SeedTemplateFolderPath and the file handler the configuration names.
        /// </summary>
        public static void AddDocumentBuilder(this IServiceCollection services, IAppConfiguration appConfiguration, IFileHandlerConfiguration fileHandlerConfiguration, IErrorLogger errorLogger)
        {
            // Runs synchronously first, so a failed migration throws out of this method before
            // anything is registered.
            appConfiguration.MigrateDocumentBuilderDatabase();
            services.SetupDocumentBuilderDatabaseDirectQueriesAndCommands(appConfiguration, errorLogger);
            // The factory runs when ISeeder is first resolved, and a null SeedTemplateFolderPath
            // then makes Path.Combine throw ArgumentNullException. Example: folder 'seed' gives
            // 'seed/Templates' and 'seed/TemplateContents' with a Unix separator.
            services.AddSingleton<ISeeder>(provider => new Seeder(
                new SeedTemplateRepository(Path.Combine(appConfiguration.SeedTemplateFolderPath!, "Templates")),
                new SeedTemplateContentRepository(Path.Combine(appConfiguration.SeedTemplateFolderPath!, "TemplateContents")),
                provider.GetRequiredService<ITemplateQueries>(),
                provider.GetRequiredService<ITemplateCommands>(),
                provider.GetRequiredService<ITemplateContentQueries>(),
                provider.GetRequiredService<ITemplateContentCommands>(),
                errorLogger));
            // Checked in order with string.IsNullOrEmpty: a container name wins over a share name,
            // whitespace counts as set, and with neither set the NullFileHandler is used. E.g.
            // container '' and share 'docs' gives the file-share handler. The blob handler's
            // constructor, which checks for the container and creates it, runs at first
            // resolution.
            services.AddSingleton<IFileHandler>(_ =>
                !string.IsNullOrEmpty(fileHandlerConfiguration.AzureStorageBlobContainerName) ? new AzureBlobStorageFileHandler(fileHandlerConfiguration, errorLogger)
                : !string.IsNullOrEmpty(fileHandlerConfiguration.AzureStorageFileSharesFolderName) ? new AzureFileStorageFileHandler(fileHandlerConfiguration, errorLogger)
                : new NullFileHandler());
        }

        /// <summary>
        /// Runs the migrations of the provider's tag ("MySQL" or "SQL") found in the Data assembly.
        /// </summary>
        public static void MigrateDocumentBuilderDatabase(this IDocumentBuilderDataConfiguration dataConfiguration)
        {
            // Any value other than MySQL selects the SQL Server runner and the 'SQL' tag.
            var isMySQL = dataConfiguration.DbProvider == DbProvider.MySQL;
            // A separate, short-lived container used only for migration and disposed when the
            // method returns.
            using var provider = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => (isMySQL ? runner.AddMySql5() : runner.AddSqlServer())
                    .WithGlobalConnectionString(dataConfiguration.DatabaseConnectionString)
                    .ScanIn(DocumentBuilder.Data.AboutMe.Assembly).For.Migrations())
                .Configure<RunnerOptions>(options => options.Tags = [isMySQL ? "MySQL" : "SQL"])
                .BuildServiceProvider(false);
            // Applies pending migrations in version order; versions already recorded in the
            // database's version table are skipped.
            provider.GetRequiredService<IMigrationRunner>().MigrateUp();
        }
    }
}
