using Newtonsoft.Json;

using System;

namespace Gallerel.WebApiCore.JsonConverters
{
    /// <summary>
    /// JSON converter for MonitorEvent (FlowSearchResultEvent) entities.
    /// Serializes monitor event data with resource configuration details including agent, category, and application info.
    /// </summary>
    /// <remarks>
    /// This converter transforms MonitorEvent Log objects into JSON with Resource and MonitorAgent details.
    /// All configuration objects (resource, agent, category, application) are serialized inline rather than as references.
    /// </remarks>
    public class FlowSearchResultEventJsonConverter : JsonConverter
    {
        /// <summary>
        /// Serializes a MonitorEvent object to JSON format.
        /// Outputs event details followed by complete Resource, MonitorAgent, Category, and Application configuration objects.
        /// </summary>
        /// <param name="writer">JSON writer for output serialization</param>
        /// <param name="value">MonitorEvent object to serialize</param>
        /// <param name="serializer">JSON serializer instance for internal serialization tasks</param>
        /// <remarks>
        /// Serialized output includes: MonitorEventId, LogDateTime, StatusCode, ExpectedStatusCode,
        /// UsingExpectedState, ErrorCode, LogText, and complete Resource object with name, description,
        /// website, MonitorAgent details, Category, and Application. All configuration objects are
        /// inlined for self-contained API responses. Returns JSON null if Resource is missing.
        /// Output is valid JSON suitable for API consumption.
        /// </remarks>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast fails for anything other than MonitorEvent; CanConvert returning true means
            // the attribute placement alone decides which types reach here.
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
            // Resource, MonitorAgent, Category and Application each become JSON null when absent,
            // so the property names are always present and clients can rely on a fixed shape.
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
                // Only the Resource check guards the three nested objects below; each of them is
                // checked separately, so any mix of present and missing children is written
                // without throwing.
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

            // The property order and the set of fields written here match
            // FlowSearchResultGroupByJsonConverter and MonitorEventSimpleJsonConverter, so clients
            // that read one shape can read all three.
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
