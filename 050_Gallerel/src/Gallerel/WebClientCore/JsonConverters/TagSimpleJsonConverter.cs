using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters
{
    /// <summary>
    /// Writes a tag as just its id and name.
    /// </summary>
    public class TagSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Throws for values that are not an ArticleTag; CanConvert does not filter types.
            var articleTag = (Libraries.Model.Config.ArticleTag)value;

            writer.WriteStartObject();

            writer.WritePropertyName("ArticleTagId"); writer.WriteValue(articleTag.ArticleTagId);
            writer.WritePropertyName("Name"); writer.WriteValue(articleTag.Name);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Reading is not supported.
        /// </summary>
        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            throw new NotImplementedException();
        }

        public override Boolean CanConvert(Type objectType)
        {
            return true;
        }
    }
}
