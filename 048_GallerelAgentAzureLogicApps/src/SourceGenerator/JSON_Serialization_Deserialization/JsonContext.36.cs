/*
 * Supplies System.Text.Json metadata for EventHubResource, Correlation, Api and
 * WorkflowRuntimeLogProperties, so these objects can be read and written without reflection. Each
 * public type-info property builds its JsonTypeInfo once through its Create_ method and caches it
 * in a backing field. A Create_ method either wraps a custom converter found in the options or
 * builds object metadata from a parameterless constructor, a PropInit method and a
 * SerializeHandler method. PropInit describes each property for reading and general use, and the
 * handler writes the same camelCase names straight to a Utf8JsonWriter through the PropName_
 * fields, so the two lists must stay in step.
 */
#nullable enable
#pragma warning disable CS0612, CS0618, CS1591, CS3021, IDE0060, RS0016, RS0041, SA1101, SA1108, SA1118, SA1129, SA1203, SA1204, SA1309, SA1312, SA1400, SA1401, SA1402, SA1502, SA1515, SA1600, SA1601, SA1602, SA1629, SA1633, SA1649
namespace Gallerel.Agent.AzureLogicApps.SourceGenerator.JSON_Serialization_Deserialization
{
    public partial class JsonContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Builds the eight property descriptors for EventHubResource, all strings, in the order
        /// SubscriptionId, ResourceGroupName, WorkflowId, WorkflowName, RunId, Location,
        /// ActionName, TriggerName. Adding or removing a property means changing the array size,
        /// adding or removing an info block and its slot, and making the same change in
        /// EventHubResourceSerializeHandler. The setters use value!, which only silences the
        /// nullable warning, so a JSON null is still stored as null in the property.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] EventHubResourcePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            // Fixed length 8 with slots 0 to 7 filled by index; a slot left unassigned would stay
            // null in the returned array.
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[8];
            // Converter null means the string converter from the options is used. IgnoreCondition
            // and NumberHandling at default leave those choices to the options. PropertyName is
            // the C# member name, and JsonPropertyName is the key written and matched in JSON,
            // which differs only in its first letter.
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).SubscriptionId,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).SubscriptionId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "SubscriptionId",
            JsonPropertyName = "subscriptionId"
            };
            // CreatePropertyInfo binds the static getter and setter, which cast the untyped object
            // back to EventHubResource, to these options.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).ResourceGroupName,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).ResourceGroupName = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ResourceGroupName",
            JsonPropertyName = "resourceGroupName"
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).WorkflowId,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).WorkflowId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "WorkflowId",
            JsonPropertyName = "workflowId"
            };
            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info2);
            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).WorkflowName,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).WorkflowName = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "WorkflowName",
            JsonPropertyName = "workflowName"
            };
            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info3);
            // Same pattern as the blocks above. Only the member read or written and the camelCase
            // JSON key change from block to block.
            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).RunId,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).RunId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "RunId",
            JsonPropertyName = "runId"
            };
            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info4);
            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).Location,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).Location = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Location",
            JsonPropertyName = "location"
            };
            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info5);
            var info6 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).ActionName,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).ActionName = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ActionName",
            JsonPropertyName = "actionName"
            };
            properties[6] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info6);
            // Last of the eight slots. Its index 7 matches the array length of 8 declared above.
            var info7 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).TriggerName,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource)obj).TriggerName = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "TriggerName",
            JsonPropertyName = "triggerName"
            };
            properties[7] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info7);
            // The caller receives the filled array. The options' type-info machinery invokes this
            // method through the PropertyMetadataInitializer lambda rather than directly.
            return properties;
        }
        /// <summary>
        /// Fast writing path for EventHubResource that bypasses the property descriptors and emits
        /// every member in fixed order. No member is skipped: WriteString with a null string writes
        /// a JSON null. For example, an object with only SubscriptionId = "s1" set becomes
        /// {"subscriptionId":"s1","resourceGroupName":null,...,"triggerName":null}.
        /// </summary>
        private void EventHubResourceSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.EventHubResource? value)
        {
            // A null instance becomes the JSON literal null instead of an empty object, and
            // nothing else is written.
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            // Opens the object and writes the eight pairs, then closes it. The keys come from the
            // PropName_ fields, so they match the JsonPropertyName values in
            // EventHubResourcePropInit only while both lists are kept the same.
            writer.WriteStartObject();
            writer.WriteString(PropName_subscriptionId, value.SubscriptionId);
            writer.WriteString(PropName_resourceGroupName, value.ResourceGroupName);
            writer.WriteString(PropName_workflowId, value.WorkflowId);
            writer.WriteString(PropName_workflowName, value.WorkflowName);
            writer.WriteString(PropName_runId, value.RunId);
            writer.WriteString(PropName_location, value.Location);
            writer.WriteString(PropName_actionName, value.ActionName);
            writer.WriteString(PropName_triggerName, value.TriggerName);
            writer.WriteEndObject();
        }
        /// <summary>
        /// The first read builds Correlation metadata from the context's Options and stores it in
        /// _Correlation through ??=, and later reads return the stored instance. makeReadOnly is
        /// true, so the cached metadata cannot be changed after it is handed out.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation> Correlation
        {
            get => _Correlation ??= Create_Correlation(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Chooses between the two kinds of metadata for Correlation. When a converter in the
        /// options claims the type, that converter owns all reading and writing. Otherwise object
        /// metadata is built from the members below.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation> Create_Correlation(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation> jsonTypeInfo;
            // The Count check skips the converter lookup when the options hold no converters. The
            // is {} pattern binds customConverter only when the lookup returns a non-null
            // converter.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation)) is {} customConverter )
            {
                // Value info gives the type no property metadata and sends all reading and writing
                // through customConverter, so CorrelationPropInit and CorrelationSerializeHandler
                // are not used on this path.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation>(options, customConverter);
            }
            else
            {
                // ObjectCreator calls the parameterless constructor, and properties are then
                // filled through their setters. No parameterised constructor is described. The
                // property initializer ignores its argument and captures options, so
                // CorrelationPropInit runs only when the library asks for the property list.
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation>()
                {
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => CorrelationPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = CorrelationSerializeHandler
                };

                // CreateObjectInfo combines the constructor, the deferred property list and the
                // fast SerializeHandler into one JsonTypeInfo tied to these options.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation>(options, objectInfo);
            }

            // When makeReadOnly is false the caller gets metadata it can still adjust before use.
            // The public Correlation property always passes true.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Describes the two string properties of Correlation, ActionTrackingId then
        /// ClientTrackingId. The setters use value! in the same way as for EventHubResource, so a
        /// JSON null is stored as null.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] CorrelationPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation)obj).ActionTrackingId,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation)obj).ActionTrackingId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ActionTrackingId",
            JsonPropertyName = "actionTrackingId"
            };
            // Slot 0 of 2, holding ActionTrackingId under the key actionTrackingId.
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>()
            {IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation),
            Converter = null,
            Getter = static obj => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation)obj).ClientTrackingId,
            Setter = static (obj, value) => ((global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation)obj).ClientTrackingId = value!,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "ClientTrackingId",
            JsonPropertyName = "clientTrackingId"
            };
            // Slot 1 of 2, holding ClientTrackingId under the key clientTrackingId. Any further
            // property would need a larger array.
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info1);
            return properties;
        }
        /// <summary>
        /// Writes null for a null Correlation. Otherwise it writes
        /// {"actionTrackingId":...,"clientTrackingId":...}, with a JSON null for either id that is
        /// null, and in the same order as CorrelationPropInit.
        /// </summary>
        private void CorrelationSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Correlation? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteString(PropName_actionTrackingId, value.ActionTrackingId);
            writer.WriteString(PropName_clientTrackingId, value.ClientTrackingId);
            writer.WriteEndObject();
        }
        /// <summary>
        /// Lazily builds and caches the read-only Api metadata in _Api, following the same pattern
        /// as the Correlation property.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api> Api
        {
            get => _Api ??= Create_Api(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Same two paths as Create_Correlation: a matching converter from the options, or object
        /// metadata built from Api's parameterless constructor, ApiPropInit and
        /// ApiSerializeHandler.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api> Create_Api(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api> jsonTypeInfo;
            // As for Correlation, the lookup runs only when the options hold converters, and it
            // takes effect only when a converter for Api is found.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api)) is {} customConverter )
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api>(options, customConverter);
            }
            else
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api>()
                {
                    // Reading always starts from a new Api(). With no described properties, the
                    // constructor's result is the whole outcome of reading an object.
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => ApiPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = ApiSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api>(options, objectInfo);
            }

            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            return jsonTypeInfo;
        }

        /// <summary>
        /// Api has no serialized properties, so the list is empty. Array.Empty returns a shared
        /// zero-length array instead of allocating one on every call.
        /// </summary>
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ApiPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = global::System.Array.Empty<global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo>();

            return properties;
        }
        /// <summary>
        /// Writes null for a null Api and {} for any instance, since there are no members to emit
        /// between the start and end of the object.
        /// </summary>
        private void ApiSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.Api? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }
            writer.WriteStartObject();
            writer.WriteEndObject();
        }
        /// <summary>
        /// Lazily builds and caches the read-only WorkflowRuntimeLogProperties metadata in
        /// _WorkflowRuntimeLogProperties, in the same way as the Correlation and Api properties.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties> WorkflowRuntimeLogProperties
        {
            get => _WorkflowRuntimeLogProperties ??= Create_WorkflowRuntimeLogProperties(Options, makeReadOnly: true);
        }

        /// <summary>
        /// Same construction as the other Create_ methods. Object metadata refers to
        /// WorkflowRuntimeLogPropertiesPropInit and WorkflowRuntimeLogPropertiesSerializeHandler,
        /// which must list the same properties in the same order under the same JSON keys.
        /// </summary>
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties> Create_WorkflowRuntimeLogProperties(global::System.Text.Json.JsonSerializerOptions options, bool makeReadOnly)
        {
            global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties> jsonTypeInfo;
            // A converter registered for WorkflowRuntimeLogProperties takes precedence, and the
            // property list and handler below are then left unused.
            if (options.Converters.Count > 0 && GetRuntimeProvidedCustomConverter(options, typeof(global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties)) is {} customConverter )
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties>(options, customConverter);
            }
            else
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties>()
                {
                    // A new instance comes from the parameterless constructor, and its properties
                    // are set afterwards through the setters that
                    // WorkflowRuntimeLogPropertiesPropInit supplies.
                    ObjectCreator = static () => new global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties(),
                    ObjectWithParameterizedConstructorCreator = null,
                    PropertyMetadataInitializer = _ => WorkflowRuntimeLogPropertiesPropInit(options),
                    ConstructorParameterMetadataInitializer = null,
                    NumberHandling = default,
                    SerializeHandler = WorkflowRuntimeLogPropertiesSerializeHandler
                };

                // Ties the creator, the deferred property list and the fast handler to these
                // options in a single JsonTypeInfo.
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Gallerel.Agent.AzureLogicApps.Models.DTO.EventHub.WorkflowRuntimeLogProperties>(options, objectInfo);
            }

            // Freezing applies to both the converter-backed and the object-backed metadata, since
            // the branch above only chooses how jsonTypeInfo was built.
            if (makeReadOnly)
            {
                jsonTypeInfo.MakeReadOnly();
            }

            // The caller gets either frozen or still-editable metadata, depending on makeReadOnly;
            // the cached public property only ever stores the frozen form.
            return jsonTypeInfo;
        }
    }
}
