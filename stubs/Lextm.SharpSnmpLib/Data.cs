// Stands in for Lextm.SharpSnmpLib's data types (OID, octet string, integers, variables) and their BER encoding.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Lextm.SharpSnmpLib
{
    /// <summary>The SNMP version as it stands on the wire: 0 for v1, 1 for v2c, 3 for v3.</summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    /// <summary>BER tags of the SNMP types and PDUs.</summary>
    public enum SnmpType
    {
        /// <summary>
        /// Only the tags this stub reads or writes have names here, while SharpSnmpLib's SnmpType
        /// also names the rest, such as Counter32, TimeTicks, IPAddress and GetRequestPdu.
        /// </summary>
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        Gauge32 = 0x42,
        EndOfMibView = 0x82,
        GetNextRequestPdu = 0xA1,
        ResponsePdu = 0xA2,
        TrapV1Pdu = 0xA4,
        InformRequestPdu = 0xA6,
        TrapV2Pdu = 0xA7,
        ReportPdu = 0xA8
    }

    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
    }

    public interface ISnmpPdu
    {
        SnmpType TypeCode { get; }
        IList<Variable> Variables { get; }
    }

    public interface ISnmpMessage
    {
        VersionCode Version { get; }
        ISnmpPdu Pdu();
    }

    public sealed class ObjectIdentifier : ISnmpData, IEquatable<ObjectIdentifier>
    {
        private readonly uint[] _ids;

        public ObjectIdentifier(string dotted)
        {
            _ids = dotted.Trim('.').Split('.').Select(uint.Parse).ToArray();
        }

        internal ObjectIdentifier(uint[] ids)
        {
            _ids = ids;
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        internal uint[] Ids => _ids;

        /// <summary>True when this OID lies under <paramref name="parent"/> (and is not the parent itself).</summary>
        internal bool IsBelow(ObjectIdentifier parent) =>
            _ids.Length > parent._ids.Length && parent._ids.SequenceEqual(_ids.Take(parent._ids.Length));

        public bool Equals(ObjectIdentifier other) => !(other is null) && _ids.SequenceEqual(other._ids);

        public override bool Equals(object obj) => Equals(obj as ObjectIdentifier);

        public override int GetHashCode() => _ids.Aggregate(17, (h, i) => h * 31 + (int)i);

        public override string ToString() => string.Join(".", _ids);

        public static bool operator ==(ObjectIdentifier left, ObjectIdentifier right) =>
            left is null ? right is null : left.Equals(right);

        public static bool operator !=(ObjectIdentifier left, ObjectIdentifier right) => !(left == right);
    }

    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] _raw;

        public OctetString(string text) : this(Encoding.UTF8.GetBytes(text ?? string.Empty))
        {
        }

        public OctetString(byte[] raw)
        {
            _raw = raw;
        }

        public SnmpType TypeCode => SnmpType.OctetString;

        public Encoding Encoding { get; set; } = Encoding.UTF8;

        public byte[] GetRaw() => _raw;

        public string ToString(Encoding encoding) => encoding.GetString(_raw);

        public override string ToString() => ToString(Encoding);

        internal bool SameAs(OctetString other) => other != null && _raw.SequenceEqual(other._raw);
    }

    public sealed class Integer32 : ISnmpData
    {
        private readonly int _value;

        public Integer32(int value)
        {
            _value = value;
        }

        public SnmpType TypeCode => SnmpType.Integer32;

        public int ToInt32() => _value;

        public override string ToString() => _value.ToString();
    }

    public sealed class Gauge32 : ISnmpData
    {
        private readonly uint _value;

        public Gauge32(uint value)
        {
            _value = value;
        }

        public SnmpType TypeCode => SnmpType.Gauge32;

        public uint ToUInt32() => _value;

        public override string ToString() => _value.ToString();
    }

    /// <summary>Any other type (null, counters, time ticks, addresses, exceptions): its tag and content bytes.</summary>
    internal sealed class OtherData : ISnmpData
    {
        public OtherData(int tag, byte[] content)
        {
            Tag = tag;
            Content = content;
        }

        public int Tag { get; }

        public byte[] Content { get; }

        /// <summary>
        /// The raw tag is cast as it stands, so a counter, time-ticks or address value gets an
        /// SnmpType that this enum does not name. SharpSnmpLib instead reads each of these, and a
        /// null too, into its own class, so type tests against those classes match nothing in this
        /// stub.
        /// </summary>
        public SnmpType TypeCode => (SnmpType)Tag;

        public override string ToString() => Tag == 0x05 ? "Null" : BitConverter.ToString(Content);
    }

    public sealed class Variable
    {
        public Variable(ObjectIdentifier id) : this(id, new OtherData((int)SnmpType.Null, new byte[0]))
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }

        public override string ToString() => $"Variable: Id: {Id}; Data: {Data}";
    }

    /// <summary>The PDU of a get, get-next, response, trap v2 or inform message.</summary>
    internal sealed class Pdu : ISnmpPdu
    {
        public SnmpType TypeCode { get; set; }
        public int RequestId { get; set; }
        public int ErrorStatus { get; set; }
        public int ErrorIndex { get; set; }
        public IList<Variable> Variables { get; set; }
    }

    /// <summary>BER (ASN.1 basic encoding rules) as SNMP uses them.</summary>
    internal static class Ber
    {
        public static byte[] Tlv(int tag, byte[] content)
        {
            var stream = new MemoryStream();
            stream.WriteByte((byte)tag);
            if (content.Length < 0x80)
            {
                stream.WriteByte((byte)content.Length);
            }
            else
            {
                var length = BitConverter.GetBytes(content.Length).Reverse().SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte)(0x80 | length.Length));
                stream.Write(length, 0, length.Length);
            }
            stream.Write(content, 0, content.Length);
            return stream.ToArray();
        }

        public static byte[] Sequence(int tag, params byte[][] parts) => Tlv(tag, parts.SelectMany(p => p).ToArray());

        public static byte[] Integer(long value)
        {
            var bytes = new List<byte>();
            do
            {
                bytes.Insert(0, (byte)value);
                value >>= 8;
            }
            while (!((value == 0 && bytes[0] < 0x80) || (value == -1 && bytes[0] >= 0x80)));
            return Tlv(0x02, bytes.ToArray());
        }

        public static byte[] Encode(ISnmpData data)
        {
            switch (data)
            {
                case Integer32 i: return Integer(i.ToInt32());
                case Gauge32 g: return Tlv(0x42, Integer(g.ToUInt32()).Skip(2).ToArray());
                case OctetString s: return Tlv(0x04, s.GetRaw());
                case ObjectIdentifier o: return Tlv(0x06, Oid(o.Ids));
                case OtherData d: return Tlv(d.Tag, d.Content);
                default: throw new NotSupportedException("Cannot encode " + data.GetType().Name);
            }
        }

        private static byte[] Oid(uint[] ids)
        {
            var bytes = new List<byte> { (byte)(ids[0] * 40 + (ids.Length > 1 ? ids[1] : 0)) };
            foreach (var id in ids.Skip(2))
            {
                var part = new List<byte> { (byte)(id & 0x7F) };
                for (var rest = id >> 7; rest > 0; rest >>= 7)
                    part.Insert(0, (byte)(0x80 | (rest & 0x7F)));
                bytes.AddRange(part);
            }
            return bytes.ToArray();
        }

        public static byte[] VarBinds(IEnumerable<Variable> variables) =>
            Sequence(0x30, variables.Select(v => Sequence(0x30, Encode(v.Id), Encode(v.Data))).ToArray());

        /// <summary>Reads one tag and length at <paramref name="pos"/>, leaving pos at the content.</summary>
        public static int Read(byte[] buffer, ref int pos, out int length)
        {
            int tag = buffer[pos++];
            length = buffer[pos++];
            if (length >= 0x80)
            {
                var count = length & 0x7F;
                length = 0;
                for (var i = 0; i < count; i++)
                    length = (length << 8) | buffer[pos++];
            }
            if (pos + length > buffer.Length)
                throw new InvalidDataException("Truncated SNMP message");
            return tag;
        }

        public static long ReadInteger(byte[] buffer, ref int pos, bool unsigned = false)
        {
            Read(buffer, ref pos, out var length);
            long value = !unsigned && length > 0 && buffer[pos] >= 0x80 ? -1 : 0;
            for (var i = 0; i < length; i++)
                value = (value << 8) | buffer[pos++];
            return value;
        }

        public static ISnmpData ReadData(byte[] buffer, ref int pos)
        {
            var start = pos;
            var tag = Read(buffer, ref pos, out var length);
            var content = new byte[length];
            Array.Copy(buffer, pos, content, 0, length);
            pos += length;
            switch (tag)
            {
                case 0x02:
                    pos = start;
                    return new Integer32((int)ReadInteger(buffer, ref pos));
                case 0x42:
                    pos = start;
                    return new Gauge32((uint)ReadInteger(buffer, ref pos, true));
                case 0x04:
                    return new OctetString(content);
                case 0x06:
                    var ids = new List<uint> { (uint)(content[0] / 40), (uint)(content[0] % 40) };
                    uint id = 0;
                    foreach (var b in content.Skip(1))
                    {
                        id = (id << 7) | (uint)(b & 0x7F);
                        if (b < 0x80)
                        {
                            ids.Add(id);
                            id = 0;
                        }
                    }
                    return new ObjectIdentifier(ids.ToArray());
                default:
                    return new OtherData(tag, content);
            }
        }

        public static List<Variable> ReadVarBinds(byte[] buffer, ref int pos)
        {
            Read(buffer, ref pos, out var length);
            var end = pos + length;
            var variables = new List<Variable>();
            while (pos < end)
            {
                Read(buffer, ref pos, out _);
                var id = (ObjectIdentifier)ReadData(buffer, ref pos);
                variables.Add(new Variable(id, ReadData(buffer, ref pos)));
            }
            return variables;
        }
    }
}
