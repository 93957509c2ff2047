/*
 * Mutable storage settings; AddDocumentBuilder uses a set AzureStorageBlobContainerName first,
 * then a set AzureStorageFileSharesFolderName, to choose the file handler.
 */
namespace DocumentBuilder.Builder.Configuration
{
    public class FileHandlerConfiguration : IFileHandlerConfiguration
    {
        public string? AzureStorageConnectionString { get; set; }
        public string? AzureStorageFileSharesFolderName { get; set; }
        public string? AzureStorageBlobContainerName { get; set; }
        public string? BlobPath { get; set; }
        public string? FilePath { get; set; }
    }
}
