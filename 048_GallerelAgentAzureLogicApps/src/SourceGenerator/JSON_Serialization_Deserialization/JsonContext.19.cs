/*
 * Describes how SpecificWorkflowSetting objects map to JSON for a System.Text.Json serializer
 * context, without reflection. SpecificWorkflowSettingPropInit builds fifteen property
 * descriptors. Each one pairs a JSON name with typed getter and setter lambdas that the serializer
 * calls while reading and writing. SpecificWorkflowSettingSerializeHandler writes an instance
 * straight to a Utf8JsonWriter in the same fixed order, and hands the nullable date and the enum
 * to metadata reached through Default. ListSpecificWorkflowSetting builds the metadata for a list
 * of these settings on first access and keeps it in a backing field, so later reads reuse the same
 * object.
 */
#nullable disable annotations

namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Subscription;

public partial class JsonContext : JsonSerializerContext
{
    /// <summary>
    /// Creates the property metadata for type SpecificWorkflowSetting.
    /// </summary>
    private static JsonPropertyInfo[] SpecificWorkflowSettingPropInit(JsonSerializerOptions options)
    {
        // The size of 15 matches the assignments below, indices 0 through 14. A property added to
        // the model needs both a larger array and a new slot here, or the serializer has no
        // descriptor for it.
        JsonPropertyInfo[] properties = new JsonPropertyInfo[15];
        // ClearDateTimeUTC uses Nullable<DateTime>, so the getter can return null and the setter
        // accepts null. With Converter null, the converter is resolved from options for that type.
        // IgnoreCondition and NumberHandling null mean the defaults in options apply and no
        // per-property override is made.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<Nullable<DateTime>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SpecificWorkflowSetting),
                Converter = null,
                Getter = static (obj) => ((SpecificWorkflowSetting)obj).ClearDateTimeUTC,
                Setter = static (obj, value) => ((SpecificWorkflowSetting)obj).ClearDateTimeUTC = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ClearDateTimeUTC",
                JsonPropertyName = null
            });
        // UseGlobalThresholds is a plain bool, so its JSON value must be true or false and there
        // is no null state. When the property is absent from the input, the setter is not called
        // and the instance keeps its existing value.
        properties[1] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SpecificWorkflowSetting),
                Converter = null,
                Getter = static (obj) => ((SpecificWorkflowSetting)obj).UseGlobalThresholds,
                Setter = static (obj, value) => ((SpecificWorkflowSetting)obj).UseGlobalThresholds = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "UseGlobalThresholds",
                JsonPropertyName = null
            });
        // A string is a reference type, so ShortName can hold null. The setter stores whatever the
        // reader produced, including null from a JSON null literal.
        properties[2] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SpecificWorkflowSetting),
                Converter = null,
                Getter = static (obj) => ((SpecificWorkflowSetting)obj).ShortName,
                Setter = static (obj, value) => ((SpecificWorkflowSetting)obj).ShortName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ShortName",
                JsonPropertyName = null
            });
        // JsonPropertyName is null, so the JSON name comes from PropertyName "WebSite", passed
        // through any naming policy set in options.
        properties[3] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SpecificWorkflowSetting),
                Converter = null,
                Getter = static (obj) => ((SpecificWorkflowSetting)obj).WebSite,
                Setter = static (obj, value) => ((SpecificWorkflowSetting)obj).WebSite = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WebSite",
                JsonPropertyName = null
            });
        // ResourceGroupName is the last entry here whose DeclaringType is SpecificWorkflowSetting.
        // The next ten entries name ExecutionAndDurationSettings instead.
        properties[4] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(SpecificWorkflowSetting),
                Converter = null,
                Getter = static (obj) => ((SpecificWorkflowSetting)obj).ResourceGroupName,
                Setter = static (obj, value) => ((SpecificWorkflowSetting)obj).ResourceGroupName = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "ResourceGroupName",
                JsonPropertyName = null
            });
        // From this slot on, the getters and setters cast obj to ExecutionAndDurationSettings. The
        // object the serializer hands in must therefore be convertible to that type, or the cast
        // throws InvalidCastException.
        properties[5] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).Description,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).Description = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Description",
                JsonPropertyName = null
            });
        // LookbackTimeSpan has the enum type LookBackTimeSpanEnum. Because Converter is null, the
        // converter that options supply for that enum decides whether it is read and written as a
        // number or a name.
        properties[6] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<LookBackTimeSpanEnum>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).LookbackTimeSpan,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).LookbackTimeSpan = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "LookbackTimeSpan",
                JsonPropertyName = null
            });
        // This int entry and those after it have NumberHandling null, so options alone decide
        // whether quoted numbers such as "30" are accepted. Otherwise a bare JSON number like 30
        // is expected.
        properties[7] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).DurationWarning,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).DurationWarning = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DurationWarning",
                JsonPropertyName = null
            });
        // DurationError has the same shape as DurationWarning. A JSON number outside the int
        // range, or one with a fractional part, fails when read and is not truncated.
        properties[8] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).DurationError,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).DurationError = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "DurationError",
                JsonPropertyName = null
            });
        // MinExecutionCountWarning is read and written as a plain int. A missing value in the
        // input leaves the property at whatever the instance was constructed with.
        properties[9] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).MinExecutionCountWarning,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).MinExecutionCountWarning = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinExecutionCountWarning",
                JsonPropertyName = null
            });
        // MinExecutionCountError is described in the same way. Slots 9 through 14 differ only in
        // the property each getter and setter touch.
        properties[10] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).MinExecutionCountError,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).MinExecutionCountError = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MinExecutionCountError",
                JsonPropertyName = null
            });
        // MaxExecutionCountWarning: the getter and setter go through the same
        // ExecutionAndDurationSettings cast as slots 5 to 14.
        properties[11] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).MaxExecutionCountWarning,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).MaxExecutionCountWarning = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxExecutionCountWarning",
                JsonPropertyName = null
            });
        // MaxExecutionCountError, the paired error value for the preceding warning entry.
        properties[12] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).MaxExecutionCountError,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).MaxExecutionCountError = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxExecutionCountError",
                JsonPropertyName = null
            });
        // MaxInvocationCountWarning is still declared on ExecutionAndDurationSettings, so the same
        // cast rule applies.
        properties[13] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).MaxInvocationCountWarning,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).MaxInvocationCountWarning = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxInvocationCountWarning",
                JsonPropertyName = null
            });
        // MaxInvocationCountError fills index 14, the last slot. The array therefore has no null
        // entries when it is returned.
        properties[14] = JsonMetadataServices.CreatePropertyInfo(
            options,
            new JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(ExecutionAndDurationSettings),
                Converter = null,
                Getter = static (obj) => ((ExecutionAndDurationSettings)obj).MaxInvocationCountError,
                Setter = static (obj, value) => ((ExecutionAndDurationSettings)obj).MaxInvocationCountError = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "MaxInvocationCountError",
                JsonPropertyName = null
            });

        // The order of the returned array matches the order in which
        // SpecificWorkflowSettingSerializeHandler writes properties. Keeping the two in step keeps
        // the property order of the output consistent between them.
        return properties;
    }

    /// <summary>
    /// JsonSerializationHandler for type SpecificWorkflowSetting
    /// </summary>
    /// <param name="writer">The <see cref="Utf8JsonWriter"/> object to write to.</param>
    /// <param name="value">An instance of the model type.</param>
    private void SpecificWorkflowSettingSerializeHandler(Utf8JsonWriter writer, SpecificWorkflowSetting value)
    {
        // A null instance is written as the JSON null literal, not an empty object. For example, a
        // null element inside a List<SpecificWorkflowSetting> appears as null in the array.
        if (value == null)
        {
            // No start or end object is written on this path, so the writer's depth is unchanged
            // and the caller can keep writing.
            writer.WriteNullValue();
        }
        else
        {
            // Opens the object. The writes that follow must end with the matching WriteEndObject
            // below, or the output is left incomplete.
            writer.WriteStartObject();
            // There is no direct writer overload for Nullable<DateTime>. The name is written
            // first, and Default.NullableDateTime then writes either the date or null as the
            // value.
            writer.WritePropertyName(PropName_ClearDateTimeUTC);
            JsonSerializer.Serialize(writer, value.ClearDateTimeUTC, Default.NullableDateTime);
            // Writes the name and a true or false literal in one call. For example, false produces
            // "UseGlobalThresholds":false.
            writer.WriteBoolean(PropName_UseGlobalThresholds, value.UseGlobalThresholds);
            // When the string is null, Utf8JsonWriter.WriteString writes the JSON null literal.
            // For example, a null ShortName produces "ShortName":null and never an empty string.
            writer.WriteString(PropName_ShortName, value.ShortName);
            // WebSite is escaped by the writer, so quotes or control characters in the value
            // cannot break the surrounding JSON.
            writer.WriteString(PropName_WebSite, value.WebSite);
            // ResourceGroupName is written the same way, with null giving a JSON null.
            writer.WriteString(PropName_ResourceGroupName, value.ResourceGroupName);
            // Description is read from the ExecutionAndDurationSettings members through value, but
            // it is written as part of the same flat object. The output has no nested section for
            // these members.
            writer.WriteString(PropName_Description, value.Description);
            // The enum value goes through Default.LookBackTimeSpanEnum, so its converter, not this
            // handler, decides how the value appears. The name has to be written first because
            // that Serialize call writes only a value.
            writer.WritePropertyName(PropName_LookbackTimeSpan);
            JsonSerializer.Serialize(writer, value.LookbackTimeSpan, Default.LookBackTimeSpanEnum);
            // Ints are written as bare numbers. For example, a DurationWarning of 30 produces
            // "DurationWarning":30.
            writer.WriteNumber(PropName_DurationWarning, value.DurationWarning);
            // DurationError follows the same pattern. Negative values such as -1 are written
            // as-is, because nothing here checks the range.
            writer.WriteNumber(PropName_DurationError, value.DurationError);
            // MinExecutionCountWarning is written unchanged. Zero is written as 0 and is not
            // skipped.
            writer.WriteNumber(PropName_MinExecutionCountWarning, value.MinExecutionCountWarning);
            // MinExecutionCountError, written in the same position as its descriptor in the array.
            writer.WriteNumber(PropName_MinExecutionCountError, value.MinExecutionCountError);
            // MaxExecutionCountWarning, a number written under its own property name.
            writer.WriteNumber(PropName_MaxExecutionCountWarning, value.MaxExecutionCountWarning);
            // MaxExecutionCountError, with no comparison against the matching warning value.
            writer.WriteNumber(PropName_MaxExecutionCountError, value.MaxExecutionCountError);
            // MaxInvocationCountWarning, written straight from the instance.
            writer.WriteNumber(PropName_MaxInvocationCountWarning, value.MaxInvocationCountWarning);
            // MaxInvocationCountError is the last property written, matching index 14 of the
            // descriptor array.
            writer.WriteNumber(PropName_MaxInvocationCountError, value.MaxInvocationCountError);
            // Closes the object opened above and returns the writer to the depth it had on entry,
            // so the caller can continue with the next value or array element.
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// Defined metadata for type List{SpecificWorkflowSetting}
    /// </summary>
    public JsonTypeInfo<List<SpecificWorkflowSetting>> ListSpecificWorkflowSetting => _ListSpecificWorkflowSetting ??= Create_ListSpecificWorkflowSetting(Options, true);
}
