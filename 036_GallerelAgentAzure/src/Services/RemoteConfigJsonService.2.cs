/*
 * Builds the schema tree that the remote configuration screen renders for the agent's Azure
 * settings, as lists of ISchema that nest repeats, accordions, tabs and input fields. Each method
 * returns a new list, so the methods can be called in any order and share no state. The
 * subscription and tenant builders each wrap a tab container in an accordion panel and wrap that
 * in a repeat bound to a settings path, so every list item gets its own panel. Data flows from the
 * tenant list into subscriptions: the subscription's Tenant select copies the chosen tenant's
 * credentials onto the subscription item in the browser.
 */
using Gallerel.Agent.Azure.Settings;
using Gallerel.Agent.Azure.Settings.ApiManagement;
using Gallerel.Agent.Azure.Settings.AppRegistration;
using Gallerel.Agent.Azure.Settings.AppServices;
using Gallerel.Agent.Azure.Settings.Certificates;
using Gallerel.Agent.Azure.Settings.ContainerApp;
using Gallerel.Agent.Azure.Settings.DataFactory;
using Gallerel.Agent.Azure.Settings.EventGrid;
using Gallerel.Agent.Azure.Settings.EventHub;
using Gallerel.Agent.Azure.Settings.Functions;
using Gallerel.Agent.Azure.Settings.KeyVault;
using Gallerel.Agent.Azure.Settings.SqlManagedInstance;
using Gallerel.Agent.Azure.Settings.Storage;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.AutoFields.Attributes;
using Gallerel.Libraries.Agent.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Containers;
using Gallerel.Libraries.Agent.AutoFields.Messages;
using Gallerel.Libraries.Agent.AutoFields.Schemas;
using Gallerel.Libraries.Agent.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Agent.AutoFields.Types;
using System.Collections.Generic;
using System.Linq;

#nullable enable

namespace Gallerel.Agent.Azure.Services
{
    /// <summary>
    /// Class for creating JSON for UI for RemoteConfig.
    /// </summary>
    public partial class RemoteConfigJsonService : IRemoteConfigJsonService
    {

