/*
 * Builds the AutoFields JSON schema for the Event Log alarm plugin settings as three tabs: Basic,
 * Monitoring state options and Recurrence. Each tab starts with an override checkbox made by
 * GetOverrideCheckbox. That helper also hands back a show condition, and the tab's remaining
 * fields reuse it. The fields are visible when editing the default plugin or when the override box
 * is ticked. Only the schema is produced; values stay null, and the settings themselves are bound
 * elsewhere.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

namespace Gallerel.Plugin.Alarm.EventLog.Helpers
{
    /// <summary>
    /// Helper class to return Schema and Values for Alarm Plugin
    /// </summary>
    public static class SchemaJsonHelper
    {
        /// <summary>
        /// Define AutoField schema for all settings, with Tabs etc.
        /// </summary>
        /// <returns></returns>
        public static string GetSettingsSchema()
        {
            // Shared icon class prefix; each tab icon below appends one more class to it.
            const string tabIcon = "far fa-fw";

            const string writeOptionsTabName = "Monitoring state options";
            const string writeOptionsTabIcon = tabIcon + " fa-traffic-light";

            const string recurrenceTabName = "Recurrence";
            const string recurrenceTabIcon = tabIcon + " fa-refresh";

            const string basicOptionsTabName = "Basic";
            const string basicOptionsTabIcon = tabIcon + " fa-gear";

            // Starts with no values and an empty schema list; the tab container is added to it
            // further down.
            var model = new AutoFieldsContainer
            {
                values = null,
                schema = []
            };

            // A single container of type tab holds all three tab sections, added in the order they
            // appear below.
            var tabs = new SchemaContainers(ContainerType.tab);

            // The label is HTML markup: an icon span with a tooltip, followed by the tab name.
            tabs.AddSchemaInContainer("eventLogBasicTab", $"<span><i class=\"{basicOptionsTabIcon}\" title=\"Basic Event Log  with options\"></i></span> {basicOptionsTabName}", GetBasicOptionsTab());
            tabs.AddSchemaInContainer("eventLogWriteOptions", "<span><i class=\"" + writeOptionsTabIcon + "\" title=\"Monitoring state options\"></i></span> " + writeOptionsTabName, GetWriteOptions());

            // Recurrence tab
            tabs.AddSchemaInContainer("emailWithOptionsRecurrenceTab", "<span><i class=\"" + recurrenceTabIcon + "\" title=\"" + recurrenceTabName + " settings\"></i></span> " + recurrenceTabName, GetRecurrenceTab());

            // Puts the container holding the three tabs into the model's schema list before
            // serialization.
            model.AddSchema(tabs);

            // Returns the whole model, schema plus null values, as a JSON string.
            return JsonConvert.SerializeObject(model);
        }
        /// <summary>
        /// Define AutoField schema for basic options tab.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> GetBasicOptionsTab()
        {
            // Creates the list holding the "OverrideBasicOptions" checkbox and returns, in ngShow,
            // the condition that the three required fields below copy into their own attributes.
            var result = GetOverrideCheckbox("Basic", "Basic", out AttributeShowOnCheckbox ngShow);

            // All three fields are marked required (NgRequired "true") and carry a message shown
            // when left empty, but they appear only under the Basic override condition.
            result.AddRange(new List<ISchema>
            {
                new SchemaInputAttrMsgs("webclienturl", FieldType.text, "Web Client URL", "Write events to the Event Log with a link to the signaling Monitor View. Enter the URL to this Gallerel instance (NOTE: Do not use 'localhost')"
                    , new AttributeShowRequiredOnCheckbox("", false) { NgRequired = "true", NgShow = ngShow.NgShow}
                    , new MessageRequired {Required = "Web Client URL is required"}),

                new SchemaInputAttrMsgs("eventid", FieldType.text, "Event Id", "A positive Integer value between 0 and 65535 for the Event Log being written to the Application Event Log. You can use a macro like: {Alarm.JsonPath:...}"
                    , new AttributeShowRequiredOnCheckbox("", false) { NgRequired = "true", NgShow = ngShow.NgShow }
                    , new MessageRequired {Required = "Event Id is required"}),

                new SchemaInputAttrMsgs("source", FieldType.text, "Event Source", "The name of the 'Event Source'. You can use the macros like: {Customer}, {Environment}, {Alarm.JsonPath:...}. NOTE: '&', '<' or '>' are illegal characters automatically removed by the system"
                    , new AttributeShowRequiredOnCheckbox("", false) { NgRequired = "true", NgShow = ngShow.NgShow }
                    , new MessageRequired {Required = "Event Source is required"})
            });

            // A second override checkbox, "OverrideStylesheetOptions", is placed in the same tab
            // with its own show condition, independent of the Basic one.
            result.AddRange(GetOverrideCheckbox("Stylesheet", "Stylesheet", out AttributeShowOnCheckbox ifValueIsTrueShowThisNgShow));

            // The Stylesheet field has an empty label and description and is shown only under the
            // Stylesheet override condition.
            result.Add(new SchemaInputAttr("Stylesheet"
                , FieldType.text
                // NOT VISIBLE, only show Partial
                , "", ""
                , ifValueIsTrueShowThisNgShow
                )
            );

            return result;
        }
        /// <summary>
        /// Define AutoField schema for Write options tab.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> GetWriteOptions()
        {
            // For "MonitoringState" this yields the checkbox key "OverrideMonitoringStateOptions",
            // and every field added below shares its show condition.
            var result = GetOverrideCheckbox("MonitoringState", "Monitoring state", out AttributeShowOnCheckbox ifValueIsTrueShowThisNgShow);

            // Seven checkboxes follow the override box: trigger type, split by resource and five
            // send-on-state flags. The five send-on flags carry an empty MessageRequired.
            result.AddRange(new List<ISchema>
            {
                new SchemaInputAttr("AlarmTriggerType"
                        , FieldType.checkbox
                        , "<span><i class=\"far fa-fw fa-bolt text-warning\" title=\"OK\"></i></span> Trigger on changed Resource state", "When checked, trigger an Alarm when any Resource changes its state. Otherwise, trigger an Alarm when the Monitor View changes its monitoring state"
                        , ifValueIsTrueShowThisNgShow),
                new SchemaInputAttr("splitbyresource", FieldType.checkbox, "<span><i class=\"far fa-fw fa-bars\" title=\"Split\"></i></span> Split by Resource", "When checked, separately write each Resource in the Monitor View to the event log  (false is the default)"
                    , ifValueIsTrueShowThisNgShow),

                new SchemaInputAttrMsgs("sendonokforeventlog", FieldType.checkbox, "<span><i class=\"far fa-fw fa-check text-success\" title=\"OK\"></i></span> Send Alarm on OK", "When checked, send alarms to the Event Log for Monitor Views changing its state to the 'OK' state"
                    , ifValueIsTrueShowThisNgShow, new MessageRequired()),

                new SchemaInputAttrMsgs("sendonwarningforeventlog", FieldType.checkbox, "<span><i class=\"far fa-fw fa-triangle-exclamation text-warning\" title=\"Warning\"></i></span> Send Alarm on Warning", "When checked, send alarms to the Event Log for Monitor Views changing its state to the 'Warning' state"
                    , ifValueIsTrueShowThisNgShow, new MessageRequired()),

                new SchemaInputAttrMsgs("sendonerrorforeventlog", FieldType.checkbox, "<span><i class=\"far fa-fw fa-circle-xmark text-danger\" title=\"Error\"></i></span> Send Alarm on Error", "When checked, send alarms to the Event Log for Monitor Views changing its state to the 'Error' state"
                    , ifValueIsTrueShowThisNgShow, new MessageRequired()),

                new SchemaInputAttrMsgs("sendonunavailableforeventlog", FieldType.checkbox, "<span><i class=\"far fa-fw fa-octagon-xmark text-secondary\" title=\"Unvailable\"></i></span> Send Alarm on Unavailable", "When checked, send alarms to the Event Log for Monitor Views changing its state to the 'Unavailable' state"
                    , ifValueIsTrueShowThisNgShow, new MessageRequired()),

                new SchemaInputAttrMsgs("sendonsourceerrorforeventlog", FieldType.checkbox, "<span><i class=\"far fa-fw fa-hexagon-xmark text-dark\" title=\"Connection Error\"></i></span> Send Alarm on Connection Error", "When checked, send alarms to the Event Log for Monitor Views changing its state to the 'Connection Error' state"
                    , ifValueIsTrueShowThisNgShow, new MessageRequired())
                });

            return result;
        }

        /// <summary>
        /// Define AutoField schema for Recurrence tab.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> GetRecurrenceTab()
        {
            // Yields the "OverrideRecurrenceOptions" checkbox; both recurrence fields below use
            // the same show condition.
            var result = GetOverrideCheckbox("Recurrence", "Recurrence", out AttributeShowOnCheckbox ngShow);

            result.Add(new SchemaInputAttr("AllowRecurrence", FieldType.checkbox, "Enable Recurrence", "Configure the recurrence for redistributing alarms", ngShow));
            // A text field with an empty label and description, keyed by the dotted name
            // "Recurrence.TimeInterval".
            result.Add(new SchemaInputAttr("Recurrence.TimeInterval", FieldType.text, "", "", ngShow));

            return result;
        }

        /// <summary>
        /// Returns a new list whose only entry is the "Override{optName}Options" checkbox, so
        /// callers can append their fields to it. Through ngShow it passes out the condition those
        /// fields should use.
        /// </summary>
        private static List<ISchema> GetOverrideCheckbox(string optName, string optTitle, out AttributeShowOnCheckbox ngShow)
        {
            // Example: optName "Basic" gives "(isDefaultAlarmPlugin ||
            // $AutoField.this.OverrideBasicOptions)", so the fields show on the default plugin or
            // once the box is ticked.
            ngShow = new AttributeShowOnCheckbox("") { NgShow = "(isDefaultAlarmPlugin || $AutoField.this.Override" + optName + "Options)" };

            // The checkbox itself is hidden on the default plugin (NgShow
            // "!isDefaultAlarmPlugin"), because there the section's fields are always shown.
            return new List<ISchema>
            {
                new SchemaInputAttr("Override" + optName + "Options"
                    , FieldType.checkbox
                    , "Override " + optTitle + " options", "When checked, allows configuration of this section. When unchecked, inherits the options for this section from the default Event Log plugin"
                    , new AttributeShowOnCheckbox("") { NgShow = "!isDefaultAlarmPlugin" }
                )
            };
        }
    }
}
