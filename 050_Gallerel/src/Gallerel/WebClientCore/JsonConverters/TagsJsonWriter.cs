/*
 * Writes a Tags property whose value is JSON null for a null list, or else an array with each tag
 * written in turn by one shared TagSimpleJsonConverter.
 */
using Gallerel.Libraries.Model.Config;

using Newtonsoft.Json;

using System.Collections.Generic;

namespace Gallerel.WebClientCore.JsonConverters;

internal static class TagsJsonWriter
{
    internal static void Write(JsonWriter writer, IEnumerable<Tag> tags, JsonSerializer serializer)
    {
        writer.WritePropertyName("Tags");

        // An empty list still writes an empty array; only null writes null.
        if (tags == null)
        {
            writer.WriteNull();
            return;
        }

        var tagConverter = new TagSimpleJsonConverter();
        writer.WriteStartArray();

        foreach (var tag in tags)
        {
            tagConverter.WriteJson(writer, tag, serializer);
        }

        writer.WriteEndArray();
    }
}
