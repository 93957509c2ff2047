/*
 * Defines the storage operations the builder uses, each scoped by tenant code: upload, download,
 * existence check and rename.
 */
using System.IO;
using System.Threading.Tasks;

namespace DocumentBuilder.Builder.Infrastructure;

public interface IFileHandler
{
    /// <summary>
    /// Returns the stored file's URI. Implementations differ on failure: blob storage returns null,
    /// file shares throw.
    /// </summary>
    Task<string> UploadToProvider(string tenantCode, string filePath, Stream fileContent);
    Task<Stream> DownloadFromProvider(string tenantCode, string filePath);
    Task<bool> FileExists(string tenantCode, string filePath);
    Task RenameFile(string tenantCode, string pathToFile, string oldFileName, string newFileName);
}
