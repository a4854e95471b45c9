namespace Gallerel.DtaSpy.IO.Context;

/// <summary>
/// One context property: its name, namespace and value.
/// </summary>
public sealed record BizTalkContextProperty(string Name, string Namespace, object Value);

/// <summary>
/// Reads an uncompressed context blob: an int32 property count, then per property its name and
/// namespace (length-prefixed strings), a TypeCode byte and the value in that type.
/// </summary>
public sealed class BizTalkContextReader : IDisposable
{
    private readonly BinaryReader reader;

    public BizTalkContextReader(Stream stream)
    {
        reader = new BinaryReader(stream);
    }

    public IEnumerable<BizTalkContextProperty> ReadContext()
    {
        var count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
        {
            var name = reader.ReadString();
            var ns = reader.ReadString();
            object value = (TypeCode)reader.ReadByte() switch
            {
                TypeCode.Empty => null,
                TypeCode.Boolean => reader.ReadBoolean(),
                TypeCode.Int32 => reader.ReadInt32(),
                TypeCode.Int64 => reader.ReadInt64(),
                TypeCode.Double => reader.ReadDouble(),
                TypeCode.DateTime => DateTime.FromBinary(reader.ReadInt64()),
                TypeCode.String => reader.ReadString(),
                var type => throw new InvalidDataException($"Unknown context value type {type}.")
            };
            yield return new BizTalkContextProperty(name, ns, value);
        }
    }

    public void Dispose() => reader.Dispose();
}
