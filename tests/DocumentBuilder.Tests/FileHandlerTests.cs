/*
 * Starts the application on a freshly seeded test database with a chosen FileHandlerConfiguration,
 * then checks which IFileHandler it resolves and how that handler behaves. The cases are blob
 * uploads to the local storage emulator, files on an Azure file share reached through
 * TestEnvironment.RemoteServices, and a handler that refuses every call when no storage is set.
 * The publish-folder rule is also checked on its own as a static call. Each test uses its own
 * container or share name, and a recording logger counts the errors that failing calls report.
 */
using Azure.Storage.Blobs;
using DocumentBuilder.Builder.Configuration;
using DocumentBuilder.Builder.Infrastructure;
using Microsoft.Extensions.DependencyInjection;

namespace DocumentBuilder.Tests;

public class FileHandlerTests
{
    /// <summary>
    /// The storage SDK's shorthand for the local emulator's development account, so the blob test
    /// needs the emulator running.
    /// </summary>
    private const string AzuriteConnectionString = "UseDevelopmentStorage=true";
    /// <summary>
    /// xUnit builds a new instance for each test, so this logger holds only the current test's
    /// errors; both the started application and the handler built by hand in the first test write
    /// to it.
    /// </summary>
    private readonly RecordingErrorLogger _errorLogger = new();

    /// <summary>
    /// Same development account, but the file endpoint is TestEnvironment.RemoteServices, so the
    /// file-share test needs that service to be reachable.
    /// </summary>
    private static string FileSharesConnectionString =>
        "DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;FileEndpoint="
        + TestEnvironment.RemoteServices + "/devstoreaccount1";

    /// <summary>
    /// The file handler that the start picks for these settings.
    /// </summary>
    private async Task<IFileHandler> StartWith(FileHandlerConfiguration fileHandlerConfiguration)
    {
        // Every test goes through this, so even tests that never touch the database need the
        // database to be creatable.
        var appConfiguration = await TestEnvironment.CreateDatabase("documentbuilder_tests_files", TestEnvironment.ExampleSeedFolder);
        return TestEnvironment.Start(appConfiguration, _errorLogger, fileHandlerConfiguration).GetRequiredService<IFileHandler>();
    }

    /// <summary>
    /// The bytes run 0, 1, … 250 and then start over (index 251 is 0 again), so the payload is not
    /// one repeated byte; each call gives a new stream, which is why the download is compared with
    /// a fresh Bytes(20000).
    /// </summary>
    private static MemoryStream Bytes(int length) => new(Enumerable.Range(0, length).Select(i => (byte)(i % 251)).ToArray());

    [Fact]
    public async Task Blob_uploads_go_under_the_publish_folder_or_else_the_tenant_and_a_failure_gives_null()
    {
        // A new container name for each run, so the listing at the end sees only this test's
        // blobs.
        var container = "documents-" + Guid.NewGuid().ToString("N")[..8];
        // BlobPath "acme" is taken off FilePath "acme/letters/", giving the publish folder
        // "letters"; the hand-built handler has neither setting, so it files blobs under the
        // tenant instead.
        var handler = await StartWith(new FileHandlerConfiguration { AzureStorageConnectionString = AzuriteConnectionString, AzureStorageBlobContainerName = container, BlobPath = "acme", FilePath = "acme/letters/" });
        var withoutFolder = new AzureBlobStorageFileHandler(new FileHandlerConfiguration { AzureStorageConnectionString = AzuriteConnectionString, AzureStorageBlobContainerName = container }, _errorLogger);

        Assert.EndsWith($"/{container}/letters/a.html", await handler.UploadToProvider("acme", "a.html", Bytes(10)));
        Assert.NotNull(await withoutFolder.UploadToProvider("acme", "b.html", Bytes(10)));
        // A disposed stream makes the upload fail; the handler is expected to return null and log
        // exactly one error, which is checked at the end.
        var closedStream = Bytes(10);
        closedStream.Dispose();
        Assert.Null(await handler.UploadToProvider("acme", "c.html", closedStream));

        // Sorted so the assertion does not depend on listing order.
        var blobs = new BlobContainerClient(AzuriteConnectionString, container).GetBlobs().Select(b => b.Name).Order();
        Assert.Equal(["acme/b.html", "letters/a.html"], blobs);
        Assert.Single(_errorLogger.Errors);
    }

    [Fact]
    public void The_publish_folder_is_the_file_path_less_the_blob_path()
    {
        // The blob path is taken off the front, ignoring case, and then the edge slashes are
        // dropped: "tenant/letters/" less "Tenant/" leaves "letters". "/tenant/letters" does not
        // start with "tenant", so it only loses its slashes; an empty or blank result gives null.
        Assert.Equal("letters", AzureBlobStorageFileHandler.ResolvePublishFolder("Tenant/", "tenant/letters/"));
        Assert.Equal("tenant/letters", AzureBlobStorageFileHandler.ResolvePublishFolder("tenant", "/tenant/letters"));
        Assert.Null(AzureBlobStorageFileHandler.ResolvePublishFolder("tenant", "tenant"));
        Assert.Null(AzureBlobStorageFileHandler.ResolvePublishFolder(null, " "));
    }

    [Fact]
    public async Task File_shares_keep_large_files_whole_tell_existence_rename_and_refuse_blank_names()
    {
        var share = "share-" + Guid.NewGuid().ToString("N")[..8];
        var handler = await StartWith(new FileHandlerConfiguration { AzureStorageConnectionString = FileSharesConnectionString, AzureStorageFileSharesFolderName = share });

        // On a share the tenant is the folder, so the URI ends in /{share}/acme/big.bin; all 20000
        // bytes must download unchanged.
        var uri = await handler.UploadToProvider("acme", "big.bin", Bytes(20000));
        var downloaded = new MemoryStream();
        await (await handler.DownloadFromProvider("acme", "big.bin")).CopyToAsync(downloaded);
        // An empty folder argument renames within the tenant's root; afterwards only the new name
        // exists.
        await handler.RenameFile("acme", "", "big.bin", "moved.bin");

        Assert.EndsWith($"/{share}/acme/big.bin", uri);
        Assert.Equal(Bytes(20000).ToArray(), downloaded.ToArray());
        Assert.False(await handler.FileExists("acme", "big.bin"));
        Assert.True(await handler.FileExists("acme", "moved.bin"));
        // A blank tenant, even one that is only whitespace, and a blank new name each throw
        // ArgumentNullException.
        await Assert.ThrowsAsync<ArgumentNullException>(() => handler.UploadToProvider("", "x.bin", Bytes(1)));
        await Assert.ThrowsAsync<ArgumentNullException>(() => handler.FileExists(" ", "moved.bin"));
        await Assert.ThrowsAsync<ArgumentNullException>(() => handler.RenameFile("acme", "", "moved.bin", ""));
    }

    [Fact]
    public async Task Without_storage_settings_every_call_is_refused()
    {
        // An empty configuration names neither a blob container nor a share, so the start falls
        // back to NullFileHandler, which throws when it is used.
        var handler = await StartWith(new FileHandlerConfiguration());

        Assert.IsType<NullFileHandler>(handler);
        await Assert.ThrowsAsync<InvalidOperationException>(() => handler.UploadToProvider("acme", "a.html", Bytes(1)));
    }
}
