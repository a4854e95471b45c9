/*
 * Builds the settings-form schema for one subscription's Application Insights monitoring as a tree
 * of AutoFields schema objects. The tree is a top-level tab container holding four tabs: General,
 * a repeat of regex exclude filters, a repeat of subscription-wide Kusto queries, and a repeat of
 * per-instance configurations, each with its own nested tabs and query repeat. Field paths are
 * relative to the item they sit in. Tab and accordion headers are AngularJS templates that index
 * back into Settings.Monitoring.Subscriptions through $index and $parent, so their depth must
 * match the nesting built here. KustoQueryFields supplies the same query fields to both query
 * repeats under different test-id suffixes, and a separate helper returns a standalone accordion
 * for App Registration certificate exclude filters.
 */
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Common;

namespace Gallerel.Agent.Azure.Services;

public partial class RemoteConfigJsonService : IRemoteConfigJsonService
{
    /// <summary>
    /// Assembles the nested containers from the inside out and returns only the outer tab
    /// container, so every inner accordion and tab reaches the caller solely through that one list
    /// element.
    /// </summary>
    private static List<ISchema> SettingsApplicationInsightsUI()
    {
        // Paths given to the General tab, such as ApplicationInsightsConfiguration.Enabled, are
        // resolved against the subscription item, so this container is meant to render inside a
        // repeat over subscriptions.
        SchemaContainersWithTestId tabsApplicationInsights = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.tab, "Gallerel.Agent.Azure-applicationinsights-tabs");

        // Tab General
        tabsApplicationInsights.AddSchemaInContainer("tabGeneral", "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                new SchemaCheckboxOverrideWithTestId("ApplicationInsightsConfiguration.Enabled", "Enable Application Insights Monitoring", "Enable monitoring of Application Insights for this subscription", "Gallerel.Agent.Azure-applicationinsights-enabled"),
                new SchemaInputAttrMsgsWithTestId("ApplicationInsightsConfiguration.Description", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired() { Required = false }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-applicationinsights-description")

            ]);

