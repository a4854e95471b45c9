/*
 * Turns stored BizTalk message bodies and context blobs back into strings and string dictionaries.
 * Message bytes are decoded through BizTalkMessagePartStream. Context takes one of three routes:
 * uncompressed blobs through BizTalkContextReader, and compressed blobs either as JSON when they
 * start with the marker DTASpyCompressor writes, or otherwise as NRBF binary-serialized data. Null
 * or empty input yields an empty string or an empty dictionary.
 */
using System.Data.SqlTypes;
using System.Formats.Nrbf;
using System.IO.Compression;
using System.Text.Json;
using Gallerel.DtaSpy.IO.Context;
using Gallerel.DtaSpy.IO.MessagePart;
using Gallerel.DtaSpy.Utils;

namespace Gallerel.Libraries.Packager;

/// <summary>
/// Decompresses BizTalk message bodies and context blobs.
/// </summary>
public sealed class DTASpyDecompressor
{
    public string DecompressMessage(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            return string.Empty;
        }

        using var reader = DecompressMessageStreamReader(bytes);
        return reader.ReadToEnd();
    }

    public StreamReader DecompressMessageStreamReader(byte[] bytes)
    {
        return new StreamReader(DecompressMessageStream(bytes) ?? new MemoryStream());
    }

    public Stream DecompressMessageStream(byte[] bytes)
    {
        if (bytes == null || bytes.Length == 0)
        {
            // Callers get null here, and DecompressMessageStreamReader then substitutes an empty
            // stream for StreamReader.
            return null;
        }
        return new BizTalkMessagePartStream(new MemoryStream(bytes), StreamMode.Decode);
    }

    public Dictionary<string, string> DecompressContext(SqlBinary sqlBinary, bool isCompressed)
    {
        if (isCompressed)
        {
            return DecompressGzipContext(sqlBinary);
        }

        var contextFields = new Dictionary<string, string>();
        if (sqlBinary == null || sqlBinary.IsNull)
        {
            return contextFields;
        }

        using var memoryStream = new MemoryStream(sqlBinary.Value);
        using var reader = new BizTalkContextReader(memoryStream);
        foreach (var item in reader.ReadContext())
        {
            // Keys join namespace and name, e.g. "ns" and "Name" give "ns#Name". The indexer lets
            // a later duplicate overwrite an earlier one, and a null value becomes an empty
            // string.
            contextFields[item.Namespace + "#" + item.Name] = item.Value?.ToString() ?? string.Empty;
        }
        return contextFields;
    }

    private Dictionary<string, string> DecompressGzipContext(SqlBinary sqlBinary)
    {
        var contextFields = new Dictionary<string, string>();
        if (sqlBinary == null || sqlBinary.IsNull)
        {
            return contextFields;
        }

        // This needs at least four bytes, or AsSpan throws.
        var magicHeaderBytes = sqlBinary.Value.AsSpan(0, 4).SequenceEqual(new byte[] { 255, 255, 255, 0 });
        if (magicHeaderBytes)
        {
            // Drops the marker so the gzip stream starts at the compressed data.
            sqlBinary = new SqlBinary(sqlBinary.Value.AsSpan(4).ToArray());
        }

        using var gzipStream = new GZipStream(new MemoryStream((byte[])sqlBinary), CompressionMode.Decompress);
        using var memoryStream = new MemoryStream();
        gzipStream.CopyTo(memoryStream);
        // The stream is rewound because both decoders below read from the start.
        memoryStream.Position = 0;

        if (magicHeaderBytes)
        {
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            };

            var items = JsonSerializer.Deserialize<Dictionary<string, string>>(memoryStream, options);
            foreach (var item in items)
            {
                contextFields.Add(item.Key, item.Value);
            }
            return contextFields;
        }

        // Without the marker, the data is read as an NRBF payload. A root that is not a class
        // record leaves the dictionary empty.
        var record = NrbfDecoder.Decode(memoryStream, leaveOpen: true) as ClassRecord;
        if (record != null)
        {
            // The true argument lets null elements through the array read.
            var keyValuePairs = record.GetArrayRecord("KeyValuePairs")?.GetArray(typeof(KeyValuePair<string, object>[]), true);
            if (keyValuePairs == null)
            {
                return contextFields;
            }

            foreach (var item in keyValuePairs)
            {
                if (item is ClassRecord value)
                {
                    var key = value.GetString("key");
                    var val = value.GetRawValue("value");
                    // Unlike the uncompressed path, a null value stays null here. Add throws if a
                    // key repeats.
                    contextFields.Add(key, val != null ? val.ToString() : null);
                }
            }
        }
        return contextFields;
    }
}
