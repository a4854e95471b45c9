/*
 * Wraps GZip compression around JSON serialization so typed objects can be turned into compressed
 * bytes and back. Compress<T> serializes to UTF-8 JSON and hands the bytes to the byte-array
 * overload. The two Decompress overloads unzip bytes into either a deserialized object or a raw
 * UTF-8 string. Each method times itself and writes a debug log entry, and failures are logged
 * before being rethrown.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

using Microsoft.Extensions.Logging;

using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization;
using Gallerel.Agent.AzureLogicApps.Services.Abstraction;

namespace Gallerel.Agent.AzureLogicApps.Services;

/// <summary>
/// Service for compressing and decompressing data using GZip.
/// </summary>
public class CompressionService : ICompressionService
{
    private readonly ILogger<CompressionService> _logger;
    /// <summary>
    /// Serialization and deserialization get their type metadata from the JsonContext.Default
    /// resolver rather than from plain reflection.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        TypeInfoResolver = JsonContext.Default
    };

    public CompressionService(
        ILogger<CompressionService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// CallerMemberName fills callerName with the calling member's name, so the debug timing entry
    /// shows which caller triggered the work.
    /// </summary>
    public T Decompress<T>(
        byte[] bytes,
        [CallerMemberName] string callerName = "") where T : class, new()
    {
        var stopwatch = new Stopwatch();
        try
        {
            stopwatch.Start();

            // A null or empty input gives a new default T instead of an exception, and the finally
            // block still logs the timing.
            if (bytes == null || bytes.Length == 0)
            {
                return new T();
            }
            
            using var sourceStream = new MemoryStream(bytes);
            using var destStream = new MemoryStream();
            // The GZip stream sits in its own block so that it is disposed, which also closes
            // sourceStream, before destStream is read.
            using (var gzipStream = new GZipStream(sourceStream, CompressionMode.Decompress))
            {
                gzipStream.CopyTo(destStream);
            }
            // CopyTo leaves destStream positioned at its end, so it must be rewound or the
            // deserializer would see no data.
            destStream.Position = 0;
            T? res = JsonSerializer.Deserialize<T>(destStream, _jsonSerializerOptions);
            // Deserialize returns null when the JSON is the literal null, and this turns that case
            // into an exception that the catch logs and rethrows.
            ArgumentNullException.ThrowIfNull(res, nameof(res));
            return res;
        }
        catch (Exception ex)
        {
            // The whole payload is logged as Base64 along with the target type, so the failing
            // input can be recovered from the log.
            _logger.LogError(ex, "Encountered Error while trying to Decompress data. Data:{bytes64}, Type: {type}", Convert.ToBase64String(bytes), typeof(T));
            throw;
        }
        finally
        {
            stopwatch.Stop();
            _logger.LogDebug(
                     "Generic Decompress took {time}. Bytes length {length} from caller {callerName}.",
                     stopwatch.Elapsed.ToReadableString(),
                     bytes?.Length.ToString(),
                     callerName);
        }
    }

    public string Decompress(byte[] bytes, [CallerMemberName] string callerName = "")
    {
        var stopwatch = new Stopwatch();
        try
        {
            stopwatch.Start();

            using var sourceStream = new MemoryStream(bytes);
            using var destStream = new MemoryStream();
            using (var gzipStream = new GZipStream(sourceStream, CompressionMode.Decompress))
            {
                gzipStream.CopyTo(destStream);
            }
            destStream.Position = 0;
            string? res = Encoding.UTF8.GetString(destStream.ToArray());
            return res;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Encountered Error while trying to Decompress data. Data:{bytes64}", Convert.ToBase64String(bytes));
            throw;
        }
        finally
        {
            stopwatch.Stop();
            _logger.LogDebug(
                     "Decompress took {time}. Bytes length {length} from caller {callerName}.",
                     stopwatch.Elapsed.ToReadableString(),
                     bytes?.Length,
                     callerName);
        }
    }

    /// <summary>
    /// Two debug entries result from one call: one for serialization here and one from the byte
    /// overload. An exception from either step is logged once by the catch here.
    /// </summary>
    public byte[] Compress<T>(T data)
    {
        try
        {
            var stopwatchSerialize = Stopwatch.StartNew();

            string serializedData = JsonSerializer.Serialize(data, _jsonSerializerOptions);
            byte[] serializedByteArray = Encoding.UTF8.GetBytes(serializedData);

            stopwatchSerialize.Stop();
            _logger.LogDebug("Serialize took {time}. Bytes length {length}",
                         stopwatchSerialize.Elapsed.ToReadableString(),
                         serializedByteArray?.Length);

            return Compress(serializedByteArray);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Encountered Error while trying to Compress data");
            throw;
        }
    }

    public byte[] Compress(byte[] data)
    {
        var stopwatch = new Stopwatch();
        try
        {
            stopwatch.Start();

            using var sourceStream = new MemoryStream(data);
            using var destStream = new MemoryStream();
            // Disposing the GZip stream writes its final block and footer into destStream, so
            // ToArray must come after this block or the output would be cut short.
            // MemoryStream.ToArray still works after the GZip stream has closed destStream.
            using (var gzipStream = new GZipStream(destStream, CompressionMode.Compress))
            {
                sourceStream.CopyTo(gzipStream);
            }
            return destStream.ToArray();
        }
        finally
        {
            stopwatch.Stop();
            _logger.LogDebug(
                "Compress took {time}. Bytes length {length}",
                stopwatch.Elapsed.ToReadableString(),
                data?.Length);
        }
    }
}
