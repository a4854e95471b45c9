/*
 * Supplies System.Text.Json source-generated metadata for WorkflowRuntimeLogProperties, plus the
 * cached type-info entry point for WorkflowRuntimeLog. The property initializer builds eleven
 * descriptors whose getters and setters map each CLR property to its JSON name; the library uses
 * these whenever it goes through metadata, which includes all reading. The serialize handler
 * writes the same eleven properties in the same order straight to a Utf8JsonWriter, hands nested
 * objects to sibling handlers, and sends nullable dates and the dictionary through type infos on
 * Default. The WorkflowRuntimeLog property builds its type info once and caches it read-only,
 * using a custom converter from the options when one is registered.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : JsonSerializerContext
	{
        /// <summary>
        /// Builds the per-property metadata for WorkflowRuntimeLogProperties against the given
        /// options. Each slot index matches the order the serialize handler below writes
        /// properties, so adding, removing or reordering a member means editing both methods and
        /// resizing the array.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] WorkflowRuntimeLogPropertiesPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size 11 must equal the number of info/property blocks below (indices 0 through
            // 10). A smaller array throws IndexOutOfRangeException on assignment, and a larger one
            // leaves null slots.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[11];

            // Every block has the same shape: a typed JsonPropertyInfoValues naming the declaring
            // type, static lambdas that cast the boxed object back to WorkflowRuntimeLogProperties
            // to get or set the value, and both the CLR name and the wire name. Converter and
            // IgnoreCondition are null, so both are taken from the options.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Schema,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Schema = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Schema",
                JsonPropertyName = "$schema"
            };
            // CreatePropertyInfo resolves the property's converter against these options. That is
            // why the initializer takes options as a parameter instead of building the array once
            // statically.
            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            properties[0] = property0;

            // A JSON null for startTime deserializes to null here; a non-nullable DateTime would
            // make the same input fail with a JsonException.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).StartTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).StartTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StartTime",
                JsonPropertyName = "startTime"
            };
            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime?>(options, info1);
            properties[1] = property1;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Status,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Status = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = "status"
            };
            var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info2);
            properties[2] = property2;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).ExecutionClusterType,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).ExecutionClusterType = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ExecutionClusterType",
                JsonPropertyName = "executionClusterType"
            };
            var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info3);
            properties[3] = property3;

            // Nested object properties such as Resource, Correlation and Api carry their own model
            // types. When reading, their metadata comes from the options; the serialize handler
            // writes them through the matching handler methods.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Resource,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Resource = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Resource",
                JsonPropertyName = "resource"
            };
            var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource>(options, info4);
            properties[4] = property4;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Correlation,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Correlation = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Correlation",
                JsonPropertyName = "correlation"
            };
            var property5 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation>(options, info5);
            properties[5] = property5;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Api,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Api = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Api",
                JsonPropertyName = "api"
            };
            var property6 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api>(options, info6);
            properties[6] = property6;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).EndTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).EndTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EndTime",
                JsonPropertyName = "endTime"
            };
            var property7 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime?>(options, info7);
            properties[7] = property7;

            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Code,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Code = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Code",
                JsonPropertyName = "code"
            };
            var property8 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info8);
            properties[8] = property8;

            // Error's type comes from the AzureApi DTO namespace, unlike the EventHub types used
            // by the other nested properties.
            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Error,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).Error = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Error",
                JsonPropertyName = "error"
            };
            var property9 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO>(options, info9);
            properties[9] = property9;

            // TrackedProperties is an open string-to-object map. On read, values typed as object
            // come back as JsonElement by default rather than as numbers, strings or typed models,
            // so consumers must inspect the element kind.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Object>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).TrackedProperties,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)obj).TrackedProperties = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TrackedProperties",
                JsonPropertyName = "trackedProperties"
            };
            var property10 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<global::System.String, global::System.Object>>(options, info10);
            properties[10] = property10;

            return properties;
        }
        /// <summary>
        /// Writes an instance directly, using precomputed property names instead of looking them up
        /// in metadata. Names and order must stay in step with the array above, because reading
        /// depends on that metadata while this method governs the written shape.
        /// </summary>
        private void WorkflowRuntimeLogPropertiesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties value)
        {
            // A null instance becomes the JSON literal null rather than an empty object, and
            // nothing else is written.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            // String properties use WriteString with a pre-encoded name and the value in one call.
            // Schema's name comes from the encoded-name constant rather than a PropName_ field.
            writer.WriteString(EncodedPropName_24736368656D61, value.Schema);
            // A nullable date has no single writer primitive here. The name is written first, then
            // JsonSerializer writes the value using the context's NullableDateTime type info,
            // which emits null or the date.
            writer.WritePropertyName(PropName_startTime);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.StartTime, Default.NullableDateTime);
            writer.WriteString(PropName_status, value.Status);
            writer.WriteString(PropName_executionClusterType, value.ExecutionClusterType);
            // Nested objects follow the same two-step pattern: the name is written first, then the
            // sibling handler writes the value at the writer's current position. Calling a handler
            // without a preceding property name inside an object makes a validating Utf8JsonWriter
            // throw InvalidOperationException.
            writer.WritePropertyName(PropName_resource);
            EventHubResourceSerializeHandler(writer, value.Resource);
            writer.WritePropertyName(PropName_correlation);
            CorrelationSerializeHandler(writer, value.Correlation);
            writer.WritePropertyName(PropName_api);
            ApiSerializeHandler(writer, value.Api);
            writer.WritePropertyName(PropName_endTime);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.EndTime, Default.NullableDateTime);
            writer.WriteString(PropName_code, value.Code);
            writer.WritePropertyName(PropName_error);
            SimpleErrorDTOSerializeHandler(writer, value.Error);
            writer.WritePropertyName(PropName_trackedProperties);
            // The dictionary goes through the context's DictionaryStringObject type info, which
            // writes each key as a property name and its value after it.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.TrackedProperties, Default.DictionaryStringObject);
            // Closes the object opened at the start. Every write in between is a complete
            // name/value pair, so the writer returns to the depth it had before this method.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Public entry point, used for example as JsonSerializer.Serialize(log,
        /// JsonContext.Default.WorkflowRuntimeLog). The ??= keeps the first result in
        /// _WorkflowRuntimeLog, so later reads return the same read-only instance. Two threads
        /// reading it first at the same moment can each build one, and the later assignment is the
        /// one kept.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog> WorkflowRuntimeLog
        {
            get => _WorkflowRuntimeLog ??= Create_WorkflowRuntimeLog(Options, makeReadOnly: true);
        }
        /// <summary>
        /// With makeReadOnly false, a caller can still adjust the returned info before freezing it;
        /// the property above always passes true.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog> Create_WorkflowRuntimeLog(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog> objectInfo = null!;
            // The converter lookup runs only when the options hold at least one converter. With
            // zero converters, Count is 0, the lookup is skipped and control goes to the else
            // branch. When a converter matches, it owns all reading and writing of the type, and
            // none of the property metadata or the serialize handler below is used.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog)) is { } customConverter) { objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>(options, customConverter); }
            else
            {
                // Object metadata for the normal case. Reading creates the instance with the
                // parameterless constructor and then assigns properties through setters; there is
                // no constructor-parameter binding.
                var objectInfo0 = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>
                {
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WorkflowRuntimeLogPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = WorkflowRuntimeLogSerializeHandler
                };

                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLog>(options, objectInfo0);
            }
            // Freezing the info makes later attempts to change its properties or converters throw
            // InvalidOperationException. That lets the cached instance be handed out from the
            // property above.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }
            return objectInfo;
        }
    }
}
