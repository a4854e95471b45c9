/*
 * Stream helpers that copy, gzip-compress, decompress, and AES-encrypt or decrypt data into new
 * memory streams. Compress and Decompress send bytes through CopyTo, while Encrypt and Decrypt use
 * the framework copy on a reading CryptoStream. Each returns a memory stream rewound to position
 * 0.
 */
namespace Gallerel.Libraries.Common.Generic;

using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// This class don't have member variables. 
/// </summary>
[Serializable]
public static class Streams
{
    /// <summary>
    /// Null or empty input gives null rather than an empty stream.
    /// </summary>
    public static MemoryStream GenerateStreamFromString(this string str) => Strings.GenerateStreamFromString(str);

    /// <summary>
    /// A seekable source is rewound first, so the whole stream is copied whatever its position;
    /// afterwards the source and a seekable destination are rewound again. Non-seekable streams
    /// such as GZipStream are used from where they are.
    /// </summary>
    public static void CopyTo(Stream source, Stream destination)
    {
        byte[] buffer = new byte[4096]; // Fixed size buffer    

        if (source.CanSeek && source.Position != 0)
            source.Position = 0;

        int bytesRead;
        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) != 0)
        {
            destination.Write(buffer, 0, bytesRead);
        }

        if (source.CanSeek && source.Position != 0)
            source.Position = 0;

        if (destination.CanSeek && destination.Position != 0)
            destination.Position = 0;
    }

    public static MemoryStream Compress(Stream uncompressedStream)
    {
        var compressedStream = new MemoryStream();

        // leaveOpen is true, so disposing the gzip stream flushes the remaining compressed data
        // but leaves compressedStream open for the caller.
        using (var gZipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
        {
            CopyTo(uncompressedStream, gZipStream);
        }

        compressedStream.Position = 0;

        return compressedStream;
    }

    public static MemoryStream Decompress(Stream compressedStream)
    {
        var uncompressedStream = new MemoryStream();

        // Without leaveOpen, disposing this GZipStream also closes the caller's compressed stream.
        using (GZipStream deflateStream = new GZipStream(compressedStream, CompressionMode.Decompress))
        {
            CopyTo(deflateStream, uncompressedStream);
        }

        uncompressedStream.Position = 0;

        return uncompressedStream;
    }

    public static MemoryStream Encrypt(Stream unencryptedStream, string encryptionKey)
    {
        var encryptedStream = new MemoryStream();
        // The ASCII bytes of the key string become the AES key, so it must be 16, 24 or 32
        // characters or creating the transform throws.
        var b = Encoding.ASCII.GetBytes(encryptionKey);
        var iv = GetIVBytes(b);

        using (var aesCrypto = new AesCryptoServiceProvider())
        {
            // The CryptoStream reads from the source's current position, which is not rewound
            // here.
            using (var cryptoStream = new CryptoStream(unencryptedStream,
                                                       aesCrypto.CreateEncryptor(b, iv),
                                                       CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(encryptedStream);
                encryptedStream.Position = 0;
            }
        }

        return encryptedStream;
    }

    public static MemoryStream Decrypt(Stream encryptedStream, string encryptionKey)
    {
        var unencryptedStream = new MemoryStream();
        var b = Encoding.ASCII.GetBytes(encryptionKey);
        var iv = GetIVBytes(b);

        using (var aesCrypto = new AesCryptoServiceProvider())
        {
            using (var cryptoStream = new CryptoStream(encryptedStream,
                                                       aesCrypto.CreateDecryptor(b, iv),
                                                       CryptoStreamMode.Read))
            {
                cryptoStream.CopyTo(unencryptedStream);
                unencryptedStream.Position = 0;
            }
        }

        return unencryptedStream;
    }

    /// <summary>
    /// Takes every second key byte and wraps around: a 16-byte key gives indices 0, 2, …, 14 twice,
    /// while a 32-byte key gives 0 to 30 without wrapping.
    /// </summary>
    private static byte[] GetIVBytes(byte[] bytes)
    {
        var newbytes = new byte[16];

        for (var i = 0; i < 16; i++)
        {
            newbytes[i] = bytes[(i * 2) % bytes.Length];
        }

        return newbytes;
    }
}
