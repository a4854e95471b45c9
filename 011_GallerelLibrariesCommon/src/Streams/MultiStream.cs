namespace Gallerel.Libraries.Common.Streams;

using System.IO;

/// <summary>
/// Reads data parts 0, 1, 2… in turn as one stream, until ReadDataPart gives null.
/// </summary>
public abstract class MultiStream : Stream
{
    private StreamReader current;
    private int nextPart;
    private bool ended;
    private long position;

    public abstract StreamReader ReadDataPart(int dataPartIndex);

    public override int Read(byte[] buffer, int offset, int count)
    {
        while (!ended)
        {
            if (current == null)
            {
                current = ReadDataPart(nextPart++);
                if (current == null) { ended = true; break; }
                if (current.BaseStream.CanSeek) current.BaseStream.Position = 0;
            }

            int read = current.BaseStream.Read(buffer, offset, count);
            if (read > 0) { position += read; return read; }
            current.Dispose();
            current = null;
        }

        return 0;
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => throw new NotSupportedException();
    public override long Position { get => position; set => throw new NotSupportedException(); }
    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
}