        /// <summary>
        /// Nests three levels: a repeat over Settings.Monitoring.Subscriptions, holding one
        /// accordion panel per item, holding a tab strip with one tab per resource type. Fields
        /// inside the tabs therefore bind to the current subscription item.
        /// </summary>
        private static List<ISchema> SettingsMonitoringSubscriptionsUI()
        {
            // Tabs appear in the order they are added here, with the basic subscription fields
            // first; each title is HTML whose Font Awesome icon markup is rendered as part of the
            // tab label.
            var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-subscription-tabs");
            tabs.AddSchemaInContainer("tabSubscription", @"<i class=""far fa-fw fa-credit-card""></i> Subscription", SettingsSubscriptionBasicUI());
            tabs.AddSchemaInContainer("tabResourceGroups", @"<i class=""far fa-fw fa-object-group""></i> Resource Groups", SettingsResourceGroupsUI());
            // Each tab's fields come from a builder in another part of this partial class, so the
            // tab only decides placement and label.
            tabs.AddSchemaInContainer("tabApiManagement", @"<i class=""far fa-fw fa-cloud-upload""></i> API Management Services", SettingsApiManagementConfigurationUI());
            tabs.AddSchemaInContainer("tabApplicationInsights", @"<i class=""far fa-fw fa-lightbulb-on""></i> Application Insights", SettingsApplicationInsightsUI());
            tabs.AddSchemaInContainer("tabCertificates", @"<i class=""far fa-fw fa-file-certificate""></i> Certificates", SettingsCertificatesUI());
            tabs.AddSchemaInContainer("tabContainerApps", @"<i class=""far fa-fw fa-container-storage""></i> Container Apps", SettingsContainerAppsConfigurationUI());
            tabs.AddSchemaInContainer("tabCosmosDB", @"<i class=""fas fa-globe""></i> Cosmos DB", SettingsCosmosDBConfigurationUI());
            tabs.AddSchemaInContainer("tabDataFactories", @"<i class=""far fa-fw fa-industry-alt""></i> Data Factories", SettingsDataFactoryConfigurationUI());
            tabs.AddSchemaInContainer("tabEventGridTopics", @"<i class=""far fa-fw fa-border-left""></i> Event Grid Topics", SettingsEventGridTopicsUI());
            tabs.AddSchemaInContainer("tabEventHubs", @"<i class=""far fa-fw fa-border-outer""></i> Event Hubs", SettingsEventHubsUI());
            tabs.AddSchemaInContainer("tabFunctions", @"<i class=""far fa-fw fa-function""></i> Functions", SettingsFunctionsUI());
            tabs.AddSchemaInContainer("tabKeyVaults", @"<i class=""far fa-fw fa-vault""></i> Key Vaults", SettingsKeyVaultsUI());
            tabs.AddSchemaInContainer("tabSqlManagedInstances", @"<i class=""far fa-fw fa-database""></i> SQL Managed Instances", SettingsSqlManagedInstancesUI());
            tabs.AddSchemaInContainer("tabStorageAccounts", @"<i class=""far fa-fw fa-boxes""></i> Storage Accounts", SettingsStorageConfigurationUI());
            tabs.AddSchemaInContainer("tabWebJobsContinuous", @"<i class=""far fa-fw fa-rotate""></i> Web Jobs - Continuous", SettingsWebJobsContinuousUI());
            tabs.AddSchemaInContainer("tabWebJobsTriggered", @"<i class=""far fa-fw fa-bolt""></i> Web Jobs - Triggered", SettingsWebJobsTriggeredUI());

            // The accordion has a single panel, which the enclosing repeat turns into one
            // collapsible panel per subscription.
            var container = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-subscriptions-accordion");

            // The title is an AngularJS template evaluated per row: $index is the repeat index,
            // the ban icon appears only while that subscription's Enabled is false, and the
            // DisplayName interpolation updates as the user types.
            container.AddSchemaInContainer(
                name: "accordion-subscription",
                title: @"<span><i class=""far fa-fw fa-cloud"" title=""Subscription""></i></span> <span ng-show=""!$AutoField.this.Settings.Monitoring.Subscriptions[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Subscription: {{$AutoField.this.Settings.Monitoring.Subscriptions[$index].DisplayName}}",
                container: new List<ISchema>
                {
                   tabs
                });

            // The repeat binds to the full path from the settings root and gets a
            // SubscriptionSettings whose per-resource configuration objects are all already
            // created, so the tabs that bind into them find an object rather than an empty
            // property.
            return
            [
                new SchemaRepeatWithTestId(
                        "Settings.Monitoring.Subscriptions",
                        "Azure Subscriptions",
                        "List of Azure subscriptions to monitor",
                        [container],
                        new SubscriptionSettings() {
                            APIManagements = new APIManagementServiceConfiguration(),
                            ApplicationInsightsConfiguration = new ApplicationInsightsConfiguration(),
                            Certificates = new CertificateConfiguration(),
                            ContainerApps = new ContainerAppConfiguration(),
                            DataFactories = new DataFactoryConfiguration(),
                            EventGridTopics = new EventGridTopicConfiguration(),
                            EventHub = new EventHubConfiguration(),
                            Functions = new FunctionConfiguration(),
                            KeyVault = new KeyVaultConfiguration(),
                            SqlManagedInstances = new SqlManagedInstanceConfiguration(),
                            WebJobsContinuous = new WebJobsContinuousSettings(),
                            WebJobsTriggered = new WebJobsTriggeredSettings()
                           } ,
                        "Gallerel.Agent.Azure-repeat-subscriptions")
            ];
        }

