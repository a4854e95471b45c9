/*
 * Supplies System.Text.Json metadata and direct writers for two Azure location DTOs, LocationDto
 * and LocationMetadataDto, inside a partial JsonSerializerContext. The LocationDto property builds
 * its type info on first read through Create_LocationDto and caches it. Each Create_ method either
 * wraps a custom converter found in the options, or describes the type with a parameterless
 * creator, a property list built by its PropInit method, and a SerializeHandler that writes JSON
 * directly. The writers emit camelCase names from the class's PropName_ fields in a fixed order.
 * LocationDtoSerializeHandler nests LocationMetadataDtoSerializeHandler for "metadata", which in
 * turn hands "pairedRegion" to ListLocationPairedRegionDtoSerializeHandler.
 */
#nullable enable
#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable assigned but never used
#pragma warning disable IDE0060 // Avoid unused parameters

using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : JsonSerializerContext
    {

        /// <summary>
        /// Cached type info for LocationDto, always returned read-only so it cannot be changed once
        /// handed out.
        /// </summary>
        public JsonTypeInfo<LocationDto> LocationDto
        {
            // The ??= fills _LocationDto from the context's Options on first read and reuses it
            // afterwards; it takes no lock, so two threads reading at the same moment may each
            // build an instance and the last assignment is kept.
            get => _LocationDto ??= Create_LocationDto(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Builds the type info for LocationMetadataDto; makeReadOnly defaults to false so a caller
        /// can still adjust the returned metadata before it is frozen.
        /// </summary>
        private JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto> Create_LocationMetadataDto(JsonSerializerOptions options, bool makeReadOnly = false)
        {
            JsonTypeInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto> objectInfo;
            JsonConverter? customConverter;
            // The Count check short-circuits, so the converter lookup is skipped entirely when no
            // converters are registered; a non-null result means the options supply a converter
            // for this type.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto))) != null)
            {
                // With a custom converter the type is treated as a value handled wholly by that
                // converter, so the property list and SerializeHandler below are not used.
                objectInfo = JsonMetadataServices.CreateValueInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto>(options, customConverter);
            }
            else
            {
                // Without a converter the type is described as an object: created with new
                // LocationMetadataDto() and filled through property setters, since no
                // parameterized constructor or constructor parameter metadata is given.
                var objectInfoValues = new JsonObjectInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto>
                {
                    ObjectCreator = () => new Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => LocationMetadataDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = LocationMetadataDtoSerializeHandler
                };

                objectInfo = JsonMetadataServices.CreateObjectInfo<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto>(options, objectInfoValues);
            }

            // Freezing must happen after the object info is fully configured; later changes to a
            // read-only type info are rejected.
            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }
            return objectInfo;
        }

        private static JsonPropertyInfo[] LocationMetadataDtoPropInit(JsonSerializerOptions options)
        {
            // The array length of 7 must match the number of property blocks filled below, indexes
            // 0 through 6; adding a property means growing this size and adding a matching block.
            var properties = new JsonPropertyInfo[7];

            // Each block maps one C# property to its camelCase JSON name, with static getter and
            // setter lambdas that cast the boxed object back to LocationMetadataDto; Converter
            // null lets the options pick the converter for the property type.
            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).GeographyGroup,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).GeographyGroup = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "GeographyGroup",
                JsonPropertyName = "geographyGroup"
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);


            // Latitude and Longitude are typed string?, so they bind only to JSON strings; a bare
            // JSON number in these fields cannot be read into them.
            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).Latitude,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).Latitude = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Latitude",
                JsonPropertyName = "latitude"
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);


            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).Longitude,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).Longitude = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Longitude",
                JsonPropertyName = "longitude"
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);


            // PairedRegion is a nullable list of LocationPairedRegionDto; its element metadata is
            // resolved from the options when this property is used, not built here.
            var info3 = new JsonPropertyInfoValues<List<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationPairedRegionDto>?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).PairedRegion,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).PairedRegion = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PairedRegion",
                JsonPropertyName = "pairedRegion"
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);


            var info4 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).PhysicalLocation,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).PhysicalLocation = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "PhysicalLocation",
                JsonPropertyName = "physicalLocation"
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);


            var info5 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).RegionCategory,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).RegionCategory = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RegionCategory",
                JsonPropertyName = "regionCategory"
            };
            properties[5] = JsonMetadataServices.CreatePropertyInfo(options, info5);


            var info6 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto),
                Converter = null,
                Getter = static obj => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).RegionType,
                Setter = static (obj, value) => ((Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto)obj).RegionType = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RegionType",
                JsonPropertyName = "regionType"
            };
            properties[6] = JsonMetadataServices.CreatePropertyInfo(options, info6);


            // Array order follows the declaration order above, geographyGroup first and regionType
            // last.
            return properties;
        }

        /// <summary>
        /// Fast-path writer that produces the JSON for one LocationMetadataDto straight to the
        /// Utf8JsonWriter, without going through the property metadata.
        /// </summary>
        private void LocationMetadataDtoSerializeHandler(Utf8JsonWriter writer, Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto? value)
        {
            // A null object becomes a JSON null value rather than an empty object, which is what
            // the parent writes for a missing "metadata".
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Each string property is always written, even when null; Utf8JsonWriter.WriteString
            // writes JSON null for a null string, so no key is ever omitted.
            writer.WriteString(PropName_geographyGroup, value.GeographyGroup);
            writer.WriteString(PropName_latitude, value.Latitude);
            writer.WriteString(PropName_longitude, value.Longitude);
            // The property name is written here and the list writer must then produce exactly one
            // value, either an array or a null, or the writer is left in an invalid state.
            writer.WritePropertyName(PropName_pairedRegion);
            ListLocationPairedRegionDtoSerializeHandler(writer, value.PairedRegion);
            // Names follow the same order as the property array. For an object where only
            // GeographyGroup is "Europe", the output is
            // {"geographyGroup":"Europe","latitude":null,"longitude":null,"pairedRegion":…,"physicalLocation":null,"regionCategory":null,"regionType":null}.
            writer.WriteString(PropName_physicalLocation, value.PhysicalLocation);
            writer.WriteString(PropName_regionCategory, value.RegionCategory);
            writer.WriteString(PropName_regionType, value.RegionType);

            // Closes the object opened above; every non-null path writes one start and one end so
            // nesting stays balanced.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Same pattern as Create_LocationMetadataDto, for LocationDto; the LocationDto property
        /// calls it with makeReadOnly true.
        /// </summary>
        private JsonTypeInfo<LocationDto> Create_LocationDto(JsonSerializerOptions options, bool makeReadOnly = false)
        {
            JsonTypeInfo<LocationDto> objectInfo;
            JsonConverter? customConverter;
            // A registered converter for LocationDto takes over the whole type, including its
            // nested Metadata.
            if (options.Converters.Count > 0 && (customConverter = GetRuntimeProvidedCustomConverter(options, typeof(LocationDto))) != null)
            {
                objectInfo = JsonMetadataServices.CreateValueInfo<LocationDto>(options, customConverter);
            }
            else
            {
                // No nested type info is created here; the LocationMetadataDto info for the
                // Metadata property comes from the options when that property is first used.
                var objectInfoValues = new JsonObjectInfoValues<LocationDto>
                {
                    ObjectCreator = () => new LocationDto(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => LocationDtoPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = JsonNumberHandling.Strict,
                    SerializeHandler = LocationDtoSerializeHandler
                };

                objectInfo = JsonMetadataServices.CreateObjectInfo<LocationDto>(options, objectInfoValues);
            }

            if (makeReadOnly)
            {
                objectInfo.MakeReadOnly();
            }
            return objectInfo;
        }

        private static JsonPropertyInfo[] LocationDtoPropInit(JsonSerializerOptions options)
        {
            // Five entries, one per property block below; the size and the blocks must stay in
            // step.
            var properties = new JsonPropertyInfo[5];

            // Id, Name, DisplayName and RegionalDisplayName are all nullable strings mapped to
            // camelCase JSON names.
            var info0 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LocationDto),
                Converter = null,
                Getter = static obj => ((LocationDto)obj).Id,
                Setter = static (obj, value) => ((LocationDto)obj).Id = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Id",
                JsonPropertyName = "id"
            };
            properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);


            var info1 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LocationDto),
                Converter = null,
                Getter = static obj => ((LocationDto)obj).Name,
                Setter = static (obj, value) => ((LocationDto)obj).Name = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Name",
                JsonPropertyName = "name"
            };
            properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);


            var info2 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LocationDto),
                Converter = null,
                Getter = static obj => ((LocationDto)obj).DisplayName,
                Setter = static (obj, value) => ((LocationDto)obj).DisplayName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DisplayName",
                JsonPropertyName = "displayName"
            };
            properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);


            var info3 = new JsonPropertyInfoValues<string?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LocationDto),
                Converter = null,
                Getter = static obj => ((LocationDto)obj).RegionalDisplayName,
                Setter = static (obj, value) => ((LocationDto)obj).RegionalDisplayName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "RegionalDisplayName",
                JsonPropertyName = "regionalDisplayName"
            };
            properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);


            // Metadata links the two types: reading a "metadata" object creates a
            // LocationMetadataDto through its own object info.
            var info4 = new JsonPropertyInfoValues<Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.LocationMetadataDto?>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(LocationDto),
                Converter = null,
                Getter = static obj => ((LocationDto)obj).Metadata,
                Setter = static (obj, value) => ((LocationDto)obj).Metadata = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Metadata",
                JsonPropertyName = "metadata"
            };
            properties[4] = JsonMetadataServices.CreatePropertyInfo(options, info4);


            // Order here runs id, name, displayName, regionalDisplayName, metadata, the same order
            // the writer below uses.
            return properties;
        }

        /// <summary>
        /// Direct writer for LocationDto; it calls the metadata writer itself instead of asking the
        /// serializer to resolve that type.
        /// </summary>
        private void LocationDtoSerializeHandler(Utf8JsonWriter writer, LocationDto? value)
        {
            // A null LocationDto is written as JSON null, matching the nested writer's behavior.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // Null strings are written as JSON null, so all five keys always appear.
            writer.WriteString(PropName_id, value.Id);
            writer.WriteString(PropName_name, value.Name);
            writer.WriteString(PropName_displayName, value.DisplayName);
            writer.WriteString(PropName_regionalDisplayName, value.RegionalDisplayName);
            // The name is written first and the nested writer always supplies the value: an
            // object, or null when Metadata is null. The result looks like
            // {"id":…,"name":…,"displayName":…,"regionalDisplayName":…,"metadata":{…}}.
            writer.WritePropertyName(PropName_metadata);
            LocationMetadataDtoSerializeHandler(writer, value.Metadata);

            // Closes the outer object after the nested metadata object has been closed by its own
            // writer.
            writer.WriteEndObject();
        }
    }
}
