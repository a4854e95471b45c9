/*
 * Windows-oriented string, path and stream helpers that share no state. LocalToUNCPath depends on
 * the WNetGetConnection import to turn a mapped drive letter into its network share; the other
 * methods stand alone and cover trailing slashes, overflow-checked unit conversion, raw UTF-16
 * bytes and string streams.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Gallerel.Libraries.Utils
{
    public static class BaseFunctions
    {
        /// <summary>
        /// Win32 call that writes the remote name mapped to a device such as "Z:" into remoteName
        /// and returns 0 on success; length holds the buffer size in characters.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetGetConnection", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern int WNetGetConnection(
            [MarshalAs(UnmanagedType.LPTStr)] string localName,
            [MarshalAs(UnmanagedType.LPTStr)] StringBuilder remoteName,
            ref int length);

        public static string AddEndingSlashIfNotExists(this string uri)
        {
            if (uri.EndsWith("/"))
            {
                return uri;
            }
            else
            {
                return uri + "/";
            }
        }
        public static double SecondsToMilliseconds(double seconds)
        {
            if (seconds > Double.MaxValue / 1000)
            {
                throw new ArgumentOutOfRangeException($"Can't convert Seconds to Milliseconds, too large number: {seconds}");
            }

            return seconds * 1000;
        }

        public static string LocalToUNCPath(string localPath)
        {
            const int ERROR_SUCCESS = 0x0;
            System.Text.StringBuilder sb = new StringBuilder(512);
            int size = sb.Capacity;
            // A bare "Z:" or a UNC path fails this test and is returned unchanged.
            if (localPath.Length > 2 && localPath[1] == ':')
            {
                char c = localPath[0];
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z'))
                {
                    if (WNetGetConnection(localPath.Substring(0, 2), sb, ref size) == ERROR_SUCCESS)
                    {
                        string p = System.IO.Path.GetFullPath(localPath);
                        string rootPart = System.IO.Path.GetPathRoot(localPath);
                        string partWithoutRoot = p.Substring(rootPart.Length);
                        // With Z: mapped to \\server\share, "Z:\docs\a.txt" becomes
                        // "\\server\share\docs\a.txt".
                        return System.IO.Path.Combine(sb.ToString().TrimEnd(), partWithoutRoot);
                    }
                }
            }
            return localPath;
        }

        public static int SecondsToMilliseconds(int seconds)
        {
            // 2147483 is the largest accepted value (2147483000 ms), and 2147484 throws.
            if (seconds > Int32.MaxValue / 1000)
            {
                throw new ArgumentOutOfRangeException($"Can't convert Seconds to Milliseconds, too large number: {seconds}");
            }

            return seconds * 1000;
        }

        public static byte[] GetBytes(string str)
        {
            // Copies raw UTF-16 code units with no encoding step, so "ab" yields 4 bytes.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        public static string GetString(byte[] bytes)
        {
            // Reverses GetBytes, turning each pair of bytes into one char.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        public static Stream GenerateStreamFromString(string s)
        {
            // Null or empty input returns null rather than an empty stream.
            if (!string.IsNullOrEmpty(s))
            {
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                writer.Write(s);
                writer.Flush();
                // Rewinds so readers start at the first byte. The writer is not disposed, because
                // disposing it would close the stream.
                stream.Position = 0;
                return stream;
            }
            else
            {
                return null;
            }
        }
    }
}
