/*
 * Builds the schema tree that the settings form renders for Application Insights monitoring, made
 * of nested tab containers, accordions and repeats of field schemas. The entry method creates one
 * tab container and fills four tabs in turn. For each tab it builds the inner accordion first and
 * then hands it to the repeat that lists its items. Field names are property paths relative to the
 * item the enclosing repeat edits. Header templates instead climb AngularJS $parent.$index chains
 * back to the subscription or tenant index, so each accordion shows the right data only at the
 * nesting depth it is placed in. Query fields come from one shared helper, and a separate helper
 * builds a certificate exclusion accordion for tenant app registrations.
 */
using Gallerel.Agent.Azure.Settings;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;

namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// RemoteConfigJsonService.
/// </summary>
public partial class RemoteConfigJsonService : Gallerel.Libraries.Agent.Abstractions.IRemoteConfigJsonService
{
    /// <summary>
    /// Assembles the whole Application Insights form and returns it as a one-element list holding
    /// the outer tab container. Every schema object is created with new on each call, so no
    /// instances are shared between calls.
    /// </summary>
    static List<ISchema> SettingsApplicationInsightsUI()
    {
        // Outer tab strip. Its tabs are shown inside one subscription entry, which is why the tab
        // titles index Subscriptions with a bare $index.
        var containerConfigurationTabs = new SchemaContainersWithTestId(ContainerType.Container, "Gallerel.Agent.Azure-applicationinsights-tabs");

        #region tabGeneral

        // Names here are dotted paths from the subscription item into
        // ApplicationInsightsConfiguration. The inner repeats below differ: their fields name
        // properties of their own item directly.
        containerConfigurationTabs.AddSchemaInContainer("tabGeneral", @"<i class=""far fa-fw fa-gear""></i> General", new List<ISchema>
        {
            new SchemaCheckboxOverrideWithTestId("ApplicationInsightsConfiguration.Enabled", "Enable Application Insights Monitoring", "Enable monitoring of Application Insights for this subscription", "Gallerel.Agent.Azure-applicationinsights-enabled"),
            new SchemaInputAttrMsgsWithTestId("ApplicationInsightsConfiguration.Description", FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-applicationinsights-description")
        });

        #endregion tabGeneral

        #region tabExcludeFilters


        // Accordion for one exclusion filter. Its header reads
        // Subscriptions[$parent.$index]...ExcludeFilters[$index], so $index must be the filter
        // position and the parent scope's $index the subscription. It therefore works only one
        // repeat level below a subscription.
        var excludeFiltersAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-excludefilters-accordion");
        // The ng-show span renders a red ban icon only while the filter's Enabled is false.
        // Disabled filters stay listed but are marked, and the Filter text is interpolated after
        // the icon.
        excludeFiltersAccordion.AddSchemaInContainer("accordion-applicationinsightsexclusion", @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.ExcludeFilters[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.ExcludeFilters[$index].Filter}}", [
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", "Gallerel.Agent.Azure-applicationinsights-excludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter expression", "Use a RegEx to exclude Application Insights instances. You can use a negative lookahead to include only matching entries.", new AttributeRequired { Required = true }, new MessageRequired { Required = "RegEx filter is required" }, "Gallerel.Agent.Azure-applicationinsights-excludefilter-filter")
            ]);

        // The repeat edits ApplicationInsightsConfiguration.ExcludeFilters on the subscription and
        // wraps each item in the accordion above. A new ApplicationInsightsExcludeFilter is passed
        // as the repeat's item object.
        containerConfigurationTabs.AddSchemaInContainer("tabExcludeFilters", @"<i class=""far fa-filter""></i> Exclude Filters", new List<ISchema>
        {
            new SchemaRepeatWithTestId("ApplicationInsightsConfiguration.ExcludeFilters", "Application Insights exclusion filter", "Use a RegEx to exclude Application Insights instances. You can use a negative lookahead to include only matching entries.", new List<ISchema> { excludeFiltersAccordion },  new ApplicationInsightsExcludeFilter(), "Gallerel.Agent.Azure-applicationinsights-repeat-excludefilters")
        });

        #endregion tabExcludeFilters

        #region tabAIGlobalQueries

