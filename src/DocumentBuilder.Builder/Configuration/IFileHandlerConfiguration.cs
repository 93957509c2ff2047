/*
 * Read-only storage settings for the file handlers; the blob handler strips a leading BlobPath
 * folder from FilePath.
 */
namespace DocumentBuilder.Builder.Configuration
{
    public interface IFileHandlerConfiguration
    {
        public string? AzureStorageConnectionString { get; }
        public string? AzureStorageFileSharesFolderName { get; }
        public string? AzureStorageBlobContainerName { get; }
        public string? BlobPath { get; }
        public string? FilePath { get; }
    }
}