        /// <summary>
        /// Tenant fields are flat and all required except Enabled. DisplayName doubles as the key
        /// that a subscription's Tenant select stores, and TenantId, ClientId and ClientSecret are
        /// the values copied onto a subscription when it picks this tenant. Renaming any of these
        /// field names breaks that copy.
        /// </summary>
        private static List<ISchema> SettingsTenantGeneralUI() =>
        [
            new SchemaCheckboxOverrideWithTestId
            (
              name: "Enabled",
              label: "Enable Tenant",
              description: "When checked, this tenant can be used: its App Registrations are monitored when that is switched on under App Registration, and subscriptions can select it for their credentials. When unchecked, nothing of this tenant is monitored and no enabled subscription may use it",
              "Gallerel.Agent.Azure-tenant-enabled"
            ),
            new SchemaInputAttrMsgsWithTestId
            (
              name: "DisplayName",
              fieldType: FieldType.Text,
              label: "Display Name",
              description: "The name for this tenant configuration (forward slash '/' is not allowed). It is the name shown in the Tenant list of a subscription and the 'Application Name' of the App Registration resources",
              new AttributeRequired { Required = true },
              new MessageRequired { Required = "Display name is required" },
              "Gallerel.Agent.Azure-tenant-name"
            ),
            new SchemaInputAttrMsgsWithTestId
            (
              name: "TenantId",
              fieldType: FieldType.Text,
              label: "Tenant Id",
              description: "TenantId for the Azure AD (GUID). The same Tenant Id can be used by several tenant entries when their Client Id differs",
              new AttributeRequired { Required = true },
              new MessageRequired { Required = "TenantId is Required" },
              "Gallerel.Agent.Azure-tenant-tenantid"
            ),
            new SchemaInputAttrMsgsWithTestId
            (
              name: "ClientId",
              fieldType: FieldType.Text,
              label: "Application Id / Client Id",
              description: "The application registration account id used to log in to the tenant (GUID)",
              new AttributeRequired { Required = true },
              new MessageRequired { Required = "ClientId is Required" },
              "Gallerel.Agent.Azure-tenant-clientid"
            ),
            new SchemaInputAttrMsgsWithTestId
            (
              name: "ClientSecret",
              fieldType: FieldType.Password,
              label: "Client Secret",
              description: "Client Secret is the password to verify against the Azure AD",
              new AttributeRequired { Required = true },
              new MessageRequired { Required = "Client Secret is Required" },
              "Gallerel.Agent.Azure-tenant-clientsecret"
            )
        ];

        /// <summary>
        /// Same repeat, accordion and tabs nesting as the subscription list, but with only a
        /// General tab and an App Registration tab.
        /// </summary>
        private static List<ISchema> SettingsMonitoringTenantsUI()
        {
            // General comes first so the credentials are the first thing shown when a tenant panel
            // opens.
            var tabs = new SchemaContainersWithTestId(ContainerType.Tabs, "Gallerel.Agent.Azure-tenant-tabs");
            tabs.AddSchemaInContainer("tabTenantGeneral", @"<i class=""far fa-fw fa-gear""></i> General", SettingsTenantGeneralUI());
            tabs.AddSchemaInContainer("tabTenantAppRegistration", @"<i class=""far fa-fw fa-browser""></i> App Registration", SettingsAppRegistrationsUI());

            // One panel definition here becomes one collapsible panel per tenant through the
            // repeat below.
            var container = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-tenants-accordion");

            // As in the subscription title, the ban icon shows only while Tenants[$index].Enabled
            // is false, and the label follows the tenant's DisplayName.
            container.AddSchemaInContainer(
                name: "accordion-tenant",
                title: @"<span><i class=""far fa-fw fa-house-person-return"" title=""Tenant""></i></span> <span ng-show=""!$AutoField.this.Settings.Monitoring.Tenants[$index].Enabled""><i class=""far fa-fw fa-ban text-danger"" title=""Disabled""></i></span> Tenant: {{$AutoField.this.Settings.Monitoring.Tenants[$index].DisplayName}}",
                container: new List<ISchema>
                {
                   tabs
                });

            // The item object has AppRegistration already created so the App Registration tab has
            // an object to bind into.
            return
            [
                new SchemaRepeatWithTestId(
                        "Settings.Monitoring.Tenants",
                        "Azure Tenants",
                        "List of Azure tenants whose App Registrations are monitored. A tenant does not need a subscription",
                        [container],
                        new TenantSettings() {
                            AppRegistration = new AppRegistrationConfiguration()
                           } ,
                        "Gallerel.Agent.Azure-repeat-tenants")
            ];
        }