        // ExcludeFilters
        SchemaContainersWithTestId accordionExcludeFilterForApplicationInsights = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-excludefilters-accordion");
        // In this header, $index is the filter row and $parent.$index is the subscription,
        // matching a filter repeat nested one level inside the subscription repeat. The span is
        // shown only while the row's Enabled is false, so the red ban icon marks a disabled
        // filter. The fields below use bare paths (Enabled, Filter) because each is relative to
        // the filter row.
        accordionExcludeFilterForApplicationInsights.AddSchemaInContainer("accordion-applicationinsightsexclusion", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.ExcludeFilters[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.ExcludeFilters[$index].Filter}}",
            [
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", "Gallerel.Agent.Azure-applicationinsights-excludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId("Filter", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.Input, "Filter expression", "Use a RegEx to exclude Application Insights instances. You can use a negative lookahead to include only matching entries.", new AttributeRequired() { Required = true }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired() { Required = "RegEx filter is required" }, "Gallerel.Agent.Azure-applicationinsights-excludefilter-filter")
            ]);

        // The repeat binds ApplicationInsightsConfiguration.ExcludeFilters on the subscription and
        // places one filter accordion per row. A fresh ApplicationInsightsExcludeFilter is passed
        // as the repeat's new-item value.
        tabsApplicationInsights.AddSchemaInContainer("tabExcludeFilters", "<i class=\"far fa-filter\"></i> Exclude Filters",
        [
        new SchemaRepeatWithTestId("ApplicationInsightsConfiguration.ExcludeFilters", "Application Insights exclusion filter", "Use a RegEx to exclude Application Insights instances. You can use a negative lookahead to include only matching entries.",
            [
                accordionExcludeFilterForApplicationInsights
            ],
                  new ApplicationInsightsExcludeFilter(),
                  "Gallerel.Agent.Azure-applicationinsights-repeat-excludefilters")
        ]);

        // Kusto queries for a specific Application Insights instance
        SchemaContainersWithTestId accordionKustoQueriesGlobal = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-kustoquery-accordion");
        // Despite its variable name, this accordion is placed in the per-instance Queries repeat
        // further down, not the global one. Its header reaches three repeats deep:
        // $parent.$parent.$index is the subscription, $parent.$index is the
        // SpecificApplicationInsights entry and $index is the query. The eye-slash icon appears
        // when Visible is false.
        accordionKustoQueriesGlobal.AddSchemaInContainer("accordion-kustoquery", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$parent.$index].Queries[$index].Visible\"><i class=\"far fa-fw fa-eye-slash text-danger\" title=\"Disabled\"></i></span> Query: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$parent.$index].Queries[$index].DisplayName}}", KustoQueryFields("kustoquery"));

        // Kusto queries offered on EVERY Application Insights instance in this subscription
        SchemaContainersWithTestId accordionKustoQueriesSubscription = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-globalkustoquery-accordion");
        // This accordion goes into the subscription-wide Queries repeat, so its header needs only
        // two levels: $parent.$index for the subscription and $index for the query. The suffix
        // "globalkustoquery" keeps its test ids apart from the per-instance "kustoquery" ones.
        accordionKustoQueriesSubscription.AddSchemaInContainer("accordion-globalkustoquery", "<span ng-show=\"!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.Queries[$index].Visible\"><i class=\"far fa-fw fa-eye-slash text-danger\" title=\"Disabled\"></i></span> Query: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.Queries[$index].DisplayName}}", KustoQueryFields("globalkustoquery"));

        // The tab title counts entries with Queries.length on Subscriptions[$index], because the
        // top-level tabs sit directly in the subscription repeat. A new query starts Visible with
        // an empty DisplayName and an ExecuteCommand of four CRLF line breaks.
        tabsApplicationInsights.AddSchemaInContainer("tabAIGlobalQueries", "<i class=\"far fa-fw fa-book-sparkles\"></i> Global Script Collection ({{$AutoField.this.Settings.Monitoring.Subscriptions[$index].ApplicationInsightsConfiguration.Queries.length}})",
        [
        new SchemaRepeatWithTestId("ApplicationInsightsConfiguration.Queries", "Global Kusto Queries", "Kusto queries offered on EVERY Application Insights resource in this subscription. Instance-specific queries live under Specific Application Insights; the Execute Queries action lets the user switch between Global and Specific. Queries may reach beyond the selected resource with KQL cross-resource expressions such as app('name or AppId'), workspace('...') and adx('https://cluster.region.kusto.windows.net/database'), provided the agent's App Registration has read access to every referenced resource.",
            [
                accordionKustoQueriesSubscription
            ],
                  new KustoQuery() { Visible = true, DisplayName = string.Empty, ExecuteCommand = "\r\n\r\n\r\n\r\n" },
                  "Gallerel.Agent.Azure-applicationinsights-repeat-globalkustoqueries")
        ]);

        // SpecificApplicationInsights
        SchemaContainersWithTestId tabsSpecificApplicationInsights = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.tab, "Gallerel.Agent.Azure-applicationinsights-specific-tabs");
        // This tab container is the body of each per-instance accordion, so Description,
        // InstrumentationKey and Name are paths relative to one SpecificApplicationInsights entry.
        // Only InstrumentationKey and Name are required and carry custom messages.
        tabsSpecificApplicationInsights.AddSchemaInContainer("tabAIGeneralTab", "<i class=\"far fa-fw fa-gear\"></i> General", [
            new SchemaInputAttrMsgsWithTestId("Description", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired() { Required = false }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired(), "Gallerel.Agent.Azure-applicationinsights-specific-description"),
            new SchemaInputAttrMsgsWithTestId("InstrumentationKey", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.Input, "Instrumentation Key", "The Instrumentation Key for this Application Insights instance. This value is static in the Azure portal and once properly set it should never change", new AttributeRequired() { Required = true }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired() { Required = "Instrumentation Key is Required" }, "Gallerel.Agent.Azure-applicationinsights-specific-instrumentationkey"),
            new SchemaInputAttrMsgsWithTestId("Name", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.Input, "Application Insights Name", "The configuration display name of the Application Insights instance", new AttributeRequired() { Required = true }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired() { Required = "Application Insights name is Required" }, "Gallerel.Agent.Azure-applicationinsights-specific-name")
        ]);


        // This title is rendered one repeat deeper than the top-level tabs. It reads the
        // subscription at $parent.$index and the instance at $index to show that instance's query
        // count. The per-instance repeat reuses the same new-query defaults as the global
        // collection.
        tabsSpecificApplicationInsights.AddSchemaInContainer("tabAIQueries", "<i class=\"far fa-fw fa-book-sparkles\"></i> Script Collection ({{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$index].Queries.length}})",
        [
        new SchemaRepeatWithTestId("Queries", "Kusto Queries", "List of useful Kusto queries that you can run from this resource in a Monitor view",
            [
                accordionKustoQueriesGlobal
            ],
                  new KustoQuery() { Visible = true, DisplayName = string.Empty, ExecuteCommand = "\r\n\r\n\r\n\r\n" },
                  "Gallerel.Agent.Azure-applicationinsights-repeat-kustoqueries")
        ]);

        // This accordion wraps the per-instance tab container, so each SpecificApplicationInsights
        // row renders as one collapsible panel holding its General and Script Collection tabs.
        SchemaContainersWithTestId accordionSpecificApplicationInsights = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-specific-accordion");

        // The header shows the entry's Name from the subscription at $parent.$index and the entry
        // at $index. Unlike the filter and query headers, it has no conditional span and always
        // shows the chart icon.
        accordionSpecificApplicationInsights.AddSchemaInContainer("accordion-specificapplicationinsights", "<span><i class=\"far fa-fw fa-chart-line\" title=\"Application Insights\"></i></span> Application Insights: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$index].Name}}",
            [
                tabsSpecificApplicationInsights
            ]);

        // The per-instance repeat binds
        // ApplicationInsightsConfiguration.SpecificApplicationInsights and seeds new rows with a
        // default SpecificApplicationInsightsConfiguration. Its test id lacks the
        // applicationinsights- segment that the other repeats in this method carry.
        tabsApplicationInsights.AddSchemaInContainer("tabSpecificApplicationInsights", "<i class=\"far fa-chart-line\"></i> Specific Application Insights ({{$AutoField.this.Settings.Monitoring.Subscriptions[$index].ApplicationInsightsConfiguration.SpecificApplicationInsights.length}})",
        [
        new SchemaRepeatWithTestId("ApplicationInsightsConfiguration.SpecificApplicationInsights", "Specific Application Insights configurations", "List of specific Application Insights. NOTE: The preferred way to add an entry here is to click the Edit menu item of the Actions button for the Application Insights Resource in a Monitor View",

            [
                 accordionSpecificApplicationInsights

            ],
                  new SpecificApplicationInsightsConfiguration(),
                  "Gallerel.Agent.Azure-repeat-specificapplicationinsights")
        ]);

        // Only the outer container is returned; all other schemas built above are reachable
        // through it.
        return
        [
            tabsApplicationInsights
        ];
    }

    // Builds the Kusto query rows (Visible, DisplayName, ExecuteCommand, Description) shared by the
    // per-instance and global query collections. testIdSuffix keeps each input unique for UI tests.
    private static List<ISchema> KustoQueryFields(string testIdSuffix)
    {
        // Test ids are built as prefix + suffix + field, e.g. "globalkustoquery" gives
        // "Gallerel.Agent.Azure-applicationinsights-globalkustoquery-visible". The suffix must
        // differ per caller, or the global and per-instance inputs share test ids.
        const string controllerPrefix = "Gallerel.Agent.Azure-applicationinsights-";
        // A new list and new field objects are created on each call, so the per-instance and
        // global query accordions never share schema instances. Only Visible, DisplayName and
        // Description get test ids, built from the suffix. ExecuteCommand is a SchemaCodemirror
        // editor with no test id, and only DisplayName is marked required.
        return new List<ISchema>
        {
            new SchemaCheckboxOverrideWithTestId("Visible", "Visible", "When checked, this query is visible in the end-user list of executable scripts", $"{controllerPrefix}{testIdSuffix}-visible"),
            new SchemaInputAttrMsgsWithTestId("DisplayName", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.Input, "Display Name", "The user-friendly name of this script", new AttributeRequired() { Required = true }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired() { Required = "Display Name is required" }, $"{controllerPrefix}{testIdSuffix}-displayname"),
            new SchemaCodemirror("ExecuteCommand", "Execute Command", "The KQL query to execute. Runs in the context of the selected Application Insights resource; cross-resource expressions like app(), workspace() and adx() are supported when the agent has read access to the referenced resources", "xml"),
            new SchemaInputAttrMsgsWithTestId("Description", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.textarea, "Description", "User-friendly description for this Kusto query", new AttributeRequired() { Required = false }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired(), $"{controllerPrefix}{testIdSuffix}-description")
        };
    }

    // Builds a reusable accordion-row schema for App Registration certificate-rotation exclude
    // filters (regex matched against the certificate description).
    private static SchemaContainersWithTestId BuildAppRegistrationCertificateExcludeFiltersAccordion()
    {
        // This prefix differs from the Application Insights one, so test ids here fall under an
        // appregistration-cert namespace, e.g.
        // "Gallerel.Agent.Azure-appregistration-cert-excludefilter-filter".
        const string controllerPrefix = "Gallerel.Agent.Azure-appregistration-cert-";
        // The container is an accordion only. No repeat is created here, so the caller must wrap
        // it in a repeat over the certificate exclude filters.
        SchemaContainersWithTestId accordion = new SchemaContainersWithTestId(Gallerel.Libraries.Agent.AutoFields.Types.ContainerType.Accordion, $"{controllerPrefix}excludefilters-accordion");
        // The header reads
        // Subscriptions[$parent.$index].AppRegistration.CertificateThresholds.ExcludeFilters[$index],
        // so the enclosing repeat must sit one level inside the subscription repeat for the Filter
        // text to bind. Unlike the Application Insights filter header, nothing here reflects
        // Enabled: the rotate icon shows for every row.
        accordion.AddSchemaInContainer("accordion-excludefilter", "<span><i class=\"far fa-fw fa-rotate\" title=\"Auto-rotated certificate filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].AppRegistration.CertificateThresholds.ExcludeFilters[$index].Filter}}",
            [
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", $"{controllerPrefix}excludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId("Filter", Gallerel.Libraries.Agent.AutoFields.Types.FieldType.Input, "Filter expression", "RegEx matched against the certificate description (case-insensitive), e.g. ^CN=service\\.prod\\.powerva\\.microsoft\\.com$", new AttributeRequired() { Required = true }, new Gallerel.Libraries.Agent.AutoFields.Messages.MessageRequired { Required = "RegEx filter is required" }, $"{controllerPrefix}excludefilter-filter")
            ]);
        // The accordion is returned with its one filter row schema already added. Each call builds
        // a new instance, so callers embedding it in several places get separate objects.
        return accordion;
    }
}
