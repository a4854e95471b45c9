using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Gallerel.Libraries.SecretManagement;

using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Writes the settings JSON to the settings file through a temporary file and a rename.
/// </summary>
public class SaveProtectedSettingsToFileService : SaveProtectedSettingsToFileServiceBase
{

    /// <summary>
    /// Static, so all instances in the process write one at a time; it does not guard against other
    /// processes.
    /// </summary>
    private static readonly SemaphoreSlim _writeLock = new(1, 1);

    private string _filePath;
    private readonly Microsoft.Extensions.Configuration.IConfigurationRoot _configuration;

    public SaveProtectedSettingsToFileService(
        SecretManager secretManager,
        ILogger<SaveProtectedSettingsToFileService> logger,
        Microsoft.AspNetCore.Hosting.IWebHostEnvironment webHostEnvironment,
        IServiceScopeFactory serviceScopeFactory,
        Microsoft.Extensions.Configuration.IConfiguration configuration
                ) : base(secretManager, logger, serviceScopeFactory)
    {
        _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        _configuration = (Microsoft.Extensions.Configuration.IConfigurationRoot)configuration;
    }

    protected override async Task PersistAsync(string protectedSettings)
    {
        await _writeLock.WaitAsync();

        try
        {
            var directory = Path.GetDirectoryName(_filePath)!;
            // The temporary file sits in the same directory so the move stays on one volume and
            // can be a rename.
            var tmpPath = Path.Combine(directory, Path.GetRandomFileName());
            // No byte order mark is written, and text that cannot be encoded throws instead of
            // being replaced.
            var bytes = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)
                .GetBytes(protectedSettings);

            try
            {
                // CreateNew fails rather than overwrites if the random name already exists.
                await using (var stream = new FileStream(tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, bufferSize: 4096,
                                   options: FileOptions.Asynchronous))
                {
                    await stream.WriteAsync(bytes, 0, bytes.Length);

                    // Ensure the data is fully handed off to the OS before the atomic swap.
                    stream.Flush(flushToDisk: true);
                }

                // Atomic replace on NTFS: observers never see a partial file.
                File.Move(tmpPath, _filePath, overwrite: true);

                // The settings are read back at once, so the next save starts from this one and
                // not from an older file that the delayed reload on change read before this write.
                _configuration.Reload();
            }
            finally
            {
                // Remove the temporary file if the move did not happen.
                if (File.Exists(tmpPath))
                {
                    // After a successful move the temporary path is gone, so this only runs when a
                    // step before it threw.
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
