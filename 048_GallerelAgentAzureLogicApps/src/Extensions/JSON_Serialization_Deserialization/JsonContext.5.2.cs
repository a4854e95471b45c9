/*
 * Supplies System.Text.Json metadata and a direct writer for workflow settings types, as part of a
 * serializer context. SpecificWorkflowSettingSerializeHandler writes a SpecificWorkflowSetting as
 * a JSON object field by field, handing the nullable date and the lookback enum to their own type
 * infos. The WorkflowConfiguration property resolves its type info through Options once and caches
 * it. Create_WorkflowConfiguration builds that info unless a runtime custom converter is
 * registered, and in either case records this context as the originating resolver.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Gallerel.Agent.AzureLogicApps.Extensions.JSON_Serialization_Deserialization
{
    public partial class JsonContext : JsonSerializerContext
    {
        private void SpecificWorkflowSettingSerializeHandler(Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.SpecificWorkflowSetting? value)
        {
            // A null setting becomes JSON null rather than an empty object.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            // Serialize below writes only a value, so the property name must be written first.
            writer.WritePropertyName(PropName_ClearDateTimeUTC);
            // The NullableDateTime type info decides how a missing ClearDateTimeUTC is written.
            JsonSerializer.Serialize(writer, value.ClearDateTimeUTC, NullableDateTime);
            writer.WriteBoolean(PropName_UseGlobalThresholds, value.UseGlobalThresholds);
            writer.WriteString(PropName_ShortName, value.ShortName);
            writer.WriteString(PropName_WebSite, value.WebSite);
            writer.WriteString(PropName_ResourceGroupName, value.ResourceGroupName);
            writer.WriteString(PropName_Description, value.Description);
            writer.WritePropertyName(PropName_LookbackTimeSpan);
            // The LookBackTimeSpanEnum type info owns the enum's format, so converter settings
            // there decide whether a name or a number is emitted.
            JsonSerializer.Serialize(writer, value.LookbackTimeSpan, LookBackTimeSpanEnum);
            // The duration and count thresholds are written as plain JSON numbers in a fixed
            // order.
            writer.WriteNumber(PropName_DurationWarning, value.DurationWarning);
            writer.WriteNumber(PropName_DurationError, value.DurationError);
            writer.WriteNumber(PropName_MinExecutionCountWarning, value.MinExecutionCountWarning);
            writer.WriteNumber(PropName_MinExecutionCountError, value.MinExecutionCountError);
            writer.WriteNumber(PropName_MaxExecutionCountWarning, value.MaxExecutionCountWarning);
            writer.WriteNumber(PropName_MaxExecutionCountError, value.MaxExecutionCountError);
            writer.WriteNumber(PropName_MaxInvocationCountWarning, value.MaxInvocationCountWarning);
            writer.WriteNumber(PropName_MaxInvocationCountError, value.MaxInvocationCountError);
            writer.WriteEndObject();
        }

        public JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration> WorkflowConfiguration
        {
            // The ??= keeps the first resolved instance in _WorkflowConfiguration so later reads
            // skip the Options lookup.
            get => _WorkflowConfiguration ??= (JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration>)Options.GetTypeInfo(typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration));
        }

        private JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration> Create_WorkflowConfiguration(JsonSerializerOptions options)
        {
            // When the options carry a custom converter for WorkflowConfiguration, its info is
            // used and the object metadata below is not built.
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration>(options, out JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration> jsonTypeInfo))
            {
                JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration>
                {
                    // Deserialization creates the object with its parameterless constructor and
                    // then sets the properties.
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WorkflowConfigurationPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    ConstructorAttributeProviderFactory = () => typeof(global::Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow.WorkflowConfiguration).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Array.Empty<global::System.Type>(), modifiers: null),
                    SerializeHandler = WorkflowConfigurationSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                // A null NumberHandling leaves the options' number handling in effect for this
                // type.
                jsonTypeInfo.NumberHandling = null;
            }

            // Runs for both branches, so a converter-based info is also tied to this context.
            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