        /// <summary>
        /// Returns the fields of the Subscription tab. The Tenant select is the only source of the
        /// credentials, and its options are read live from the Monitoring.Tenants list on the same
        /// screen, so tenants must be entered before a subscription can be completed.
        /// </summary>
        private static List<ISchema> SettingsSubscriptionBasicUI()
        {
            // TenantId, ClientId and ClientSecret follow the chosen tenant (Monitoring.Tenants).
            // They are not editable on the subscription: they are disabled and overwritten
            // on every change of TenantName.
            var followFields = new[] { "TenantId", "ClientId", "ClientSecret" };
            // Builds one AngularJS statement per field and joins them with "; " into a single
            // ng-change. The doubled braces in the interpolated string produce single braces, so
            // for TenantId the statement reads $data.TenantId = $data.TenantName ? (Tenants |
            // filter:{DisplayName:$data.TenantName}:true)[0].TenantId : ''. The true flag makes
            // the filter match DisplayName exactly rather than by substring. With two tenants
            // named the same, [0] takes the first one in list order. Clearing the selection sets
            // all three fields to an empty string.
            var followTenant = string.Join("; ", followFields.Select(field => $"$data.{field} = $data.TenantName ? ($AutoField.this.Settings.Monitoring.Tenants | filter:{{DisplayName:$data.TenantName}}:true)[0].{field} : ''"));

            // Field order here is the display order on the Subscription tab.
            return
            [
                new SchemaCheckboxOverrideWithTestId
                (
                  name: "Enabled",
                  label: "Enable Subscription",
                  description: "When checked, resources will be monitored for this subscription",
                  "Gallerel.Agent.Azure-subscription-enabled"
                ),
                new SchemaInputAttrMsgsWithTestId
                (
                  name: "DisplayName",
                  fieldType: FieldType.Text,
                  label: "Display Name",
                  description: "The name for this subscription configuration (forward slash '/' is not allowed). This name also acts as the prefix (root path) in generated 'Application Name' for resources",
                  new AttributeRequired { Required = true },
                  new MessageRequired { Required = "Display name is required" },
                  "Gallerel.Agent.Azure-subscription-name"
                ),
                new SchemaInputAttrMsgsWithTestId
                (
                  name: "Description",
                  fieldType: FieldType.textarea,
                  label: "Description",
                  description: "User-friendly description for this subscription configuration",
                  new AttributeRequired { Required = false },
                  new MessageRequired { },
                  "Gallerel.Agent.Azure-subscription-description"
                ),
                new SchemaSelectAttrMsgs
                (
                  name: "TenantName",
                  label: "Tenant",
                  description: "The tenant this subscription belongs to, shown as display name (Tenant Id). The list holds the entries of Monitoring > Tenants; add the tenant there first. The subscription uses the Tenant Id, Client Id and Client Secret of the selected entry",
                  values: "tenant.DisplayName as (tenant.DisplayName + ' (' + tenant.TenantId + ')') for tenant in $AutoField.this.Settings.Monitoring.Tenants",
                  attributes: new AttributeChange { Required = true, NgChange = followTenant },
                  messages: new MessageRequired { Required = "Select a tenant. Add it under Monitoring > Tenants first if the list is empty" }
                ),
                new SchemaInputAttrMsgsWithTestId
                (
                  name: "SubscriptionId",
                  fieldType: FieldType.Text,
                  label: "Subscription Id",
                  description: "The SubscriptionId for the Azure subscription to monitor (GUID)",
                  new AttributeRequired { Required = true },
                  new MessageRequired { Required = "SubscriptionId is Required" },
                  "Gallerel.Agent.Azure-subscription-subscriptionid"
                ),
                new SchemaInputAttrMsgsWithTestId
                (
                  name: "ClientId",
                  fieldType: FieldType.Text,
                  label: "Application Id / Client Id",
                  description: "The application registration account id with contributor rights in Azure AD (GUID). Taken from the selected tenant; change it under Monitoring > Tenants",
                  new AttributeRequiredDisabledOn { Required = false, NgDisabled = "true" },
                  new MessageRequired { },
                  "Gallerel.Agent.Azure-subscription-clientid"
                ),
                new SchemaInputAttrMsgsWithTestId
                (
                  name: "ClientSecret",
                  fieldType: FieldType.Password,
                  label: "Client Secret",
                  description: "Client Secret is the password to verify against the Azure AD. Taken from the selected tenant; change it under Monitoring > Tenants",
                  new AttributeRequiredDisabledOn { Required = false, NgDisabled = "true" },
                  new MessageRequired { },
                  "Gallerel.Agent.Azure-subscription-clientsecret"
                )
            ];
        }

