/*
 * Reads a Microsoft cabinet (MSCF) as BizTalk stores it in CabinetDef: the header, the folders
 * and the file entries, then each folder's data blocks, stored or MSZIP. An MSZIP block may refer
 * back to the 32 KB before it, so each block is inflated behind a stored deflate block holding
 * that history. Anything else is refused as InvalidDataException.
 */
using System.IO.Compression;

namespace Gallerel.Libraries.Core.BizTalk.Articles.Subscriptions;

public sealed class LtrDataAssemblyCabinetReader : IBizTalkAssemblyCabinetReader
{
    /// <summary>
    /// Deflate's window is 32 KB, so at most the last 32768 bytes of a folder's output are replayed
    /// before each MSZIP block.
    /// </summary>
    private const int History = 32768;

    public IReadOnlyList<byte[]> ReadFiles(byte[]? cabinet)
    {
        // Null or empty input yields no files rather than an error.
        if (cabinet is null || cabinet.Length == 0)
        {
            return [];
        }

        try
        {
            var reader = new BinaryReader(new MemoryStream(cabinet));
            if (reader.ReadUInt32() != 0x4643534D) // "MSCF"
            {
                throw new InvalidDataException("Not a cabinet.");
            }

            // These are fixed header positions: the file-entry offset is at 16, and the folder
            // count, file count and flags follow from 26.
            reader.BaseStream.Position = 16;
            var filesOffset = reader.ReadUInt32();
            reader.BaseStream.Position = 26;
            var folderCount = reader.ReadUInt16();
            var fileCount = reader.ReadUInt16();
            var flags = reader.ReadUInt16();
            reader.ReadUInt32(); // set id, cabinet index
            int folderReserve = 0, dataReserve = 0;
            // Flag 4 (reserve present) adds a header reserve size plus per-folder and
            // per-data-block reserve sizes. The header reserve is skipped here; the other two are
            // skipped in each folder entry and in each data block.
            if ((flags & 4) != 0)
            {
                var headerReserve = reader.ReadUInt16();
                folderReserve = reader.ReadByte();
                dataReserve = reader.ReadByte();
                reader.BaseStream.Position += headerReserve;
            }

            // Flags 1 and 2 mark a previous and a next cabinet, each followed by two
            // null-terminated strings. For example, flags 3 skips four strings and flags 2 skips
            // two.
            for (var skip = ((flags & 1) != 0 ? 2 : 0) + ((flags & 2) != 0 ? 2 : 0); skip > 0; skip--)
            {
                ReadName(reader);
            }

            var folders = new List<byte[]>();
            for (var i = 0; i < folderCount; i++)
            {
                var dataOffset = reader.ReadUInt32();
                var blocks = reader.ReadUInt16();
                var compression = reader.ReadUInt16() & 0x000F;
                reader.BaseStream.Position += folderReserve;
                // ReadFolder moves the stream to the folder's data, so the position after this
                // folder entry is saved and restored before reading the next entry.
                var next = reader.BaseStream.Position;
                folders.Add(ReadFolder(reader, dataOffset, blocks, compression, dataReserve));
                reader.BaseStream.Position = next;
            }

            reader.BaseStream.Position = filesOffset;
            var files = new List<byte[]>();
            for (var i = 0; i < fileCount; i++)
            {
                // Each entry gives the file's size, its offset inside its folder's expanded data
                // and the folder index, and the bytes are sliced from the fully expanded folder. A
                // folder index past the list or a slice past the end throws an ArgumentException
                // subtype, which is reported as damage below.
                var size = (int)reader.ReadUInt32();
                var start = (int)reader.ReadUInt32();
                var folder = reader.ReadUInt16();
                reader.BaseStream.Position += 6; // date, time, attributes
                ReadName(reader);
                files.Add(folders[folder].AsSpan(start, size).ToArray());
            }

            return files;
        }
        catch (Exception ex) when (ex is EndOfStreamException or ArgumentException or IndexOutOfRangeException)
        {
            // Truncated input (EndOfStreamException) and out-of-range offsets are rethrown as
            // InvalidDataException with the original inside. Callers catch one exception type, the
            // same one that unsupported formats raise.
            throw new InvalidDataException("The cabinet is damaged.", ex);
        }
    }

    private static byte[] ReadFolder(BinaryReader reader, uint offset, int blocks, int compression, int dataReserve)
    {
        // Type 0 is stored and 1 is MSZIP. The other cabinet compression types are refused.
        if (compression > 1)
        {
            throw new InvalidDataException("Only stored and MSZIP cabinets are read.");
        }

        reader.BaseStream.Position = offset;
        var output = new MemoryStream();
        for (var i = 0; i < blocks; i++)
        {
            // The checksum is read past and never verified.
            reader.ReadUInt32(); // checksum
            var packed = reader.ReadUInt16();
            var unpacked = reader.ReadUInt16();
            // The per-block reserve from the header sits between the block's sizes and its data.
            reader.BaseStream.Position += dataReserve;
            var data = reader.ReadBytes(packed);
            if (compression == 0)
            {
                output.Write(data);
                continue;
            }

            if (data.Length < 2 || data[0] != 'C' || data[1] != 'K')
            {
                throw new InvalidDataException("An MSZIP block lacks its CK signature.");
            }

            // The inflater is primed with a stored deflate block: header byte 0, then LEN and its
            // complement NLEN, then the last bytes already written, then the block's own deflate
            // data. Back-references into earlier blocks then resolve. For example, after 40000
            // bytes of output, history is 32768 and bytes 7232 to 39999 are replayed, while the
            // first block gets a history of 0.
            var written = (int)output.Length;
            var history = Math.Min(History, written);
            var stream = new MemoryStream();
            stream.WriteByte(0); // stored block, not final
            stream.Write(BitConverter.GetBytes((ushort)history));
            stream.Write(BitConverter.GetBytes((ushort)~history));
            stream.Write(output.GetBuffer(), written - history, history);
            stream.Write(data, 2, data.Length - 2);
            stream.Position = 0;
            using var inflate = new DeflateStream(stream, CompressionMode.Decompress);
            var block = new byte[history + unpacked];
            // Inflating history + unpacked bytes and keeping only the tail drops the replayed
            // prefix. If the block inflates to fewer bytes than declared, ReadExactly throws
            // EndOfStreamException, which the caller reports as a damaged cabinet.
            inflate.ReadExactly(block);
            output.Write(block, history, unpacked);
        }

        return output.ToArray();
    }

    private static void ReadName(BinaryReader reader)
    {
        // A name is skipped byte by byte up to its terminating zero, and running off the end
        // throws EndOfStreamException.
        while (reader.ReadByte() != 0)
        {
        }
    }
}
