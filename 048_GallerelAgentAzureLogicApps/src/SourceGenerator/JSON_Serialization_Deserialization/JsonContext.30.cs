/*
 * Builds System.Text.Json metadata for WorkflowRunActionPropertiesDTO and for string-keyed
 * dictionaries of that DTO, inside the partial JsonContext. The public type-info getters create
 * their metadata once from the context Options and cache it in backing fields. The dictionary
 * metadata either defers to a custom converter found in the options or attaches a fast-path
 * handler. That handler writes each entry by calling
 * WorkflowRunActionPropertiesDTOSerializeHandler. The DTO handler writes nested objects through
 * sibling handlers and routes scalars and the tracked-properties dictionary through type infos on
 * JsonContext.Default.
 */
#pragma warning disable CS8669
#nullable disable annotations
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using System.Text.Json.Serialization.Metadata;

    public partial class JsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Describes the ten public, non-virtual properties of the DTO, each with a cast-based
        /// getter and setter. Every entry maps a PascalCase CLR name to a camelCase JSON name, so
        /// reading matches JSON keys such as "repetitionCount". The returned array keeps the info0
        /// to info9 order.
        /// </summary>
        private static JsonPropertyInfo[] WorkflowRunActionPropertiesDTOPropInit(JsonSerializerOptions options)
        {
            // RepetitionCount is nullable, so a JSON null reads back as null rather than 0.
            // NumberHandling and IgnoreCondition are left null, so the options-wide settings
            // decide quoting and omission on the metadata-driven path.
            var info0 = new JsonPropertyInfoValues<int?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).RepetitionCount,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).RepetitionCount = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RepetitionCount",
                JsonPropertyName = "repetitionCount"
            };
            // The getter and setter lambdas cast obj to the DTO, so they only work on
            // WorkflowRunActionPropertiesDTO instances. Any other object throws
            // InvalidCastException.
            JsonPropertyInfo property0 = JsonMetadataServices.CreatePropertyInfo<int?>(options, info0);

            // Values are typed as object, so on reading System.Text.Json stores each tracked value
            // as a JsonElement rather than a concrete CLR type.
            var info1 = new JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, object>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).TrackedProperties,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).TrackedProperties = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TrackedProperties",
                JsonPropertyName = "trackedProperties"
            };
            JsonPropertyInfo property1 = JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, object>>(options, info1);

            // InputsLink and OutputsLink share the ContentLinkDTO type, so both properties resolve
            // the same nested type metadata from the options.
            var info2 = new JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentLinkDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).InputsLink,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).InputsLink = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "InputsLink",
                JsonPropertyName = "inputsLink"
            };
            JsonPropertyInfo property2 = JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentLinkDTO>(options, info2);

            // Same shape as InputsLink, only the accessor and JSON name "outputsLink" differ; keep
            // the two in step when ContentLinkDTO changes.
            var info3 = new JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentLinkDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).OutputsLink,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).OutputsLink = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "OutputsLink",
                JsonPropertyName = "outputsLink"
            };
            JsonPropertyInfo property3 = JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ContentLinkDTO>(options, info3);

            // StartTime and EndTime are nullable DateTime values handled by the default converter,
            // which reads and writes ISO 8601 text.
            var info4 = new JsonPropertyInfoValues<global::System.DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).StartTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).StartTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StartTime",
                JsonPropertyName = "startTime"
            };
            JsonPropertyInfo property4 = JsonMetadataServices.CreatePropertyInfo<global::System.DateTime?>(options, info4);

            var info5 = new JsonPropertyInfoValues<global::System.DateTime?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).EndTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).EndTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EndTime",
                JsonPropertyName = "endTime"
            };
            JsonPropertyInfo property5 = JsonMetadataServices.CreatePropertyInfo<global::System.DateTime?>(options, info5);

            // Correlation is a nested object whose own metadata and handler are defined elsewhere
            // in the partial JsonContext.
            var info6 = new JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ActionCorrelationDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Correlation,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Correlation = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Correlation",
                JsonPropertyName = "correlation"
            };
            JsonPropertyInfo property6 = JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ActionCorrelationDTO>(options, info6);

            // Status and Code are plain strings with no converter, so any JSON string is accepted
            // as is and null stays null.
            var info7 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Status,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Status = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = "status"
            };
            JsonPropertyInfo property7 = JsonMetadataServices.CreatePropertyInfo<string>(options, info7);

            var info8 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Code,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Code = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Code",
                JsonPropertyName = "code"
            };
            JsonPropertyInfo property8 = JsonMetadataServices.CreatePropertyInfo<string>(options, info8);

            // Error holds a nested SimpleErrorDTO; a missing "error" key leaves the property at
            // whatever the DTO constructor set.
            var info9 = new JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Error,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO)obj).Error = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Error",
                JsonPropertyName = "error"
            };
            JsonPropertyInfo property9 = JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO>(options, info9);

            // The array position of each entry matches its infoN variable; adding a property means
            // adding both an infoN block and an array entry.
            return new JsonPropertyInfo[] { property0, property1, property2, property3, property4, property5, property6, property7, property8, property9, };
        }

        /// <summary>
        /// Fast path that writes every one of the ten properties in a fixed order and never checks
        /// ignore conditions. Null members therefore appear as explicit JSON nulls. For example, a
        /// DTO with only Status "Succeeded" set yields an object whose repetitionCount,
        /// trackedProperties, inputsLink and other members are null, with status "Succeeded".
        /// </summary>
        private void WorkflowRunActionPropertiesDTOSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO? value)
        {
            // A null DTO becomes a JSON null instead of an empty object. This also covers null
            // values passed in from the dictionary handler.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The PropName_ encoded names must spell the same JSON names as the PropInit metadata.
            // Otherwise the fast path and the metadata path would produce different keys.
            writer.WritePropertyName(PropName_repetitionCount);
            // Scalars and the dictionary go through type infos on JsonContext.Default, so they
            // follow Default's options rather than this instance's Options.
            JsonSerializer.Serialize(writer, value.RepetitionCount, JsonContext.Default.NullableInt32);

            writer.WritePropertyName(PropName_trackedProperties);
            // A null TrackedProperties is written as null by that type info. Non-null values are
            // written according to their runtime types under the object-typed values.
            JsonSerializer.Serialize(writer, value.TrackedProperties, JsonContext.Default.DictionaryStringObject);

            writer.WritePropertyName(PropName_inputsLink);
            // Nested objects are written inline by calling sibling handlers directly on this
            // instance. Each handler writes either an object or null after the property name.
            ContentLinkDTOSerializeHandler(writer, value.InputsLink);

            writer.WritePropertyName(PropName_outputsLink);
            ContentLinkDTOSerializeHandler(writer, value.OutputsLink);

            writer.WritePropertyName(PropName_startTime);
            // A null StartTime writes null; a set value is written by the nullable DateTime type
            // info from Default.
            JsonSerializer.Serialize(writer, value.StartTime, JsonContext.Default.NullableDateTime);

            writer.WritePropertyName(PropName_endTime);
            JsonSerializer.Serialize(writer, value.EndTime, JsonContext.Default.NullableDateTime);

            writer.WritePropertyName(PropName_correlation);
            // Correlation follows the same inline pattern as the content links, so its shape
            // depends on ActionCorrelationDTOSerializeHandler.
            ActionCorrelationDTOSerializeHandler(writer, value.Correlation);

            // WriteString emits the name and value in one call, and a null Status is written as
            // JSON null.
            writer.WriteString(PropName_status, value.Status);

            writer.WriteString(PropName_code, value.Code);

            writer.WritePropertyName(PropName_error);
            // Error is the last member written, so it always follows code in the output.
            SimpleErrorDTOSerializeHandler(writer, value.Error);

            // Closes the object opened above; every early exit before WriteStartObject writes null
            // instead, so the writer stays balanced.
            writer.WriteEndObject();
        }


        /// <summary>
    /// Defines the type-info property for <see cref="global::System.Collections.Generic.Dictionary{string, WorkflowRunActionPropertiesDTO}"/>
    /// </summary>
    public JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>> DictionaryStringWorkflowRunActionPropertiesDTO
        {
            // Lazily builds the type info on first read and caches it in the backing field.
            // Concurrent first reads may each build one; whichever assignment lands last is kept.
            // Passing makeReadOnly true freezes the cached instance against later mutation.
            get => _DictionaryStringWorkflowRunActionPropertiesDTO ?? (_DictionaryStringWorkflowRunActionPropertiesDTO = Create_DictionaryStringWorkflowRunActionPropertiesDTO(Options, makeReadOnly: true));
        }

        private JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>> Create_DictionaryStringWorkflowRunActionPropertiesDTO(JsonSerializerOptions options, bool makeReadOnly)
        {
            // Starts null so that exactly one of the branches below assigns it before use.
            JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>> jsonTypeInfo = null;
            // The custom-converter lookup runs only when the options carry converters. With none
            // registered, the method goes straight to the built-in dictionary metadata.
            if (options.Converters.Count > 0)
            {
                JsonConverter? customConverter;

                // When the lookup returns a converter for this exact dictionary type,
                // CreateValueInfo hands full control to it. No dictionary metadata or fast-path
                // handler is attached in that case.
                if ((customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>))) != null)
                {
                    jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>>(options, customConverter);
                }
                else
                {
                    var objectInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>>
                    {
                        // The default Dictionary constructor uses ordinal, case-sensitive key
                        // comparison, so "A" and "a" read into separate entries.
                        ObjectCreator = () => new global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>(),
                        NumberHandling = JsonNumberHandling.Strict,
                        SerializeHandler = DictionaryStringWorkflowRunActionPropertiesDTOSerializeHandler,
                    };

                    // The generic arguments give the collection, key and value types; keys are
                    // strings and values use the DTO metadata.
                    jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>, string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>(options, objectInfo);
                }
            }
            else
            {
                // Mirrors the no-custom-converter branch above; both must stay identical so
                // behaviour does not depend on whether other converters are registered.
                var objectInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>>
                {
                    ObjectCreator = () => new global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>(),
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = DictionaryStringWorkflowRunActionPropertiesDTOSerializeHandler,
                };

                jsonTypeInfo = JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>, string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>(options, objectInfo);
            }

            // The property getter always passes true, so the cached metadata cannot be changed
            // after creation. Later modification attempts throw InvalidOperationException.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Writes a string-keyed dictionary of DTOs as one JSON object whose keys are the
        /// dictionary keys.
        /// </summary>
        private void DictionaryStringWorkflowRunActionPropertiesDTOSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>? value)
        {
            // A null dictionary is written as JSON null rather than an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Entries come out in the Dictionary's own enumeration order; nothing sorts them. An
            // empty dictionary yields {}.
            foreach (global::System.Collections.Generic.KeyValuePair<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO> entry in value)
            {
                // Keys are written verbatim, with no dictionary key naming policy applied on this
                // path.
                writer.WritePropertyName(entry.Key);
                // Null entry values reach the DTO handler, which writes null for them.
                WorkflowRunActionPropertiesDTOSerializeHandler(writer, entry.Value);
            }

            writer.WriteEndObject();
        }

        /// <summary>
    /// Defines the type-info property for <see cref="global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO"/>
    /// </summary>
    public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO> WorkflowRunPropertiesDTO
        {
            // Uses the same lazy, cache-once pattern as the dictionary getter, building through
            // Create_WorkflowRunPropertiesDTO with the context Options and storing the frozen
            // result in _WorkflowRunPropertiesDTO.
            get => _WorkflowRunPropertiesDTO ?? (_WorkflowRunPropertiesDTO = Create_WorkflowRunPropertiesDTO(Options, makeReadOnly: true));
        }
    }
}