        /// <summary>
        /// Builds the Resource Groups tab shown inside each subscription panel, as a repeat of
        /// accordion panels with an Enabled flag, a required Name and an optional Description.
        /// </summary>
        private static List<ISchema> SettingsResourceGroupsUI()
        {
            // This accordion sits inside the subscription repeat, so its panels are nested one
            // level deeper than the subscription and tenant panels.
            var container = new SchemaContainersWithTestId(ContainerType.Accordion, "Gallerel.Agent.Azure-resourcegroup-accordion");

            // The title reaches two repeats: $parent.$index is the enclosing subscription row and
            // $index is the resource group row. So the label for the second group of the first
            // subscription reads Subscriptions[0].ResourceGroups[1].Name.
            container.AddSchemaInContainer(
                name: "accordion-resourcegroup",
                title: @"<span><i class=""far fa-fw fa-layer-group"" title=""Resource Group""></i></span> Resource Group: {{$AutoField.this.Settings.Monitoring.Subscriptions[$parent.$index].ResourceGroups[$index].Name}}",
                container: new List<ISchema>
                {
                   new SchemaCheckboxOverrideWithTestId
                   (
                      name: "Enabled",
                      label: "Enabled",
                      description: "When checked, Monitor Azure resources for this Resource Group",
                      "Gallerel.Agent.Azure-resourcegroup-enabled"
                   ),
                   new SchemaInputAttrMsgsWithTestId
                   (
                      name:"Name",
                      fieldType: FieldType.Text,
                      label: "Resource Group",
                      description: "Name of the Resource Group within this Subscription",
                      new AttributeRequired { Required = true },
                      new MessageRequired { Required = "Name for Resource Group is Required" },
                      "Gallerel.Agent.Azure-resourcegroup-name"
                   ),
                   new SchemaInputAttrMsgsWithTestId
                   (
                      name:"Description",
                      fieldType: FieldType.textarea,
                      label: "Description",
                      description: "User-friendly description",
                      new AttributeRequired { Required = false },
                      new MessageRequired { },
                      "Gallerel.Agent.Azure-resourcegroup-description"
                   )
                });

            // Unlike the top-level repeats, this path is not rooted at Settings. It binds to the
            // ResourceGroups list of the subscription row that holds the tab, matching the title's
            // Subscriptions[$parent.$index].ResourceGroups path, and the repeat gets a
            // ResourceGroupSettings object for its items.
            return
            [
                new SchemaRepeatWithTestId(
                        "ResourceGroups",
                        "Resource groups",
                        "The list of Azure Resource groups to monitor",
                        [container],
                        new ResourceGroupSettings(),
                        "Gallerel.Agent.Azure-repeat-resourcegroups")
            ];
        }
    }
}
