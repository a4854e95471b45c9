using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsJsonSerializerOptions
{
    public static readonly JsonSerializerOptions JsonSerializerOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = null,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        PropertyNameCaseInsensitive = true
    };
}

public static class SettingFileName
{
    /// <summary>
    /// The settings file, under the content root.
    /// </summary>
    public static string Value = "appsettings.json";
}

/// <summary>
/// Writes the protected settings to the settings file, one writer at a time, through a temporary
/// file so a reader never sees a half-written file.
/// </summary>
public class SaveProtectedSettingsToFileService(
    SecretManager secretManager,
    ILogger<SaveProtectedSettingsToFileService> logger,
    IWebHostEnvironment webHostEnvironment,
    IServiceScopeFactory serviceScopeFactory) : SaveProtectedSettingsToFileServiceBase(secretManager, logger, serviceScopeFactory)
{
    private static readonly SemaphoreSlim WriteLock = new(1, 1);

    private readonly string _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

    protected override async Task PersistAsync(string protectedSettings)
    {
        await WriteLock.WaitAsync();
        var tmpPath = Path.Combine(Path.GetDirectoryName(_filePath)!, Path.GetRandomFileName());
        try
        {
            await File.WriteAllTextAsync(tmpPath, protectedSettings, new UTF8Encoding(false));
            File.Move(tmpPath, _filePath, overwrite: true);
        }
        finally
        {
            if (File.Exists(tmpPath))
            {
                File.Delete(tmpPath);
            }

            WriteLock.Release();
        }
    }
}
