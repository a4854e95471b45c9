/*
 * Builds the container apps part of the remote configuration form as one tab container, in a
 * static method that creates new schema objects on every call and shares no state. The layout for
 * a single exclude filter is built first as an accordion. That accordion is then used as the item
 * layout of a repeat field on the last tab. The other two tabs bind directly to ContainerApps
 * fields: one checkbox and two numeric day limits. The finished tab container is returned as the
 * only entry of a list.
 */
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Collections.Generic;

namespace Gallerel.Agent.Azure.Services
{
    /// <summary>
    /// Provides Remote Config JSON Schema for the UI
    /// </summary>
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {
        /// <summary>
        /// UI Configuration of ContainerApps settings.
        /// </summary>
        private static List<ISchema> SettingsContainerAppsConfigurationUI()
        {
            #region Exclude Filters
            // This accordion is not placed in the form by itself. It only appears through the
            // repeat on the Exclude Filters tab, so it must be built before that repeat refers to
            // it.
            SchemaContainersWithTestId viewConfigurationSettings = new(ContainerType.Accordion, "Gallerel.Agent.Azure-containerapps-excludefilters-accordion");
            // The header's placeholder path indexes Subscriptions by the parent index and
            // ExcludeFilters by the item index. This lets each entry be labelled with its own
            // filter text, but the path must be changed if these settings move in the settings
            // model. The field ids are bare names, Enabled and Filter, unlike the
            // ContainerApps-prefixed ids on the tabs, because this layout is used as the element
            // schema of the exclude filters repeat. Only the filter expression is marked required.
            viewConfigurationSettings.AddSchemaInContainer(
                elementId: "accordion-excludefilter",
                container_name: "<span><i class=\"far fa-fw fa-filter\" title=\"Exclude Filter\"></i></span> Filter: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ContainerApps.ExcludeFilters[$index].Filter}}",
                viewSchemaExcludeFilters:
                [
                    new SchemaCheckboxOverrideWithTestId(idFor: $"Enabled",
                                                   title:"Enabled",
                                                   description: "When checked, this RegEx is in use",
                                                   testId: "Gallerel.Agent.Azure-containerapps-excludefilter-enabled"),
                     new SchemaInputAttrMsgsWithTestId(idFor: $"Filter",
                                                   FieldType.TextField,
                                                   "Filter expression",
                                                    "RegEx filter used to match Container App names",
                                                    attribute: new AttributeRequired()
                                                    {
                                                        Required = true
                                                    },
                                                    message: new()
                                                    {
                     },
                                                    testId: "Gallerel.Agent.Azure-containerapps-excludefilter-filter")
                ]);
            #endregion

            // The three tabs are added in the order General, Thresholds, Exclude Filters. Each is
            // added with its own element id, and that order is the order in which they are added
            // to the container.
            SchemaContainersWithTestId viewSchemaTabs = new(ContainerType.Tabs, "Gallerel.Agent.Azure-containerapps-tabs");
            // The General tab holds only the switch that includes or leaves out container apps
            // from monitoring.
            viewSchemaTabs.AddSchemaInContainer(
                elementId: "tabGeneral",
                container_name: "<i class=\"far fa-fw fa-gear\"></i> General",
            [
                new SchemaCheckboxOverrideWithTestId(idFor: "ContainerApps.Enabled",
                                           title: "Enable monitoring of Container Apps",
                                           description: "When checked, Container Apps are included in the Monitoring",
                                           testId: "Gallerel.Agent.Azure-containerapps-enabled")
            ]);
            // Both threshold fields use the same bounds, a whole range of 1 to 365 days, and each
            // has its own required message. The two limits are validated separately. For example,
            // a warning limit of 30 and an error limit of 7 both pass, and so does any other pair
            // inside the range.
            viewSchemaTabs.AddSchemaInContainer(
                elementId: "tabThresholds",
                container_name: "<i class=\"far fa-fw fa-square-sliders\"></i> Thresholds",
            [
                    new SchemaInputAttrMsgsWithTestId(idFor: $"ContainerApps.CertificateWarningLimit",
                                                   FieldType.NumericField,
                                                   "Certificate Expiry Warning",
                                                   "The number of days in advance of the expiry of a certificate bound to a custom domain of a Container App to raise the warning alert. The bound certificate is a static copy that Azure does not renew: when the App Service Certificate it was imported from is renewed, the renewed certificate must be exported and re-imported into every Container App. Set this limit to cover the time that takes; the default is 30 days.",
                                                    attribute: new AttributeRequiredMaxMin()
                                                    {
                                                        Max = 365,
                                                        Min = 1
                                                    },
                                                    message: new()
                                                    {
                                                        Required = "Certificate Warning limit must be set"
                                                    },
                                                    testId: "Gallerel.Agent.Azure-containerapps-certificatewarninglimit"),
                       new SchemaInputAttrMsgsWithTestId(idFor: $"ContainerApps.CertificateErrorLimit",
                                                   FieldType.NumericField,
                                                   "Certificate Expiry Error",
                                                   "The number of days in advance of the expiry of a certificate bound to a custom domain of a Container App to raise the error alert. Once the bound copy expires the custom domain stops serving valid TLS, so this is the last call to re-import the renewed certificate; the default is 7 days.",
                                                    attribute: new AttributeRequiredMaxMin()
                                                    {
                                                        Max = 365,
                                                        Min = 1
                                                    },
                                                    message: new()
                                                    {
                                                        Required = "Certificate Error limit must be set"
                                                    },
                                                    testId: "Gallerel.Agent.Azure-containerapps-certificateerrorlimit")
            ]);
            // The repeat binds to ContainerApps.ExcludeFilters and lays out each item with the
            // accordion built above. It seeds new items from a freshly constructed
            // ContainerAppExcludeFilter, so a newly added entry starts with that type's default
            // values.
            viewSchemaTabs.AddSchemaInContainer(
                elementId: "tabExcludeFilters",
                container_name: "<i class=\"far fa-filter\"></i> Exclude Filters",
            [
                new SchemaRepeatWithTestId(
                    idFor: "ContainerApps.ExcludeFilters",
                    title: "Container App exclusion filter",
                    description: "Whether the agent should exclude the Container App(s) that have a matching name with RegEx",
                    viewSchemaElements: [viewConfigurationSettings],
                    dataArrayItemsDefault: new Gallerel.Agent.Azure.Settings.ContainerApp.ContainerAppExcludeFilter(),
                    testId: "Gallerel.Agent.Azure-containerapps-repeat-excludefilters")
            ]);

            // The tab container is wrapped in a list because the method returns List<ISchema>.
            List<ISchema> viewSchemaTabsAsList =
            [
                viewSchemaTabs
            ];
            // Callers always receive exactly one root schema, the tab container, with the nested
            // accordion reachable only through the repeat.
            return viewSchemaTabsAsList;
        }
    }
}
