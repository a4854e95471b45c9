/*
 * Packs objects and byte arrays into GZip-compressed UTF-8 JSON and unpacks them again, logging
 * how long each step took. Compress<T> serializes with the JsonContext.Default resolver and hands
 * the bytes to Compress(byte[]). The two Decompress overloads reverse this, either to a typed
 * object or to raw text. Both directions share one options instance, so a type can only round-trip
 * if that resolver supports it. Failures are logged with the input as Base64 and rethrown, except
 * in Compress(byte[]), which only logs timing.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.Services;

public class CompressionService : ICompressionService
{
    private readonly ILogger<CompressionService> _logger;

    /// <summary>
    /// Both Compress&lt;T&gt; and Decompress&lt;T&gt; use these options, so only types the
    /// JsonContext.Default resolver provides metadata for can be serialized or deserialized.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        TypeInfoResolver = JsonContext.Default
    };

    public CompressionService(ILogger<CompressionService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// The CallerMemberName argument lets the debug timing log name the calling method without the
    /// caller passing it.
    /// </summary>
    public T Decompress<T>(byte[] bytes, [CallerMemberName] string callerName = "") where T : class, new()
    {
        Stopwatch stopwatch = new();

        try
        {
            stopwatch.Start();

            // Null or empty input is not treated as an error and yields a new default-constructed
            // T, which is why T needs a parameterless constructor.
            if (bytes == null || bytes.Length == 0)
            {
                return new();
            }

            using MemoryStream ms = new(bytes);
            using MemoryStream msDecompressed = new();
            // The decompressed data is buffered in full in msDecompressed before deserializing, so
            // memory use grows with the uncompressed size.
            using (GZipStream stream = new(ms, CompressionMode.Decompress))
            {
                stream.CopyTo(msDecompressed);
            }

            // CopyTo leaves the position at the end, so without this reset the deserializer would
            // read nothing and fail.
            msDecompressed.Position = 0;

            T res = JsonSerializer.Deserialize<T>(msDecompressed, _jsonSerializerOptions);
            // A payload that is the JSON literal null deserializes to null; this turns that into
            // an exception, which the catch below logs and rethrows.
            ArgumentNullException.ThrowIfNull(res, nameof(res));

            return res;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Encountered Error while trying to Decompress data. Data:{bytes64}, Type: {type}", Convert.ToBase64String(bytes), typeof(T));

            throw;
        }
        finally
        {
            stopwatch.Stop();
            // Runs on success, on failure and on the empty-input early return, so every call
            // produces a timing entry.
            _logger.LogDebug("Generic Decompress took {time}. Bytes length {length} from caller {callerName}.", stopwatch.Elapsed.ToReadableString(), bytes?.Length.ToString(), callerName);
        }
    }

    /// <summary>
    /// Returns the decompressed bytes as UTF-8 text without parsing them; unlike the generic
    /// overload, empty input is passed to GZipStream rather than returned early.
    /// </summary>
    public string Decompress(byte[] bytes, [CallerMemberName] string callerName = "")
    {
        Stopwatch stopwatch = new();

        try
        {
            stopwatch.Start();

            //Array to stream.
            using MemoryStream ms = new(bytes);
            using MemoryStream msDecompressed = new();
            using (GZipStream stream = new(ms, CompressionMode.Decompress))
            {
                stream.CopyTo(msDecompressed);
            }

            msDecompressed.Position = 0;

            // Encoding to string.
            string result = Encoding.UTF8.GetString(msDecompressed.ToArray());

            return result;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Encountered Error while trying to Decompress data. Data:{bytes64}", Convert.ToBase64String(bytes));

            throw;
        }
        finally
        {
            stopwatch.Stop();
            _logger.LogDebug("Decompress took {time}. Bytes length {length} from caller {callerName}.", stopwatch.Elapsed.ToReadableString(), bytes?.Length, callerName);
        }
    }

    /// <summary>
    /// Serialization time is logged here, and compression time is logged separately by
    /// Compress(byte[]).
    /// </summary>
    public byte[] Compress<T>(T data)
    {
        try
        {
            Stopwatch sw = Stopwatch.StartNew();
            // Serialize to JSON
            string json = JsonSerializer.Serialize(data, _jsonSerializerOptions);
            byte[] bytes = Encoding.UTF8.GetBytes(json);

            sw.Stop();
            _logger.LogDebug("Serialize took {time}. Bytes length {length}", sw.Elapsed.ToReadableString(), bytes?.Length);

            return Compress(bytes);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Encountered Error while trying to Compress data");

            throw;
        }
    }

    public byte[] Compress(byte[] data)
    {
        Stopwatch stopwatch = new();

        try
        {
            stopwatch.Start();
            //Stream to Array.
            using MemoryStream outputStream = new();
            using MemoryStream ms = new(data);

            // The GZipStream must be disposed before ToArray, because disposal writes the final
            // compressed block and footer; ToArray still works after the MemoryStream has been
            // closed.
            using (GZipStream stream = new(outputStream, CompressionMode.Compress))
            {
                ms.CopyTo(stream);
            }

            return outputStream.ToArray();
        }
        finally
        {
            stopwatch.Stop();
            _logger.LogDebug("Compress took {time}. Bytes length {length}", stopwatch.Elapsed.ToReadableString(), data?.Length);
        }
    }
}
