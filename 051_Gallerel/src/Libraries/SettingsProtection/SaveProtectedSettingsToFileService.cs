/*
 * Writes protected settings text to the settings file under the content root. A static semaphore
 * serializes writes across all instances. Each write goes to a randomly named file in the same
 * directory, is flushed to disk, and is then moved over the target, so the target holds either the
 * old or the new content in full.
 */
using System.Text;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

public class SaveProtectedSettingsToFileService : SaveProtectedSettingsToFileServiceBase
{
    private static readonly SemaphoreSlim _writeLock = new(1, 1);

    private string _filePath;

    public SaveProtectedSettingsToFileService(SecretManager secretManager,
        ILogger<SaveProtectedSettingsToFileService> logger,
        IWebHostEnvironment webHostEnvironment,
        IServiceScopeFactory serviceScopeFactory) : base(secretManager, logger, serviceScopeFactory)
    {
        _filePath = Path.Combine(webHostEnvironment.ContentRootPath,
            SettingFileName.Value);
    }

    protected override async Task PersistAsync(string protectedSettings)
    {
        await _writeLock.WaitAsync();
        try
        {
            var dir = Path.GetDirectoryName(_filePath)!;
            var tmpPath = Path.Combine(dir, Path.GetRandomFileName());
            // Writes no BOM and throws on invalid UTF-16 input instead of writing replacement
            // characters.
            var bytes = new UTF8Encoding(false, true).GetBytes(protectedSettings);

            try
            {
                // CreateNew throws if the random name already exists rather than overwriting
                // another file.
                await using (var fs = new FileStream(tmpPath, FileMode.CreateNew, FileAccess.Write,
                                 FileShare.None, 4096, FileOptions.Asynchronous))
                {
                    await fs.WriteAsync(bytes, 0, bytes.Length);
                    fs.Flush(flushToDisk: true);
                }

                File.Move(tmpPath, _filePath, overwrite: true);
            }
            finally
            {
                // The temporary file remains only when the write or the move failed, and it is
                // removed here in that case.
                if (File.Exists(tmpPath))
                {
                    File.Delete(tmpPath);
                }
            }
        }
        finally
        {
            _writeLock.Release();
        }
    }
}
