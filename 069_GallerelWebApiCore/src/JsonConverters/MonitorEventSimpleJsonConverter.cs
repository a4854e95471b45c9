using System;
using Newtonsoft.Json;

namespace Gallerel.WebApiCore.JsonConverters
{
    /// <summary>
    /// JSON converter for MonitorEvent entities with complete resource information.
    /// </summary>
    /// <remarks>
    /// This converter serializes monitor event data along with its associated resource metadata,
    /// including full configuration details for agents, categories, and applications.
    /// All configuration is serialized inline rather than as references.
    /// </remarks>
    internal class MonitorEventSimpleJsonConverter : JsonConverter
    {
        /// <summary>
        /// Serializes a MonitorEvent object to JSON format with complete resource details.
        /// </summary>
        /// <param name="writer">JsonWriter instance for output serialization</param>
        /// <param name="value">MonitorEvent object to serialize</param>
        /// <param name="serializer">JsonSerializer with MonitorEvent-specific formatting</param>
        /// <remarks>
        /// Serialized output includes monitor event properties, plus complete resource configuration
        /// with nested agent, category, and application details. All configuration objects are
        /// inlined for self-contained API responses.
        /// </remarks>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast fails for anything other than MonitorEvent; the class is internal, so it
            // can only be attached inside this assembly.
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
            // Absent Resource, MonitorAgent, Category or Application each become JSON null, so
            // every property name is always present in the output.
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

            // The fields and their order here match the two FlowSearchResult converters; changing
            // one without the others gives clients different shapes for the same event.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Deserializes JSON to MonitorEvent objects.
        /// </summary>
        /// <remarks>
        /// This converter is outbound-only (write-only); deserialization is not supported.
        /// </remarks>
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
