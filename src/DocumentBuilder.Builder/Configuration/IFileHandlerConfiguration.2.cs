/*
 * Exposes read-only Azure storage connection, file share and blob container names.
 */
namespace DocumentBuilder.Builder.Configuration
{
    public interface IFileHandlerConfiguration
    {
        string AzureStorageConnectionString { get; }
        string AzureStorageFileSharesFolderName {get; }
        string AzureStorageBlobContainerName { get; }
    }
}
