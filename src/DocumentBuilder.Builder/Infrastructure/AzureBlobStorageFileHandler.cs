using DocumentBuilder.Builder.Configuration;
using TELTATRO.Common.Logging;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;

namespace DocumentBuilder.Builder.Infrastructure
{
    /// <summary>
    /// Writes generated documents as blobs. Download, existence checks and rename are not supported
    /// and always throw NotSupportedException.
    /// </summary>
    public class AzureBlobStorageFileHandler : IFileHandler
    {
        private readonly BlobContainerClient _containerClient;
        private readonly IErrorLogger _errorLogger;
        private readonly string? _publishFolder;

        /// <summary>
        /// ctor instantiates required services
        /// </summary>        
        public AzureBlobStorageFileHandler(IFileHandlerConfiguration fileHandlerConfiguration, IErrorLogger errorLogger)
        {
            _errorLogger = errorLogger;
            // The constructor contacts storage to check for the container and create it, so a bad
            // connection string or an unreachable account fails here.
            _containerClient = new BlobContainerClient(fileHandlerConfiguration.AzureStorageConnectionString, fileHandlerConfiguration.AzureStorageBlobContainerName);

            if (!_containerClient.Exists())
            {
                _containerClient.Create();
            }

            // This is worked out once. When it is set, it replaces the tenant code as the blob
            // prefix for every upload.
            _publishFolder = ResolvePublishFolder(fileHandlerConfiguration.BlobPath, fileHandlerConfiguration.FilePath);
        }

        /// <summary>
        /// Derives the publish folder from FilePath less a leading BlobPath folder, e.g. blobPath
        /// 'tenantcode' + FilePath '/safeguarding' → 'safeguarding'.
        /// </summary>
        public static string? ResolvePublishFolder(string? blobPath, string? filePath)
        {
            if (string.IsNullOrWhiteSpace(filePath))
            {
                return null;
            }

            var remainder = filePath.Trim();
            // The prefix is matched case-insensitively after trailing slashes are trimmed, e.g.
            // blobPath 'tenant/' and FilePath 'tenant/letters/' give 'letters'. Only a whole folder
            // name matches, so 'tenantletters' is kept whole, as is a FilePath with a leading '/'.
            if (!string.IsNullOrWhiteSpace(blobPath) && (remainder + "/").StartsWith(blobPath.Trim().TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
            {
                remainder = remainder.Substring(blobPath.Trim().TrimEnd('/').Length);
            }

            remainder = remainder.Trim('/');
            // A FilePath that is only slashes, or that equals BlobPath, gives null, so uploads
            // fall back to the tenant code.
            return string.IsNullOrEmpty(remainder) ? null : remainder;
        }

        /// <summary>
        /// Upload file to Azure Blob Storage
        /// </summary>
        public async Task<string?> UploadToProvider(string tenantCode, string filePath, Stream fileContent)
        {
            if (string.IsNullOrEmpty(tenantCode))
            {
                throw new ArgumentNullException(nameof(tenantCode));
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            string? result = null;
            try
            {
                // E.g. folder 'letters' and 'a.pdf' give 'letters/a.pdf'. With no folder and
                // tenant 'T1', the name is 'T1/a.pdf'.
                var blobName = (_publishFolder ?? tenantCode) + "/" + filePath;
                var client = _containerClient.GetBlobClient(blobName);
                // An existing blob with the same name is replaced. The result is the blob's URI.
                await client.UploadAsync(fileContent, overwrite: true);
                result = client.Uri.AbsoluteUri;
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller gets null instead of an
                // exception.
                _errorLogger.AddToErrorLog(ex);
            }
            return result;
        }

        /// <summary>
        /// Download file from Azure Storage (not supported)
        /// </summary>
        public Task<Stream> DownloadFromProvider(string tenantCode, string filePath)
        {
            throw new NotSupportedException();
        }

        public Task<bool> FileExists(string tenantCode, string filePath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Rename or move single files (not supported)
        /// </summary>
        public Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName)
        {
            throw new NotSupportedException();
        }
    }
}
