/*
 * Supplies System.Text.Json metadata for the Resource DTO, a List of Resource, the
 * SourceExtensions enum and the Source DTO, so these types can be read and written through this
 * context. Each Create_ method first lets a converter registered on the options take over the
 * type. Otherwise it builds object, list or enum metadata from delegates declared in the class.
 * For Resource, ResourcePropInit builds the member list on demand, while ResourceSerializeHandler
 * writes the same seven members straight to a Utf8JsonWriter, and the list handler calls it for
 * each element. A type info is frozen with MakeReadOnly when asked, and the public properties keep
 * it in a backing field after first access.
 */
#pragma warning disable

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
    using global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos;
    using global::Gallerel.Agent.AzureLogicApps.Models.Settings;
    using global::Gallerel.Agent.AzureLogicApps.Models.ViewModels;
    using global::Gallerel.Libraries.Models.Generic.Api.Collection_Json;
    using global::Gallerel.Libraries.Models.Generic.AutoFields;
    using global::Gallerel.Libraries.Models.Generic.File;
    using global::Gallerel.Libraries.Models.Generic.Mustache.Actions;
    using global::System;
    using global::System.Buffers;
    using global::System.Buffers.Text;
    using global::System.Collections;
    using global::System.Collections.Generic;
    using global::System.Collections.Immutable;
    using global::System.Diagnostics;
    using global::System.Diagnostics.CodeAnalysis;
    using global::System.Globalization;
    using global::System.IO;
    using global::System.Runtime.CompilerServices;
    using global::System.Text.Encodings.Web;
    using global::System.Text.Json;
    using global::System.Text.Json.Serialization;
    using global::System.Text.Json.Serialization.Converters;
    using global::System.Text.Json.Serialization.Metadata;
    using global::System.Text.Unicode;

    public partial class JsonContext : JsonSerializerContext
    {
        /// <summary>
        /// Builds the type info for Resource from the given options. The makeReadOnly flag decides
        /// whether the result is frozen before it is returned, so a caller that still needs to
        /// adjust the metadata passes false.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource> Create_Resource(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource> objectInfo;
            JsonConverter? customConverter;
            // The converter lookup is skipped when no converters are registered. Otherwise a
            // converter found for Resource wins, and the object metadata below is never built, so
            // reads and writes go entirely through that converter.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource))) != null)
            {
                // Wraps the runtime converter as plain value metadata, with no creator, property
                // list or direct write handler attached.
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>(options, customConverter);
            }
            else
            {
                // Default path. Resource is created through its parameterless constructor and has
                // no constructor-parameter binding, so on read every member is filled through its
                // setter. The property list comes from ResourcePropInit with the captured options
                // and is built only when the library asks for it.
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource> objectInfo2 = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ResourcePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = ResourceSerializeHandler
                };
                // Binds these values to the options. Strict number handling means numeric members
                // must appear as JSON numbers, not as quoted strings.
                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo2);
            }

            // Once MakeReadOnly has run, further changes to this metadata throw, so any
            // customisation has to happen before this point.
            if (makeReadOnly)
                objectInfo.MakeReadOnly();
            return objectInfo;
        }

        /// <summary>
        /// Returns the seven Resource members, each stored at a fixed index. The order matches the
        /// order ResourceSerializeHandler writes them in, so adding, removing or reordering a
        /// member means changing both places and propCount.
        /// </summary>
        private static JsonPropertyInfo[] ResourcePropInit(JsonSerializerOptions options)
        {
            // The array size comes from this constant. If the number of entries changes without
            // it, an index falls outside the array or a slot is left null.
            const int propCount = 7;

            JsonPropertyInfo[] properties = new JsonPropertyInfo[propCount];

            // Name is a public, non-virtual string property with no custom converter, ignore
            // condition or explicit JSON name, so its JSON name is derived from PropertyName under
            // the options' naming policy. The null-forgiving marks only silence nullability
            // warnings and do not reject null.
            JsonPropertyInfoValues<string> info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).Name!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).Name = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = null
            };
            // Because Converter is null, CreatePropertyInfo takes the string converter from the
            // options.
            properties[0] = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // Description follows the same pattern as Name, including the null-forgiving marks
            // that do not stop null values.
            JsonPropertyInfoValues<string> info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).Description!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).Description = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = null
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);

            // CategoryId is an int. The null-forgiving mark on its setter has no effect on a value
            // type.
            JsonPropertyInfoValues<int> info2 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).CategoryId,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).CategoryId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CategoryId",
                JsonPropertyName = null
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo<int>(options, info2);

            // ApplicationId is another int. Its NumberHandling is null, so the setting falls back
            // to the object's Strict handling or the options.
            JsonPropertyInfoValues<int> info3 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).ApplicationId,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).ApplicationId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ApplicationId",
                JsonPropertyName = null
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo<int>(options, info3);

            // StatusCode is typed as ResourceStatusCode. With Converter null, its converter is
            // resolved from the options when this property info is created.
            JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.ResourceStatusCode> info4 = new JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.ResourceStatusCode>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).StatusCode,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).StatusCode = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StatusCode",
                JsonPropertyName = null
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.ResourceStatusCode>(options, info4);

            // LogText is a string handled like Name, so a null value is accepted on read.
            JsonPropertyInfoValues<string> info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).LogText!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).LogText = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LogText",
                JsonPropertyName = null
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);

            // ErrorCode, the last int, fills slot six, the final slot of the seven-element array.
            JsonPropertyInfoValues<int> info6 = new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource),
                Converter = null,
                Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).ErrorCode,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource)obj).ErrorCode = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ErrorCode",
                JsonPropertyName = null
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo<int>(options, info6);

            // The array is returned fully populated. The infos are tied to the options that
            // Create_Resource captured in PropertyMetadataInitializer.
            return properties;
        }

        /// <summary>
        /// Writes a Resource directly to the writer without walking property metadata. Names come
        /// from the PropName_ fields, and members go out in the same order ResourcePropInit lists
        /// them, so a change to Resource's members has to be made both here and there.
        /// </summary>
        private void ResourceSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource? value)
        {
            // A null Resource becomes the JSON null literal, not an empty object. The list handler
            // relies on this for null elements.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            // Example: with Name "a", Description null, CategoryId 3, ApplicationId 5, LogText
            // null and ErrorCode 0, the object holds "a", null, 3, 5, the status value, null and
            // 0, under whatever names the PropName_ fields hold.
            writer.WriteStartObject();

            // WriteString emits a JSON null when the string is null, so null strings are written
            // out rather than skipped.
            writer.WriteString(PropName_Name, value.Name);
            writer.WriteString(PropName_Description, value.Description);
            // Ints are written as bare numbers, which matches the Strict handling used when
            // reading.
            writer.WriteNumber(PropName_CategoryId, value.CategoryId);
            writer.WriteNumber(PropName_ApplicationId, value.ApplicationId);
            // The property name is written on its own here because the value comes from a separate
            // serializer call.
            writer.WritePropertyName(PropName_StatusCode);
            // The StatusCode value is formatted by the ResourceStatusCode type info obtained from
            // Default, so its output follows that metadata and its options.
            JsonSerializer.Serialize(writer,value.StatusCode, Default.ResourceStatusCode);

            writer.WriteString(PropName_LogText, value.LogText);
            writer.WriteNumber(PropName_ErrorCode, value.ErrorCode);

            // Closes the object, returning the writer to the depth it had on entry.
            writer.WriteEndObject();
        }

        /// The JsonTypeInfo for <see cref="global::System.Collections.Generic.List{Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource}"/>.
        public JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>> ListResource => _ListResource ??= Create_ListResource(Options, makeReadOnly: true);
        /// <summary>
        /// Builds list metadata for List of Resource. The ListResource property calls this with
        /// makeReadOnly true and keeps the result in _ListResource. If two threads reach it first
        /// at the same time, each may build one, and the later assignment is the one kept.
        /// </summary>
        private JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>> Create_ListResource(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>> objectInfo;
            JsonConverter? customConverter;
            // Same converter check as Create_Resource, but keyed on the list type itself. A
            // converter registered only for Resource therefore does not take over the list as a
            // whole.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>>(options, customConverter);
            }
            else
            {
                // Default path. On read the list is created empty and elements are appended as
                // they are parsed.
                JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>> collectionInfo = new JsonCollectionInfoValues<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>>
                {
                    ObjectCreator = static () => new global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>() ,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = ListResourceSerializeHandler
                };
                // The second type argument names the element type, so on read the elements are
                // handled with Resource metadata from the options.
                objectInfo = JsonMetadataServices.CreateListInfo<global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>, global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource>(options, collectionInfo);
            }

            if (makeReadOnly)
                objectInfo.MakeReadOnly();
            return objectInfo;
        }
        /// <summary>
        /// Writes the list as a JSON array: a null list becomes null, an empty list becomes [], and
        /// each element goes through ResourceSerializeHandler.
        /// </summary>
        private void ListResourceSerializeHandler(Utf8JsonWriter writer, global::System.Collections.Generic.List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Resource> value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();
            // Iterates by index up to Count, so the list must not change while it is being
            // written.
            for (int i = 0; i < value.Count; i++)
            {
                // A null element is written as null by the element handler, so the array keeps one
                // slot per item. For example, three items with the middle one null give an object,
                // then null, then an object.
                ResourceSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }

        /// The JsonTypeInfo for <see cref="global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions"/>.
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions> SourceExtensions => _SourceExtensions ??= Create_SourceExtensions(Options, makeReadOnly: true);
        /// <summary>
        /// Builds metadata for the SourceExtensions enum, which is treated as a single value rather
        /// than as an object with properties.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions> Create_SourceExtensions(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions> objectInfo;
            JsonConverter? customConverter;
            // A converter registered for SourceExtensions takes precedence here too, replacing the
            // enum converter below.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions>(options, customConverter);
            }
            else
            {
                // Without a registered converter, the library's enum converter built for these
                // options reads and writes the values.
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions>(options, JsonMetadataServices.GetEnumConverter<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.SourceExtensions>(options));
            }
            if (makeReadOnly)
                objectInfo.MakeReadOnly();
            return objectInfo;
        }

        /// The JsonTypeInfo for <see cref="global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source"/>.
        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source> Source => _Source ??= Create_Source(Options, makeReadOnly: true);

        /// <summary>
        /// Builds Source metadata in the same two-way pattern as Create_Resource. SourcePropInit
        /// supplies the members and SourceSerializeHandler is the direct writer.
        /// </summary>
        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source> Create_Source(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source> objectInfo;
            JsonConverter? customConverter;
            // Any converter registered for Source wins, and then none of the object metadata below
            // is used.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source>(options, customConverter);
            }
            else
            {
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source> objectInfo2 = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source>
                {
                    // On read, the library calls this parameterless creator before assigning each
                    // member through its setter.
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.SourceDtos.Source(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => SourcePropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = SourceSerializeHandler
                };
                // Binds the Source creator and delegates to the options. The property list stays
                // unbuilt until the library first requests it through SourcePropInit.
                objectInfo = JsonMetadataServices.CreateObjectInfo(options, objectInfo2);
            }
            // The result is left unfrozen when makeReadOnly is false, so the caller can still
            // adjust the metadata before use.
            if (makeReadOnly)
                objectInfo.MakeReadOnly();
            return objectInfo;
        }
    }
}
