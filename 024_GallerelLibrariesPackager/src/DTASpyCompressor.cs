/*
 * Produces the two compressed forms read back by DTASpyDecompressor. Message bodies go through
 * BizTalkMessagePartStream in encode mode. Context dictionaries become compact JSON,
 * gzip-compressed after a four-byte marker that the decompressor checks to choose its JSON path.
 */
using System.IO.Compression;
using System.Text.Json;
using Gallerel.DtaSpy.IO.MessagePart;
using Gallerel.DtaSpy.Utils;

namespace Gallerel.Libraries.Packager;

/// <summary>
/// Compresses BizTalk message bodies and their context.
/// </summary>
public sealed class DTASpyCompressor
{
    public byte[] CompressMessage(byte[] content)
    {
        using var memoryStream = new MemoryStream();
        using (var gZipStream = new BizTalkMessagePartStream(memoryStream, StreamMode.Encode))
        using (var binaryWriter = new BinaryWriter(gZipStream))
        {
            // BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix.
            binaryWriter.Write(content);
        }
        // ToArray runs after the inner block so the writer and encoding stream are flushed; it
        // works even if the MemoryStream was closed.
        return memoryStream.ToArray();
    }

    public byte[] CompressContext(IDictionary<string, string> context)
    {
        var magicHeaderBytes = new byte[] { 0xff, 0xff, 0xff, 0x00 };
        var serializerOptions = new JsonSerializerOptions { WriteIndented = false };

        using var memoryStream = new MemoryStream();
        // The marker goes in uncompressed, ahead of the gzip data.
        memoryStream.Write(magicHeaderBytes, 0, magicHeaderBytes.Length);
        // leaveOpen keeps memoryStream readable for ToArray once the gzip stream is disposed and
        // flushed.
        using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, leaveOpen: true))
        using (var jsonWriter = new Utf8JsonWriter(gZipStream, new JsonWriterOptions { Indented = false }))
        {
            JsonSerializer.Serialize(jsonWriter, context, serializerOptions);
        }
        return memoryStream.ToArray();
    }
}
