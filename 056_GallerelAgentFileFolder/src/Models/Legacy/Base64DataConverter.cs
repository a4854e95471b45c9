using Newtonsoft.Json;

namespace Gallerel.Agent.FileFolder.Models.Legacy;

/// <summary>
/// Writes a byte array as one Base64 string and reads it back.
/// </summary>
public class Base64DataConverter : JsonConverter<byte[]>
{
    public override void WriteJson(JsonWriter writer, byte[]? value, JsonSerializer serializer)
        => writer.WriteValue(value is null ? null : Convert.ToBase64String(value));

    public override byte[]? ReadJson(JsonReader reader, Type objectType, byte[]? existingValue, bool hasExistingValue, JsonSerializer serializer)
        => reader.Value is string s ? Convert.FromBase64String(s) : null;
}
