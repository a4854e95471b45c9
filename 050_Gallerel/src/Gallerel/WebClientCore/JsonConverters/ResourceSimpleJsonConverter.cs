/*
 * Writes a LiveResource to JSON by hand, field by field. Nested objects and collections
 * (auto-healings, dynamic values and their counts, monitor agent, category, application and custom
 * metadata) are written inline with only the listed fields. The Actions and Metrics keys are
 * always present but empty. Each nullable nested member is written as JSON null when missing, and
 * a null resource becomes a bare null. Reading throws, and CanConvert accepts any type.
 */
using Newtonsoft.Json;
using System;

namespace Gallerel.WebClientCore.JsonConverters
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly, unlike the public
    /// sibling converters.
    /// </summary>
    class ResourceSimpleJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // A null value casts to null without error and is handled below; a non-null value of
            // another type fails the cast.
            var liveResource = (Libraries.Model.Api.v4.LiveMonitor.LiveResource)value;

            // Unlike the sibling converters, a null resource is written as JSON null instead of
            // causing a dereference failure.
            if (liveResource == null)
            {
                writer.WriteNull();
                return;
            }

            writer.WriteStartObject();

            writer.WritePropertyName("ResourceId"); writer.WriteValue(liveResource.ResourceId);
            writer.WritePropertyName("Name"); writer.WriteValue(liveResource.Name);
            writer.WritePropertyName("Description"); writer.WriteValue(liveResource.Description);
            writer.WritePropertyName("WebSite"); writer.WriteValue(liveResource.WebSite);

            // Status and error fields come before the expected-status configuration, so clients
            // can compare the current state with the expected codes in one object.
            writer.WritePropertyName("StatusCode"); writer.WriteValue(liveResource.StatusCode);
            writer.WritePropertyName("ErrorCode"); writer.WriteValue(liveResource.ErrorCode);
            writer.WritePropertyName("LogText"); writer.WriteValue(liveResource.LogText);
            writer.WritePropertyName("ExpectedOkStatusCode"); writer.WriteValue(liveResource.ExpectedOkStatusCode);
            writer.WritePropertyName("ExpectedWarningStatusCode"); writer.WriteValue(liveResource.ExpectedWarningStatusCode);
            writer.WritePropertyName("ExpectedErrorStatusCode"); writer.WriteValue(liveResource.ExpectedErrorStatusCode);
            writer.WritePropertyName("ExpectedUnavailableStatusCode"); writer.WriteValue(liveResource.ExpectedUnavailableStatusCode);
            // UsingExpectedState is written whether or not the expected codes above are set.
            writer.WritePropertyName("UsingExpectedState"); writer.WriteValue(liveResource.UsingExpectedState);

            writer.WritePropertyName("UsingAutoHealing"); writer.WriteValue(liveResource.UsingAutoHealing);

            // A null AutoHealings yields null, while an empty list yields []; each entry keeps its
            // state, attempt counters and last attempt time.
            writer.WritePropertyName("AutoHealings");
            if (liveResource.AutoHealings != null)
            {
                writer.WriteStartArray();
                foreach (var autoHealing in liveResource.AutoHealings)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("AutoHealingId"); writer.WriteValue(autoHealing.AutoHealingId);
                    writer.WritePropertyName("State"); writer.WriteValue(autoHealing.State);
                    writer.WritePropertyName("UsedAttempts"); writer.WriteValue(autoHealing.UsedAttempts);
                    writer.WritePropertyName("Attempts"); writer.WriteValue(autoHealing.Attempts);
                    writer.WritePropertyName("LastAttempt"); writer.WriteValue(autoHealing.LastAttempt);
                    writer.WritePropertyName("StatusCode"); writer.WriteValue(autoHealing.StatusCode);
                    // PostponeAlerts is emitted per auto-healing entry, not on the resource
                    // itself.
                    writer.WritePropertyName("PostponeAlerts"); writer.WriteValue(autoHealing.PostponeAlerts);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }

            // ArticleCount is a plain scalar, written between the two collection blocks.
            writer.WritePropertyName("ArticleCount"); writer.WriteValue(liveResource.ArticleCount);

            // Each dynamic value is reduced to its id and value pair.
            writer.WritePropertyName("DynamicValues");
            if (liveResource.DynamicValues != null)
            {
                writer.WriteStartArray();
                foreach (var dynamicValue in liveResource.DynamicValues)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("ResourceDynamicValueId"); writer.WriteValue(dynamicValue.ResourceDynamicValueId);
                    writer.WritePropertyName("Value"); writer.WriteValue(dynamicValue.Value);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
            // A separate collection holding, per dynamic value id, the total count of values; it
            // is written independently of DynamicValues, so either can be null while the other is
            // populated.
            writer.WritePropertyName("DynamicValuesCount");
            if (liveResource.DynamicValuesCount != null)
            {
                writer.WriteStartArray();
                foreach (var dynamicValueCount in liveResource.DynamicValuesCount)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("ResourceDynamicValueId"); writer.WriteValue(dynamicValueCount.ResourceDynamicValueId);
                    writer.WritePropertyName("TotalNumberOfValues"); writer.WriteValue(dynamicValueCount.TotalNumberOfValues);
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }
            // Actions and Metrics are written as empty arrays, and their status fields as null,
            // whatever the resource holds. The output keeps these keys but carries none of their
            // data.
            writer.WritePropertyName("Actions"); writer.WriteStartArray(); writer.WriteEndArray();
            writer.WritePropertyName("ActionsStatus"); writer.WriteNull();
            writer.WritePropertyName("Metrics"); writer.WriteStartArray(); writer.WriteEndArray();
            writer.WritePropertyName("MetricsStatus"); writer.WriteNull();

            // The agent is flattened to identity, host and capability fields; a missing agent is
            // written as null.
            writer.WritePropertyName("MonitorAgent");
            if (liveResource.MonitorAgent != null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("MonitorAgentId"); writer.WriteValue(liveResource.MonitorAgent.MonitorAgentId);
                writer.WritePropertyName("Name"); writer.WriteValue(liveResource.MonitorAgent.Name);
                writer.WritePropertyName("Description"); writer.WriteValue(liveResource.MonitorAgent.Description);
                writer.WritePropertyName("WebSite"); writer.WriteValue(liveResource.MonitorAgent.WebSite);
                writer.WritePropertyName("Server"); writer.WriteValue(liveResource.MonitorAgent.Server);
                writer.WritePropertyName("Environment"); writer.WriteValue(liveResource.MonitorAgent.Environment);
                writer.WritePropertyName("Version"); writer.WriteValue(liveResource.MonitorAgent.Version);
                writer.WritePropertyName("AgentType"); writer.WriteValue(liveResource.MonitorAgent.AgentType);
                // IsSupportingMetrics is passed through even though Metrics above is always empty.
                writer.WritePropertyName("IsSupportingMetrics"); writer.WriteValue(liveResource.MonitorAgent.IsSupportingMetrics);
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }

            // Category and Application below both keep only their id, name, description and web
            // site.
            writer.WritePropertyName("Category");
            if (liveResource.Category != null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("CategoryId"); writer.WriteValue(liveResource.Category.CategoryId);
                writer.WritePropertyName("Name"); writer.WriteValue(liveResource.Category.Name);
                writer.WritePropertyName("Description"); writer.WriteValue(liveResource.Category.Description);
                writer.WritePropertyName("WebSite"); writer.WriteValue(liveResource.Category.WebSite);
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }

            writer.WritePropertyName("Application");
            if (liveResource.Application != null)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("ApplicationId"); writer.WriteValue(liveResource.Application.ApplicationId);
                writer.WritePropertyName("Name"); writer.WriteValue(liveResource.Application.Name);
                writer.WritePropertyName("Description"); writer.WriteValue(liveResource.Application.Description);
                writer.WritePropertyName("WebSite"); writer.WriteValue(liveResource.Application.WebSite);
                writer.WriteEndObject();
            }
            else
            {
                writer.WriteNull();
            }

            // Custom metadata nests two levels: each metadata entry holds its own CustomValues
            // array, which may be null.
            writer.WritePropertyName("CustomMetaDatas");
            if (liveResource.CustomMetaDatas != null)
            {
                writer.WriteStartArray();
                foreach (var metaData in liveResource.CustomMetaDatas)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("CustomMetaDataId"); writer.WriteValue(metaData.CustomMetaDataId);
                    // The explicit int cast writes DataType as a number rather than a name.
                    writer.WritePropertyName("DataType"); writer.WriteValue((int)metaData.DataType);
                    writer.WritePropertyName("CustomValues");
                    // A null CustomValues yields null for that entry only; the other metadata
                    // entries are unaffected.
                    if (metaData.CustomValues != null)
                    {
                        writer.WriteStartArray();
                        foreach (var customValue in metaData.CustomValues)
                        {
                            writer.WriteStartObject();
                            writer.WritePropertyName("CustomValueId"); writer.WriteValue(customValue.CustomValueId);
                            writer.WritePropertyName("Value"); writer.WriteValue(customValue.Value);
                            writer.WriteEndObject();
                        }
                        writer.WriteEndArray();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }
            else
            {
                writer.WriteNull();
            }

            // Closes the object opened after the null check; the early return above never opens
            // one.
            writer.WriteEndObject();
        }

        public override Object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Write-only: deserializing through this converter throws.
            throw new NotImplementedException();
        }

        public override bool CanConvert(Type objectType)
        {
            // Accepts every type, so the cast at the top of WriteJson is the only real type check.
            return true;
        }
    }
}
