/*
 * Declares, as C# data, the settings form shown for one subscription's Event Grid Topics and Event
 * Hub monitoring. Each method builds its pieces from the inside out. First an accordion that lays
 * out one repeated item. Then a repeat schema that wraps that accordion. Then a tab container that
 * holds the plain fields and the repeats, returned as a one-element list. Field names are dotted
 * paths: tab-level fields are relative to the subscription entry ("EventHub.Enabled"), while
 * fields inside an accordion are relative to one list element ("Enabled", "Filter"). Both methods
 * are static and build new objects on every call, so they share no state and can run in any order.
 */
#nullable enable

using System.Collections.Generic;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using Gallerel.Agent.Azure.Settings.EventGrid;
using Gallerel.Agent.Azure.Settings.EventHub;

namespace Gallerel.Agent.Azure.Services
{
    /// <summary>
    /// A service that returns the remote configuration JSON.
    /// </summary>
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// Returns a single tab container with a General tab holding the on/off switch and an
        /// Exclude Filters tab holding a list of filters. The accordion is built first because the
        /// repeat in the second tab takes that built instance as its item layout.
        /// </summary>
        private static List<ISchema> SettingsEventGridTopicsUI()
        {
            // Defines one exclude-filter item; its "Enabled" and "Filter" names resolve against a
            // single element of EventGridTopics.ExcludeFilters. In the heading template,
            // $parent.$index picks the subscription and $index picks the filter. For the second
            // filter of the first subscription the heading reads
            // Subscriptions[0].EventGridTopics.ExcludeFilters[1].Filter. The path segment
            // "EventGridTopics.ExcludeFilters" must stay in step with the repeat's name below, or
            // the heading points at a different list.
            var containerRegExFiter = new SchemaContainersWithTestId(containerType: ContainerType.accordion,
                                                                     testId: "Gallerel.Agent.Azure-eventgrid-excludefilters-accordion");
            // Filter is marked required and uses a MessageRequired with no custom text, unlike the
            // Event Hub specific fields, which set their own messages.
            containerRegExFiter.AddSchemaInContainer
            (
                label: "accordion-excludefilter",
                labelRenderUi: "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventGridTopics.ExcludeFilters[$index].Filter}}",
                children: new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId
                        (
                            property: "Enabled",
                            label: "Enabled",
                            description: "When checked, this RegEx is in use",
                            testId: "Gallerel.Agent.Azure-eventgrid-excludefilter-enabled"
                        ),
                    new SchemaInputAttrMsgsWithTestId
                        (
                            property: "Filter",
                            fieldType: FieldType.text,
                            label: "Filter expression",
                            description: "RegEx filter used to match Event Grid Topic names",
                            attr: new AttributeRequired()
                            {
                                Required = true
                            },
                            msgs: new MessageRequired(),
                            testId: "Gallerel.Agent.Azure-eventgrid-excludefilter-filter"
                        )
                }
            );

            // Each AddSchemaInContainer call on this container adds one tab, identified by its
            // name and labelled by the HTML in nameDisplay.
            var containerTabs = new SchemaContainersWithTestId(containerType: ContainerType.tab,
                                                               testId: "Gallerel.Agent.Azure-eventgrid-tabs");

