/*
 * Holds the Azure storage connection string plus the file share name and blob container name.
 */
namespace DocumentBuilder.Builder.Configuration
{
    public class FileHandlerConfiguration : IFileHandlerConfiguration
    {
        public string AzureStorageConnectionString { get; set; }

        public string AzureStorageFileSharesFolderName { get; set; }
        public string AzureStorageBlobContainerName { get; set; }
    }
}
