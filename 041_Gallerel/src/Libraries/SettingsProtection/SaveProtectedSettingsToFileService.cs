/*
 * Saves the protected settings document to the file named by SettingFileName.Value under the web
 * host's content root, and reads it back. PersistAsync writes to a random temp file in the same
 * folder, flushes it to disk, then moves it over the target, all under a static lock shared by
 * every instance. ReadPersistedAsync returns null when the file does not exist.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement;
using System.Text;

namespace Gallerel.Libraries.SettingsProtection
{
  public static class SettingFileName
  {
    /// <summary>
    /// A mutable static field, not a constant; each instance computes its path when it is
    /// constructed, so a change here affects only services created afterwards.
    /// </summary>
    public static string Value = "appsettings.json";
  }

  public class SaveProtectedSettingsToFileService(SecretManager secretManager, ILogger<SaveProtectedSettingsToFileService> logger, IWebHostEnvironment webHostEnvironment, IServiceScopeFactory serviceScopeFactory) : SaveProtectedSettingsToFileServiceBase(secretManager, logger, serviceScopeFactory)
  {

    private static readonly SemaphoreSlim _writeLock = new(1, 1);
    private string _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);

    protected override async Task PersistAsync(string protectedSettings)
    {
      await _writeLock.WaitAsync();

      try
      {
        // Write to a unique temp file in the same folder first, flush it to
        // disk, and only then replace the target atomically.
        var directory = Path.GetDirectoryName(_filePath);
        // Same directory as the target, so the final move stays on one volume.
        var tmpPath = Path.Combine(directory, Path.GetRandomFileName());
        var bytes = new UTF8Encoding(false, true).GetBytes(protectedSettings);

        try
        {
          await using (var fs = new FileStream(tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None, 4096, FileOptions.Asynchronous))
          {
            await fs.WriteAsync(bytes, 0, bytes.Length);
            fs.Flush(true); // Flush file contents and metadata to disk.
          }

          // Atomic replace.
          File.Move(tmpPath, _filePath, overwrite: true);
        }
        finally
        {
          // A file is found here only when the write or the move failed; after a successful move
          // the temp path no longer exists.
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

    public override async Task<string> ReadPersistedAsync()
    {
      if (!File.Exists(_filePath))
      {
        return null;
      }

      return await File.ReadAllTextAsync(_filePath);
    }
  }
}
