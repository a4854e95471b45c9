using System.Text;
using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Keeps the protected settings in the settings file of the content root, written through a
/// temporary file and a rename.
/// </summary>
public class SaveProtectedSettingsToFileService(
    SecretManager secretManager,
    ILogger<SaveProtectedSettingsToFileService> logger,
    IWebHostEnvironment webHostEnvironment,
    IServiceScopeFactory serviceScopeFactory) : SaveProtectedSettingsToFileServiceBase(secretManager, logger, serviceScopeFactory)
{
    private static readonly SemaphoreSlim _writeLock = new(1, 1);

    private readonly string _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

    protected override async Task PersistAsync(string protectedSettings)
    {
        await _writeLock.WaitAsync();
        var tmpPath = _filePath + ".tmp";
        try
        {
            await File.WriteAllTextAsync(tmpPath, protectedSettings, new UTF8Encoding(false));
            File.Move(tmpPath, _filePath, overwrite: true);
        }
        finally
        {
            File.Delete(tmpPath);
            _writeLock.Release();
        }
    }
}
