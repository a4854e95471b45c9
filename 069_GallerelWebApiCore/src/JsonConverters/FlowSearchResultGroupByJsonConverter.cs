using Newtonsoft.Json;

using System;

namespace Gallerel.WebApiCore.JsonConverters
{
    /// <summary>
    /// JSON converter for MonitorEvent (FlowSearchResultGroupBy) entities.
    /// Serializes monitor event data with complete resource configuration including agent, category, and application details.
    /// </summary>
    /// <remarks>
    /// This converter serializes the same structure as FlowSearchResultEventJsonConverter.
    /// All configuration objects are serialized inline for self-contained API responses.
    /// </remarks>
    public class FlowSearchResultGroupByJsonConverter : JsonConverter
    {
        /// <summary>
        /// Serializes a MonitorEvent object to JSON format with complete resource and configuration details.
        /// </summary>
        /// <param name="writer">JSON writer for output serialization</param>
        /// <param name="value">MonitorEvent object to serialize</param>
        /// <param name="serializer">JSON serializer instance for internal serialization tasks</param>
        /// <remarks>
        /// Serialized output includes event properties (ID, times, status codes), plus complete Resource with nested
        /// MonitorAgent, Category, and Application objects. All configuration details are inlined for complete data.
        /// Returns JSON null for Resource if it's not available.
        /// Output is valid JSON suitable for API consumption.
        /// </remarks>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast fails for anything other than MonitorEvent; CanConvert returning true means
            // only the attribute placement decides which types reach here.
            var item = (Libraries.Model.Log.MonitorEvent)value;

            writer.WriteStartObject();

            // Write basic event properties
            writer.WritePropertyName("MonitorEventId");
            writer.WriteValue(item.MonitorEventId);

            writer.WritePropertyName("LogDateTime");
            writer.WriteValue(item.LogDateTime);

            writer.WritePropertyName("StatusCode");
            writer.WriteValue(item.StatusCode);

            writer.WritePropertyName("ExpectedStatusCode");
            writer.WriteValue(item.ExpectedStatusCode);

            writer.WritePropertyName("UsingExpectedState");
            writer.WriteValue(item.UsingExpectedState);

            writer.WritePropertyName("ErrorCode");
            writer.WriteValue(item.ErrorCode);

            writer.WritePropertyName("LogText");
            writer.WriteValue(item.LogText);

            // Write Resource with full configuration details
            writer.WritePropertyName("Resource");
            // A missing Resource is written as null and the nested agent, category and application
            // are skipped entirely rather than written as separate nulls.
            if (item.Resource != null)
            {
                writer.WriteStartObject();

                writer.WritePropertyName("ResourceId");   
                writer.WriteValue(item.Resource.ResourceId);

                writer.WritePropertyName("Name");
                writer.WriteValue(item.Resource.Name);

                writer.WritePropertyName("Description");
                writer.WriteValue(item.Resource.Description);

                writer.WritePropertyName("WebSite");
                writer.WriteValue(item.Resource.WebSite);

                // Write MonitorAgent with full configuration details
                writer.WritePropertyName("MonitorAgent");
                // Each nested object is null-checked on its own, so a Resource with only some
                // children present still serializes without throwing.
                if (item.Resource.MonitorAgent != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("MonitorAgentId");
                    writer.WriteValue(item.Resource.MonitorAgent.MonitorAgentId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(item.Resource.MonitorAgent.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(item.Resource.MonitorAgent.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(item.Resource.MonitorAgent.WebSite);

                    writer.WritePropertyName("Server");
                    writer.WriteValue(item.Resource.MonitorAgent.Server);

                    writer.WritePropertyName("Environment");
                    writer.WriteValue(item.Resource.MonitorAgent.Environment);

                    writer.WritePropertyName("Version");
                    writer.WriteValue(item.Resource.MonitorAgent.Version);

                    writer.WritePropertyName("AgentType");
                    writer.WriteValue(item.Resource.MonitorAgent.AgentType);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                // Write Category with full configuration details
                writer.WritePropertyName("Category");
                if (item.Resource.Category != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("CategoryId");
                    writer.WriteValue(item.Resource.Category.CategoryId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(item.Resource.Category.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(item.Resource.Category.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(item.Resource.Category.WebSite);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                // Write Application with full configuration details
                writer.WritePropertyName("Application");
                if (item.Resource.Application != null)
                {
                    writer.WriteStartObject();

                    writer.WritePropertyName("ApplicationId");
                    writer.WriteValue(item.Resource.Application.ApplicationId);

                    writer.WritePropertyName("Name");
                    writer.WriteValue(item.Resource.Application.Name);

                    writer.WritePropertyName("Description");
                    writer.WriteValue(item.Resource.Application.Description);

                    writer.WritePropertyName("WebSite");
                    writer.WriteValue(item.Resource.Application.WebSite);

                    writer.WriteEndObject();
                }
                else
                {
                    writer.WriteNull();
                }

                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }

            // The output shape must stay the same as FlowSearchResultEventJsonConverter and
            // MonitorEventSimpleJsonConverter, or clients that share a parser will see different
            // fields.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserialization not supported (output-only converter).
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) => throw new NotSupportedException();

        /// <summary>
        /// Determines whether this <see cref="JsonConverter"/> can convert a given System.Type to and from JSON.
        /// </summary>
        /// <param name="objectType">Type of the object being tested</param>
        /// <returns>Always returns true to allow serialization of any type</returns>
        /// <remarks>
        /// This converter should only be applied to types decorated with the [JsonConverter] attribute.
        /// </remarks>
        public override bool CanConvert(Type objectType) => true;
    }
}
