/*
 * Stores a settings JSON string in appsettings.json under the web host content root and reads it
 * back. The base class calls PersistAsync with the text to store. PersistAsync writes it to a
 * temporary file in the same directory and then moves that file over the target, one writer at a
 * time.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.SecretManagement;
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.Libraries.SettingsProtection
{
    public static class SettingsJsonSerializerOptions
    {
        /// <summary>
        /// Shared serializer settings: indented output, property names kept as declared, null
        /// members omitted, and case-insensitive matching when reading.
        /// </summary>
        public static readonly JsonSerializerOptions JsonSerializerOptions = new JsonSerializerOptions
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

    ///<summary>
    ///Provides logic for storing agent configuration settings in file and encrypt all password settings.
    ///</summary>
    public class SaveProtectedSettingsToFileService : SaveProtectedSettingsToFileServiceBase
    {
        /// <summary>
        /// Static, so every instance in the process shares one lock and writes never overlap; it
        /// does not coordinate separate processes.
        /// </summary>
        private static readonly SemaphoreSlim _writeLock = new(1, 1);
        private readonly string _filePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="SaveProtectedSettingsToFileService"/> class.
        /// </summary>
        /// <param name="secretManager">The secret manager used to encrypt configuration secrets before persisting.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="webHostEnvironment">The web host environment used to resolve the content root path for the settings file.</param>
        /// <param name="serviceScopeFactory">Factory passed on to the base class.</param>
        public SaveProtectedSettingsToFileService(SecretManager secretManager,
            ILogger<SaveProtectedSettingsToFileService> logger,
            IWebHostEnvironment webHostEnvironment,
            IServiceScopeFactory serviceScopeFactory) : base(secretManager, logger, serviceScopeFactory)
        {
            _filePath = Path.Combine(webHostEnvironment.ContentRootPath, SettingFileName.Value);
        }

        public override async Task<string?> ReadPersistedAsync()
        {
            // Returns null when the file is absent, so callers can tell a missing file from an
            // empty one.
            return File.Exists(_filePath) ? await File.ReadAllTextAsync(_filePath) : null;
        }

        protected override async Task PersistAsync(string protectedSettings)
        {
            // Awaited before the try block, so Release only runs after the lock was actually
            // acquired.
            await _writeLock.WaitAsync();
            try
            {
                var dir = Path.GetDirectoryName(_filePath);
                // The temporary file sits beside the target, so the later Move stays within one
                // directory; with FileMode.CreateNew a name clash throws rather than overwriting
                // another file.
                var tmpPath = Path.Combine(dir, Path.GetRandomFileName());
                // Writes no byte-order mark, and unpaired surrogates throw instead of being
                // silently replaced.
                var jsonBytes = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)
                                    .GetBytes(protectedSettings); 

                try
                {
                    await using (var fs = new FileStream(
                                        tmpPath, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                                        bufferSize: 4096, FileOptions.Asynchronous))
                    {
                        await fs.WriteAsync(jsonBytes, 0, jsonBytes.Length);
                        // Forces the bytes to disk before the rename, so the renamed file is not
                        // left holding buffered data.
                        fs.Flush(flushToDisk: true);
                    }
                    // Replaces the target in one step, so the settings file is swapped whole.
                    File.Move(tmpPath, _filePath, overwrite: true);
                }
                finally
                {
                    // After a successful Move the temporary path is gone, so this only removes
                    // leftovers from a failed write or move.
                    if (File.Exists(tmpPath)) File.Delete(tmpPath);
                }
            }
            finally
            {
                _writeLock.Release();
            }
        }
    }
}
