/*
 * Packs a string into Base64 text made of a 4-byte prefix holding its UTF-8 byte count, followed
 * by its GZip data, and unpacks that format back. The two methods must be used as a pair, since
 * the prefix is not part of standard GZip.
 */
using System.IO.Compression;
using System.Text;

namespace Gallerel.Plugin.Alarm.Webhook.Helpers
{
    internal static class StringCompressor
    {
        public static string CompressString(string text)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(text);

            var memoryStream = new MemoryStream();
            // leaveOpen is true so the memory stream survives disposal of the GZip stream, which
            // flushes the final compressed block before the bytes are read back.
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Compress, true))
            {
                gZipStream.Write(buffer, 0, buffer.Length);
            }

            // To get the full compressed string
            memoryStream.Position = 0;

            var compressedData = new byte[memoryStream.Length];
            _ = memoryStream.Read(compressedData, 0, compressedData.Length);

            var gZipBuffer = new byte[compressedData.Length + 4];
            Buffer.BlockCopy(compressedData, 0, gZipBuffer, 4, compressedData.Length);
            // The prefix is the UTF-8 byte count, not the character count: for "héllo" it is 6,
            // because é takes two bytes.
            Buffer.BlockCopy(BitConverter.GetBytes(buffer.Length), 0, gZipBuffer, 0, 4);
            return Convert.ToBase64String(gZipBuffer);
        }

        public static string DecompressString(string compressedText)
        {
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);
            using var memoryStream = new MemoryStream();
            int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
            memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

            var buffer = new byte[dataLength];

            // To get decompressed string
            memoryStream.Position = 0;
            using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
            {
                // The buffer is sized from the prefix; with throwOnEndOfStream false, a shorter
                // stream leaves trailing zero bytes instead of throwing.
                _ = gZipStream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false);
            }

            return Encoding.UTF8.GetString(buffer);
        }
    }
}
