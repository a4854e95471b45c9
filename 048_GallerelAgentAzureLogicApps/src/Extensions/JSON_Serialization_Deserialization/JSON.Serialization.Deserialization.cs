/*
 * Supplies ahead-of-time System.Text.Json metadata so the agent can write and read its settings,
 * cloud API payloads, source descriptions and event-stream log records without reflection over
 * property lists. For each type it exposes a lazily cached type-info property and a factory method
 * that builds the metadata against a given options instance. It also provides direct write
 * handlers that stream values to a Utf8JsonWriter in a fixed property order. Reads always go
 * through the metadata, and writes go through the handlers only when the serializer chooses its
 * fast path. A handler hands nested values to sibling handlers or back to the serializer.
 */
#nullable enable
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CA1810
namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    // Each JsonSerializable attribute makes a root type, and every type it reaches, resolvable
    // from this context. The Default mode provides both read metadata and direct write handlers.
    // An Unspecified naming policy writes property names as declared, so SourceDto.Environment
    // appears in JSON as "Environment", not "environment".
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.15.7010")]
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(
        GenerationMode = global::System.Text.Json.Serialization.JsonSourceGenerationMode.Default,
        PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.Unspecified)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticSettingsDeleteModel))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.DiagnosticSettingsResourceDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.ViewModels.DiagnosticsSettingsEditModel))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.SubscriptionDTO))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Contracts.Agent.Source.SourceDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiResourceGroupResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWebsiteResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Contracts.Agent.Mustache.ActionDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Contracts.Agent.AutoFields.RemoteConfigurationDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Transfer))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.SettingsModel))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiLocationsResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.LocationDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureDiagnosticSettingsResourceResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiStandardWorkflowResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiBatchRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AppSettingsDTO))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Contracts.Agent.ApiCollection.ApiCollectionDto))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunDTO))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.AzureApiWorkflowRunActionRepetitionResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.BatchResponsesList))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.EventHubRecords<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.Dtos.EventHub.WorkflowRuntimeLog>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Text.Json.JsonElement))]
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        // Builds the eight property descriptors for SourceDto in declared order, and that array
        // order is the order the metadata path writes them. Each descriptor binds to the options
        // passed in, so the same type reached through different options gets its own descriptors.
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SourceDtoPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must equal the number of slots filled below. Adding a property to
            // SourceDto without growing it would throw IndexOutOfRangeException at the new slot.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];

            // Getter and Setter are static casts on the boxed instance, so member access needs no
            // reflection. The Setter's null-forgiving operator only silences the compiler and
            // stores whatever value was read.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                // A null IgnoreCondition defers to the options' DefaultIgnoreCondition, and a null
                // JsonPropertyName keeps PropertyName as the wire name. AttributeProviderFactory
                // runs reflection only if the property's attributes are actually requested.
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Environment,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Environment = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Environment",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Environment", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // With Converter left null, the converter for string is taken from the options when
            // the property info is created.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            // A required property makes deserialization throw JsonException when the key is
            // absent. For example, {"Server":"s","Version":"1"} fails because "Environment" is
            // missing.
            properties[0].IsRequired = true;
            // These flags matter only when the options enable RespectNullableAnnotations. Then
            // writing a null Environment, or reading "Environment":null, throws; otherwise null
            // passes through.
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Server,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Server = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Server",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Server", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Server gets the same required and non-nullable treatment as Environment, so a
            // document without a "Server" key is rejected.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1].IsRequired = true;
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Version,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Version = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Version",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Version", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Version is the third required string. Together with Environment and Server, it must
            // be present in every SourceDto document read through this metadata.
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
            properties[2].IsRequired = true;
            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).AgentType,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).AgentType = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "AgentType",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("AgentType", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
            };
            // AgentType is neither required nor marked non-nullable. A missing key leaves the
            // value the object had after creation, and an explicit null is stored as null.
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.ApplicationDto>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Applications,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Applications = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Applications",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Applications", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.ApplicationDto>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // The Applications list is optional on read, so a missing key keeps whatever the type
            // initialises it to. Its items are read through the metadata resolved for
            // ApplicationDto.
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.ApplicationDto>>(options, info4);
            // As with the strings, null checks on this list apply only under
            // RespectNullableAnnotations, where a null Applications on write or a JSON null on
            // read throws.
            properties[4].IsGetNullable = false;
            properties[4].IsSetNullable = false;

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.CategoryDto>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Categories,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Categories = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Categories",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Categories", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.CategoryDto>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Categories follows the same rules as Applications: optional on read, with null
            // checks enforced only under RespectNullableAnnotations.
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.CategoryDto>>(options, info5);
            properties[5].IsGetNullable = false;
            properties[5].IsSetNullable = false;

            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.ResourceDto>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Resources,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Resources = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Resources",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Resources", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.ResourceDto>), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Resources follows the same rules as Applications and Categories.
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.List<global::Gallerel.Contracts.Agent.Source.ResourceDto>>(options, info6);
            properties[6].IsGetNullable = false;
            properties[6].IsSetNullable = false;

            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Contracts.Agent.Source.SourceDto),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Extensions,
                Setter = static (obj, value) => ((global::Gallerel.Contracts.Agent.Source.SourceDto)obj).Extensions = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Extensions",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::Gallerel.Contracts.Agent.Source.SourceDto).GetProperty("Extensions", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions), global::System.Array.Empty<global::System.Type>(), null),
            };
            // Extensions has no nullability or required flags, so it is optional and its value is
            // converted by the enum metadata from Create_SourceDtoExtensions.
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>(options, info7);

            return properties;
        }

        // Writes a SourceDto straight to the writer in declaration order. It produces the same
        // shape as the metadata path, but without per-property lookups.
        private void SourceDtoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Contracts.Agent.Source.SourceDto? value)
        {
            // A null instance becomes a JSON null literal rather than an empty object.
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // The PropName_ members hold the pre-encoded property names. WriteString emits a JSON
            // null when the string value is null, so a missing AgentType is written as
            // "AgentType":null.
            writer.WriteString(PropName_Environment, value.Environment);
            writer.WriteString(PropName_Server, value.Server);
            writer.WriteString(PropName_Version, value.Version);
            writer.WriteString(PropName_AgentType, value.AgentType);
            // Each list is written as a property name followed by a value produced by its own
            // handler, so the name must always be written first or the writer throws on the
            // unnamed value.
            writer.WritePropertyName(PropName_Applications);
            ListApplicationDtoSerializeHandler(writer, value.Applications);
            writer.WritePropertyName(PropName_Categories);
            ListCategoryDtoSerializeHandler(writer, value.Categories);
            writer.WritePropertyName(PropName_Resources);
            ListResourceDtoSerializeHandler(writer, value.Resources);
            writer.WritePropertyName(PropName_Extensions);
            // Extensions goes back through the serializer with its enum type info, so any enum
            // converter registered on the options is honoured. Without one, the underlying number
            // is written, for example 2 rather than a member name.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.Extensions, SourceDtoExtensions);

            // Closes the object opened above. Every path after the null check must reach this line
            // to keep the writer balanced.
            writer.WriteEndObject();
        }

        // Describes three values the deserializer collects before creating the object and then
        // applies as member initializers. The Position numbers 0 to 2 index the argument buffer,
        // and a new array is returned on each call.
        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] SourceDtoCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
        new()
        {
            // Name must match the JSON property name exactly. IsNullable false means a JSON null
            // here is rejected when nullable annotations are respected.
            Name = "Environment",
            ParameterType = typeof(string),
            Position = 0,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Server",
            ParameterType = typeof(string),
            Position = 1,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        new()
        {
            Name = "Version",
            ParameterType = typeof(string),
            Position = 2,
            IsNullable = false,
            IsMemberInitializer = true,
        },
        };

        /// <inheritdoc cref="Gallerel.Contracts.Agent.Source.SourceDtoExtensions"/>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions> SourceDtoExtensions
        {
            // Resolves the enum metadata through the options once and caches it. A race between
            // threads at worst resolves it twice, and the options' own cache returns the stored
            // instance.
            get => _SourceDtoExtensions ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>)Options.GetTypeInfo(typeof(global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions));
        }

        // Builds the metadata for the SourceDtoExtensions enum against the given options.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions> Create_SourceDtoExtensions(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered on the options for this enum, such as a string enum
            // converter, takes precedence over the built-in handling.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>? jsonTypeInfo))
            {
                // Falls back to the default enum converter, which reads and writes the underlying
                // integer.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::Gallerel.Contracts.Agent.Source.SourceDtoExtensions>(options));
            }

            // Records this context as the source of the metadata, so the serializer can tie it
            // back to the resolver that produced it.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <inheritdoc cref="global::System.Collections.Generic.Dictionary{string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO}"/>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>> DictionaryStringWorkflowRunActionPropertiesDTO
        {
            // Lazily resolves and caches the metadata for dictionaries of action properties keyed
            // by string.
            get => _DictionaryStringWorkflowRunActionPropertiesDTO ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>));
        }

        // Builds dictionary metadata. Reads fill a fresh dictionary key by key, and writes may use
        // the direct handler below.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>> Create_DictionaryStringWorkflowRunActionPropertiesDTO(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered on the options for the whole dictionary type replaces all of
            // the collection handling below.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>>? jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>>
                {
                    // An empty dictionary is created before the first entry is read. With default
                    // options a repeated key overwrites the earlier value instead of failing.
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>(),
                    SerializeHandler = DictionaryStringWorkflowRunActionPropertiesDTOSerializeHandler
                };

                // Keys are read as strings and values through the metadata for
                // WorkflowRunActionPropertiesDTO, both resolved from the same options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>, string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>(options, collectionInfo);
                // A null NumberHandling defers to the options' number handling rather than setting
                // its own for this type.
                jsonTypeInfo.NumberHandling = null;
            }

            // Tags the dictionary metadata with this context as its resolver, as for the enum.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        // Writes the dictionary as one JSON object whose property names are the keys, in the
        // dictionary's enumeration order. For example, keys "a" and "b" give {"a":…,"b":…}.
        private void DictionaryStringWorkflowRunActionPropertiesDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO>? value)
        {
            // A null dictionary becomes a JSON null rather than an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // A Dictionary cannot hold a null key, so every entry yields a valid property name.
            foreach (global::System.Collections.Generic.KeyValuePair<string, global::Gallerel.Agent.AzureLogicApps.Models.Dtos.AzureApi.WorkflowRunActionPropertiesDTO> entry in value)
            {
                // Keys are written exactly as stored, with no naming policy applied.
                writer.WritePropertyName(entry.Key);
                // Each value is written by the DTO handler directly after its key, keeping the
                // name-then-value pairing the writer requires.
                WorkflowRunActionPropertiesDTOSerializeHandler(writer, entry.Value);
            }
            // Closes the object even for an empty dictionary, which is written as {}.
            writer.WriteEndObject();
        }

        /// <inheritdoc cref="global::System.Collections.Generic.Dictionary{string, object}"/>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, object>> DictionaryStringObject
        {
            // Lazily resolves and caches the metadata for loosely typed dictionaries.
            get => _DictionaryStringObject ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, object>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, object>));
        }

        // Builds metadata for a dictionary whose values are typed as object. With no direct
        // handler, every write goes through the converter-based path.
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, object>> Create_DictionaryStringObject(global::System.Text.Json.JsonSerializerOptions options)
        {
            // A converter registered on the options for this dictionary type replaces the default
            // handling.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Collections.Generic.Dictionary<string, object>>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, object>>? jsonTypeInfo))
            {
                var collectionInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::System.Collections.Generic.Dictionary<string, object>>
                {
                    // Deserialization starts from an empty dictionary. Each value typed as object
                    // is read as a JsonElement, which this context can also handle.
                    ObjectCreator = static () => new global::System.Collections.Generic.Dictionary<string, object>(),
                };

                // On write, each object value is serialized by its runtime type. That requires the
                // options to resolve metadata for that type, or serialization throws.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateDictionaryInfo<global::System.Collections.Generic.Dictionary<string, object>, string, object>(options, collectionInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            // Tags this metadata with this context as its resolver, like the other factories.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        /// <inheritdoc cref="global::System.Collections.Generic.Dictionary{string, string}"/>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>> DictionaryStringString
        {
            // Lazily resolves and caches the metadata for string-to-string dictionaries, whose
            // values are plain strings and may be JSON null.
            get => _DictionaryStringString ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.Dictionary<string, string>>)Options.GetTypeInfo(typeof(global::System.Collections.Generic.Dictionary<string, string>));
        }
    }
}
#pragma warning restore CA1810
#pragma warning restore CS0219
#pragma warning restore CS0162
#nullable restore
