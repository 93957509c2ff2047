/*
 * Stores files as blobs in one Azure container, fixed when the handler is built. Each tenant's
 * files sit under a name prefix rather than a directory. Only uploads work here. Download,
 * existence checks and rename throw NotSupportedException.
 */
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using TELTATRO.Common.Logging;
using DocumentBuilder.Core;
using System;
using System.IO;
using System.Threading.Tasks;

namespace DocumentBuilder.Builder.Infrastructure
{
    public class AzureBlobStorageFileHandler : IFileHandler
    {
        private readonly BlobContainerClient _containerClient;
        private readonly IEventLogger _eventLogger;

        public AzureBlobStorageFileHandler(Configuration.IFileHandlerConfiguration fileHandlerConfiguration, IEventLogger eventLogger)
        {
            _eventLogger = eventLogger;

            _containerClient = new BlobContainerClient(fileHandlerConfiguration.AzureStorageConnectionString,
                                                                fileHandlerConfiguration.AzureStorageBlobContainerName);
            // Runs synchronously in the constructor, so building the handler makes network calls
            // and fails if the storage account cannot be reached.
            if (!_containerClient.Exists())
            {
                _containerClient.Create();
            }
        }
        public async Task<string> UploadToProvider(string tenantCode, string filePath, Stream fileContent)
        {
            if (string.IsNullOrEmpty(tenantCode))
                throw new ArgumentNullException(nameof(tenantCode));

            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));

            try
            {
                // Blob names get the tenant as a prefix, so tenant "t1" and path "docs/a.pdf" give
                // the blob "t1/docs/a.pdf".
                var blobName = filePath ?? "";
                if (!string.IsNullOrEmpty(tenantCode))
                    blobName = tenantCode + "/"+ blobName;
                
                var blobClient = _containerClient.GetBlobClient(blobName);
                // The true argument overwrites any existing blob with the same name instead of
                // failing.
                await blobClient.UploadAsync(fileContent, true);
                return blobClient.Uri.AbsoluteUri;
            }
            catch (Exception ex)
            {
                // Upload failures are logged, not thrown, so callers get null instead of a URI and
                // must check for it.
                _eventLogger.AddToErrorLog(ex);
            }

            return null;
        }

        public Task<Stream> DownloadFromProvider(string tenantCode, string filePath)
        {
            // Callers that need downloads must use a handler that supports them.
            throw new NotSupportedException();
        }

        public Task<bool> FileExists(string tenantCode, string filePath)
        {
            throw new NotSupportedException();
        }

        public Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName)
        {
            throw new NotSupportedException();
        }
    }
}
