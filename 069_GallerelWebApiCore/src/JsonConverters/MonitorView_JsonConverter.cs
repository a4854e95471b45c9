using System;

using Newtonsoft.Json;

using Gallerel.WebAPICore.Models.JsonConverterOutput;

namespace Gallerel.WebApiCore.JsonConverters
{
    /// <summary>
    /// JSON converter for MonitorView entities with simplified configuration output.
    /// </summary>
    /// <remarks>
    /// This converter outputs MonitorView data in a simplified format with id, name and description.
    /// </remarks>
    public class MonitorView_JsonConverter : JsonConverter
    {
        /// <summary>
        /// Serializes a MonitorView object to JSON format with simplified output.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The value must be the Api_MonitorView wrapper; the cast throws for a bare
            // MonitorView, and a null MonitorView inside it throws on the first property read.
            var api = (Api_MonitorView)value;
            var monitorView = api.MonitorView;

            // Only the id, name and description are written; every other MonitorView property is
            // left out of this summary.
            writer.WriteStartObject();

            writer.WritePropertyName("MonitorViewId");
            writer.WriteValue(monitorView.MonitorViewId);

            writer.WritePropertyName("Name");
            writer.WriteValue(monitorView.Name);

            writer.WritePropertyName("Description");
            writer.WriteValue(monitorView.Description);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserialization not supported (output-only converter).
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

        /// <summary>
        /// Determines whether this <see cref="JsonConverter"/> can convert a given System.Type to and from JSON.
        /// </summary>
        public override bool CanConvert(Type objectType) => true;
    }
}
