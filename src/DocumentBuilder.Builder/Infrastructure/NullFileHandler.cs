/*
 * Placeholder registered when neither a blob container nor a file share name is configured; every
 * member throws InvalidOperationException, so a missing storage setting shows up on first use.
 */
namespace DocumentBuilder.Builder.Infrastructure
{
    public class NullFileHandler : IFileHandler
    {
        /// <summary>
        /// Thrown synchronously from the call itself, not stored in a returned faulted task.
        /// </summary>
        public Task<string?> UploadToProvider(string tenantCode, string filePath, Stream fileContent)
        {
            throw new InvalidOperationException("No file handler configured");
        }

        public Task<Stream> DownloadFromProvider(string tenantCode, string filePath)
        {
            throw new InvalidOperationException("No file handler configured");
        }

        public Task<bool> FileExists(string tenantCode, string filePath)
        {
            throw new InvalidOperationException("No file handler configured");
        }

        public Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName)
        {
            throw new InvalidOperationException("No file handler configured");
        }
    }
}
