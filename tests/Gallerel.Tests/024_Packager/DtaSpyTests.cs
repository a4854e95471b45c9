/*
 * Round-trips data through DTASpyCompressor and DTASpyDecompressor. Message text comes back as the
 * same string, and also as a stream whose UncompressedLength is the UTF-8 byte count. Empty input
 * gives empty text, a null stream and an empty reader. Context is decoded from compressed output
 * by passing true, and from a hand-built binary layout by passing false.
 */
using System.Data.SqlTypes;
using Gallerel.DtaSpy.IO.MessagePart;
using Gallerel.Libraries.Packager;

namespace Gallerel.Tests.Packager;

public class DtaSpyTests
{
    [Fact]
    public void MessageRoundTripsAcrossBlocks()
    {
        // Each copy is 17 characters but 18 UTF-8 bytes, because é takes two bytes, so 5000 copies
        // give 85000 characters and 90000 bytes.
        var text = string.Concat(Enumerable.Repeat("<Order id=\"é42\"/>", 5000));
        var data = new DTASpyCompressor().CompressMessage(System.Text.Encoding.UTF8.GetBytes(text));
        var decompressor = new DTASpyDecompressor();

        Assert.Equal(text, decompressor.DecompressMessage(data));
        using var stream = (BizTalkMessagePartStream)decompressor.DecompressMessageStream(data);
        Assert.Equal(System.Text.Encoding.UTF8.GetByteCount(text), stream.UncompressedLength);
    }

    [Fact]
    public void EmptyMessageGivesEmptyTextAndNoStream()
    {
        Assert.Equal(string.Empty, new DTASpyDecompressor().DecompressMessage([]));
        Assert.Null(new DTASpyDecompressor().DecompressMessageStream([]));
        using var reader = new DTASpyDecompressor().DecompressMessageStreamReader([]);
        Assert.Equal(string.Empty, reader.ReadToEnd());
    }

    [Fact]
    public void JsonContextRoundTrips()
    {
        var context = new Dictionary<string, string> { ["urn:a#Id"] = "42", ["urn:b#Name"] = "Order" };
        var data = new DTASpyCompressor().CompressContext(context);

        Assert.Equal(context, new DTASpyDecompressor().DecompressContext(new SqlBinary(data), true));
    }

    [Fact]
    public void UncompressedContextKeysJoinNamespaceAndName()
    {
        using var buffer = new MemoryStream();
        using (var writer = new BinaryWriter(buffer, System.Text.Encoding.UTF8, leaveOpen: true))
        {
            // Layout read with false: an Int32 count, then for each entry a length-prefixed name
            // and namespace, then a TypeCode byte, then a value only where the type has one; Empty
            // reads back as an empty string.
            writer.Write(2);
            writer.Write("Id"); writer.Write("urn:a"); writer.Write((byte)TypeCode.Int32); writer.Write(5);
            writer.Write("Tag"); writer.Write("urn:b"); writer.Write((byte)TypeCode.Empty);
        }

        var context = new DTASpyDecompressor().DecompressContext(new SqlBinary(buffer.ToArray()), false);

        // Keys come out as namespace#name, so urn:a with Id gives urn:a#Id.
        Assert.Equal(new Dictionary<string, string> { ["urn:a#Id"] = "5", ["urn:b#Tag"] = "" }, context);
    }
}
