/*
 * Storage operations keyed by tenant code and a relative path; the blob version supports only
 * upload, and the null version throws on every call.
 */
namespace DocumentBuilder.Builder.Infrastructure
{
    public interface IFileHandler
    {
        Task<string?> UploadToProvider(string tenantCode, string filePath, Stream fileContent);
        Task<Stream> DownloadFromProvider(string tenantCode, string filePath);

        Task<bool> FileExists(string tenantCode, string filePath);

        /// <summary>
        /// Rename or move single files
        /// </summary>
        Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName);
    }
}
