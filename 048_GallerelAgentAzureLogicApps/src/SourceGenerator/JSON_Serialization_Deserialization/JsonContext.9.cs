/*
 * Builds System.Text.Json metadata and fast-path writers for a resource group object, for a list
 * of them and for a resource group response, all inside one serializer context. Each Create_
 * method follows the same path. It first checks whether a runtime converter in the options claims
 * the type; if one does, that converter handles the type alone. If none does, it supplies a
 * constructor, lazily built property metadata, strict number handling and a hand-written serialize
 * handler. Public properties cache each finished JsonTypeInfo in a backing field. The list writer
 * calls the element writer, and the element writer delegates its nested dictionary and properties
 * values to handlers of the same context.
 */
#nullable disable

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO> Create_ResourceGroupDTO(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            // Starts as null and is assigned on exactly one of the two branches below; the
            // null-forgiving operator only keeps the flow analysis quiet until then.
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO> objectInfo = null!;
            global::System.Text.Json.Serialization.JsonConverter? customConverter;

            // The Count check comes first so that, with no converters registered, the lookup is
            // skipped; a converter found for ResourceGroupDTO replaces all of the metadata built
            // in the else branch.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO))) != null)
            {
                // Wraps the custom converter as an opaque value, so no property metadata,
                // constructor or SerializeHandler exists for the type on this path.
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>(options, customConverter);
            }
            else
            {
                // Deserialization creates instances through the parameterless constructor and then
                // fills them through the property setters. The property array is built only when
                // the serializer asks for it, and Strict handling means numbers must be JSON
                // numbers, not quoted strings. SerializeHandler lets writing skip the per-property
                // metadata walk.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO> objectInfoValues = new()
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ResourceGroupDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ResourceGroupDTOSerializeHandler
                };

                // Combines the options with the values above. The options passed in are the ones
                // captured by the PropertyMetadataInitializer lambda, so both use the same
                // settings.
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>(options, objectInfoValues);
            }

            // Callers that cache the result pass true so it can no longer be changed. Passing
            // false leaves it open for resolver customisation before first use.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            // The result is either the converter-backed value info or the object info, and never
            // null once one branch has run.
            return objectInfo;
        }

        /// <summary>
        /// Returns one JsonPropertyInfo per ResourceGroupDTO member, ten in all. Each one pairs a
        /// CLR property name with its camelCase JSON name and with static getter and setter
        /// lambdas, so reading and writing need no reflection. Every entry leaves Converter null,
        /// so its converter comes from the options. Every entry leaves IgnoreCondition at default,
        /// so none is skipped on null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ResourceGroupDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The size must equal the number of infoN blocks below. Each block writes into its own
            // fixed index, from 0 through 9, and a mismatch would throw or leave a null slot.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[10];

            // Id maps to JSON "id". The getter and setter cast the untyped object to
            // ResourceGroupDTO, so they are valid only on instances of that type.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info0 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Id,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Id = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };

            // The string type argument must match the JsonPropertyInfoValues type above, or the
            // property's converter is resolved for the wrong type.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // Name maps to JSON "name" and uses the same string pattern as Id.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info1 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Name,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Name = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Name",
                JsonPropertyName = "name"
            };

            // Stores the Name metadata in slot 1.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // Type maps to JSON "type".
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info2 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Type,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Type = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Type",
                JsonPropertyName = "type"
            };

            // Stores the Type metadata in slot 2.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // Location maps to JSON "location".
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info3 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Location,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Location = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Location",
                JsonPropertyName = "location"
            };

            // Stores the Location metadata in slot 3.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            // Tags is a Dictionary<string, string> mapped to JSON "tags", so on read it expects a
            // JSON object whose values are all strings.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, string>> info4 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Tags,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Tags = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Tags",
                JsonPropertyName = "tags"
            };

            // The generic argument here is the dictionary type, so its converter is resolved from
            // the options separately from the string properties.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, string>>(options, info4);

            // Kind maps to JSON "kind".
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info5 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Kind,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).Kind = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "Kind",
                JsonPropertyName = "kind"
            };

            // Stores the Kind metadata in slot 5.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            // ManagedBy maps to JSON "managedBy". The JSON name keeps the inner capital, so it is
            // not simply the lower-cased CLR name.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string> info6 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).ManagedBy,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).ManagedBy = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ManagedBy",
                JsonPropertyName = "managedBy"
            };

            // Stores the ManagedBy metadata in slot 6.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

            // ChangedTime is a non-nullable DateTime, so a JSON null for "changedTime" cannot be
            // stored and reading fails instead of producing a default value.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime> info7 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).ChangedTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).ChangedTime = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ChangedTime",
                JsonPropertyName = "changedTime"
            };

            // Stores the ChangedTime metadata in slot 7.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime>(options, info7);

            // CreatedTime follows the same non-nullable DateTime rule as ChangedTime, under JSON
            // "createdTime".
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime> info8 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).CreatedTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).CreatedTime = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "CreatedTime",
                JsonPropertyName = "createdTime"
            };

            // Stores the CreatedTime metadata in slot 8.
            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime>(options, info8);

            // The CLR name ResourceGroupProperties deliberately differs from its JSON name
            // "properties". Anyone matching payloads by CLR name must use this mapping.
            global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO> info9 = new()
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).ResourceGroupProperties,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO)obj).ResourceGroupProperties = value,
                IgnoreCondition = default,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default,
                PropertyName = "ResourceGroupProperties",
                JsonPropertyName = "properties"
            };

            // The nested ResourceGroupPropertiesDTO gets its own metadata through the options
            // instead of being described here.
            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO>(options, info9);

            // The array order sets the order of properties when the serializer writes through
            // metadata, not through the handler below.
            return properties;
        }

        /// <summary>
        /// Writes a ResourceGroupDTO straight to the writer, in the same ten-property order and
        /// with the same JSON names as the metadata array. Every property is written even when it
        /// is null, so the output always has all ten keys.
        /// </summary>
        private void ResourceGroupDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO? value)
        {
            // A null object becomes a JSON null. Without this guard, the property reads below
            // would throw a NullReferenceException.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();


            // Utf8JsonWriter.WriteString writes a JSON null for a null string, so a missing Id
            // comes out as "id": null and is not left out.
            writer.WriteString(PropName_id, value.Id);

            writer.WriteString(PropName_name, value.Name);

            writer.WriteString(PropName_type, value.Type);

            writer.WriteString(PropName_location, value.Location);

            // Writing the name first and then handing the value to a separate handler is required:
            // that handler only writes a value, so without the name the writer would throw on an
            // invalid JSON structure.
            writer.WritePropertyName(PropName_tags);
            // The dictionary is written by a separate handler of this context, and its null
            // handling lives there.
            DictionaryStringStringSerializeHandler(writer, value.Tags);
            writer.WriteString(PropName_kind, value.Kind);

            writer.WriteString(PropName_managedBy, value.ManagedBy);

            // DateTime values come out as ISO 8601 strings, for example "2024-01-01T00:00:00" for
            // an unspecified-kind value at midnight.
            writer.WriteString(PropName_changedTime, value.ChangedTime);

            writer.WriteString(PropName_createdTime, value.CreatedTime);

            // Same name-then-value pattern as tags, under JSON "properties", to match the metadata
            // mapping of ResourceGroupProperties.
            writer.WritePropertyName(PropName_properties);
            ResourceGroupPropertiesDTOSerializeHandler(writer, value.ResourceGroupProperties);

            // Closes the object opened above; every path that opens it reaches this line unless
            // one of the nested handlers throws.
            writer.WriteEndObject();
        }
        /// <summary>
        /// Public accessor for List&lt;ResourceGroupDTO&gt; metadata. It is built once from the
        /// context's Options and made read-only before it is cached.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>> ListResourceGroupDTO
        {
            // The ??= assignment caches the first result in _ListResourceGroupDTO, so later reads
            // reuse the same instance and do not rebuild it.
            get => _ListResourceGroupDTO ??= Create_ListResourceGroupDTO(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Builds list metadata by the same two-way choice as the object case: a runtime converter
        /// for the exact list type wins, otherwise list metadata is built with its own fast-path
        /// writer.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>> Create_ListResourceGroupDTO(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>> collectionInfo = null!;
            global::System.Text.Json.Serialization.JsonConverter? customConverter;
            // The lookup is for List<ResourceGroupDTO> itself. A converter registered only for
            // ResourceGroupDTO does not trigger this branch, though it can still affect how the
            // elements are handled.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>))) != null)
            {
                collectionInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>>(options, customConverter);
            }
            else
            {
                // Reading creates an empty List and adds one element per JSON array item; writing
                // goes through ListResourceGroupDTOSerializeHandler.
                global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>> collectionInfoValues = new()
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>(),
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = ListResourceGroupDTOSerializeHandler
                };

                // The second type argument names the element type, so element metadata is resolved
                // separately through the options.
                collectionInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>(options, collectionInfoValues);
            }

            // The same read-only rule as for single objects applies, and the public accessor
            // always passes true.
            if (makeReadOnly)
            {
                collectionInfo.MakeReadOnly();
            }
            return collectionInfo;
        }

        /// <summary>
        /// Writes the list as a JSON array by sending each element through the single-object
        /// handler. For example, two items give [{...},{...}], an empty list gives [], and a null
        /// list gives null.
        /// </summary>
        private void ListResourceGroupDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>? value)
        {
            // A null list becomes a JSON null, not an empty array, so callers can tell the two
            // apart.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            // Indexed access over Count walks the list in stored order.
            for (int i = 0; i < value.Count; i++)
            {
                // Null elements are allowed, because the element handler writes them as null.
                ResourceGroupDTOSerializeHandler(writer, value[i]);
            }

            // Closes the array opened above, so the array is balanced even when the list is empty.
            writer.WriteEndArray();
        }

        /// <summary>
        /// Public accessor for AzureApiResourceGroupResponse metadata, built on first read from the
        /// context's Options and cached in _AzureApiResourceGroupResponse.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse> AzureApiResourceGroupResponse
        {
            // Passes makeReadOnly: true, so the cached instance cannot be changed after the first
            // access.
            get => _AzureApiResourceGroupResponse ??= Create_AzureApiResourceGroupResponse(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Uses the same converter-or-metadata choice as Create_ResourceGroupDTO, but for the
        /// response type. Its property list and writer come from
        /// AzureApiResourceGroupResponsePropInit and AzureApiResourceGroupResponseSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse> Create_AzureApiResourceGroupResponse(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse> objectInfo = null!;
            global::System.Text.Json.Serialization.JsonConverter? customConverter;

            // A runtime converter registered for the response type takes over fully and bypasses
            // the metadata below.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse))) != null)
            {
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse>(options, customConverter);
            }
            else
            {
                // Instances are created with the parameterless constructor, and the property
                // metadata is built only when first requested, with the same options passed in.
                global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse> objectInfoValues = new()
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => AzureApiResourceGroupResponsePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = AzureApiResourceGroupResponseSerializeHandler
                };

                // Uses the same options as the lambda above, so metadata and property
                // initialisation agree on naming and converters.
                objectInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse>(options, objectInfoValues);
            }

            // Locks the metadata only when asked; the public accessor always asks, and other
            // callers may leave it open.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }

            return objectInfo;
        }
    }
}
