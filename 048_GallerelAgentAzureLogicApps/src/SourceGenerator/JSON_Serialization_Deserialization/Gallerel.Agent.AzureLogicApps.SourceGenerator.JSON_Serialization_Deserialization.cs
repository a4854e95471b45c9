/*
 * Builds System.Text.Json metadata for a workflow record, its nested properties object and a list
 * of such records, and writes them as JSON without reflection. Each public property lazily calls a
 * Create_ method with the context's Options and caches the read-only result. A Create_ method
 * either wraps a custom converter found in the options, or assembles object or list metadata. That
 * metadata gets its member array from a PropInit method and its fast-path writer from a
 * SerializeHandler method. The SerializeHandler methods call one another in nesting order: the
 * list calls the record handler, and the record calls the handlers for its tags dictionary and its
 * properties object, which in turn calls the health handler.
 */
#nullable enable annotations
#nullable disable warnings

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Produces the metadata for the nested properties object. A converter registered in the
        /// options takes precedence over the built-in object contract. makeReadOnly decides whether
        /// the result can still be changed by the caller before use.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties> Create_StandardWorkflowProperties(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            // The null! only quiets the nullable check; both branches below assign the variable
            // before it is read.
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties> jsonTypeInfo = null!;
            global::System.Text.Json.Serialization.JsonConverter? customConverter;
            // Count > 0 skips the converter lookup entirely when no converters are registered.
            // When one matches this type, the whole object is handed to it, and neither the member
            // list nor the fast-path writer below is used.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties))) != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties>(options, customConverter);
            }
            else
            {
                // Object contract: members are supplied lazily by the PropInit method rather than
                // built here, numbers are handled strictly with no quoted numbers accepted, and
                // the SerializeHandler is offered to the serializer as a fast path for writing.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties>
                {
                    // With no parameterized constructor registered, reading JSON creates an empty
                    // instance and then assigns each member through its setter.
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => StandardWorkflowPropertiesPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = StandardWorkflowPropertiesSerializeHandler
                };

                // Binds the contract to the given options, so the result is tied to those options
                // and not shared across option sets.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties>(options, objectInfo);
            }

            // The public accessors pass true, so cached metadata can no longer be altered once it
            // is exposed. Passing false leaves it open for further configuration.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Lists the two JSON members of the properties object. The lambda in the Create_ method
        /// ignores its argument and calls this method with the captured options, so each member's
        /// converter is resolved against those same options.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] StandardWorkflowPropertiesPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of members filled in below, and each index
            // fixes that member's position in the contract.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // FlowState is read and written as the JSON member flowState. The static getter
                // and setter cast the boxed object to the declaring type, so they work only on
                // that type. The default IgnoreCondition means a null value is still written, not
                // skipped.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties)obj).FlowState,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties)obj).FlowState = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "FlowState",
                JsonPropertyName = "flowState"
            };

            // Converter is null, so the string converter for this member comes from the options
            // when the property info is created.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // Health is a nested object whose converter is resolved from the options in the same
            // way; its JSON member name is health.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties)obj).Health,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties)obj).Health = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Health",
                JsonPropertyName = "health"
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.Health>(options, info1);

            return properties;
        }
        /// <summary>
        /// Fast-path writer for the properties object. A null reference becomes JSON null.
        /// Otherwise the members are written in the same order as in the PropInit array, and the
        /// health object is delegated to its own handler.
        /// </summary>
        private void StandardWorkflowPropertiesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The start and end calls must bracket every member write; dropping either one leaves
            // the writer producing malformed JSON.
            writer.WriteStartObject();
            // A null FlowState is written as JSON null rather than left out, so the flowState
            // member always appears.
            writer.WriteString(PropName_flowState, value.FlowState);
            // The member name is written first because the nested handler writes only the value.
            writer.WritePropertyName(PropName_health);
            HealthSerializeHandler(writer, value.Health);
            writer.WriteEndObject();
        }

        /// <summary>
        /// First access builds the metadata with the context's Options and stores it in the backing
        /// field. Later accesses return that cached, read-only instance.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto> StandardWorkFlowDto
        {
            get => _StandardWorkFlowDto ?? (_StandardWorkFlowDto = Create_StandardWorkFlowDto(Options, makeReadOnly: true));
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto> Create_StandardWorkFlowDto(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto> jsonTypeInfo = null!;
            global::System.Text.Json.Serialization.JsonConverter? customConverter;
            // Same precedence as for the properties object: a runtime converter matching the
            // record type replaces the whole record contract.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto))) != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>(options, customConverter);
            }
            else
            {
                // Record contract: members come lazily from the seven-entry PropInit array,
                // numbers are strict, and the fast-path writer below is offered to the serializer.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>
                {
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => StandardWorkFlowDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = StandardWorkFlowDtoSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the seven JSON members of the workflow record in write order: id, name, type,
        /// location, tags, kind and properties.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] StandardWorkFlowDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // There are seven slots, one per info block below. Adding a member means raising this
            // length and filling the next index.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[7];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // Id maps to the JSON member id. The other string members below follow the same
                // pattern with their own lower-case names.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Id,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Id = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Name,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name"
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Type,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Type = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Type",
                JsonPropertyName = "type"
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Location,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Location = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Location",
                JsonPropertyName = "location"
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            // Tags is a string-to-string dictionary, so it appears as a JSON object keyed by the
            // dictionary keys, for example {"env":"test"} for one entry.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Tags,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Tags = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Tags",
                JsonPropertyName = "tags"
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, string>>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Kind,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).Kind = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Kind",
                JsonPropertyName = "kind"
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            // StandardWorkflowProperties is the only member whose JSON name is not its own name in
            // lower camel case. It is read from and written to the member properties, so a payload
            // such as {"properties":{"flowState":"Enabled"}} fills it.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).StandardWorkflowProperties,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto)obj).StandardWorkflowProperties = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "StandardWorkflowProperties",
                JsonPropertyName = "properties"
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkflowProperties>(options, info6);

            return properties;
        }
        /// <summary>
        /// Fast-path writer for one record. Member order matches the PropInit array. The tags
        /// dictionary and the nested properties object are each written by their own handler, after
        /// their member name.
        /// </summary>
        private void StandardWorkFlowDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Each string member is written even when null, giving for example "id":null.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_type, value.Type);
            writer.WriteString(PropName_location, value.Location);
            writer.WritePropertyName(PropName_tags);
            DictionaryStringStringSerializeHandler(writer, value.Tags);
            writer.WriteString(PropName_kind, value.Kind);
            writer.WritePropertyName(PropName_properties);
            // A null nested object comes out as "properties":null through that handler's own null
            // check.
            StandardWorkflowPropertiesSerializeHandler(writer, value.StandardWorkflowProperties);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Metadata for a list of records, cached in the same way as the single-record metadata.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>> ListStandardWorkFlowDto
        {
            get => _ListStandardWorkFlowDto ?? (_ListStandardWorkFlowDto = Create_ListStandardWorkFlowDto(Options, makeReadOnly: true));
        }
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>> Create_ListStandardWorkFlowDto(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>> jsonTypeInfo = null!;
            global::System.Text.Json.Serialization.JsonConverter? customConverter;
            // A converter registered for the list type itself takes precedence over the collection
            // contract below.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>))) != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>>(options, customConverter);
            }
            else
            {
                // Collection contract: reading JSON starts from an empty list and adds each
                // element, and the fast-path writer handles the whole array.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>> collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>>
                {
                    ObjectCreator = () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>(),
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ListStandardWorkFlowDtoSerializeHandler
                };

                // The element type is passed as the second type argument, so each element is
                // handled with the record metadata from the same options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto>(options, collectionInfo);
            }

            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }
        /// <summary>
        /// Writes a null list as JSON null and otherwise as a JSON array. An empty list gives [],
        /// and a list of two records gives [{...},{...}].
        /// </summary>
        private void ListStandardWorkFlowDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.StandardWorkFlowDto> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Indexing up to Count walks the elements in list order. A null element is written as
            // null by the record handler's own null check.
            for (int i = 0; i < value.Count; i++)
            {
                StandardWorkFlowDtoSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// <summary>
        /// Metadata for the response wrapper, created on first access and cached like the others.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiStandardWorkflowResponse> AzureApiStandardWorkflowResponse
        {
            get => _AzureApiStandardWorkflowResponse ?? (_AzureApiStandardWorkflowResponse = Create_AzureApiStandardWorkflowResponse(Options, makeReadOnly: true));
        }
    }
}
