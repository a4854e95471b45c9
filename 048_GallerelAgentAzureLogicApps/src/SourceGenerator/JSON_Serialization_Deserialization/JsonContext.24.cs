/*
 * Supplies hand-wired System.Text.Json metadata and direct writers for AppSettingsDTO and LinkDto,
 * and exposes cached type info for LinkDto and List<LinkDto>. Each PropInit method builds an array
 * of property descriptors. Their getters and setters cast the boxed object to the concrete type,
 * and the library uses them for metadata-driven reading and writing. Each SerializeHandler writes
 * the same properties straight to a Utf8JsonWriter in a fixed order, bypassing the descriptors.
 * Create_LinkDto joins the two: it prefers a converter registered on the options, otherwise builds
 * object info from LinkDtoPropInit and LinkDtoSerializeHandler, then freezes it when asked.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.File;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;

using Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi;
using Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub;
using Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Agent.AzureLogicApps.Models.ViewModels;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

#region JSonContext

/// <summary>
/// Serializer context for System.Text.Json. Configured for building JSON back and forth.
/// </summary>
public partial class JsonContext : JsonSerializerContext {

	#region AppSettingsDTOSerializeHandler

	/// <summary>
	/// Builds the ten property descriptors of AppSettingsDTO, filling array slots 0 to 9 in the
	/// order of the blocks below. The array size must grow with any new block, or the next index
	/// write throws IndexOutOfRangeException.
	/// </summary>
	private static JsonPropertyInfo[] AppSettingsDTOPropInit(JsonSerializerOptions options) {
		JsonPropertyInfo[] properties = new JsonPropertyInfo[10];

		// JsonPropertyName maps the lowercase JSON key "id" onto the Id property, so a payload key
		// "id" fills Id on read. A null Converter leaves the choice of string converter to the
		// options.
		var info0 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).Id,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Id = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Id",
			JsonPropertyName = "id"
		};
		// CreatePropertyInfo turns the plain value bag into metadata bound to these options. Its
		// generic argument must match the property type used in the values object.
		JsonPropertyInfo info1 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info0);
		properties[0] = info1;

		var info2 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).Name,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Name = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Name",
			JsonPropertyName = "name"
		};
		JsonPropertyInfo info3 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info2);
		properties[1] = info3;

		var info4 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).Type,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Type = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Type",
			JsonPropertyName = "type"
		};
		JsonPropertyInfo info5 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info4);
		properties[2] = info5;

		var info6 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).Location,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Location = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Location",
			JsonPropertyName = "location"
		};
		JsonPropertyInfo info7 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info6);
		properties[3] = info7;

		// Tags is a string-keyed dictionary with nullable values. Its descriptor takes the
		// dictionary type as its generic argument, so the contents are read and written through
		// that type's metadata.
		var info8 = new JsonPropertyInfoValues<Dictionary<string, string?>?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).Tags,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Tags = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Tags",
			JsonPropertyName = "tags"
		};
		JsonPropertyInfo info9 = JsonMetadataServices.CreatePropertyInfo<Dictionary<string, string?>?>(options, info8);
		properties[4] = info9;

		var info10 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).Kind,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Kind = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Kind",
			JsonPropertyName = "kind"
		};
		JsonPropertyInfo info11 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info10);
		properties[5] = info11;

		// Properties reuses the dictionary shape of Tags, with its own lowercase key "properties".
		var info12 = new JsonPropertyInfoValues<Dictionary<string, string?>?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
		Getter = static (obj) => ((AppSettingsDTO)obj).Properties,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).Properties = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Properties",
			JsonPropertyName = "properties"
		};
		JsonPropertyInfo info13 = JsonMetadataServices.CreatePropertyInfo<Dictionary<string, string?>?>(options, info12);
		properties[6] = info13;

		// ResourceGroupName has no setter here, so reading JSON never assigns it. A null
		// JsonPropertyName means the key comes from PropertyName, subject to any naming policy on
		// the options, rather than from a fixed lowercase key.
		var info14 = new JsonPropertyInfoValues<string?> {
	IsProperty = true,
	IsPublic = true,
	IsVirtual = false,
	DeclaringType = typeof(AppSettingsDTO),
	Converter = null,
	Getter = static (obj) => ((AppSettingsDTO)obj).ResourceGroupName,
	Setter = null,
	IgnoreCondition = null,
	HasJsonInclude = false,
	IsExtensionData = false,
	NumberHandling = null,
	PropertyName = "ResourceGroupName",
	JsonPropertyName = null
		};
		JsonPropertyInfo info15 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info14);
		properties[7] = info15;

		// SubscriptionId follows the same pattern as ResourceGroupName: it is emitted from the
		// getter and skipped on read.
		var info16 = new JsonPropertyInfoValues<string?> {
	IsProperty = true,
	IsPublic = true,
	IsVirtual = false,
	DeclaringType = typeof(AppSettingsDTO),
	Converter = null,
	Getter = static (obj) => ((AppSettingsDTO)obj).SubscriptionId,
	Setter = null,
	IgnoreCondition = null,
	HasJsonInclude = false,
	IsExtensionData = false,
	NumberHandling = null,
	PropertyName = "SubscriptionId",
	JsonPropertyName = null
		};
		JsonPropertyInfo info17 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info16);
		properties[8] = info17;

		// Unlike the two above, this property keeps its setter, so it round-trips. With no
		// explicit JSON name, it uses the PropertyName spelling.
		var info18 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(AppSettingsDTO),
			Converter = null,
			Getter = static (obj) => ((AppSettingsDTO)obj).APPINSIGHTS_INSTRUMENTATIONKEY,
			Setter = static (obj, value) => ((AppSettingsDTO)obj).APPINSIGHTS_INSTRUMENTATIONKEY = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "APPINSIGHTS_INSTRUMENTATIONKEY",
			JsonPropertyName = null
		};
		JsonPropertyInfo info19 = JsonMetadataServices.CreatePropertyInfo<string?>(options, info18);
		properties[9] = info19;

		return properties;
	}

	/// <summary>
	/// Writes AppSettingsDTO directly without consulting the property descriptors. A property added
	/// to AppSettingsDTOPropInit must also be added here, or it will be read but never written. A
	/// null instance becomes the JSON literal null and nothing else.
	/// </summary>
	private void AppSettingsDTOSerializeHandler(Utf8JsonWriter writer, AppSettingsDTO? value) {
		if (value == null) {
			writer.WriteNullValue();
			return;
		}

		writer.WriteStartObject();

		// Utf8JsonWriter.WriteString emits JSON null for a null string, so a missing scalar value
		// still produces its key.
		writer.WriteString(PropName_id, value.Id);
		writer.WriteString(PropName_name, value.Name);
		writer.WriteString(PropName_type, value.Type);
		writer.WriteString(PropName_location, value.Location);
		// Dictionaries are written as a property name followed by a nested value from the shared
		// dictionary handler, since WriteString only covers scalars.
		writer.WritePropertyName(PropName_tags);
		DictionaryStringStringSerializeHandler(writer, value.Tags);
		writer.WriteString(PropName_kind, value.Kind);
		writer.WritePropertyName(PropName_properties);
		DictionaryStringStringSerializeHandler(writer, value.Properties);
		// These three are written even though two of them have no setter. A write-then-read cycle
		// therefore leaves ResourceGroupName and SubscriptionId unset on the new instance.
		writer.WriteString(PropName_ResourceGroupName, value.ResourceGroupName);
		writer.WriteString(PropName_SubscriptionId, value.SubscriptionId);
		writer.WriteString(PropName_APPINSIGHTS_INSTRUMENTATIONKEY, value.APPINSIGHTS_INSTRUMENTATIONKEY);

		writer.WriteEndObject();
	}
	#endregion

	#region LinkDto

	/// <summary>
	/// Defines the source generated JSON serialization contract metadata for a given type.
	/// </summary>
	public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto> LinkDto => _LinkDto ??= Create_LinkDto(Options, makeReadOnly: true);

	/// <summary>
	/// Builds LinkDto metadata for the given options. The converter lookup runs only when the
	/// options hold at least one converter, which skips the search when there are none.
	/// </summary>
	private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto> Create_LinkDto(JsonSerializerOptions options, bool makeReadOnly) {
		JsonConverter? customConverter = options.Converters.Count > 0 ? GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)) : null;
		// These object values apply only when no custom converter is found. Strict number handling
		// rejects numbers written as JSON strings.
		var objectInfo = new JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto>
		{
			// Reading uses parameterless construction. With no parameterized creator, every
			// property is filled through its setter after the instance exists.
			ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto(),
			ObjectWithParameterizedConstructorCreator = null,
			PropertyMetadataInitializer = _ => LinkDtoPropInit(options),
			ConstructorParameterMetadataInitializer = null,
			NumberHandling = JsonNumberHandling.Strict,
			SerializeHandler = LinkDtoSerializeHandler
		};

		// A custom converter found for LinkDto takes over entirely. In that case the object values
		// above, including the serialize handler and property initializer, go unused.
		JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto>
typeInfo = customConverter != null
				? JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto>(options, customConverter)
				: JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto>(options, objectInfo);

		// The public accessor passes true, so the cached metadata cannot be changed afterwards. A
		// caller passing false gets an instance it can still customize before first use.
		if (makeReadOnly)
		{
			typeInfo.MakeReadOnly();
		}
		return typeInfo;
	}

	/// <summary>
	/// Builds three descriptors for LinkDto. Here the JSON names match the C# names exactly (Href,
	/// Rel, Name), instead of the lowercase keys used for AppSettingsDTO.
	/// </summary>
	private static JsonPropertyInfo[] LinkDtoPropInit(JsonSerializerOptions options) {
		JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

		// Href is a System.Uri, so reading turns the JSON value into a Uri through the converter
		// the options supply for that type.
		var info0 = new JsonPropertyInfoValues<global::System.Uri?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto),
			Converter = null,
			Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)obj).Href,
			Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)obj).Href = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Href",
			JsonPropertyName = "Href"
		};
		// The generic argument is inferred from the values object, giving Uri? for this
		// descriptor.
		JsonPropertyInfo info1 = JsonMetadataServices.CreatePropertyInfo(options, info0);
		properties[0] = info1;

		var info2 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto),
			Converter = null,
			Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)obj).Rel,
			Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)obj).Rel = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Rel",
			JsonPropertyName = "Rel"
		};
		JsonPropertyInfo info3 = JsonMetadataServices.CreatePropertyInfo(options, info2);
		properties[1] = info3;

		var info6 = new JsonPropertyInfoValues<string?> {
			IsProperty = true,
			IsPublic = true,
			IsVirtual = false,
			DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto),
			Converter = null,
			Getter = static (obj) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)obj).Name,
			Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto)obj).Name = value!,
			IgnoreCondition = null,
			HasJsonInclude = false,
			IsExtensionData = false,
			NumberHandling = null,
			PropertyName = "Name",
			JsonPropertyName = "Name"
		};
		JsonPropertyInfo info7 = JsonMetadataServices.CreatePropertyInfo(options, info6);
		properties[2] = info7;

		return properties;
	}

	/// <summary>
	/// Direct writer for LinkDto, wired in as SerializeHandler above. It must list the same
	/// properties as LinkDtoPropInit to keep reads and writes symmetric. A null instance writes the
	/// JSON literal null.
	/// </summary>
	private void LinkDtoSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto? value)
	{
		if (value == null)
		{
			writer.WriteNullValue();
			return;
		}

		writer.WriteStartObject();

		writer.WritePropertyName(PropName_Href);
		// Utf8JsonWriter has no overload for Uri, so after the property name, Href is written
		// through the Uri type info exposed by Default.
		JsonSerializer.Serialize(writer, value.Href, Default.Uri);
		// Rel and Name go out as plain strings, and a null value becomes JSON null while its key
		// is still written.
		writer.WriteString(PropName_Rel, value.Rel);
		writer.WriteString(PropName_Name, value.Name);

		writer.WriteEndObject();
	}
	#endregion

	#region ListLinkDto

	/// <summary>
	/// Defines the source generated JSON serialization contract metadata for a given type.
	/// </summary>
	public JsonTypeInfo<List<global::Gallerel.Agent.AzureLogicApps.Models.DTO.Gallerel.ApiCollection.LinkDto>> ListLinkDto => _ListLinkDto ??= Create_ListLinkDto(Options, makeReadOnly : true);
	#endregion
}
#endregion
