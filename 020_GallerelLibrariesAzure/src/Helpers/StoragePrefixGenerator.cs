/*
 * MurmurHash64 keeps two 32-bit lanes, mixes each 8-byte block into both, folds in a short tail
 * and then the length, and finalizes each lane with FMix.
 */
using System.Text;

namespace Gallerel.Libraries.Azure.Helpers;

/// <summary>
/// The table-name prefix the Logic Apps Standard runtime derives from a name: the 64-bit Murmur
/// hash of the lower-cased UTF-8 name, as hex, first 15 characters, lower case.
/// </summary>
public static class StoragePrefixGenerator
{
    private const uint C1 = 0x239B961B, C2 = 0xAB0E9789;

    public static string Generate(string name)
    {
        var hex = MurmurHash64(Encoding.UTF8.GetBytes(name.ToLowerInvariant())).ToString("X");
        // "X" drops leading zeros, so a hash whose top two hex digits are zero yields 14
        // characters, kept whole and not padded.
        return (hex.Length <= 15 ? hex : hex.Substring(0, 15)).ToLowerInvariant();
    }

    private static ulong MurmurHash64(byte[] data)
    {
        uint h1 = 0, h2 = 0;
        var i = 0;

        // Only whole 8-byte blocks run here: a 13-byte name gives one block and a 5-byte tail.
        for (; i + 7 < data.Length; i += 8)
        {
            h1 ^= Mix(BitConverter.ToUInt32(data, i), C1, 15, C2);
            h1 = Rotl(h1, 19) + h2;
            h1 = h1 * 5 + 0x561CCD1B;

            h2 ^= Mix(BitConverter.ToUInt32(data, i + 4), C2, 17, C1);
            h2 = Rotl(h2, 13) + h1;
            h2 = h2 * 5 + 0x0BCAA747;
        }

        var remaining = data.Length - i;
        if (remaining > 0)
        {
            // For that 5-byte tail, bytes 8 to 11 go to h1 and byte 12 to h2.
            h1 ^= Mix(Tail(data, i, Math.Min(remaining, 4)), C1, 15, C2);
            if (remaining > 4)
                h2 ^= Mix(Tail(data, i + 4, remaining - 4), C2, 17, C1);
        }

        h1 ^= (uint)data.Length;
        h2 ^= (uint)data.Length;
        h1 += h2;
        h2 += h1;
        h1 = FMix(h1);
        h2 = FMix(h2);
        h1 += h2;
        h2 += h1;

        // h2 forms the high 32 bits, h1 the low.
        return (ulong)h2 << 32 | h1;
    }

    private static uint Tail(byte[] data, int start, int count)
    {
        uint k = 0;
        // Packs bytes little-endian: bytes 01 02 give 0x0201.
        for (var j = count - 1; j >= 0; j--)
            k = k << 8 | data[start + j];
        return k;
    }

    private static uint Mix(uint k, uint a, int r, uint b) => Rotl(k * a, r) * b;

    private static uint Rotl(uint value, int count) => value << count | value >> (32 - count);

    private static uint FMix(uint h)
    {
        h ^= h >> 16;
        h *= 0x85EBCA6B;
        h ^= h >> 13;
        h *= 0xC2B2AE35;
        return h ^ h >> 16;
    }
}
