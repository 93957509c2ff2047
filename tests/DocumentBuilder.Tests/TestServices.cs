/*
 * Builds the test infrastructure: a dedicated MySQL database is dropped and recreated, then the
 * DocumentBuilder services are registered against it, and the example seed is loaded for one
 * tenant. CreateDatabase must run before Start because the connection string it returns names the
 * new database. SeededDatabase runs these steps, then the seeder, in InitializeAsync and shares
 * the result through an xUnit collection fixture. RecordingErrorLogger keeps the error and warning
 * text that the services report.
 */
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
    /// <summary>
    /// The environment variable overrides the local default. The value has no Database part, and
    /// CreateDatabase appends one.
    /// </summary>
    public static string DatabaseServer => Environment.GetEnvironmentVariable("DOCUMENTBUILDER_TEST_SERVER") ?? "Server=127.0.0.1;Port=3306;User ID=documentbuilder;Password=documentbuilder";
    /// <summary>
    /// The module initializer also sets this value as the shortener's base URL.
    /// </summary>
    public static string RemoteServices => Environment.GetEnvironmentVariable("DOCUMENTBUILDER_TEST_REMOTE") ?? "http://127.0.0.1:5080";
    public static string ExampleSeedFolder => Path.Combine(RepositoryRoot, "examples", "DocumentBuilder.Example", "seed");

    private static string RepositoryRoot
    {
        get
        {
            // Walks up from the test binary folder until it finds the folder that holds
            // DocumentBuilder.sln.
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

    /// <summary>
    /// Settings for a fresh, empty database on the local MariaDB.
    /// </summary>
    public static async Task<AppConfiguration> CreateDatabase(string name, string seedFolder)
    {
        await using var connection = new MySqlConnection(DatabaseServer);
        await connection.OpenAsync();
        // Dropping first means each run starts empty. The name is placed directly into the SQL
        // text, so it must be a plain identifier such as documentbuilder_tests.
        await using var command = new MySqlCommand($"DROP DATABASE IF EXISTS {name}; CREATE DATABASE {name};", connection);
        await command.ExecuteNonQueryAsync();
        // For example, the name documentbuilder_tests yields "<server
        // string>;Database=documentbuilder_tests".
        return new AppConfiguration { DbProvider = DbProvider.MySQL, DatabaseConnectionString = $"{DatabaseServer};Database={name}", SeedTemplateFolderPath = seedFolder };
    }

    /// <summary>
    /// The start work of a host: migration and registrations through ApplicationSetup.
    /// </summary>
    public static ServiceProvider Start(AppConfiguration appConfiguration, IErrorLogger errorLogger, FileHandlerConfiguration? fileHandlerConfiguration = null)
    {
        var services = new ServiceCollection();
        // When no file handler settings are passed, an empty FileHandlerConfiguration is used.
        services.AddDocumentBuilder(appConfiguration, fileHandlerConfiguration ?? new FileHandlerConfiguration(), errorLogger);
        return services.BuildServiceProvider();
    }
}

/// <summary>
/// Keeps only the message text so tests can assert on it. System log messages are dropped.
/// </summary>
public sealed class RecordingErrorLogger : IErrorLogger
{
    public List<string> Errors { get; } = [];
    public List<string> Warnings { get; } = [];

    public void AddToErrorLog(Exception exception, LogMetaData? logMetaData = null) => Errors.Add(exception.Message);
    /// <summary>
    /// This overload records only the title. The suggestion, details and tenant code are not kept.
    /// </summary>
    public void AddToErrorLog(Exception exception, string title, string suggestion, string? details = null, string? tenantCode = null) => Errors.Add(title);
    public void AddWarningToErrorLog(string message, LogMetaData? logMetaData = null) => Warnings.Add(message);
    public void AddToSystemLog(string message, LogMetaData? logMetaData = null) { }
}

/// <summary>
/// The example's seed in a fresh database, seeded for the tenant "acme".
/// </summary>
public class SeededDatabase : IAsyncLifetime
{
    public const string Tenant = "acme";
    private readonly string _databaseName;

    public SeededDatabase() : this("documentbuilder_tests")
    {
    }

    /// <summary>
    /// Subclasses pass their own name so their writes never reach the shared documentbuilder_tests
    /// data.
    /// </summary>
    protected SeededDatabase(string databaseName) => _databaseName = databaseName;

    public RecordingErrorLogger ErrorLogger { get; } = new();
    /// <summary>
    /// Stays null until InitializeAsync has run.
    /// </summary>
    public AppConfiguration AppConfiguration { get; private set; } = null!;
    public ServiceProvider Services { get; private set; } = null!;

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    /// <summary>
    /// The steps run in order: create the database, build the services, then seed the "acme" tenant
    /// through ISeeder.
    /// </summary>
    public async Task InitializeAsync()
    {
        AppConfiguration = await TestEnvironment.CreateDatabase(_databaseName, TestEnvironment.ExampleSeedFolder);
        Services = TestEnvironment.Start(AppConfiguration, ErrorLogger);
        await Get<ISeeder>().Run([Tenant]);
    }

    /// <summary>
    /// Only the service provider is disposed. The database remains until the next CreateDatabase
    /// drops it.
    /// </summary>
    public async Task DisposeAsync() => await Services.DisposeAsync();
}

/// <summary>
/// Test classes in this collection share one SeededDatabase, which is created and seeded once.
/// </summary>
[CollectionDefinition(nameof(SeededDatabase))]
public class SeededDatabaseCollection : ICollectionFixture<SeededDatabase>
{
}

/// <summary>
/// The screens' own seeded database, so their edits leave the other tests' data alone.
/// </summary>
public sealed class SeededScreensDatabase() : SeededDatabase("documentbuilder_tests_screens")
{
}
