using DocumentBuilder.Builder.Configuration;
using TELTATRO.Common.Logging;
using Azure;
using Azure.Storage.Files.Shares;
using Azure.Storage.Files.Shares.Models;

namespace DocumentBuilder.Builder.Infrastructure
{
    /// <summary>
    /// Keeps each tenant's files in a directory named by the tenant code inside one configured
    /// share. Clients are created on every call.
    /// </summary>
    public class AzureFileStorageFileHandler : IFileHandler
    {
        private readonly IErrorLogger _errorLogger;
        private readonly IFileHandlerConfiguration _fileHandlerConfiguration;

        /// <summary>
        /// ctor instantiates required services
        /// </summary>        
        public AzureFileStorageFileHandler(IFileHandlerConfiguration fileHandlerConfiguration, IErrorLogger errorLogger)
        {
            _fileHandlerConfiguration = fileHandlerConfiguration;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Upload file to Azure file shares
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

            //create file share
            ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);
            // The share and the tenant directory are created on upload only. Download, exists and
            // rename never create them.
            await share.CreateIfNotExistsAsync();

            // Create subdirectory for the tenant to hold the files
            ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);
            await directory.CreateIfNotExistsAsync();

            // filePath is relative to the tenant directory. Only the tenant directory is created,
            // not any subfolders named in filePath.
            ShareFileClient fileClient = directory.GetFileClient(filePath);

            // Get the length of the file
            long fileContentLength = fileContent.Length;

            // Create a file with the length of the content
            await fileClient.CreateAsync(fileContentLength);


            // Seek to the beginning of the stream
            fileContent.Seek(0, SeekOrigin.Begin);

            //declare current position
            long currentPosition = 0;
            // The file is created at full length and then filled in 8192-byte ranges. The stream
            // must support Length and Seek, and it is always read from position 0. E.g. 20,000
            // bytes go up as ranges at offsets 0, 8192 and 16384 with lengths 8192, 8192 and 3616.
            int blockSize = 8192;
            // Create a binary reader to read the file data
            var reader = new BinaryReader(fileContent);

            //read by 8KB until all is read
            while (true)
            {
                byte[] buffer = reader.ReadBytes(blockSize);

                // An empty read marks the end of the stream. Zero-length content gives an empty
                // file with no range uploads.
                if (buffer.Length == 0)
                {
                    break;
                }

                //copy to stream of extact size
                Stream stream = new MemoryStream();
                stream.Write(buffer, 0, buffer.Length);
                // Rewind so that the range upload sends the bytes just written.
                stream.Position = 0;

                //set HttpRange
                HttpRange range = new HttpRange(currentPosition, buffer.Length);

                // upload the stream into the current range
                await fileClient.UploadRangeAsync(range, stream);

                // Keeps the next range's offset equal to the number of bytes already sent.
                currentPosition += buffer.Length;
            }

            //close stream
            reader.Close();

            // Closing the reader above also closes fileContent, so callers cannot reuse the
            // stream. Unlike the blob handler, errors here propagate to the caller.
            return fileClient.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Download Azure file from file shares
        /// </summary> 
        public async Task<Stream> DownloadFromProvider(string tenantCode, string filePath)
        {
            // The tenant code is trimmed before the check, so a whitespace-only code counts as
            // missing. filePath is not trimmed.
            tenantCode = tenantCode?.Trim();
            if (string.IsNullOrEmpty(tenantCode))
            {
                throw new ArgumentNullException(nameof(tenantCode));
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Get a reference to a share
            ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);

            // Get a reference to a directory
            ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);

            ShareFileClient file = directory.GetFileClient(filePath);

            //download file
            ShareFileDownloadInfo download = await file.DownloadAsync();
            // The returned stream is the response body. The caller owns it and must dispose it.
            return download.Content;
        }

        public async Task<bool> FileExists(string tenantCode, string filePath)
        {
            tenantCode = tenantCode?.Trim();
            if (string.IsNullOrEmpty(tenantCode))
            {
                throw new ArgumentNullException(nameof(tenantCode));
            }
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException(nameof(filePath));
            }

            // Get a reference to a share
            ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);

            // Get a reference to a directory
            ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);

            ShareFileClient file = directory.GetFileClient(filePath);

            // Checks only the file. The share and the tenant directory are not created.
            return (await file.ExistsAsync()).Value;

        }

        /// <summary>
        /// Rename or move single Azure files
        /// </summary>
        public async Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName)
        {
            // Every failure, including the argument checks, is logged with the tenant code and
            // then rethrown.
            try
            {
                tenantCode = tenantCode?.Trim();
                if (string.IsNullOrEmpty(tenantCode))
                {
                    throw new ArgumentNullException(nameof(tenantCode));
                }
                if (string.IsNullOrEmpty(oldFileName))
                {
                    throw new ArgumentNullException(nameof(oldFileName));
                }
                if (string.IsNullOrEmpty(newFileName))
                {
                    throw new ArgumentNullException(nameof(newFileName));
                }

                // pathToFile is not checked. Empty means the tenant root, and null makes
                // Path.Combine throw, which is logged the same way.
                var sourceFile = Path.Combine(pathToFile, oldFileName);
                var destFile = Path.Combine(pathToFile, newFileName);

                // Get a reference to a share
                ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);

                // Get a reference to a directory
                ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);

                // The rename is a server-side copy that keeps the source permissions, followed by
                // deleting the original once the copy has succeeded.
                ShareFileClient oldFile = directory.GetFileClient(sourceFile);
                ShareFileClient newFile = directory.GetFileClient(destFile);

                //copy old file to new file name
                CopyStatus copyStatus = (await newFile.StartCopyAsync(oldFile.Uri, new ShareFileCopyOptions { FilePermissionCopyMode = PermissionCopyMode.Source })).Value.CopyStatus;
                while (copyStatus == CopyStatus.Pending)
                {
                    await Task.Delay(1000);
                    copyStatus = (await newFile.GetPropertiesAsync()).Value.CopyStatus;
                }
                if (copyStatus != CopyStatus.Success)
                {
                    throw new InvalidOperationException($"Copying '{sourceFile}' to '{destFile}' ended as {copyStatus}.");
                }

                //delete old file
                await oldFile.DeleteAsync();
            }
            catch (Exception ex)
            {
                _errorLogger.AddToErrorLog(ex, $"Could not archive file '{oldFileName}'", "Check the file name for unusual characters and try again.", null, tenantCode);
                throw;
            }
        }
    }
}
