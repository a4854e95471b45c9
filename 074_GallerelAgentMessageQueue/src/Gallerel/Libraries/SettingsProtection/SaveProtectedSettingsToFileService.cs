/*
 * Writes the protected settings text to the settings file under the content root. It first writes
 * the text to a randomly named file in the same directory, then moves that file over the target,
 * so the target is replaced in one move rather than rewritten in place.
 */
using System.Text;

using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

public class SaveProtectedSettingsToFileService : SaveProtectedSettingsToFileServiceBase
{
    /// <summary>
    /// Static, so all instances in the process share one lock and their writes run one at a time.
    /// </summary>
    private static readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly string _filePath;

    public SaveProtectedSettingsToFileService(
        SecretManager secretManager,
        ILogger<SaveProtectedSettingsToFileService> logger,
        IWebHostEnvironment webHostEnvironment,
        IServiceScopeFactory serviceScopeFactory)
        : base(secretManager, logger, serviceScopeFactory)
    {
        _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
    }

    protected override async Task PersistAsync(string protectedSettings)
    {
        await _writeLock.WaitAsync();

        try
        {
            var dir = Path.GetDirectoryName(_filePath);
            var tmpPath = Path.Combine(dir!, Path.GetRandomFileName());
            // No byte order mark is written, and invalid UTF-16 such as a lone surrogate throws
            // here instead of being replaced.
            var encoded = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false,
                throwOnInvalidBytes: true).GetBytes(protectedSettings);

            try
            {
                await using (var fs = new FileStream(
                    tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                    bufferSize: 4096, useAsync: true))
                {
                    await fs.WriteAsync(encoded, 0, encoded.Length);
                    fs.Flush(flushToDisk: true);
                }

                File.Move(tmpPath, _filePath, overwrite: true);
            }
            finally
            {
                // The temp file remains only when writing or the move failed; on success it has
                // already become the target.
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
