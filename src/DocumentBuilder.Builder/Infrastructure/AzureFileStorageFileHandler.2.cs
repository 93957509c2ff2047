/*
 * Stores files in an Azure file share and gives each tenant a directory named after the tenant
 * code. Every method builds a fresh share client from the configuration, so no client state is
 * shared between calls. Upload creates the share and the tenant directory when missing, sizes the
 * file, then writes it in fixed-size ranges. Rename is done as a server-side copy, a poll until
 * the copy finishes, and then a delete of the source. Download and existence checks assume the
 * share and directory already exist.
 */
using TELTATRO.Common.Logging;
using Azure.Storage.Files.Shares;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Azure.Storage.Files.Shares.Models;

namespace DocumentBuilder.Builder.Infrastructure
{
    public class AzureFileStorageFileHandler : IFileHandler
    {
        private readonly IEventLogger _eventLogger;
        private readonly Configuration.IFileHandlerConfiguration _fileHandlerConfiguration;

        public AzureFileStorageFileHandler(Configuration.IFileHandlerConfiguration fileHandlerConfiguration, IEventLogger eventLogger)
        {
            _fileHandlerConfiguration = fileHandlerConfiguration;
            _eventLogger = eventLogger;
        }

        public async Task<string> UploadToProvider(string tenantCode, string filePath, Stream fileContent)
        {
            if (string.IsNullOrEmpty(tenantCode))
                throw new ArgumentNullException(nameof(tenantCode));

            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));


            // The share name comes from the file-shares folder setting, not the blob container
            // setting.
            ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);
            await share.CreateIfNotExistsAsync();

            // Only the tenant directory is created here. A slash in filePath addresses a
            // subdirectory that this call does not create.
            ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);
            await directory.CreateIfNotExistsAsync();

            var fileClient = directory.GetFileClient(filePath);
            // Reading Length requires a seekable stream. Non-seekable input throws here, before
            // anything is written to the file.
            var fileLength = fileContent.Length;

            // File shares need the full size up front; the ranges below then fill that allocated
            // file.
            await fileClient.CreateAsync(fileLength);

            // Rewinds so content the caller has just written is sent from its first byte.
            fileContent.Seek(0, SeekOrigin.Begin);
            long currentPosition = 0;
            // The file is sent in 8 KiB chunks. A 20,000-byte stream goes as ranges at offsets 0,
            // 8192 and 16384 with lengths 8192, 8192 and 3616.
            int blockSize = 1024 * 8;
            BinaryReader reader = new BinaryReader(fileContent);


            Debug.Write("Saving to Azure: ");
            while (true)
            {
                // ReadBytes returns fewer bytes at the tail and an empty array only at end of
                // stream, which ends the loop.
                byte[] buffer = reader.ReadBytes(blockSize);
                if (buffer.Length == 0)
                {
                    break;
                }

                MemoryStream uploadChunk = new MemoryStream();
                uploadChunk.Write(buffer, 0, buffer.Length);
                uploadChunk.Position = 0;
                // Each range starts where the previous one ended, so the chunks write the file
                // contiguously without gaps.
                var httpRange = new Azure.HttpRange(currentPosition, buffer.Length);
                await fileClient.UploadRangeAsync(httpRange, uploadChunk);
                currentPosition = currentPosition + buffer.Length;
            }
            // Closing the reader also closes fileContent, so the caller cannot reuse the stream
            // after uploading.
            reader.Close();

            return fileClient.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Locates the file by tenant directory and path without creating anything. A missing file
        /// surfaces as an exception from the SDK download call.
        /// </summary>
        public async Task<Stream> DownloadFromProvider(string tenantCode, string filePath)
        {
            if (string.IsNullOrEmpty(tenantCode))
                throw new ArgumentNullException(nameof(tenantCode));
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));


            ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);

            ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);

            ShareFileClient file = directory.GetFileClient(filePath);
            var downloadedFile = await file.DownloadAsync();
            // Returns the network content stream directly; the caller reads and disposes it.
            return downloadedFile.Value.Content;

        }

        /// <summary>
        /// Uses the same tenant directory and path mapping as upload, so it reports on files stored
        /// there.
        /// </summary>
        public async Task<bool> FileExists(string tenantCode, string filePath)
        {
            if (string.IsNullOrEmpty(tenantCode))
                throw new ArgumentNullException(nameof(tenantCode));
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentNullException(nameof(filePath));


            ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);

            ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);

            ShareFileClient file = directory.GetFileClient(filePath);
            return await file.ExistsAsync();

        }

        /// <summary>
        /// Both names are joined to pathToFile inside the tenant directory. A rename therefore
        /// stays in the same folder and cannot move a file elsewhere.
        /// </summary>
        public async Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName)
        {
            try
            {
                if (string.IsNullOrEmpty(tenantCode))
                    throw new ArgumentNullException(nameof(tenantCode));

                if (string.IsNullOrEmpty(oldFileName))
                    throw new ArgumentNullException(nameof(oldFileName));

                if (string.IsNullOrEmpty(newFileName))
                    throw new ArgumentNullException(nameof(newFileName));


                // A null pathToFile makes Path.Combine throw. That error is caught below, logged
                // and rethrown like the others.
                var oldFilePath = Path.Combine(pathToFile, oldFileName);
                var newFilePath = Path.Combine(pathToFile, newFileName);

                ShareClient share = new ShareClient(_fileHandlerConfiguration.AzureStorageConnectionString, _fileHandlerConfiguration.AzureStorageFileSharesFolderName);

                ShareDirectoryClient directory = share.GetDirectoryClient(tenantCode);

                ShareFileClient oldFile = directory.GetFileClient(oldFilePath);
                ShareFileClient newFile = directory.GetFileClient(newFilePath);

                // Copies with the source's file permissions; the delete runs once the copy has
                // succeeded.
                var copyResponse = await newFile.StartCopyAsync(oldFile.Uri,
                   new ShareFileCopyOptions { FilePermissionCopyMode = PermissionCopyMode.Source });
                var copyStatus = copyResponse.Value.CopyStatus;
                // Polls the destination's copy status once a second until it leaves Pending. There
                // is no timeout, so a copy that stays pending keeps this call waiting.
                while (copyStatus == CopyStatus.Pending)
                {
                    await Task.Delay(1000);
                    copyStatus = (await newFile.GetPropertiesAsync()).Value.CopyStatus;
                }
                if (copyStatus != CopyStatus.Success)
                    throw new InvalidOperationException($"Copying '{oldFilePath}' to '{newFilePath}' ended as {copyStatus}.");
                await oldFile.DeleteAsync();
            }
            catch (Exception ex)
            {
                // Every failure, including argument checks, is logged with the tenant code and
                // then rethrown unchanged.
                _eventLogger.AddToErrorLog(ex, $"Could not archive file '{oldFileName}'", "Check the file name for unusual characters and try again.",tenantCode: tenantCode);
                throw;
            }
        }
    }
}
