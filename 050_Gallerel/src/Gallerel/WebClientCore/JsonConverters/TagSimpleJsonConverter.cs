/*
 * Writes a Tag to JSON as a minimal object holding only its id and name. The monitor view
 * converter calls it directly for each tag, and reading throws.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters
{
    public class TagSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // A log or monitor view's Tag (its callers); CanConvert does not filter types.
            var tag = (Libraries.Model.Config.Tag)value;

            // A value that is not a Tag fails the cast above before this object is opened.
            writer.WriteStartObject();

            writer.WritePropertyName("TagId"); writer.WriteValue(tag.TagId);
            writer.WritePropertyName("Name"); writer.WriteValue(tag.Name);

            writer.WriteEndObject();
        }

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            // Write-only: deserializing through this converter throws.
            throw new NotImplementedException();
        }

        public override Boolean CanConvert(Type objectType)
        {
            return true;
        }
    }
}
