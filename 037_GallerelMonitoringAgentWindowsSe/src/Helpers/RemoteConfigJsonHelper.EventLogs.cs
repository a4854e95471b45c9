/*
 * Builds the AutoField form schemas for configuring Windows Event Log monitoring. There is one
 * list per tab (basic, sources and levels, options, advanced), plus item schemas for the
 * repeatable lists those tabs contain. Each tab builder returns a fresh list of ISchema objects,
 * and repeat fields pull their per-item layout from the Repeat* helpers further down. Field keys
 * come either from string literals or from nameof on the settings models, so they must match the
 * property names of those models for values to bind. The file also holds a schema for Windows
 * service name filters, laid out the same way as the other repeat items.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
    public static partial class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Identity fields of one event log configuration. Name and LogName are required and carry
        /// validation messages, while Description has Required = false and no message object.
        /// </summary>
        private static List<ISchema> EventLogBasicTab()
        {
            // Built as a collection initializer because the tab has no conditional or repeat
            // fields.
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Event Log Configuration Name", "The 'Resource' name as presented in the Monitor Views for end-users", new AttributeRequired() { Required = true },  new MessageRequired() {Required = "Event Log Configuration Name is required"}),
                new SchemaInputAttrMsgs("Description", FieldType.textarea,"Description","User-friendly short description for this configuration", new AttributeRequired() { Required = false }, null),
                new SchemaInputAttrMsgs("LogName", FieldType.text,"Log Name","The name of the 'Windows Event Log' (Application, System, Security, ...) from where to look for events according to user defined options", new AttributeRequired() { Required = true },new MessageRequired() {Required = "Log name is required"})
            };
        }

        /// <summary>
        /// Filter tab: one pair of checkboxes per event level, followed by three repeatable filter
        /// lists (providers, event IDs, EventData).
        /// </summary>
        private static List<ISchema> EventLogSourceTab()
        {
            // The list starts with only the Information viewing checkbox so that each monitoring
            // toggle can be added directly after its level.
            var list = new List<ISchema>()
            {
                new SchemaInput("LevelInformation",FieldType.checkbox,"<i class=\"far fa-circle-info text-success\"></i> Information - Allow Viewing","When checked, Informational events are displayed in the list. These events do NOT automatically trigger an error state."),
            };

            // AttributeShowOnCheckbox names the LevelInformation key, which ties this toggle to
            // that checkbox. The key string must stay identical to the first argument of the
            // checkbox above.
            list.Add(new SchemaInputAttrMsgs("IncludeInformationInMonitoring", FieldType.checkbox, "<i class=\"far fa-bell text-success\"></i> Include in Monitoring", "When checked, Informational events (if found) will cause the resource to enter ERROR state. Only enable this if Information events indicate actual problems.", new AttributeShowOnCheckbox("LevelInformation"), new MessageRequired() { Required = "" }));
            
            // Warning follows the same two-field pattern as Information: a viewing checkbox, then
            // a monitoring toggle bound to it by key.
            list.Add(new SchemaInput("LevelWarning", FieldType.checkbox, "<i class=\"far fa-exclamation-triangle text-warning\"></i> Warning - Allow Viewing", "When checked, Warning events are displayed in the list. These events do NOT automatically trigger an error state."));
            list.Add(new SchemaInputAttrMsgs("IncludeWarningInMonitoring", FieldType.checkbox, "<i class=\"far fa-bell text-warning\"></i> Include in Monitoring", "When checked, Warning events (if found) will cause the resource to enter ERROR state. Only enable this if Warning events indicate actual problems.", new AttributeShowOnCheckbox("LevelWarning"), new MessageRequired() { Required = "" }));

            // Error and Critical get a single checkbox with no separate monitoring toggle,
            // because, as their descriptions state, checking them both displays and monitors.
            list.Add(new SchemaInput("LevelError", FieldType.checkbox, "<i class=\"far fa-times-circle text-danger\"></i> Error", "When checked, Error events are displayed AND will cause the resource to enter ERROR state if any are found. Error events always trigger monitoring."));
            list.Add(new SchemaInput("LevelCritical", FieldType.checkbox, "<i class=\"far fa-times-octagon text-black\"></i> Critical", "When checked, Critical events are displayed AND will cause the resource to enter ERROR state if any are found. Critical events always trigger monitoring."));

            // The key comes from nameof(EventLogOptions.Sources), so renaming that property also
            // renames the key. Each new row starts from EventLogSource.DefaultSettings(), and the
            // fields shown per row come from RepeatSourcesSchema.
            var repeatSources = new SchemaRepeat(nameof(Models.Settings.EventLogOptions.Sources), "Include the following Providers", "Include Event Log Records with the following Providers, if the list is left empty no filtering on the Provider will be performed.", RepeatSourcesSchema(), Models.Settings.EventLogSource.DefaultSettings());
            list.Add(repeatSources);

            // Event ID filters, using the same repeat pattern. Per the description, an empty list
            // means no filtering on Event ID.
            var repeatEventLogsInstanceIds = new SchemaRepeat(nameof(Models.Settings.EventLogOptions.InstanceIds), "Include the following Event IDs", "Include Event Log Records with the following Event IDs, if the list is left empty no filtering on the Event ID will be performed.", RepeatEventLogsInstanceIdsSchema(), Models.Settings.EventLogInstanceId.DefaultSettings());
            list.Add(repeatEventLogsInstanceIds);

            // EventData filters are wrapped in an accordion by their item schema. The &lt;/&gt;
            // entities make the angle brackets render as text rather than markup.
            var repeatEventData = new SchemaRepeat(nameof(Models.Settings.EventLogOptions.EventData), "Include matches from the &lt;EventData&gt; data structure", "List of &lt;EventData&gt; filters", RepeatEventLogsEventDataSchema(), Models.Settings.EventLogEventData.DefaultSettings());
            list.Add(repeatEventData);

            return list;
        }

        /// <summary>
        /// Options tab, holding a single SchemaCheckbox (not a SchemaInput) that chooses which
        /// record of the filtered list supplies the resource's log text.
        /// </summary>
        private static List<ISchema> EventLogOptionsTab()
        {
            var list = new List<ISchema>()
            {
                new SchemaCheckbox("ShowFirstLogText","Set 'Log text' from last Event Log entry","When checked, the 'Log Text' for the monitored resource comes from the OLDEST event record in filtered list")
            };
            
            return list;
        }

        /// <summary>
        /// Advanced tab: the lookback window and the per-server clear settings.
        /// </summary>
        private static List<ISchema> EventLogAdvancedTab()
        {
            // MaxLookBackTime must be a number from 0 up to long.MaxValue. The unit is days, per
            // the field description.
            var list = new List<ISchema>()
            {
                new SchemaInputAttrMsgs (
                    nameof(Models.Settings.EventLogOptions.MaxLookBackTime),
                    FieldType.number,
                    "Max lookback time", "This input determines the maximum time in days to look back in the Event Log (default = 7 days).",
                    new AttributeRequiredMaxMin() { Required = true, Min= 0, Max= long.MaxValue },  new MessageRequired() {Required = "Max lookback time is required"}),
                new SchemaRepeat(nameof(Models.Settings.EventLogOptions.ClearSettings), "Clear Settings", "List of Windows Servers with a Clear Date and Time Set. NOTE: The match is based on the address. If you change the address, the clear settings will be removed since there will be no longer a match, unless you update both the server and clear settings simultaneously.", RepeatEventLogClearSettings(), new EventLogClearSetting() { Address = "", ClearDateTime = "" }),
            };

            return list;
        }

        /// <summary>
        /// Item schema for one ClearSettings entry, with both fields required, wrapped in a single
        /// accordion.
        /// </summary>
        private static List<ISchema> RepeatEventLogClearSettings()
        {
            var schemaList = new List<ISchema>()
            {
                new SchemaInputAttrMsgs("ClearDateTime", FieldType.text, "Clear Date Time", "When a Clear Date Time is set, the system ignores all warnings and errors that occurred before this time. Events with an older date and time will not be evaluated or returned. We advise against manually setting the Clear DateTime in this field. Instead, we recommend executing the Clear Action on the Event Log resource, which will automatically populate the date and time for you. Use this field only to change an existing Clear DateTime entry.", new AttributeRequired() { Required = true }, new MessageRequired(){ Required="Clear Date Time is required"}),
                new SchemaInputAttrMsgs("Address", FieldType.text, "Host name or IP-address", "The host name or IP address of the Windows Server to monitor must match the address of an existing server entry", new AttributeRequired() { Required = true }, new MessageRequired(){ Required="Address is required"})
            };

            // The accordion container returned here becomes the only schema in each repeated row.
            var schemaContainer = new SchemaContainers(ContainerType.accordion);
            // The header binding climbs three levels of nesting. For example, with group index 2,
            // options index 0 and row index 1, it reads
            // Groups[2].EventLogOptions[0].ClearSettings[1].Address. The header therefore depends
            // on this repeat being nested in exactly that order.
            schemaContainer.AddSchemaInContainer("accordionRepeatEventLogClearSettings", "</span> Address: [{{$AutoField.this.Groups[$parent.$parent.$index].EventLogOptions[$parent.$index].ClearSettings[$index].Address}}]", schemaList);

            // The result is wrapped in a list because SchemaRepeat takes a list of schemas for
            // each item.
            return new List<ISchema>()
            {
                schemaContainer
            };
        }

        /// <summary>
        /// Item schema for a provider filter row, with one required Name field.
        /// </summary>
        private static List<ISchema> RepeatSourcesSchema()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Event Provider Name", "Add the name of the event provider name", new AttributeRequired() { Required = true }, new MessageRequired(){ Required="Event Provider Name is required"})
            };
        }

        /// <summary>
        /// Item schema for an Event ID row. The input is numeric and the key is Value.
        /// </summary>
        private static List<ISchema> RepeatEventLogsInstanceIdsSchema()
        {
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Value", FieldType.number, "Event ID", "Match on this corresponding Event ID/Instance ID", new AttributeRequired() { Required = true }, new MessageRequired(){ Required="Value is required"})
            };
        }

        /// <summary>
        /// Item schema for an EventData filter: an optional Name attribute, an operator and the
        /// value to compare.
        /// </summary>
        private static List<ISchema> RepeatEventLogsEventDataSchema()
        {
            // Name and Value use SchemaInput without required attributes, so either may be left
            // blank.
            var schemaList = new List<ISchema>()
            {
                new SchemaInput("Name",FieldType.text,"Filter by Name attribute","<strong>Optional:</strong> Filters by the 'Name' attribute on the '&lt;Data Name=\"ExampleName\"&gt;Example Value&lt;/Data&gt;' element. <br/><strong>NOTE</strong>: This is case sensitive"),
                new SchemaSelect(nameof(Models.Settings.EventLogEventData.Operator),"Operator",@"The operator used to compare
                        <br/>
                        <ul>
                            <li><strong>Equals</strong>: Exact match. Uses XPath which means better performance and less overhead</li>
                            <li><strong>RegEx</strong>: More advanced options but less performant</li>
                        </ul>","(key*1) as value for (key,value) in $AutoField.values.EventLogEventDataOperator"),
                new SchemaInput("Value",FieldType.text,"Value to match","Filters by the value of the '&lt;Data Name=\"ExampleName\"&gt;Example Value&lt;/Data&gt;' elements."),
            };

            // Same accordion wrapping as the clear settings rows, so every filter shows a one-line
            // summary while collapsed.
            var schemaContainer = new SchemaContainers(ContainerType.accordion);
            // The header looks up the stored Operator as an index into
            // $AutoField.values.EventLogEventDataOperator to show its label between Name and
            // Value. The options expression on the select uses key*1 so that the saved operator is
            // a number, which keeps this lookup in line with the stored value.
            schemaContainer.AddSchemaInContainer("accordionServicesExclusions",
                "Filter: [{{$AutoField.this.Groups[$parent.$parent.$index].EventLogOptions[$parent.$index].EventData[$index].Name}}] {{$AutoField.values.EventLogEventDataOperator[$AutoField.this.Groups[$parent.$parent.$index].EventLogOptions[$parent.$index].EventData[$index].Operator]}} [{{$AutoField.this.Groups[$parent.$parent.$index].EventLogOptions[$parent.$index].EventData[$index].Value}}]", schemaList);

            return new List<ISchema>()
            {
                schemaContainer
            };
        }

        /// <summary>
        /// Item schema for a Windows service filter row. The one description argument is given to
        /// both inputs.
        /// </summary>
        private static List<ISchema> RepeatServicesExclusionsFilterSchema(string description = "")
        {
            // Both keys come from nameof on WindowsServiceFilter, so they follow renames of its
            // properties.
            var schemaList = new List<ISchema>()
            {
                new SchemaInput(nameof(Models.Settings.WindowsServiceFilter.ServiceNameFilter), FieldType.text, "Service Name Filter", description),
                new SchemaInput(nameof(Models.Settings.WindowsServiceFilter.DisplayNameFilter), FieldType.text, "Service Display Name Filter", description)
            };

            // Uses the same accordion-in-a-list shape as the other repeat item schemas.
            var schemaContainer = new SchemaContainers(ContainerType.accordion);
            // In this interpolated string, each {{{{ becomes {{ and each }}}} becomes }}, and
            // {nameof(...)} inserts the property name. The output therefore has the same {{...}}
            // bindings as the literal headers. The path has only two levels, $parent.$index for
            // the group and $index for the filter, because these filters sit directly under
            // WindowsServicesOptions.
            schemaContainer.AddSchemaInContainer("accordionServicesExclusions",
                $"Filter: [{{{{$AutoField.this.Groups[$parent.$index].WindowsServicesOptions.WindowsServiceFilters[$index].{nameof(Models.Settings.WindowsServiceFilter.ServiceNameFilter)}}}}}] : [{{{{$AutoField.this.Groups[$parent.$index].WindowsServicesOptions.WindowsServiceFilters[$index].{nameof(Models.Settings.WindowsServiceFilter.DisplayNameFilter)}}}}}]", schemaList);

            // Returns the container alone in the list, as the other Repeat* helpers do.
            return new List<ISchema>()
            {
                schemaContainer
            };
        }
    }
}
