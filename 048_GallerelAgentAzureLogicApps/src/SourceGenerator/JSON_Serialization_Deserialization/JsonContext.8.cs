/*
 * Supplies System.Text.Json metadata and write routines for the Source DTO, the
 * ResourceGroupPropertiesDTO, DateTime values and the ResourceGroupDTO accessor, all as one part
 * of the JsonContext class. Public type-info properties build their JsonTypeInfo on first read,
 * cache it in a backing field, and lock it read-only so the shared instance can't be changed. Each
 * builder checks the options for a converter registered at run time and uses it when one exists.
 * Otherwise it uses a built-in converter or object metadata made of a property initializer plus a
 * handler that writes the object directly. The handlers write nested values by calling the list
 * handlers and the SourceExtensions metadata held elsewhere in the same context.
 */
using System;
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

public partial class JsonContext : JsonSerializerContext, System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver {
    /// <summary>
    /// Builds the nine property descriptors for Source. Each property gets static getter and setter
    /// lambdas that cast the boxed object back to Source, so reads and writes go through no
    /// reflection. The options passed in are bound into every JsonPropertyInfo, so the result
    /// belongs to that one options instance.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] SourcePropInit(System.Text.Json.JsonSerializerOptions options) {
        // The array size has to equal the number of slots filled below, which runs from index 0 to
        // 8; adding a property to Source means raising this count and adding a block.
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[9];