            // Holds the master switch for this subscription's Event Grid Topics monitoring; its
            // name is a path from the subscription entry, not from a list element.
            containerTabs.AddSchemaInContainer
            (
                label: "tabGeneral",
                labelRenderUi: "<i class=\"far fa-fw fa-gear\"></i> General",
                children: new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId
                        (
                            property: "EventGridTopics.Enabled",
                            label: "Enable monitoring of Event Grid Topics",
                            description: "When checked, Event Grid Topics will be monitored",
                            testId: "Gallerel.Agent.Azure-eventgrid-enabled"
                        )
                }
            );

            // The repeat binds to the EventGridTopics.ExcludeFilters list and uses the accordion
            // above as the layout of every element. A new EventGridTopicExcludeFilter instance is
            // passed positionally between the named arguments; this is legal only because it sits
            // in its declared parameter position.
            containerTabs.AddSchemaInContainer
            (
                label: "tabExcludeFilters",
                labelRenderUi: "<i class=\"far fa-filter\"></i> Exclude Filters",
                children: new List<ISchema>
                {
                    new SchemaRepeatWithTestId
                        (
                            repeatProperty: "EventGridTopics.ExcludeFilters",
                            label: "Event Grid Topics exclusion filter",
                            description: "Whether the agent should exclude Event Grid Topics that have a matching name with RegEx",
                            children: new List<ISchema>
                            {
                                containerRegExFiter
                            },
                            new EventGridTopicExcludeFilter(),
                            testId: "Gallerel.Agent.Azure-eventgrid-repeat-excludefilters"
                        )
                }
            );

            // Only the tab container is returned; the accordion reaches the output solely through
            // the repeat that references it.
            return new List<ISchema>
                {
                    containerTabs
                };
        }
        /// <summary>
        /// Returns a single tab container with three tabs: General settings, Exclude Filters, and
        /// Specific Event Hub Monitoring. The two accordions are built first because each repeat
        /// takes its built accordion as the item layout.
        /// </summary>
        private static List<ISchema> SettingsEventHubsUI()
        {
            // Mirrors the Event Grid filter accordion, but the heading path goes through
            // EventHub.ExcludeFilters. That path must match the repeat named
            // "EventHub.ExcludeFilters" in the Exclude Filters tab.
            var containerEventHubExcludeFiterAccordion = new SchemaContainersWithTestId(containerType: ContainerType.accordion,
                                                                                        testId: "Gallerel.Agent.Azure-eventhub-excludefilters-accordion");
            containerEventHubExcludeFiterAccordion.AddSchemaInContainer
            (
                label: "accordion-excludefilter",
                labelRenderUi: "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventHub.ExcludeFilters[$index].Filter}}",
                children: new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId
                        (
                            property: "Enabled",
                            label: "Enabled",
                            description: "When checked, this RegEx is in use",
                            testId: "Gallerel.Agent.Azure-eventhub-excludefilter-enabled"
                        ),
                    new SchemaInputAttrMsgsWithTestId
                        (
                            property: "Filter",
                            fieldType: FieldType.text,
                            label: "Filter expression",
                            description: "RegEx filter used to match Event Hub names",
                            attr: new AttributeRequired()
                            {
                                Required = true
                            },
                            msgs: new MessageRequired(),
                            testId: "Gallerel.Agent.Azure-eventhub-excludefilter-filter"
                        )
                }
            );

            // Defines one specific-hub item. Its heading joins two fields of the same element with
            // a slash, so NamespaceName "ns1" and EventHubName "hub1" display as "ns1/hub1".
            var containerEventHubSpecificAccordion = new SchemaContainersWithTestId(containerType: ContainerType.accordion,
                                                                                    testId: "Gallerel.Agent.Azure-eventhub-specific-accordion");
            // NamespaceName and EventHubName are always required and carry custom messages.
            // FlowWarningTimeSpan is required only relative to the sibling "Enabled" checkbox,
            // named here by its item-relative name. The time span is a plain TEXT field with no
            // pattern attribute attached, so the format rules exist only in the tooltip text. As
            // an example of that format, 1.02:30:00 means one day, two hours and thirty minutes.
            containerEventHubSpecificAccordion.AddSchemaInContainer
            (
                label: "accordion-specificeventhub",
                labelRenderUi: "<span><i class=\"fas fa-fw fa-bullseye\" title=\"Specific Event Hub\"></i></span> Event Hub: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventHub.SpecificEventHubs[$index].NamespaceName}}/{{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].EventHub.SpecificEventHubs[$index].EventHubName}}",
                children: new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId
                        (
                            property: "Enabled",
                            label: "Enabled",
                            description: "When checked, this specific Event Hub is data-flow monitored using the window below",
                            testId: "Gallerel.Agent.Azure-eventhub-specific-enabled"
                        ),
                    new SchemaInputAttrMsgsWithTestId
                        (
                            property: "NamespaceName",
                            fieldType: FieldType.text,
                            label: "Namespace",
                            description: "Name of the Event Hubs namespace that contains the Event Hub",
                            attr: new AttributeRequired()
                            {
                                Required = true
                            },
                            msgs: new MessageRequired
                            {
                                Required = "Namespace is required"
                            },
                            testId: "Gallerel.Agent.Azure-eventhub-specific-namespace"
                        ),
                    new SchemaInputAttrMsgsWithTestId
                        (
                            property: "EventHubName",
                            fieldType: FieldType.text,
                            label: "Event Hub",
                            description: "Name of the Event Hub within the namespace",
                            attr: new AttributeRequired()
                            {
                                Required = true
                            },
                            msgs: new MessageRequired
                            {
                                Required = "Event Hub name is required"
                            },
                            testId: "Gallerel.Agent.Azure-eventhub-specific-name"
                        ),
                    new SchemaInputAttrMsgsWithTestId
                        (
                            property: "FlowWarningTimeSpan",
                            fieldType: FieldType.text,
                            label: "Flow warning TimeSpan",
                            description: "Warn when no events arrive within this time span. Use hours:minutes:seconds (e.g 00:10:00 = 10 minutes) or days.hours:minutes:seconds for longer windows (e.g 1.02:30:00 = 1 day 2 hours 30 minutes). Hours 0-23, minutes and seconds 00-59.",
                            attr: new AttributeShowRequiredOnCheckbox("Enabled", false),
                            msgs: new MessageRequired
                            {
                                Required = "Flow warning TimeSpan is required when this specific Event Hub is enabled"
                            },
                            testId: "Gallerel.Agent.Azure-eventhub-specific-warningtimespan"
                        )
                }
            );

            // Each AddSchemaInContainer call on this container adds one tab, just as in the Event
            // Grid method.
            var containerTabs = new SchemaContainersWithTestId(containerType: ContainerType.tab,
                                                               testId: "Gallerel.Agent.Azure-eventhub-tabs");

            // The General tab pairs two switches with a time span field. The field's
            // AttributeShowRequiredOnCheckbox names "EventHub.FlowMonitoringEnabled" by its full
            // subscription-relative path, because the checkbox lives in the same tab at that path.
            // Renaming the checkbox without updating this string would detach the required rule
            // from it. The same TEXT-only format applies as in the specific-hub item.
            containerTabs.AddSchemaInContainer
            (
                label: "tabGeneral",
                labelRenderUi: "<i class=\"far fa-fw fa-gear\"></i> General",
                children: new List<ISchema>
                {
                    new SchemaCheckboxOverrideWithTestId
                        (
                            property: "EventHub.Enabled",
                            label: "Enable monitoring of Event Hub",
                            description: "When checked, The Event Hub will be monitored",
                            testId: "Gallerel.Agent.Azure-eventhub-enabled"
                        ),
                    new SchemaCheckboxOverrideWithTestId
                        (
                            property: "EventHub.FlowMonitoringEnabled",
                            label: "Enable data flow monitoring",
                            description: "When checked, the agent warns if an Event Hub stops receiving new events. Requires the 'Monitoring Reader' (or Reader) role on the namespace for the App Registration",
                            testId: "Gallerel.Agent.Azure-eventhub-flowmonitoring-enabled"
                        ),
                    new SchemaInputAttrMsgsWithTestId
                        (
                            property: "EventHub.FlowWarningTimeSpan",
                            fieldType: FieldType.text,
                            label: "Flow warning TimeSpan",
                            description: "Warn when no events arrive within this time span. Use hours:minutes:seconds (e.g 00:10:00 = 10 minutes) or days.hours:minutes:seconds for longer windows (e.g 1.02:30:00 = 1 day 2 hours 30 minutes). Hours 0-23, minutes and seconds 00-59.",
                            attr: new AttributeShowRequiredOnCheckbox("EventHub.FlowMonitoringEnabled", false),
                            msgs: new MessageRequired
                            {
                                Required = "Flow warning TimeSpan is required when data flow monitoring is enabled"
                            },
                            testId: "Gallerel.Agent.Azure-eventhub-flowmonitoring-warningtimespan"
                        )
                }
            );

            // The repeat binds to EventHub.ExcludeFilters and uses the filter accordion for each
            // element. A new EventHubExcludeFilter instance is passed positionally, like the Event
            // Grid counterpart.
            containerTabs.AddSchemaInContainer
            (
                label: "tabExcludeFilters",
                labelRenderUi: "<i class=\"far fa-filter\"></i> Exclude Filters",
                children: new List<ISchema>
                {
                    new SchemaRepeatWithTestId
                        (
                            repeatProperty: "EventHub.ExcludeFilters",
                            label: "Event Hub exclusion filter",
                            description: "Whether the agent should exclude the Event Hub(s) that have a matching name with RegEx",
                            children: new List<ISchema>
                            {
                                containerEventHubExcludeFiterAccordion
                            },
                            new EventHubExcludeFilter(),
                            testId: "Gallerel.Agent.Azure-eventhub-repeat-excludefilters"
                        )
                }
            );

            // The repeat binds to EventHub.SpecificEventHubs, with one accordion per named hub and
            // a new SpecificEventHubConfiguration passed positionally. The popover states the
            // runtime rules operators rely on: a hub matched by an exclude filter is dropped, a
            // wrong namespace produces a warning naming the correct one, and an unknown hub name
            // is ignored.
            containerTabs.AddSchemaInContainer
            (
                label: "tabSpecificEventHubMonitoring",
                labelRenderUi: "<i class=\"fas fa-bullseye\"></i> Specific Event Hub Monitoring",
                children: new List<ISchema>
                {
                    new SchemaRepeatWithTestId
                        (
                            repeatProperty: "EventHub.SpecificEventHubs",
                            label: "Specific Event Hubs",
                            description: "Monitor named Event Hubs (namespace + name) for data flow, each with its own warning window. A hub also matched by an Exclude Filter is dropped from monitoring (the Exclude Filter wins); a wrong namespace is reported as a warning that names the correct one, and an unknown hub name is ignored.",
                            children: new List<ISchema>
                            {
                                containerEventHubSpecificAccordion
                            },
                            new SpecificEventHubConfiguration(),
                            testId: "Gallerel.Agent.Azure-eventhub-repeat-specificeventhubs"
                        )
                }
            );

            // Only the tab container is returned; both accordions reach the output solely through
            // the repeats that reference them.
            return new List<ISchema>
                {
                    containerTabs
                };
        }
    }
}
