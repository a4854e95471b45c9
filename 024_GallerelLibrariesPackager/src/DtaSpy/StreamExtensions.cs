#if NET48
// The Stream members of newer .NET that BizTalkMessagePartStream calls and .NET Framework 4.8 lacks (the net48 side of this library).
namespace Gallerel.DtaSpy.IO.MessagePart;

internal static class StreamExtensions
{
    public static int ReadAtLeast(this Stream stream, byte[] buffer, int minimumBytes, bool throwOnEndOfStream = true)
    {
        var total = 0;
        int read;
        while (total < minimumBytes && (read = stream.Read(buffer, total, buffer.Length - total)) > 0)
        {
            total += read;
        }
        if (total < minimumBytes && throwOnEndOfStream) throw new EndOfStreamException();
        return total;
    }

    public static void ReadExactly(this Stream stream, byte[] buffer) => stream.ReadAtLeast(buffer, buffer.Length);

    public static void Write(this Stream stream, byte[] buffer) => stream.Write(buffer, 0, buffer.Length);
}
#endif
