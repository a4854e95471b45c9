using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

using Gallerel.Libraries.SecretManagement;

namespace Gallerel.Libraries.SettingsProtection;

public static class SettingsJsonSerializerOptions
{
    /// <summary>
    /// Names as declared, read in any casing, nulls left out.
    /// </summary>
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
    public static string Value = "appsettings.json";
}

/// <summary>
/// Writes the protected settings over the agent's appsettings.json.
/// </summary>
public class SaveProtectedSettingsToFileService(
    SecretManager secretManager,
    ILogger<SaveProtectedSettingsToFileService> logger,
    IWebHostEnvironment webHostEnvironment,
    IServiceScopeFactory serviceScopeFactory) : SaveProtectedSettingsToFileServiceBase(secretManager, logger, serviceScopeFactory)
{
    private static readonly SemaphoreSlim WriteLock = new(1, 1);

    protected override async Task PersistAsync(string protectedSettings)
    {
        var filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        await WriteLock.WaitAsync();
        try
        {
            // Written beside the file and moved over it, so a failed write never leaves it half written.
            var tmpPath = filePath + ".tmp";
            await File.WriteAllTextAsync(tmpPath, protectedSettings, new UTF8Encoding(false));
            File.Move(tmpPath, filePath, overwrite: true);
        }
        finally
        {
            WriteLock.Release();
        }
    }
}
