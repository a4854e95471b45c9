/*
 * Builds the form schemas for a subscription's Event Grid topic and Event Hub monitoring settings.
 * Each static method returns a list with one Tabs container and keeps no shared state, so every
 * call builds new schema objects. Inside a tab, repeat fields take an accordion container that
 * lays out the fields of one list entry. Accordion headers use template paths indexed by
 * $parent.$index for the subscription and $index for the entry, so those headers resolve only when
 * the schema is placed under a repeat over Settings.Monitoring.Subscriptions. Every element
 * carries a test id, and each id is a distinct string.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Agent.Azure.Settings.EventGrid;
using Gallerel.Agent.Azure.Settings.EventHub;
using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Azure.Services
{
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// Builds the Event Grid topic settings UI as two tabs, General and Exclude Filters. Field
        /// paths on the tabs start with "EventGridTopics." and are relative to a subscription.
        /// Fields inside the accordion ("Enabled", "Filter") are relative to a single filter entry
        /// of the repeat.
        /// </summary>
        private static List<ISchema> SettingsEventGridTopicsUI()
        {
            // Describes one exclude-filter entry. The header shows the entry's Filter value: for
            // subscription 0 and filter 2 it reads
            // Subscriptions[0].EventGridTopics.ExcludeFilters[2].Filter. That path must match the
            // repeat's binding "EventGridTopics.ExcludeFilters", or the header shows nothing
            // useful. Filter is marked required, but the empty messages object passed after it
            // gives no custom required text.
            var containerExcludeFilters = new SchemaContainersWithTestId
            {
                Type = ContainerType.Accordion,
                TestId = "Gallerel.Agent.Azure-eventgrid-excludefilters-accordion"
            }
                .AddSchemaInContainer("accordion-excludefilter", "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventGridTopics.ExcludeFilters[$index].Filter}}",
                new List<ISchema>()
                {
                    new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", "Gallerel.Agent.Azure-eventgrid-excludefilter-enabled"),
                    new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter expression", "RegEx filter used to match Event Grid Topic names", new(){ Required = true }, new(), "Gallerel.Agent.Azure-eventgrid-excludefilter-filter")
                });

            // The Exclude Filters repeat takes the accordion above as its item schema, together
            // with a new EventGridTopicExcludeFilter instance. The General tab holds only the
            // topic-wide enable checkbox.
            var containerTabs = new SchemaContainersWithTestId
            {
                Type = ContainerType.Tabs,
                TestId = "Gallerel.Agent.Azure-eventgrid-tabs"
            }
                .AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
                [
                    new SchemaCheckboxOverrideWithTestId("EventGridTopics.Enabled", "Enable monitoring of Event Grid Topics", "When checked, Event Grid Topics will be monitored", "Gallerel.Agent.Azure-eventgrid-enabled")
                ])
                .AddSchemaInContainer("tabExcludeFilters", "<i class=\"far fa-filter\"></i> Exclude Filters",
                [
                    new SchemaRepeatWithTestId("EventGridTopics.ExcludeFilters", "Event Grid Topics exclusion filter", "Whether the agent should exclude Event Grid Topics that have a matching name with RegEx",
                    [
                        containerExcludeFilters
                    ],
                    new EventGridTopicExcludeFilter(), "Gallerel.Agent.Azure-eventgrid-repeat-excludefilters")
                ]);

            // Only the tabs container is returned; the accordion is reachable only through the
            // repeat inside it.
            return [containerTabs];
        }

        /// <summary>
        /// Builds the Event Hub settings UI in the same pattern as the Event Grid one, with two
        /// additions: data flow checkbox and time span fields on the General tab, and a third tab
        /// for per-hub monitoring entries. Paths here start with "EventHub." (singular), unlike
        /// "EventGridTopics." above.
        /// </summary>
        private static List<ISchema> SettingsEventHubsUI()
        {
            // Same shape as the Event Grid filter accordion. Its header path
            // EventHub.ExcludeFilters[$index] must stay in step with the repeat bound to
            // "EventHub.ExcludeFilters" on the Exclude Filters tab.
            var containerExcludeFilters = new SchemaContainersWithTestId
            {
                Type = ContainerType.Accordion,
                TestId = "Gallerel.Agent.Azure-eventhub-excludefilters-accordion"
            }
                .AddSchemaInContainer("accordion-excludefilter", "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventHub.ExcludeFilters[$index].Filter}}",
                new List<ISchema>()
                {
                    new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", "Gallerel.Agent.Azure-eventhub-excludefilter-enabled"),
                    new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter expression", "RegEx filter used to match Event Hub names", new(){ Required = true }, new(), "Gallerel.Agent.Azure-eventhub-excludefilter-filter")
                });

            // Inner (sub) repeat: dedicated data-flow monitoring of named Event Hubs. Each entry can narrow to a
            // specific namespaceName + eventHubName plus its own FlowWarningTimeSpan, overriding the outer
            // Event Hub configuration for that hub. The Exclude Filter still takes priority over a specific entry.
            var containerSpecificEventHubs = new SchemaContainersWithTestId
            {
                Type = ContainerType.Accordion,
                TestId = "Gallerel.Agent.Azure-eventhub-specific-accordion"
            }
                .AddSchemaInContainer("accordion-specificeventhub", "<span><i class=\"fas fa-fw fa-bullseye\" title=\"Specific Event Hub\"></i></span> Event Hub: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventHub.SpecificEventHubs[$index].NamespaceName}}/{{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventHub.SpecificEventHubs[$index].EventHubName}}",
                [
                    // Checkbox is itself the Enabled state of the entry.
                    new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this specific Event Hub is data-flow monitored using the window below", "Gallerel.Agent.Azure-eventhub-specific-enabled"),
                    new SchemaInputAttrMsgsWithTestId("NamespaceName", FieldType.Text, "Namespace", "Name of the Event Hubs namespace that contains the Event Hub", new() { Required = true }, new() { Required = "Namespace is required" }, "Gallerel.Agent.Azure-eventhub-specific-namespace"),
                    new SchemaInputAttrMsgsWithTestId("EventHubName", FieldType.Text, "Event Hub", "Name of the Event Hub within the namespace", new() { Required = true }, new() { Required = "Event Hub name is required" }, "Gallerel.Agent.Azure-eventhub-specific-name"),
                    new SchemaInputAttrMsgsWithTestId("FlowWarningTimeSpan", FieldType.Text, "Flow warning TimeSpan", "Warn when no events arrive within this time span. Use hours:minutes:seconds (e.g 00:10:00 = 10 minutes) or days.hours:minutes:seconds for longer windows (e.g 1.02:30:00 = 1 day 2 hours 30 minutes). Hours 0-23, minutes and seconds 00-59.", new AttributeShowRequiredOnCheckbox("Enabled"), new() { Required = "Flow warning TimeSpan is required when this specific Event Hub is enabled" }, "Gallerel.Agent.Azure-eventhub-specific-warningtimespan")
                ]);

            // The two flow time span fields are plain text inputs; the allowed format appears only
            // in their help text. Their required rule comes from AttributeShowRequiredOnCheckbox,
            // which names the checkbox that controls it: "EventHub.FlowMonitoringEnabled" here,
            // and the entry-relative "Enabled" in the specific-hub accordion. Renaming either
            // checkbox key means updating the matching attribute argument. Unlike those fields,
            // NamespaceName and EventHubName are always required, with their own messages.
            var containerTabs = new SchemaContainersWithTestId
            {
                Type = ContainerType.Tabs,
                TestId = "Gallerel.Agent.Azure-eventhub-tabs"
            }
                .AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
                [
                    new SchemaCheckboxOverrideWithTestId("EventHub.Enabled", "Enable monitoring of Event Hub", "When checked, The Event Hub will be monitored", "Gallerel.Agent.Azure-eventhub-enabled"),
                    // Gates the data flow monitoring; the time span below is required while it is checked.
                    new SchemaCheckboxOverrideWithTestId("EventHub.FlowMonitoringEnabled", "Enable data flow monitoring", "When checked, the agent warns if an Event Hub stops receiving new events. Requires the 'Monitoring Reader' (or Reader) role on the namespace for the App Registration", "Gallerel.Agent.Azure-eventhub-flowmonitoring-enabled"),
                    new SchemaInputAttrMsgsWithTestId("EventHub.FlowWarningTimeSpan", FieldType.Text, "Flow warning TimeSpan", "Warn when no events arrive within this time span. Use hours:minutes:seconds (e.g 00:10:00 = 10 minutes) or days.hours:minutes:seconds for longer windows (e.g 1.02:30:00 = 1 day 2 hours 30 minutes). Hours 0-23, minutes and seconds 00-59.", new AttributeShowRequiredOnCheckbox("EventHub.FlowMonitoringEnabled"), new() { Required = "Flow warning TimeSpan is required when data flow monitoring is enabled" }, "Gallerel.Agent.Azure-eventhub-flowmonitoring-warningtimespan")
                ])
                .AddSchemaInContainer("tabExcludeFilters", "<i class=\"far fa-filter\"></i> Exclude Filters",
                [
                    new SchemaRepeatWithTestId("EventHub.ExcludeFilters", "Event Hub exclusion filter", "Whether the agent should exclude the Event Hub(s) that have a matching name with RegEx",
                    [
                        containerExcludeFilters
                    ],
                    new EventHubExcludeFilter(), "Gallerel.Agent.Azure-eventhub-repeat-excludefilters")
                ])
                .AddSchemaInContainer("tabSpecificEventHubMonitoring", "<i class=\"fas fa-bullseye\"></i> Specific Event Hub Monitoring",
                [
                    new SchemaRepeatWithTestId("EventHub.SpecificEventHubs", "Specific Event Hubs", "Monitor named Event Hubs (namespace + name) for data flow, each with its own warning window. A hub also matched by an Exclude Filter is dropped from monitoring (the Exclude Filter wins); a wrong namespace is reported as a warning that names the correct one, and an unknown hub name is ignored.",
                    [
                        containerSpecificEventHubs
                    ],
                    new SpecificEventHubConfiguration(), "Gallerel.Agent.Azure-eventhub-repeat-specificeventhubs")
                ]);

            // Returns the three-tab container as the single root schema, in the same way as the
            // Event Grid method.
            return [containerTabs];
        }
    }
}
