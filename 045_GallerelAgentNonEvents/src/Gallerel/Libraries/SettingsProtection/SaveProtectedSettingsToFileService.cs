/*
 * Writes protected settings text to the settings file under the content root. The text goes to a
 * random temporary file in the same directory, is flushed to disk, then is moved over the target.
 * A static lock lets only one write run at a time.
 */
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

public class SaveProtectedSettingsToFileService : SaveProtectedSettingsToFileServiceBase
{
    private string _filePath;

    public SaveProtectedSettingsToFileService(SecretManager secretManager, ILogger<SaveProtectedSettingsToFileService> logger,
        IWebHostEnvironment webHostEnvironment, IServiceScopeFactory serviceScopeFactory) : base(secretManager, logger, serviceScopeFactory)
    {
        // Resolved once at construction, e.g. content root /app gives /app/appsettings.json.
        _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
    }

    /// <summary>
    /// Static, so one lock is shared by every instance in the process.
    /// </summary>
    private static readonly SemaphoreSlim _writeLock = new(1, 1);

    protected override async Task PersistAsync(string protectedSettings)
    {
        await _writeLock.WaitAsync();
        try
        {
            var directory = Path.GetDirectoryName(_filePath);
            // Same directory keeps the later move on one volume.
            var tmpPath = Path.Combine(directory!, Path.GetRandomFileName());

            // Writes no byte-order mark and throws on invalid surrogate characters instead of
            // replacing them.
            var bytes = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)
                .GetBytes(protectedSettings);

            try
            {
                // CreateNew throws rather than overwrite an existing file with that name.
                await using (var fs = new FileStream(tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, useAsync: true))
                {
                    await fs.WriteAsync(bytes, 0, bytes.Length);
                    // Data reaches the disk before the move replaces the target.
                    fs.Flush(flushToDisk: true);
                }

                // Atomic on NTFS/Unix when both paths are on same volume
                File.Move(tmpPath, _filePath, overwrite: true);
            }
            finally
            {
                // Best-effort cleanup if something failed before the move
                if (File.Exists(tmpPath))
                {
                    File.Delete(tmpPath);
                }
            }
        }
        finally
        {
            // Released in finally so a failed write cannot block all later writes.
            _writeLock.Release();
        }
    }
}
