using System.Runtime.CompilerServices;
using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Builder.StartupExtensions;
using DocumentBuilder.Core.Configuration;
using DocumentBuilder.Core.Seeder;
using Microsoft.Extensions.DependencyInjection;
using MySqlConnector;
using TELTATRO.Common.Logging;

namespace DocumentBuilder.Tests;

/// <summary>
/// The local services that scripts/services.sh starts, and the repository's own files.
/// </summary>
public static class TestEnvironment
{
    public static string DatabaseServer => Environment.GetEnvironmentVariable("DOCUMENTBUILDER_TEST_SERVER") ?? "Server=127.0.0.1;Port=3306;User ID=documentbuilder;Password=documentbuilder";
    public static string RemoteServices => Environment.GetEnvironmentVariable("DOCUMENTBUILDER_TEST_REMOTE") ?? "http://127.0.0.1:5080";
    public static string ExampleSeedFolder => Path.Combine(RepositoryRoot, "examples", "DocumentBuilder.Example", "seed");

    private static string RepositoryRoot
    {
        get
        {
            var folder = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(folder.FullName, "DocumentBuilder.sln"))) folder = folder.Parent!;
            return folder.FullName;
        }
    }

    /// <summary>
    /// The link shortener is the local stand-in in every test.
    /// </summary>
    [ModuleInitializer]
    internal static void PointShortenerAtStandIn() => Environment.SetEnvironmentVariable("BITLY_API_BASE_URL", RemoteServices);

    public static async Task<string> CreateDatabase(string name)
    {
        await using var connection = new MySqlConnection(DatabaseServer);
        await connection.OpenAsync();
        await using var command = new MySqlCommand($"DROP DATABASE IF EXISTS {name}; CREATE DATABASE {name};", connection);
        await command.ExecuteNonQueryAsync();
        return $"{DatabaseServer};Database={name}";
    }

    /// <summary>
    /// A fresh database set up as a host does it: migrated, registered through ApplicationSetup.
    /// </summary>
    public static async Task<ServiceProvider> StartDocumentBuilder(string databaseName, string seedFolder, IErrorLogger errorLogger, FileHandlerConfiguration? fileHandlerConfiguration = null, IServiceCollection? services = null)
    {
        var appConfiguration = new AppConfiguration
        {
            DbProvider = DbProvider.MySQL,
            DatabaseConnectionString = await CreateDatabase(databaseName),
            SeedTemplateFolderPath = seedFolder
        };
        services ??= new ServiceCollection();
        services.AddDocumentBuilder(appConfiguration, fileHandlerConfiguration ?? new FileHandlerConfiguration(), errorLogger);
        return services.BuildServiceProvider();
    }
}

public sealed class RecordingErrorLogger : IErrorLogger
{
    public List<string> Errors { get; } = [];
    public List<string> Warnings { get; } = [];

    public void AddToErrorLog(Exception exception, LogMetaData? logMetaData = null) => Errors.Add(exception.Message);
    public void AddToErrorLog(Exception exception, string title, string suggestion, string? details = null, string? tenantCode = null) => Errors.Add(title);
    public void AddWarningToErrorLog(string message, LogMetaData? logMetaData = null) => Warnings.Add(message);
    public void AddToSystemLog(string message, LogMetaData? logMetaData = null) { }
}

/// <summary>
/// The example's seed in a fresh database, seeded for the tenant "acme".
/// </summary>
public sealed class SeededDatabase : IAsyncLifetime
{
    public const string Tenant = "acme";
    public RecordingErrorLogger ErrorLogger { get; } = new();
    public ServiceProvider Services { get; private set; } = null!;

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public async Task InitializeAsync()
    {
        Services = await TestEnvironment.StartDocumentBuilder("documentbuilder_tests", TestEnvironment.ExampleSeedFolder, ErrorLogger);
        await Get<ISeeder>().Run([Tenant]);
    }

    public async Task DisposeAsync() => await Services.DisposeAsync();
}

[CollectionDefinition(nameof(SeededDatabase))]
public class SeededDatabaseCollection : ICollectionFixture<SeededDatabase>
{
}
