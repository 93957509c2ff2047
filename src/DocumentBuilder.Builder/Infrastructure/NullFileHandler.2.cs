/*
 * Acts as the handler to use when no storage is configured. Every operation fails with the same
 * InvalidOperationException.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace DocumentBuilder.Builder.Infrastructure;

public class NullFileHandler : IFileHandler
{
    /// <summary>
    /// These methods are not async, so the exception is thrown at the call itself, before any task
    /// exists to await.
    /// </summary>
    public Task<string> UploadToProvider(string tenantCode, string filePath, Stream fileContent)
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