        // JsonPropertyName is null here, so the JSON name is the CLR name as written,
        // "Environment". A naming policy in the options may still rename it.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Environment,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Environment = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Environment",
            JsonPropertyName = null,
        };
        // CreatePropertyInfo joins the values above with the options, and the options supply the
        // converter for string because Converter is null.
        var property0 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        properties[0] = property0;

        var info1 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Server,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Server = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Server",
            JsonPropertyName = null,
        };
        var property1 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
        properties[1] = property1;

        var info2 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Version,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Version = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Version",
            JsonPropertyName = null,
        };
        var property2 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);
        properties[2] = property2;

        var info3 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).AgentType,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).AgentType = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "AgentType",
            JsonPropertyName = null,
        };
        var property3 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
        properties[3] = property3;

        // The list properties leave Converter null, so the options supply the List<Application>
        // handling when the serializer reads through metadata rather than the direct handler.
        var info4 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.List<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Application>>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Applications,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Applications = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Applications",
            JsonPropertyName = null,
        };
        var property4 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.List<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Application>>(options, info4);
        properties[4] = property4;

        var info5 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.List<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Category>>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Categories,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Categories = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Categories",
            JsonPropertyName = null,
        };
        var property5 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.List<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Category>>(options, info5);
        properties[5] = property5;

        var info6 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<System.Collections.Generic.List<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Resources,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Resources = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Resources",
            JsonPropertyName = null,
        };
        var property6 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<System.Collections.Generic.List<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>>(options, info6);
        properties[6] = property6;

        // Extensions is a nested object type; its element metadata comes from this same context
        // when the options resolve it.
        var info7 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Extensions,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).Extensions = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Extensions",
            JsonPropertyName = null,
        };
        var property7 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions>(options, info7);
        properties[7] = property7;

        // Setter is null, so IsSupportingMetrics is only written out. On deserialization a
        // matching JSON member has nothing to assign to, and the value stays whatever the Source
        // instance computes or holds.
        var info8 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source)obj).IsSupportingMetrics,
            Setter = null,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "IsSupportingMetrics",
            JsonPropertyName = null,
        };
        var property8 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info8);
        properties[8] = property8;

        // The returned array is consumed once, when the Source type info first needs its
        // properties.
        return properties;
    }

    /// <summary>
    /// Writes a Source straight to the Utf8JsonWriter without walking the property metadata. The
    /// write order is fixed here: the four strings, three lists, Extensions, then the boolean. If
    /// Source gets a new member, this method must change together with SourcePropInit, or the two
    /// paths will produce different JSON.
    /// </summary>
    private void SourceSerializeHandler(System.Text.Json.Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source value) {
        // A null Source becomes the JSON literal null rather than an empty object, and nothing
        // else is written.
        if (value == null) {
            writer.WriteNullValue();
            return;
        }

        // Every write below sits between this start and the WriteEndObject call, so an early
        // return after this point would leave the writer with an unclosed object.
        writer.WriteStartObject();

        // The PropName_ fields hold the member names used as keys, so the names here follow those
        // fields and not any naming policy in the options.
        writer.WriteString(PropName_Environment, value.Environment);
        writer.WriteString(PropName_Server, value.Server);
        writer.WriteString(PropName_Version, value.Version);
        writer.WriteString(PropName_AgentType, value.AgentType);
        // For non-primitive members the name is written first and the value is written by a
        // separate call. Each list handler is called only after its property name, so it writes a
        // bare value.
        writer.WritePropertyName(PropName_Applications);
        ListApplicationSerializeHandler(writer, value.Applications);
        writer.WritePropertyName(PropName_Categories);
        ListCategorySerializeHandler(writer, value.Categories);
        writer.WritePropertyName(PropName_Resources);
        ListResourceSerializeHandler(writer, value.Resources);
        writer.WritePropertyName(PropName_Extensions);
        // Extensions goes through JsonSerializer.Serialize with this context's SourceExtensions
        // metadata, so any converter or handler chosen for that type applies here too.
        System.Text.Json.JsonSerializer.Serialize(writer, value.Extensions, this.SourceExtensions);
        // The boolean is written even though deserialization can't set it, so JSON from this
        // method has one more member than a reader can take in.
        writer.WriteBoolean(PropName_IsSupportingMetrics, value.IsSupportingMetrics);

        writer.WriteEndObject();
    }

    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime> DateTime {
        // The first read builds and caches the metadata from this context's Options; later reads
        // return the same locked instance.
        get => _DateTime ??= Create_DateTime(Options, makeReadOnly: true);
    }

    /// <summary>
    /// Resolves metadata for DateTime, a value type written as a single JSON value. A converter
    /// registered in the options takes precedence over the built-in one.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime> Create_DateTime(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly) {
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<System.DateTime> info = null!;
        // Checking the count first skips the converter lookup whenever no converters are
        // registered.
        if (options.Converters.Count > 0) {
            System.Text.Json.Serialization.JsonConverter? customConverter;
            if ((customConverter = GetRuntimeProvidedCustomConverter(options, typeof(System.DateTime))) != null) {
                info = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<System.DateTime>(options, customConverter);
            }
        }
        // Reached when no custom converter matched, because info is still null; the built-in
        // DateTimeConverter from JsonMetadataServices handles the value.
        info ??= System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<System.DateTime>(options, System.Text.Json.Serialization.Metadata.JsonMetadataServices.DateTimeConverter);

        // Freezing the metadata keeps the cached, shared instance from being changed. Callers that
        // need an editable copy pass false.
        if (makeReadOnly) {
            info.MakeReadOnly();
        }
        return info;
    }


    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO> ResourceGroupPropertiesDTO {
        // Same lazy, cached, read-only pattern as DateTime, built from this context's Options.
        get => _ResourceGroupPropertiesDTO ??= Create_ResourceGroupPropertiesDTO(Options, makeReadOnly: true);
    }

    /// <summary>
    /// A custom converter for the DTO replaces object handling entirely. Otherwise the object
    /// metadata below creates the DTO with its parameterless constructor and fills or reads it
    /// through ResourceGroupPropertiesDTOPropInit.
    /// </summary>
    private System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO> Create_ResourceGroupPropertiesDTO(System.Text.Json.JsonSerializerOptions options, bool makeReadOnly) {
        System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO> info = null!;
        System.Text.Json.Serialization.JsonConverter? customConverter;
        // The && short-circuits, so GetRuntimeProvidedCustomConverter runs only when the options
        // hold converters; when it returns null, control falls to the else branch.
        if (options.Converters.Count > 0
            && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO))) != null) {
            info = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO>(options, customConverter);
        }
        else {
            // No parameterized constructor or constructor parameters are described, so
            // deserialization always creates an empty DTO first and then sets its properties one
            // by one.
            var objectInfo = new System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO> {
                ObjectCreator = () => new Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => ResourceGroupPropertiesDTOPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                NumberHandling = default,
                SerializeHandler = ResourceGroupPropertiesDTOSerializeHandler,
            };
            info = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO>(options, objectInfo);
        }

        if (makeReadOnly) {
            info.MakeReadOnly();
        }
        return info;
    }

    /// <summary>
    /// Describes the DTO's single property. The count of 1 must stay equal to the slots filled
    /// below.
    /// </summary>
    private static System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ResourceGroupPropertiesDTOPropInit(System.Text.Json.JsonSerializerOptions options) {
        var properties = new System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

        // JsonPropertyName is set, so the JSON key is "provisioningState" while the CLR property
        // is ProvisioningState. For example, a member {"provisioningState":"Succeeded"} maps onto
        // ProvisioningState.
        var info0 = new System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>() {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO),
            Converter = null,
            Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO)obj).ProvisioningState,
            Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO)obj).ProvisioningState = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ProvisioningState",
            JsonPropertyName = "provisioningState",
        };
        var property0 = System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
        properties[0] = property0;

        return properties;
    }

    /// <summary>
    /// Direct write path for the DTO. A null value writes JSON null; otherwise it writes an object
    /// with one member.
    /// </summary>
    private void ResourceGroupPropertiesDTOSerializeHandler(System.Text.Json.Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupPropertiesDTO value) {
        if (value == null) {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // The key comes from PropName_provisioningState, which matches the camel-case name given
        // in the metadata, so the direct path and the metadata path produce the same key.
        writer.WriteString(PropName_provisioningState, value.ProvisioningState);

        writer.WriteEndObject();
    }

    public System.Text.Json.Serialization.Metadata.JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.ResourceGroupDTO> ResourceGroupDTO {
        // Same lazy pattern: the first read calls Create_ResourceGroupDTO with this context's
        // Options and caches the locked result.
        get => _ResourceGroupDTO ??= Create_ResourceGroupDTO(Options, makeReadOnly: true);
    }

}
