/*
 * Supplies System.Text.Json metadata for two Azure API DTOs, SubscriptionPoliciesDTO and
 * SubscriptionDTO, as one part of a partial serializer context. Each type has a factory that takes
 * one of two paths. If the options supply a converter for the type, it wraps that converter.
 * Otherwise it builds object metadata from a lazy property initializer and a fast-path serialize
 * handler. The property initializers describe each CLR property by getter, setter and camelCase
 * JSON name. The serialize handlers write the same properties directly to a Utf8JsonWriter in a
 * fixed order. SubscriptionDTO contains the policies type, so its handler calls the policies
 * handler for that member, and the public accessors build and cache metadata on first read.
 */
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : System.Text.Json.Serialization.JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds metadata for SubscriptionPoliciesDTO against the given options. When makeReadOnly
        /// is true the result is frozen before it is returned; when false it stays mutable for the
        /// caller. The two branches are exclusive: when a runtime converter is found,
        /// SubscriptionPoliciesDTOPropInit and SubscriptionPoliciesDTOSerializeHandler are not
        /// wired in for this type.
        /// </summary>
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO> Create_SubscriptionPoliciesDTO(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO> jsonTypeInfo = default;
            // The Count test short-circuits, so GetRuntimeProvidedCustomConverter is only called
            // when the options hold at least one converter. The converter path is taken only when
            // that call returns a non-null converter, which is bound to runtimeConverter by the
            // property pattern.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)) is { } runtimeConverter)
            {
                // Value info hands all reading and writing to the converter, so no property
                // descriptors are created on this path.
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO>(options, runtimeConverter);
            }
            else
            {
                // Object path: ObjectCreator needs the DTO's parameterless constructor.
                // PropertyMetadataInitializer ignores its argument and calls the static
                // initializer with the captured options, so the property array is built only when
                // the metadata asks for it. Numbers are handled strictly. SerializeHandler
                // supplies the hand-written fast path.
                var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO(),
                    PropertyMetadataInitializer = _ => SubscriptionPoliciesDTOPropInit(options),
                    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = SubscriptionPoliciesDTOSerializeHandler
                };

                // CreateObjectInfo combines the options with the description above; both branches
                // leave jsonTypeInfo assigned before the read-only step.
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO>(options, objectInfo);
            }

            // Freezing is applied after either branch, so both converter-backed and object
            // metadata follow the same makeReadOnly rule.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Returns three descriptors in the order locationPlacementId, quotaId, spendingLimit. Each
        /// maps a PascalCase CLR string property to a camelCase JSON name. Converter,
        /// IgnoreCondition and NumberHandling are set to null on every descriptor, and none is
        /// marked JsonInclude or extension data.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SubscriptionPoliciesDTOPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            // The array length must equal the number of descriptor blocks. Adding a DTO property
            // means enlarging the array, adding a block with the next index and adding a matching
            // write in the serialize handler.
            var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            // Getter and setter cast the untyped object to the DTO. The trailing ! only suppresses
            // nullable warnings, so null can still be read out or stored.
            var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)obj).LocationPlacementId!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)obj).LocationPlacementId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LocationPlacementId",
                JsonPropertyName = "locationPlacementId"
            };
            // Binds the descriptor to the options. The array index is the property's position in
            // the metadata.
            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)obj).QuotaId!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)obj).QuotaId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "QuotaId",
                JsonPropertyName = "quotaId"
            };
            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)obj).SpendingLimit!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO)obj).SpendingLimit = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SpendingLimit",
                JsonPropertyName = "spendingLimit"
            };
            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            return properties;
        }

        /// <summary>
        /// Writes the DTO straight to the writer using the fixed list below. A null DTO becomes the
        /// JSON literal null rather than an empty object, and the SubscriptionDTO handler relies on
        /// this for a missing SubscriptionPolicies.
        /// </summary>
        private void SubscriptionPoliciesDTOSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // The strings are written in the same order as the property array.
            // Utf8JsonWriter.WriteString writes JSON null for a null string, so on this path every
            // property appears even when unset. For example, a DTO with only QuotaId set produces
            // all three names, and two of them hold null.
            writer.WriteStartObject();
            writer.WriteString(PropName_locationPlacementId, value.LocationPlacementId);
            writer.WriteString(PropName_quotaId, value.QuotaId);
            writer.WriteString(PropName_spendingLimit, value.SpendingLimit);

            writer.WriteEndObject();
        }

        /// <summary>
        /// Public entry point for SubscriptionDTO metadata built with the context's own Options.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO> SubscriptionDTO
        {
            // The ??= operator builds the metadata on first read and caches it in
            // _SubscriptionDTO. The test and assignment are not atomic, so concurrent first reads
            // may each build an instance, and the last assignment is the one kept. Passing true
            // makes the cached instance read-only.
            get => _SubscriptionDTO ??= Create_SubscriptionDTO(Options, true);
        }

        /// <summary>
        /// Same two-branch shape as Create_SubscriptionPoliciesDTO. Here a runtime converter for
        /// SubscriptionDTO replaces the whole object description, including its nested list and
        /// policies members.
        /// </summary>
        private System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO> Create_SubscriptionDTO(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO> jsonTypeInfo = default;
            // As above, the lookup happens only when the options carry converters, and only a
            // non-null result selects value info.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)) is { } runtimeConverter)
            {
                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO>(options, runtimeConverter);
            }
            else
            {
                // ObjectCreator needs SubscriptionDTO's parameterless constructor. The property
                // array is built lazily from the captured options, and
                // SubscriptionDTOSerializeHandler is used as the fast path.
                var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO(),
                    PropertyMetadataInitializer = _ => SubscriptionDTOPropInit(options),
                    NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = SubscriptionDTOSerializeHandler
                };

                jsonTypeInfo = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO>(options, objectInfo);
            }

            // The freeze applies to whichever branch produced jsonTypeInfo.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes eight properties. Six are strings; ManagedByTenants is a List of
        /// ManagedByTenantDTO and SubscriptionPolicies is the nested policies DTO. Index order is
        /// id, authorizationSource, managedByTenants, subscriptionId, tenantId, displayName, state,
        /// subscriptionPolicies, which is also the order the serialize handler writes them.
        /// </summary>
        private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SubscriptionDTOPropInit(System.Text.Json.JsonSerializerOptions options)
        {
            // Length 8 matches the eight blocks below; the array length, the indices 0 to 7 and
            // the handler's writes have to change together.
            var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).Id!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).Id = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };
            properties[0] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).AuthorizationSource!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).AuthorizationSource = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AuthorizationSource",
                JsonPropertyName = "authorizationSource"
            };
            properties[1] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // The list property's descriptor carries only the list type itself.
            // ManagedByTenantDTO's element metadata is not described in this block.
            var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ManagedByTenantDTO>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).ManagedByTenants!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).ManagedByTenants = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ManagedByTenants",
                JsonPropertyName = "managedByTenants"
            };
            properties[2] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ManagedByTenantDTO>>(options, info2);

            var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).SubscriptionId!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).SubscriptionId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SubscriptionId",
                JsonPropertyName = "subscriptionId"
            };
            properties[3] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).TenantId!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).TenantId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TenantId",
                JsonPropertyName = "tenantId"
            };
            properties[4] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);

            var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).DisplayName!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).DisplayName = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DisplayName",
                JsonPropertyName = "displayName"
            };
            properties[5] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).State!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).State = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = "state"
            };
            properties[6] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

            // A descriptor typed with SubscriptionPoliciesDTO; it ties this property to the nested
            // policies type in the property metadata.
            var info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).SubscriptionPolicies!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO)obj).SubscriptionPolicies = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "SubscriptionPolicies",
                JsonPropertyName = "subscriptionPolicies"
            };
            // The last slot, index 7, fills the array completely before it is returned.
            properties[7] = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionPoliciesDTO>(options, info7);

            return properties;
        }

        /// <summary>
        /// Fast-path writer for SubscriptionDTO. A null DTO becomes JSON null. Otherwise it writes
        /// one object whose string members use WriteString, so nulls are written as null. The two
        /// complex members are delegated to their own handlers.
        /// </summary>
        private void SubscriptionDTOSerializeHandler(System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SubscriptionDTO? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_authorizationSource, value.AuthorizationSource);
            // The name has to be written first. Inside an object the writer expects a property
            // name before each value, and the handler called next receives the writer positioned
            // after that name, so whatever it writes becomes the value of managedByTenants.
            writer.WritePropertyName(PropName_managedByTenants);
            ListManagedByTenantDTOSerializeHandler(writer, value.ManagedByTenants);
            writer.WriteString(PropName_subscriptionId, value.SubscriptionId);
            writer.WriteString(PropName_tenantId, value.TenantId);
            writer.WriteString(PropName_displayName, value.DisplayName);
            writer.WriteString(PropName_state, value.State);
            // Same name-then-value order. If SubscriptionPolicies is null,
            // SubscriptionPoliciesDTOSerializeHandler writes JSON null, producing
            // "subscriptionPolicies": null instead of leaving the property out.
            writer.WritePropertyName(PropName_subscriptionPolicies);
            SubscriptionPoliciesDTOSerializeHandler(writer, value.SubscriptionPolicies);

            // Closes the object opened by WriteStartObject; nested handlers close their own
            // objects, so this call balances only the outer one.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Public accessor for Application metadata. It uses the same lazy pattern, caching in
        /// _Application the read-only result of Create_Application built with the context's
        /// Options.
        /// </summary>
        public System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Application> Application
        {
            get => _Application ??= Create_Application(Options, true);
        }
    }
}
