/*
 * Builds the AutoFields JSON schema for per-Monitor-Role options of the Event Log plugin as two
 * tabs, Basic and Write options. It has no override checkboxes. Instead, a "use default" checkbox
 * hides the fields it governs through AttributeHideOnCheckbox, which names that checkbox's key.
 * The field keys match those in SchemaJsonHelper, such as "eventid", "splitbyresource" and the
 * send-on flags. As there, only the schema is filled and values stay null.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;

namespace Gallerel.Plugin.Alarm.EventLog.Helpers
{
    /// <summary>
    /// Helper class to return Schema and Values for Monitor Role Options (Plugin)
    /// </summary>
    public static class SchemaOptionsJsonHelper
    {
        /// <summary>
        /// Define AutoField schema for all settings, with Tabs etc.
        /// </summary>
        /// <returns></returns>
        public static string GetSettingsSchema()
        {
            // Empty schema list and null values; the tab container is added below.
            var model = new AutoFieldsContainer
            {
                values = null,
                schema = []
            };

            var tabs = new SchemaContainers(ContainerType.tab);

            // Tabs are added in this order, Basic first, each label being an icon span followed by
            // the tab name.
            tabs.AddSchemaInContainer("tabBasicOptions", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic options\"></i></span> Basic", GetBasicTab());
            tabs.AddSchemaInContainer("tabWriteOptions", "<span><i class=\"far fa-fw fa-pen-to-square\" title=\"Write event log options\"></i></span> Write options", GetSendOptions());

            // Adds the tab container to the model's schema list before serialization.
            model.AddSchema(tabs);

            // Returns the complete model as a JSON string.
            return JsonConvert.SerializeObject(model);
        }

        /// <summary>
        /// Define AutoField schema for basic options tab.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> GetBasicTab()
        {
            // Plain SchemaInput fields with no visibility or required attributes, unlike the
            // matching fields in SchemaJsonHelper, which are required and hidden until overridden.
            return
            [
                new SchemaInput("eventid"
                    , FieldType.text, "Event Id"
                    , "A positive Integer value between 0 and 65535 for the entry being written to the Application Event Log. Macros are supported and available variables are {Alarm.JsonPath:...}"),

                new SchemaInput("source"
                    , FieldType.text, "Event Source"
                    , "The name of the 'Event Source'. Macros are supported and available variables are {Customer}, {Environment}, {Alarm.JsonPath:...}. Note: '&', '<' or '>' are illegal characters and will be removed")
            ];
        }

        /// <summary>
        /// Define AutoField schema for Write options tab.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> GetSendOptions()
        {
            // Each "use default" checkbox comes just before the fields it hides.
            // "usedefaultsplitbyresource" hides "splitbyresource", and
            // "usedefaultsendonforeventlog" hides the five send-on checkboxes.
            // DefaultSettingsModel sets both to true, so those fields start hidden.
            return
            [
                new SchemaCheckbox("usedefaultsplitbyresource"
                    , "Use default 'Split By Resource' option", "When checked the default setting for 'Split by Resource' will be used"),

                new SchemaInputAttr("splitbyresource"
                    , FieldType.checkbox
                    , "Split by Resource <span><i class=\"far fa-fw fa-bars\" title=\"Split\"></i></span>", "When checked each resource is written as a separate log event. NOT DEFAULT"
                    , new AttributeHideOnCheckbox("usedefaultsplitbyresource")),

                new SchemaCheckbox("usedefaultsendonforeventlog", "Use default send state options", "When checked the default settings for this plugin will be used ('Write options' tab)"),

                new SchemaInputAttr("sendonokforeventlog"
                    , FieldType.checkbox
                    , "Write event on evaluated state = 'OK' <span><i class=\"far fa-fw fa-check text-success\" title=\"OK\"></i></span>", "Checked if alarms for Monitor Views with state change to 'OK' should be written to the event log"
                    , new AttributeHideOnCheckbox("usedefaultsendonforeventlog")),

                new SchemaInputAttr("sendonwarningforeventlog"
                    , FieldType.checkbox, "Write event on evaluated state = 'Warning' <span><i class=\"far fa-fw fa-triangle-exclamation text-warning\" title=\"Warning\"></i></span>"
                    , "Checked if alarms for Monitor Views with state change to 'Warning' should be written to the event log"
                    , new AttributeHideOnCheckbox("usedefaultsendonforeventlog")),

                new SchemaInputAttr("sendonerrorforeventlog"
                    , FieldType.checkbox, "Write event on evaluated state = 'Error' <span><i class=\"far fa-fw fa-circle-xmark text-danger\" title=\"Error\"></i></span>"
                    , "Checked if alarms for Monitor Views with state change to 'Error' should be written to the event log"
                    , new AttributeHideOnCheckbox("usedefaultsendonforeventlog")),

                new SchemaInputAttr("sendonunavailableforeventlog"
                    , FieldType.checkbox, "Write event on evaluated state = 'Unavailable' <span><i class=\"far fa-fw fa-octagon-xmark text-secondary\" title=\"Unvailable\"></i></span>"
                    , "Checked if alarms for Monitor Views state change to 'Unavailable' should be written to the event log"
                    , new AttributeHideOnCheckbox("usedefaultsendonforeventlog")),

                new SchemaInputAttr("sendonsourceerrorforeventlog"
                    , FieldType.checkbox, "Write event on evaluated state = 'Connection Error' <span><i class=\"far fa-fw fa-hexagon-xmark text-dark\" title=\"Connection Error\"></i></span>"
                    , "Checked if alarms for Monitor Views with state change to 'Connection Error' should be written to the event log"
                    , new AttributeHideOnCheckbox("usedefaultsendonforeventlog"))
            ];
        }
    }
}
