/*
 * Builds System.Text.Json metadata and write logic for the WebSiteProperties and WebSiteDto types
 * inside the partial JsonContext. WebSitePropertiesPropInit describes thirteen properties, each
 * with a camelCase JSON name and cast-based getter and setter, which the serializer uses for
 * reading and for any writing that cannot use the fast path. WebSitePropertiesSerializeHandler is
 * that fast path: it writes the same thirteen fields in a fixed order, handing list values to
 * ListStringSerializeHandler and the nested object to SitePropertiesSerializeHandler. The
 * WebSiteDto property builds its type info once through Create_WebSiteDto and keeps it in
 * _WebSiteDto. Create_WebSiteDto either wraps a custom converter registered at runtime or builds
 * object metadata from WebSiteDtoPropInit and WebSiteDtoSerializeHandler.
 */
using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{

    public partial class JsonContext
    {
        /// <summary>
        /// Returns one JsonPropertyInfo per WebSiteProperties member, created against the given
        /// options. Every entry uses the same pattern: a JsonPropertyInfoValues record is filled
        /// in, passed to JsonMetadataServices.CreatePropertyInfo, and stored at the next array
        /// index.
        /// </summary>
        private static JsonPropertyInfo[] WebSitePropertiesPropInit(JsonSerializerOptions options)
        {
            // The array length has to equal the number of entries filled in below. Adding a
            // property without raising 13 overflows the array, and raising it without filling the
            // new slot leaves a null entry.
            JsonPropertyInfo[] properties = new JsonPropertyInfo[13];

            // Converter = null lets the converter for string come from the options. The null
            // IgnoreCondition and NumberHandling leave those settings to the options as well. The
            // `!` in the setter only silences nullable warnings, so a JSON null is still stored as
            // null.
            var info0 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).Name,
                Setter = static (obj, value) => ((WebSiteProperties)obj).Name = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Name",
                JsonPropertyName = "name"
            };
            // CreatePropertyInfo ties the descriptor to these options. The JSON name "name" is the
            // key matched on read and written on the metadata path.
            var property0 = JsonMetadataServices.CreatePropertyInfo<string>(options, info0);
            properties[0] = property0;

            var info1 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).State,
                Setter = static (obj, value) => ((WebSiteProperties)obj).State = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "State",
                JsonPropertyName = "state"
            };
            // Stored at index 1, directly after Name, so the array keeps the same order as the
            // fast-path writer.
            var property1 = JsonMetadataServices.CreatePropertyInfo<string>(options, info1);
            properties[1] = property1;

            // The getter hands back the object's own List<string> reference, and the setter stores
            // whatever list deserialization builds for the "hostNames" array.
            var info2 = new JsonPropertyInfoValues<List<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).HostNames,
                Setter = static (obj, value) => ((WebSiteProperties)obj).HostNames = value!,

                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "HostNames",
                JsonPropertyName = "hostNames"
            };
            // The element converter for List<string> is looked up through the options, because no
            // converter is supplied here.
            var property2 = JsonMetadataServices.CreatePropertyInfo<List<string>>(options, info2);
            properties[2] = property2;

            var info3 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).WebSpace,
                Setter = static (obj, value) => ((WebSiteProperties)obj).WebSpace = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "WebSpace",
                JsonPropertyName = "webSpace"
            };
            // Indexes 3 to 7 follow the same string pattern. Only the CLR name, the JSON name and
            // the accessor change.
            var property3 = JsonMetadataServices.CreatePropertyInfo<string>(options, info3);
            properties[3] = property3;

            var info4 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).SelfLink,
                Setter = static (obj, value) => ((WebSiteProperties)obj).SelfLink = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "SelfLink",
                JsonPropertyName = "selfLink"
            };
            // Index 4 maps SelfLink to "selfLink".
            var property4 = JsonMetadataServices.CreatePropertyInfo<string>(options, info4);
            properties[4] = property4;

            var info5 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).RepositorySiteName,
                Setter = static (obj, value) => ((WebSiteProperties)obj).RepositorySiteName = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "RepositorySiteName",
                JsonPropertyName = "repositorySiteName"
            };
            // Index 5 maps RepositorySiteName to "repositorySiteName".
            var property5 = JsonMetadataServices.CreatePropertyInfo<string>(options, info5);
            properties[5] = property5;

            

            // Owner maps to "owner" and is stored at index 6.
            var info6 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).Owner,
                Setter = static (obj, value) => ((WebSiteProperties)obj).Owner = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Owner",
                JsonPropertyName = "owner"
            };
            // Index 6 is in place once this assignment runs.
            var property6 = JsonMetadataServices.CreatePropertyInfo<string>(options, info6);
            properties[6] = property6;

            var info7 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).UsageState,
                Setter = static (obj, value) => ((WebSiteProperties)obj).UsageState = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "UsageState",
                JsonPropertyName = "usageState"
            };
            // Index 7 holds "usageState". The boolean entries follow.
            var property7 = JsonMetadataServices.CreatePropertyInfo<string>(options, info7);
            properties[7] = property7;

            // Because bool is a value type, the setter has no `!`, and a missing "enabled" key
            // leaves the property at its default value of false.
            var info8 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).Enabled,
                Setter = static (obj, value) => ((WebSiteProperties)obj).Enabled = value,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "Enabled",
                JsonPropertyName = "enabled"
            };
            // Index 8 uses CreatePropertyInfo<bool>, so reads expect a JSON true or false literal
            // here.
            var property8 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info8);
            properties[8] = property8;

            // AdminEnabled follows the same bool pattern as Enabled and maps to "adminEnabled".
            var info9 = new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).AdminEnabled,
                Setter = static (obj, value) => ((WebSiteProperties)obj).AdminEnabled = value,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "AdminEnabled",
                JsonPropertyName = "adminEnabled"
            };
            // Index 9 is in place once this assignment runs.
            var property9 = JsonMetadataServices.CreatePropertyInfo<bool>(options, info9);
            properties[9] = property9;

            // EnabledHostNames is the second List<string> property. Like HostNames, its getter
            // returns the list instance itself.
            var info10 = new JsonPropertyInfoValues<List<string>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).EnabledHostNames,
                Setter = static (obj, value) => ((WebSiteProperties)obj).EnabledHostNames = value!,

                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "EnabledHostNames",
                JsonPropertyName = "enabledHostNames"
            };
            // Index 10 reuses the same List<string> type handling as index 2.
            var property10 = JsonMetadataServices.CreatePropertyInfo<List<string>>(options, info10);
            properties[10] = property10;

            // SiteProperties is a nested object. Its own metadata is resolved through the options,
            // not described here.
            var info11 = new JsonPropertyInfoValues<SiteProperties>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).SiteProperties,
                Setter = static (obj, value) => ((WebSiteProperties)obj).SiteProperties = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "SiteProperties",
                JsonPropertyName = "siteProperties"
            };
            // Index 11 links the "siteProperties" key to the nested SiteProperties type.
            var property11 = JsonMetadataServices.CreatePropertyInfo<SiteProperties>(options, info11);
            properties[11] = property11;

            // The last entry. Its index 12 is why the array length is 13.
            var info12 = new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(WebSiteProperties),
                Converter = null,
                Getter = static obj => ((WebSiteProperties)obj).AvailabilityState,
                Setter = static (obj, value) => ((WebSiteProperties)obj).AvailabilityState = value!,
                IgnoreCondition = default(JsonIgnoreCondition?),
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = default(JsonNumberHandling?),
                PropertyName = "AvailabilityState",
                JsonPropertyName = "availabilityState"
            };
            // With index 12 filled, all slots from 0 to 12 are set.
            var property12 = JsonMetadataServices.CreatePropertyInfo<string>(options, info12);
            properties[12] = property12;

            // The caller receives the full, ordered set of properties used for deserializing
            // WebSiteProperties.
            return properties;
        }

        /// <summary>
        /// The fast-path writer. It skips the property array above and writes every field directly,
        /// with no ignore conditions, so all thirteen keys always appear even when their values are
        /// null.
        /// </summary>
        private void WebSitePropertiesSerializeHandler(Utf8JsonWriter writer, WebSiteProperties? value)
        {
            // A null WebSiteProperties is written as a JSON null literal, not as an empty object.
            if (value == null)
            {
                // Writing null here still counts as the one value the caller expects after writing
                // a property name.
                writer.WriteNullValue();
                return;
            }

            // The order of the keys in the output is set by the order of the calls below, not by
            // the index order in WebSitePropertiesPropInit.
            writer.WriteStartObject();
            // The PropName_ fields are pre-encoded names, so the writer does not escape them on
            // each call. If a string value is null, WriteString writes a JSON null for it.
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_state, value.State);
            // The property name is written on its own so the list helper can write the array value
            // that follows. The helper must write exactly one value, or the object becomes invalid
            // JSON.
            writer.WritePropertyName(PropName_hostNames);
            ListStringSerializeHandler(writer, value.HostNames);
            writer.WriteString(PropName_webSpace, value.WebSpace);
            writer.WriteString(PropName_selfLink, value.SelfLink);
            writer.WriteString(PropName_repositorySiteName, value.RepositorySiteName);
            writer.WriteString(PropName_owner, value.Owner);
            writer.WriteString(PropName_usageState, value.UsageState);
            // Booleans are written as the literals true and false, for example "enabled":true.
            writer.WriteBoolean(PropName_enabled, value.Enabled);
            writer.WriteBoolean(PropName_adminEnabled, value.AdminEnabled);
            // EnabledHostNames goes through the same name-then-helper sequence as HostNames.
            writer.WritePropertyName(PropName_enabledHostNames);
            ListStringSerializeHandler(writer, value.EnabledHostNames);
            writer.WritePropertyName(PropName_siteProperties);
            // The nested object is delegated after its name is written, so a null SiteProperties
            // is handled by the nested handler.
            SitePropertiesSerializeHandler(writer, value.SiteProperties);
            writer.WriteString(PropName_availabilityState, value.AvailabilityState);
            // Closes the object opened at the top of this method, so the writer's depth is
            // balanced again.
            writer.WriteEndObject();
        }
    }

    public partial class JsonContext
    {
        /// <summary>
        /// Typed metadata for WebSiteDto. The first read builds it and stores it in _WebSiteDto,
        /// and later reads return the stored instance. ??= does no locking, so threads that read it
        /// for the first time at the same moment can each build an instance.
        /// </summary>
        public JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto> WebSiteDto
        {
            get => _WebSiteDto ??= Create_WebSiteDto(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Produces the JsonTypeInfo for WebSiteDto against the given options. makeReadOnly decides
        /// whether the result is locked before it is returned.
        /// </summary>
        private JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto> Create_WebSiteDto(JsonSerializerOptions options, bool makeReadOnly)
        {
            JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto> info;
            JsonConverter converter;
            // Count > 0 skips the converter lookup when the options hold no converters. A
            // converter registered at runtime for WebSiteDto takes priority over the object
            // metadata built below.
            if (options.Converters.Count > 0 && (converter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto))) != null)
            {
                // On the converter path, the type is treated as a single value handled entirely by
                // that converter, so no property metadata or fast-path writer is attached.
                info = JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto>(options, converter);
            }
            else
            {
                // ObjectCreator uses the parameterless constructor, and no parameterized
                // constructor is described. The property initializer ignores its argument and
                // captures options, so WebSiteDtoPropInit runs against the same options as this
                // method.
                var objectInfo = new JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto>
                {
                    ObjectCreator = static () => new Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WebSiteDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = WebSiteDtoSerializeHandler
                };

                // CreateObjectInfo combines the creator, the property initializer and the
                // fast-path SerializeHandler into object metadata. The serializer uses that
                // handler only when the options allow the fast path.
                info = JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WebSiteDto>(options, objectInfo);
            }

            // The WebSiteDto property always passes true, so the cached instance is locked against
            // later changes.
            if (makeReadOnly)
            {
                // After MakeReadOnly, changing properties or converters on this info throws. Any
                // customisation has to happen before this call.
                info.MakeReadOnly();
            }

            // Returns either the converter-based info or the object info, locked or not depending
            // on makeReadOnly.
            return info;
        }

        
    }
}
