using System.IO;
using System.IO.Compression;

namespace Gallerel.Libraries.Utils
{
    public static class GZipCompressor
    {
        //
        // Summary:
        //     Compress the provided byte array with GZip
        //
        // Parameters:
        //   raw:
        //     Input byte array
        public static byte[] Compress(byte[] raw)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(memory, CompressionMode.Compress, true))
                {
                    gzip.Write(raw, 0, raw.Length);
                }
                return memory.ToArray();
            }
        }

        //
        // Summary:
        //     Decompress byte array with GZip
        //
        // Parameters:
        //   gzip:
        //     Input byte array
        public static byte[] Decompress(byte[] gzip)
        {
            // If input is not gzip - Return the original byte array
            if (!IsGZipHeader(gzip)) return gzip;

            // If it is GZip then decompress the byte arrray
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            {
                // Create result array of 4096
                const int size = 4096;
                byte[] buffer = new byte[size];

                // Create memory stream to store the array
                using (MemoryStream memory = new System.IO.MemoryStream())
                {
                    int count = 0;

                    do
                    {
                        // Write the buffer in memory if count is > 0
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    // Return memory stream
                    return memory.ToArray();
                }
            }
        }

        //
        // Summary:
        //     GZip header in 2 first bytes. Checking header to know if byte array is in GZip.
        //
        // Parameters:
        //   arr:
        //     Input Byte array
        public static bool IsGZipHeader(byte[] arr)
        {
            return arr.Length >= 2 &&
                arr[0] == 31 &&
                arr[1] == 139;
        }
    }
}
