/*
 * Wraps a stream either to deflate written bytes into framed blocks or to inflate such blocks on
 * read. The mode fixed at construction decides which of Read and Write is meant to be used. Writes
 * collect in the in-memory block until it holds 64 KiB, then WriteBlock compresses it and emits
 * its header and data. Reads refill the block through ReadBlock whenever it runs dry.
 */
using System.Buffers.Binary;
using System.IO.Compression;
using Gallerel.DtaSpy.Utils;

namespace Gallerel.DtaSpy.IO.MessagePart;

/// <summary>
/// A tracked message part stored as a run of blocks, each an int32 uncompressed length, an int32
/// compressed length (both little-endian) and that many deflated bytes. Disposing an encoding
/// stream writes the last block; disposing either mode disposes the inner stream.
/// </summary>
public sealed class BizTalkMessagePartStream : Stream
{
    private const int BlockSize = 64 * 1024;

    private readonly Stream inner;
    private readonly StreamMode mode;
    /// <summary>
    /// Where the part begins in a seekable inner stream, so UncompressedLength scans from the first
    /// block header.
    /// </summary>
    private readonly long start;
    /// <summary>
    /// Holds the current uncompressed block: bytes waiting to be written, or inflated bytes not yet
    /// read.
    /// </summary>
    private MemoryStream block = new();
    private bool disposed;

    public BizTalkMessagePartStream(Stream inner, StreamMode mode)
    {
        this.inner = inner;
        this.mode = mode;
        start = inner.CanSeek ? inner.Position : 0;
    }

    /// <summary>
    /// Sum of the block headers in the inner stream (which must be seekable); reading position is kept.
    /// </summary>
    public long UncompressedLength
    {
        get
        {
            var position = inner.Position;
            inner.Position = start;
            var header = new byte[8];
            long total = 0;
            // A partial header of fewer than 8 bytes ends the scan the same as end of stream does.
            while (inner.ReadAtLeast(header, 8, throwOnEndOfStream: false) == 8)
            {
                total += BinaryPrimitives.ReadInt32LittleEndian(header);
                // Skips the compressed bytes to land on the next header; for example, headers
                // (65536, 20000) and (1000, 400) total 66536.
                inner.Seek(BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4)), SeekOrigin.Current);
            }
            inner.Position = position;
            return total;
        }
    }

    public override bool CanRead => mode == StreamMode.Decode;
    public override bool CanWrite => mode == StreamMode.Encode;
    public override bool CanSeek => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();

    public override int Read(byte[] buffer, int offset, int count)
    {
        int read;
        // When the current block is exhausted, the loop loads the next one and retries. It returns
        // 0 only at a clean end of the inner stream or when count is 0.
        while ((read = block.Read(buffer, offset, count)) == 0 && count > 0 && ReadBlock())
        {
        }
        return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
        while (count > 0)
        {
            // Fills the block only up to BlockSize. For example, with 60000 bytes buffered, a
            // 10000-byte write takes 5536 here, emits a full block, and the next pass buffers the
            // remaining 4464.
            var n = Math.Min(count, BlockSize - (int)block.Length);
            block.Write(buffer, offset, n);
            offset += n;
            count -= n;
            if (block.Length == BlockSize) WriteBlock();
        }
    }

    public override void Flush()
    {
        // A flush emits the partial block as it is, so every flush can end a block shorter than 64
        // KiB.
        if (mode == StreamMode.Encode) WriteBlock();
        inner.Flush();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !disposed)
        {
            disposed = true;
            // Emits the last partial block before the inner stream is disposed; the flag stops a
            // second disposal from writing it again.
            if (mode == StreamMode.Encode) WriteBlock();
            inner.Dispose();
        }
        base.Dispose(disposing);
    }

    private bool ReadBlock()
    {
        var header = new byte[8];
        var got = inner.ReadAtLeast(header, 8, throwOnEndOfStream: false);
        // Zero bytes means no more blocks, but 1 to 7 bytes means the header was cut short.
        if (got == 0) return false;
        if (got < 8) throw new EndOfStreamException("Truncated message part block header.");
        var data = new byte[BinaryPrimitives.ReadInt32LittleEndian(header)];
        var packed = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
        inner.ReadExactly(packed);
        using (var deflate = new DeflateStream(new MemoryStream(packed), CompressionMode.Decompress))
        {
            deflate.ReadExactly(data);
        }
        block = new MemoryStream(data);
        return true;
    }

    private void WriteBlock()
    {
        // An empty block writes nothing, so an encoding stream with no data written leaves the
        // inner stream without any block.
        if (block.Length == 0) return;
        var packed = new MemoryStream();
        using (var deflate = new DeflateStream(packed, CompressionLevel.Optimal, leaveOpen: true))
        {
            block.WriteTo(deflate);
        }
        var header = new byte[8];
        BinaryPrimitives.WriteInt32LittleEndian(header, (int)block.Length);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), (int)packed.Length);
        inner.Write(header);
        packed.WriteTo(inner);
        // Truncating the block lets the same MemoryStream collect the next block from position 0.
        block.SetLength(0);
    }
}