        // Built here but placed only in the per-resource Queries repeat further down, three levels
        // deep. There $index is the query, $parent.$index the specific Application Insights entry
        // and $parent.$parent.$index the subscription. Placed at another depth, the header would
        // read the wrong entry.
        var containerTestKusto = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-kustoquery-accordion");
        containerTestKusto.AddSchemaInContainer("accordion-kustoquery", @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$parent.$index].Queries[$index].Visible""><i class=""far fa-fw fa-eye-slash text-danger"" title=""Disabled""></i></span> Query: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$parent.$index].Queries[$index].DisplayName}}", KustoQueryFields("kustoquery"));

        // The global counterpart sits one level shallower, directly in the subscription's Queries
        // list, so its header climbs only one $parent. Both accordions take their fields from
        // KustoQueryFields with different suffixes, which keeps their test ids distinct, e.g.
        // ...-globalkustoquery-visible versus ...-kustoquery-visible.
        var containerTestKustoGlobal = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-globalkustoquery-accordion");
        containerTestKustoGlobal.AddSchemaInContainer("accordion-globalkustoquery", @"<span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.Queries[$index].Visible""><i class=""far fa-fw fa-eye-slash text-danger"" title=""Disabled""></i></span> Query: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.Queries[$index].DisplayName}}", KustoQueryFields("globalkustoquery"));

        // The tab title shows the live count of global queries through Queries.length. The
        // repeat's item object starts with Visible true, an empty DisplayName and an
        // ExecuteCommand of four CRLF pairs; the per-resource repeat below uses the same values.
        containerConfigurationTabs.AddSchemaInContainer("tabAIGlobalQueries", "<i class=\"far fa-fw fa-book-sparkles\"></i> Global Script Collection ({{$AutoField.this.Settings.Monitoring.Subscriptions[$index].ApplicationInsightsConfiguration.Queries.length}})",
            new List<ISchema>
            {
                new SchemaRepeatWithTestId("ApplicationInsightsConfiguration.Queries", "Global Kusto Queries", "Kusto queries offered on EVERY Application Insights resource in this subscription. Instance-specific queries live under Specific Application Insights; the Execute Queries action lets the user switch between Global and Specific. Queries may reach beyond the selected resource with KQL cross-resource expressions such as app('name or AppId'), workspace('...') and adx('https://cluster.region.kusto.windows.net/database'), provided the agent's App Registration has read access to every referenced resource.",[containerTestKustoGlobal], new KustoQuery { Visible = true, DisplayName = string.Empty, ExecuteCommand = "\r\n\r\n\r\n\r\n" }, "Gallerel.Agent.Azure-applicationinsights-repeat-globalkustoqueries")
            });

        #endregion tabAIGlobalQueries

        #region tabApplicationInsights Specific

        // Inner tab strip shown inside each specific Application Insights entry. Its field names
        // (Description, InstrumentationKey, Name) are properties of that entry, not of the
        // subscription.
        var containerApplicationInsightsConfigurationTabs = new SchemaContainersWithTestId(ContainerType.Container, "Gallerel.Agent.Azure-applicationinsights-specific-tabs");
        // InstrumentationKey and Name are required and carry their own messages. Description is
        // optional and takes a default MessageRequired.
        containerApplicationInsightsConfigurationTabs.AddSchemaInContainer("tabAIGeneralTab", @"<i class=""far fa-fw fa-gear""></i> General",
        [
                new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this configuration", new AttributeRequired { Required = false }, new MessageRequired(), "Gallerel.Agent.Azure-applicationinsights-specific-description"),
                new SchemaInputAttrMsgsWithTestId("InstrumentationKey", FieldType.Text, "Instrumentation Key", "The Instrumentation Key for this Application Insights instance. This value is static in the Azure portal and once properly set it should never change", new AttributeRequired { Required = true }, new MessageRequired { Required = "Instrumentation Key is Required" }, "Gallerel.Agent.Azure-applicationinsights-specific-instrumentationkey"),
                new SchemaInputAttrMsgsWithTestId("Name", FieldType.Text, "Application Insights Name", "The configuration display name of the Application Insights instance", new AttributeRequired { Required = true }, new MessageRequired { Required = "Application Insights name is Required" }, "Gallerel.Agent.Azure-applicationinsights-specific-name")
        ]);

        // Kusto Queries specific to Application Insights instances
        containerApplicationInsightsConfigurationTabs.AddSchemaInContainer("tabAIQueries", "<i class=\"far fa-fw fa-book-sparkles\"></i> Script Collection ({{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$index].Queries.length}})",
            [
                new SchemaRepeatWithTestId("Queries", "Kusto Queries", "List of useful Kusto queries that you can run from this resource in a Monitor view",
                [
                    containerTestKusto
                ], new KustoQuery { Visible = true, DisplayName = string.Empty, ExecuteCommand = "\r\n\r\n\r\n\r\n" }, "Gallerel.Agent.Azure-applicationinsights-repeat-kustoqueries")
            ]);
        

        // Wraps the inner tabs in one accordion per entry. Its header shows the entry's Name
        // through Subscriptions[$parent.$index] and SpecificApplicationInsights[$index], so $index
        // here is the entry's position within the subscription.
        var accordionApplicationInsightsTest = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-applicationinsights-specific-accordion");
        accordionApplicationInsightsTest.AddSchemaInContainer("accordion-specificapplicationinsights", @"<span><i class=""far fa-fw fa-chart-line"" title=""Application Insights""></i></span> Application Insights: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ApplicationInsightsConfiguration.SpecificApplicationInsights[$index].Name}}",
        [
            containerApplicationInsightsConfigurationTabs
        ]);


        // Configure SpecificApplicationInsightsConfiguration
        containerConfigurationTabs.AddSchemaInContainer("tabSpecificApplicationInsights", @"<i class=""far fa-chart-line""></i> Specific Application Insights ({{$AutoField.this.Settings.Monitoring.Subscriptions[$index].ApplicationInsightsConfiguration.SpecificApplicationInsights.length}})",
        [
            new SchemaRepeatWithTestId("ApplicationInsightsConfiguration.SpecificApplicationInsights", "Specific Application Insights configurations", "List of specific Application Insights. NOTE: The preferred way to add an entry here is to click the Edit menu item of the Actions button for the Application Insights Resource in a Monitor View",
                [ 
                    accordionApplicationInsightsTest
                ], new SpecificApplicationInsightsConfiguration(), "Gallerel.Agent.Azure-repeat-specificapplicationinsights")
        ]);

        #endregion tabApplicationInsights Specific


        // The whole form is this single outer tab container, and every tab, accordion and repeat
        // built above hangs beneath it.
        var applicationInsightsConfigurationUI = new List<ISchema>
        {
           containerConfigurationTabs
        };

        return applicationInsightsConfigurationUI;
    }

    /// <summary>
    /// Returns a new list of the four query fields on each call, so the global and per-resource
    /// accordions never share schema instances. testIdSuffix is spliced into every test id; the
    /// CodeMirror field takes no test id.
    /// </summary>
    private static List<ISchema> KustoQueryFields(string testIdSuffix)
    {
        return
        [
            new SchemaCheckboxOverrideWithTestId("Visible", "Visible", "When checked, this query is visible in the end-user list of executable scripts", $"Gallerel.Agent.Azure-applicationinsights-{testIdSuffix}-visible"),
            new SchemaInputAttrMsgsWithTestId("DisplayName", FieldType.Text, "Display Name", "The user-friendly name of this script", new AttributeRequired { Required = true }, new MessageRequired { Required = "Display Name is required" }, $"Gallerel.Agent.Azure-applicationinsights-{testIdSuffix}-displayname"),
            new SchemaCodemirror("ExecuteCommand", "Execute Command", "The KQL query to execute. Runs in the context of the selected Application Insights resource; cross-resource expressions like app(), workspace() and adx() are supported when the agent has read access to the referenced resources", "xml"),
            new SchemaInputAttrMsgsWithTestId("Description", FieldType.textarea, "Description", "User-friendly description for this Kusto query", new AttributeRequired { Required = false }, new MessageRequired(), $"Gallerel.Agent.Azure-applicationinsights-{testIdSuffix}-description")
        ];
    }

    /// <summary>
    /// Builds an accordion for certificate exclusion filters under a tenant's app registration
    /// rather than a subscription. Its header reads
    /// Tenants[$parent.$index].AppRegistration.CertificateThresholds.ExcludeFilters[$index], so it
    /// belongs in a repeat over those filters placed one level below a tenant.
    /// </summary>
    private static SchemaContainersWithTestId BuildAppRegistrationCertificateExcludeFiltersAccordion()
    {
        var containerAccordion = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-appregistration-cert-excludefilters-accordion");
        // Unlike the Application Insights filter header, this one has no ng-show marker and always
        // shows the rotate icon. The required Filter field uses MessageRequired's default text
        // instead of a custom message.
        containerAccordion.AddSchemaInContainer(
            "accordion-excludefilter",
            @"<span><i class=""far fa-fw fa-rotate"" title=""Auto-rotated certificate filter""></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Tenants[$parent.$index].AppRegistration.CertificateThresholds.ExcludeFilters[$index].Filter}}",
            [
                new SchemaCheckboxOverrideWithTestId("Enabled", "Enabled", "When checked, this RegEx is in use", "Gallerel.Agent.Azure-appregistration-cert-excludefilter-enabled"),
                new SchemaInputAttrMsgsWithTestId("Filter", FieldType.Text, "Filter expression", "RegEx matched against the certificate description (case-insensitive), e.g. ^CN=service\\.prod\\.powerva\\.microsoft\\.com$", new AttributeRequired { Required = true }, new MessageRequired(), "Gallerel.Agent.Azure-appregistration-cert-excludefilter-filter")
            ]);
        return containerAccordion;
    }
}
