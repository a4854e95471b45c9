/*
 * Supplies System.Text.Json contract metadata and direct writers for three Azure API shapes: a
 * resource group list response, a workflow's properties and a workflow. Each public JsonTypeInfo
 * property builds its metadata once through a Create_ method and caches it in a backing field. A
 * Create_ method first lets a converter registered on the options take over the type. Otherwise it
 * describes the object with a parameterless creator, a property initializer that runs on demand,
 * and a serialize handler. The PropInit methods bind each C# property to a JSON key, and the
 * SerializeHandler methods write those same keys in the same order from the PropName_ fields.
 */
#pragma warning disable
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using global::System;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::Microsoft.Extensions.Configuration;
    using global::Gallerel.Agent.AzureLogicApps.Models.ViewModels;

    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        /// <summary>
        /// Builds the two property descriptors for the resource group response, with index 0
        /// holding the ResourceGroups list and index 1 holding NextLink, then returns the filled
        /// array.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AzureApiResourceGroupResponsePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

            // The C# name ResourceGroups is bound to the JSON key "value", so a payload such as
            // {"value":[...]} fills ResourceGroups. The writer below also uses PropName_value, so
            // a rename has to change both places or reading and writing will disagree.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse)obj).ResourceGroups,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse)obj).ResourceGroups = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ResourceGroups",
                JsonPropertyName = "value"
            };
            // Converter is null, so CreatePropertyInfo takes the converter for the list type from
            // the options when it builds the runtime descriptor.
            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO>>(options, info0);
            properties[0] = property0;

            // NextLink is bound to the JSON key "nextLink". It has no ignore condition, so a null
            // value stays part of the contract.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse)obj).NextLink,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse)obj).NextLink = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "NextLink",
                JsonPropertyName = "nextLink"
            };
            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1] = property1;

            return properties;
        }

        /// <summary>
        /// Writes a response object straight to the writer without consulting the property
        /// descriptors. A null response becomes the JSON literal null rather than an empty object.
        /// </summary>
        private void AzureApiResourceGroupResponseSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.AzureApiResourceGroupResponse value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The key is written on its own because ListResourceGroupDTOSerializeHandler writes
            // the list value. The name must come first, or the value would sit inside the object
            // without a key.
            writer.WritePropertyName(PropName_value);
            ListResourceGroupDTOSerializeHandler(writer, value.ResourceGroups);
            // WriteString with a null NextLink writes "nextLink":null, so the key appears in the
            // output even when it has no link.
            writer.WriteString(PropName_nextLink, value.NextLink);
            writer.WriteEndObject();
        }

        /// <summary>
        ///     Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO> WorkflowPropertiesDTO
        {
            // On the first read, builds the metadata from the context's Options and stores it in
            // _WorkflowPropertiesDTO, so later reads return the same read-only instance.
            get => _WorkflowPropertiesDTO ??= Create_WorkflowPropertiesDTO(Options, true);
        }

        /// <summary>
        /// Produces the contract for WorkflowPropertiesDTO from the given options. When
        /// makeReadOnly is true, the result is frozen before it is returned.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO> Create_WorkflowPropertiesDTO(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO> jsonTypeInfo = null;

            // The converter lookup is skipped entirely when the options hold no converters at all.
            if (options.Converters.Count > 0)
            {
                global::System.Text.Json.Serialization.JsonConverter runtimeProvidedCustomConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO));
                if (runtimeProvidedCustomConverter != null)
                {
                    // When a converter is found, the type is handled as a single value by that
                    // converter alone, and the object description below is never built.
                    jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO>(options, runtimeProvidedCustomConverter);
                }
            }

            if (jsonTypeInfo == null)
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO>
                {
                    // During deserialization the parameterless constructor creates the instance,
                    // and the setters from WorkflowPropertiesDTOPropInit then fill it.
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WorkflowPropertiesDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = WorkflowPropertiesDTOSerializeHandler
                };
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO>(options, objectInfo);
            }


            // MakeReadOnly locks the metadata. A caller passing false gets an instance it can
            // still adjust before use.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }
        /// <summary>
        /// Builds six descriptors in declaration order: CreatedTime and ChangedTime as DateTime,
        /// then State, Version, ProvisioningState and AccessEndpoint as strings. Each is bound to
        /// the camel-case key in its JsonPropertyName.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] WorkflowPropertiesDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            // No property converter is given, so CreatedTime is read with the DateTime converter
            // from the options, which takes an ISO 8601 string.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).CreatedTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).CreatedTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CreatedTime",
                JsonPropertyName = "createdTime"
            };
            var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime>(options, info0);
            properties[0] = property0;

            // ChangedTime follows the same pattern under "changedTime". Because DateTime is a
            // value type, a missing key leaves whatever value the new instance already holds.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.DateTime>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).ChangedTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).ChangedTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ChangedTime",
                JsonPropertyName = "changedTime"
            };
            var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.DateTime>(options, info1);
            properties[1] = property1;

            // State and the three strings after it carry no number handling or ignore condition,
            // so each is read as a plain JSON string or null.
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).State,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).State = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "State",
                JsonPropertyName = "state"
            };
            // Each descriptor goes into the slot matching its position in the declaration order
            // used by the writer.
            var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2] = property2;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).Version,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).Version = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = "version"
            };
            var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3] = property3;

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).ProvisioningState,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).ProvisioningState = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ProvisioningState",
                JsonPropertyName = "provisioningState"
            };
            var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4] = property4;

            // AccessEndpoint is the last of the six entries, which fills the array sized at six
            // above.
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).AccessEndpoint,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO)obj).AccessEndpoint = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AccessEndpoint",
                JsonPropertyName = "accessEndpoint"
            };
            var property5 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            properties[5] = property5;

            // The writer below emits these same keys in this order. A property added here also
            // needs a line there, or the handler will not write it.
            return properties;

        }

        /// <summary>
        /// Writes all six properties directly, without consulting the descriptors. A null argument
        /// writes JSON null instead of an object.
        /// </summary>
        private void WorkflowPropertiesDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowPropertiesDTO value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // WriteString formats each DateTime as an ISO 8601 string, the same form the DateTime
            // reader accepts on the way back in.
            writer.WriteString(PropName_createdTime, value.CreatedTime);
            writer.WriteString(PropName_changedTime, value.ChangedTime);
            // A null string is written as a JSON null value, so all six keys appear in the output
            // whatever their content.
            writer.WriteString(PropName_state, value.State);
            writer.WriteString(PropName_version, value.Version);
            writer.WriteString(PropName_provisioningState, value.ProvisioningState);
            writer.WriteString(PropName_accessEndpoint, value.AccessEndpoint);
            writer.WriteEndObject();
        }
        /// <summary>
        ///     Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO> WorkflowDTO
        {
            // Uses the same lazy caching as WorkflowPropertiesDTO, with _WorkflowDTO as the
            // backing field and the context's Options as input.
            get => _WorkflowDTO ??= Create_WorkflowDTO(Options, true);
        }

        /// <summary>
        /// Builds the WorkflowDTO contract with the same converter-first order as
        /// Create_WorkflowPropertiesDTO. The property list comes from WorkflowDTOPropInit and
        /// output from WorkflowDTOSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO> Create_WorkflowDTO(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO> jsonTypeInfo = null;

            // If any converters are registered, a runtime converter for WorkflowDTO is looked up
            // before the default description is built.
            if (options.Converters.Count > 0)
            {
                global::System.Text.Json.Serialization.JsonConverter runtimeProvidedCustomConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO));
                if (runtimeProvidedCustomConverter != null)
                {
                    jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO>(options, runtimeProvidedCustomConverter);
                }
            }

            if (jsonTypeInfo == null)
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO>
                {
                    // Deserialization creates a new WorkflowDTO through its parameterless
                    // constructor, then sets each property through the descriptors from
                    // WorkflowDTOPropInit.
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WorkflowDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = WorkflowDTOSerializeHandler
                };
                // Runs only when no runtime converter claimed the type, so jsonTypeInfo has a
                // value on both paths by the time MakeReadOnly is called.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowDTO>(options, objectInfo);
            }


            // The public WorkflowDTO property passes true, so the cached instance is always
            // locked.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }
    }
}
