#pragma warning disable 0219, 0162

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Converters;
using System.Text.Json.Serialization.Metadata;
using Gallerel.Agent.AzureLogicApps;
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {

        /// <summary>
        /// Returns metadata bound to the given options. When makeReadOnly is true the result is
        /// frozen before it is returned, so later edits to it throw instead of changing how the
        /// type is handled.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO> Create_WorkflowRunPropertiesDTO(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            // Starts as null, but every path below assigns it before the freeze and the return, so
            // MakeReadOnly is never called on null.
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO> jsonTypeInfo = null;

            JsonConverter? customConverter = null;
            // Skips the converter lookup when no converters are registered, which is the common
            // case and avoids a scan of an empty list.
            if (options.Converters.Count > 0)
            {
                // A non-null result means the options supply a converter that this DTO should use
                // in place of the property-by-property metadata built below.
                customConverter = GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO));
            }

            // A user converter wins. CreateValueInfo treats the DTO as a single value handled
            // entirely by that converter, so PropInit and the serialize handler are never reached
            // on this path.
            if (customConverter != null)
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO>(options, customConverter);
            }
            else
            {
                // Object metadata: how to create an instance, where its properties come from, and
                // an optional direct writer.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO>()
                {
                    // Deserialization needs a public parameterless constructor. Because no
                    // parameterized creator or constructor-parameter metadata is given, every
                    // property is filled through its setter after construction.
                    ObjectCreator = () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = (_) => WorkflowRunPropertiesDTOPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict,
                    SerializeHandler = WorkflowRunPropertiesDTOSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO>(options, objectInfo);
            }

            // The WorkflowRunDTO accessor at the end of the file shows the caching pattern for
            // these infos: it passes makeReadOnly: true, so a cached info is frozen before it is
            // shared.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }
            return jsonTypeInfo;
        }

        /// <summary>
        /// Builds one JsonPropertyInfo per serialized member of the DTO. Each entry pairs a CLR
        /// property name with its camelCase JSON name and gets typed getter and setter delegates.
        /// The array index fixes the order in which the entries are listed.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] WorkflowRunPropertiesDTOPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // The array size must equal the number of entries filled below. Adding a property
            // without raising 11 throws IndexOutOfRangeException, and raising it without filling
            // the new slot leaves a null entry.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[11];

            // Every entry follows this shape. The delegates cast the untyped object to the DTO, a
            // null Converter means the converter is resolved from the options by the property's
            // type, and JsonPropertyName is the key matched in the JSON text.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Code,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Code = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Code",
                JsonPropertyName = "code"
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info0);

            // Nested object property. Its value is read and written through CorrelationDTO's own
            // metadata, which is resolved from the options.
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.CorrelationDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Correlation!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Correlation = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Correlation",
                JsonPropertyName = "correlation"
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.CorrelationDTO>(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).CorrelationId,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).CorrelationId = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "CorrelationId",
                JsonPropertyName = "correlationId"
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info2);

            // Nullable DateTime needs no ! on the setter. A JSON null sets EndTime to null, and a
            // date string is parsed into a DateTime.
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTime>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).EndTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).EndTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "EndTime",
                JsonPropertyName = "endTime"
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.DateTime>>(options, info3);

            // Error holds a SimpleErrorDTO, handled like the other nested objects. A missing
            // "error" key leaves the property at whatever the constructor set.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Error!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Error = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Error",
                JsonPropertyName = "error"
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.SimpleErrorDTO>(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTime>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).StartTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).StartTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "StartTime",
                JsonPropertyName = "startTime"
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.DateTime>>(options, info5);

            // Status is kept as a raw string, so any text from the JSON is accepted without
            // validation here.
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Status,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Status = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Status",
                JsonPropertyName = "status"
            };

            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<string>(options, info6);

            // Trigger is a nested object with its own metadata, following the same pattern as
            // Correlation and Error.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesTriggerDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Trigger!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Trigger = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Trigger",
                JsonPropertyName = "trigger"
            };

            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesTriggerDTO>(options, info7);

            // WaitEndTime is the third nullable DateTime property, with the same rules as EndTime
            // and StartTime.
            var info8 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<global::System.DateTime>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).WaitEndTime,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).WaitEndTime = value,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "WaitEndTime",
                JsonPropertyName = "waitEndTime"
            };

            properties[8] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Nullable<global::System.DateTime>>(options, info8);

            var info9 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowVersionDTO>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Workflow!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Workflow = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Workflow",
                JsonPropertyName = "workflow"
            };

            properties[9] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowVersionDTO>(options, info9);

            // Actions maps action names to WorkflowRunActionPropertiesDTO values. It is the only
            // entry with WhenWritingNull, so metadata-driven writing leaves out a null dictionary
            // instead of emitting "actions": null.
            var info10 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO),
                Converter = null,
                Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Actions!,
                Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO)obj).Actions = value!,
                IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Actions",
                JsonPropertyName = "actions"
            };

            // The last slot, index 10, fills the array exactly, which matches the size chosen
            // above.
            properties[10] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.Collections.Generic.Dictionary<string, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunActionPropertiesDTO>>(options, info10);

            // The returned array order is the order in which the properties are written when the
            // metadata path is used.
            return properties;
        }

        /// <summary>
        /// Writes one DTO as a JSON object in the same order as PropInit. It uses pre-encoded
        /// PropName_ names and hands nested values to their own handlers or to JsonSerializer with
        /// known metadata.
        /// </summary>
        private void WorkflowRunPropertiesDTOSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunPropertiesDTO? value)
        {
            // A null DTO becomes the JSON literal null, and nothing else is written for it.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            // WriteString writes JSON null when the string is null, so "code" is always present
            // even when Code is unset.
            writer.WriteString(PropName_code, value.Code);
            // The property name is written first, then the nested handler writes the value.
            // Correlation is emitted whether or not it is null, unlike Actions.
            writer.WritePropertyName(PropName_correlation);
            CorrelationDTOSerializeHandler(writer, value.Correlation!);
            writer.WriteString(PropName_correlationId, value.CorrelationId);
            writer.WritePropertyName(PropName_endTime);
            // Default.NullableDateTime is the context's metadata for DateTime?, so a null EndTime
            // becomes JSON null and a set one is written in the serializer's date format.
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.EndTime, Default.NullableDateTime);
            writer.WritePropertyName(PropName_error);
            // Error is written through the nested handler in the same way as Correlation.
            SimpleErrorDTOSerializeHandler(writer, value.Error!);
            writer.WritePropertyName(PropName_startTime);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.StartTime, Default.NullableDateTime);
            // Status uses the same WriteString rule as Code: a null value becomes JSON null.
            writer.WriteString(PropName_status, value.Status);
            writer.WritePropertyName(PropName_trigger);
            // Trigger goes to the handler for WorkflowRunPropertiesTriggerDTO.
            WorkflowRunPropertiesTriggerDTOSerializeHandler(writer, value.Trigger!);
            writer.WritePropertyName(PropName_waitEndTime);
            global::System.Text.Json.JsonSerializer.Serialize(writer, value.WaitEndTime, Default.NullableDateTime);
            writer.WritePropertyName(PropName_workflow);
            // Workflow is the last property that is always written.
            WorkflowVersionDTOSerializeHandler(writer, value.Workflow!);
            // This check reproduces the WhenWritingNull rule from PropInit. When Actions is null
            // the object has ten keys and no "actions" key, and with a dictionary present it has
            // eleven.
            if (value.Actions != null)
            {
                writer.WritePropertyName(PropName_actions);
                // The dictionary handler writes one key for each entry, using each action's own
                // DTO handler.
                DictionaryStringWorkflowRunActionPropertiesDTOSerializeHandler(writer, value.Actions);
            }

            // Closes the object that was opened for the non-null case, so every start has a
            // matching end.
            writer.WriteEndObject();
        }

        /// <summary>
        /// Gets the JsonTypeInfo for Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunDTO
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.AzureApi.WorkflowRunDTO> WorkflowRunDTO { get => _WorkflowRunDTO ??= Create_WorkflowRunDTO(Options, makeReadOnly: true); }
    }
}
