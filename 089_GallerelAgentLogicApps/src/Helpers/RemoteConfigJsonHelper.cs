/*
 * Builds the JSON schema that a remote configuration UI renders for this agent's settings.
 * GetSchema puts two tabs in a tab container: a repeatable list of Azure subscriptions and a
 * general settings form. Each subscription repeats as an accordion with three tabs, and its
 * resource groups and their Logic App entries repeat again inside it, three repeats deep. Field
 * keys are dotted property paths, and captions hold Angular-style bindings that index into this
 * nesting through $index and $parent.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Newtonsoft.Json;
using Gallerel.Agent.LogicApps.Models.Settings;

namespace Gallerel.Agent.LogicApps.Helpers
{
    public static class RemoteConfigJsonHelper
    {
        public static string GetSchema()
        {
            var container = new AutoFieldsContainer();
            // Static values feed the CultureInfo select through $AutoField.values.
            container.values = new LogicAppsStaticValues();
            container.schema = new List<ISchema>();

            var tabs = new SchemaContainers(ContainerType.tab);

            // Template for a newly added subscription: logging and monitoring start enabled,
            // LogAgentId starts at 5, and the resource group list starts empty, not null.
            var defaultSubscription = new SubscriptionSettings
            {
                Name = "Name",
                Log = new LogSettings { Enabled = true, LogAgentId = 5 },
                Monitor = new MonitorSettings { Enabled = true },
                ResourceGroups = new List<ResourceGroupSettings>()
            };
            var subscriptions = new SchemaRepeat("Subscriptions", "Azure Subscriptions", "Provide all Azure subscriptions to monitor", RepeatSubscriptionsSchema(), defaultSubscription);

            tabs.AddSchemaInContainer("tabSubscriptions", "Logic Apps", subscriptions);
            // The caption shows a warning-coloured bug icon only while the Debug checkbox in this
            // settings form is checked.
            tabs.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Disabled\"></i></span> Settings", GetSettings());

            container.AddSchema(tabs);

            return JsonConvert.SerializeObject(container);
        }

        /// <summary>
        /// Dotted keys such as Log.LogAPI address nested properties of the subscription item. The
        /// LogAPI URI and Log Agent Value Id use AttrShowRequiredOnCheckbox tied to Log.Enabled,
        /// while Name carries a plain required attribute.
        /// </summary>
        private static List<ISchema> GetSubscriptionBasics()
        {
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Configuration name", "Name of this configuration",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Name is required" }),
                new SchemaCheckbox("Monitor.Enabled", "Enable monitoring", "When checked, Logic Apps found within this configuration will be monitored"),
                new SchemaCheckbox("Log.Enabled", "Enable logging", "When checked; Runs (events and payload) are logged from your Logic Apps"),
                new SchemaInputAttrMsgs("Log.LogAPI", FieldType.text, "LogAPI URI", "The LogAPI URI, e.g. http://localhost/Gallerel/LogAPI/",
                    new AttrShowRequiredOnCheckbox("Log.Enabled"),
                    new MessageRequired { Required = "LogAPI URI is required" }),
                new SchemaInputAttrMsgs("Log.LogAgentId", FieldType.number, "Log Agent Value Id", "A unique positive integer (id) for this Log Agent",
                    new AttrShowRequiredOnCheckbox("Log.Enabled"),
                    new MessageRequired { Required = "Log Agent Value Id is required" })
            };
        }

        /// <summary>
        /// The resource group repeat is wrapped in a list so it can be placed in a tab, and each
        /// new entry starts with an empty name.
        /// </summary>
        private static List<ISchema> GetResourceGroupsTab()
        {
            var defaultResourceGroup = new ResourceGroupSettings { Name = "" };
            var resourceGroups = new SchemaRepeat("ResourceGroups", "Resource group configurations:", "Name of the Azure resource group to log and monitor", RepeatResourceGroupsSchema(), defaultResourceGroup);

            return new List<ISchema> { resourceGroups };
        }

        /// <summary>
        /// All four Azure identity fields are required, and the client secret uses the password
        /// field type, so the input is masked.
        /// </summary>
        private static List<ISchema> GetAuthenticationTab()
        {
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs("TenantId", FieldType.text, "Tenant Id", "Information about the Tenant Id (GUID)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "TenantId is required." }),
                new SchemaInputAttrMsgs("SubscriptionId", FieldType.text, "Subscription Id", "Information about the Subscription Id (GUID)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Subscription is required." }),
                new SchemaInputAttrMsgs("ClientId", FieldType.text, "Client Id", "Information about the ClientId (GUID)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Client Id is required." }),
                new SchemaInputAttrMsgs("ClientSecret", FieldType.password, "Client Secret", "Information about the Client Secret (ends with =)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Client Secret is required." })
            };
        }

        /// <summary>
        /// Each subscription item shows as one accordion panel holding the Basic, Resource groups
        /// and Authentication tabs, and the panel title binds to the item's Name.
        /// </summary>
        private static List<ISchema> RepeatSubscriptionsSchema()
        {
            var accordion = new SchemaContainers(ContainerType.accordion);
            var tabs = new SchemaContainers(ContainerType.tab);

            tabs.AddSchemaInContainer("tabSBConnection", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Basic", GetSubscriptionBasics());
            // The caption counts the current subscription's resource groups, using $index from the
            // enclosing subscription repeat.
            tabs.AddSchemaInContainer("tabAdvanced", "<span><i class=\"far fa-fw fa-object-group\" title=\"Resource groups settings\"></i></span> Resource groups ({{$AutoField.this.Subscriptions[$index].ResourceGroups.length}})", GetResourceGroupsTab());
            tabs.AddSchemaInContainer("tabSBAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication settings\"></i></span> Authentication", GetAuthenticationTab());

            var tabsList = new List<ISchema> { tabs };
            accordion.AddSchemaInContainer("accordionAzureSubscriptions", "Azure subscription: {{$AutoField.this.Subscriptions[$index].Name}}", tabsList);

            return new List<ISchema> { accordion };
        }

        /// <summary>
        /// Inside a resource group item, $index is the resource group and $parent.$index is the
        /// enclosing subscription. For example, the second group of the first subscription resolves
        /// Subscriptions[0].ResourceGroups[1].
        /// </summary>
        private static List<ISchema> RepeatResourceGroupsSchema()
        {
            var fields = new List<ISchema>
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Name of the Azure resource group to monitor",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Name is required" })
            };

            // New Logic App entries start with empty Name and ClearDateTime strings, and this
            // repeat has an empty description.
            var logicApps = new SchemaRepeat("LogicAppsSettings", "Logic App Runs Clear Date Time configurations ({{$AutoField.this.Subscriptions[$parent.$index].ResourceGroups[$index].LogicAppsSettings.length}})", "", RepeatLogicAppsSchema(), new LogicAppSettings { Name = string.Empty, ClearDateTime = string.Empty });
            fields.Add(logicApps);

            var accordion = new SchemaContainers(ContainerType.accordion);
            accordion.AddSchemaInContainer("accordionResourceGroupsSpecifics", "Resource Group: {{$AutoField.this.Subscriptions[$parent.$index].ResourceGroups[$index].Name}}", fields);

            return new List<ISchema> { accordion };
        }

        /// <summary>
        /// One level further down, $parent.$parent.$index reaches the subscription and
        /// $parent.$index reaches the resource group. ClearDateTime is a plain text input with no
        /// required or format rule in this schema.
        /// </summary>
        private static List<ISchema> RepeatLogicAppsSchema()
        {
            var fields = new List<ISchema>
            {
                new SchemaInputAttrMsgs("Name", FieldType.text, "Name", "Name of the Azure Logic App to monitor",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Name is required" }),
                new SchemaInput("ClearDateTime", FieldType.text, "Clear Date Time", "Clear/Ignore all failed runs that occurred before this time, runs with an older date time will not be evaluated/displayed")
            };

            var accordion = new SchemaContainers(ContainerType.accordion);
            accordion.AddSchemaInContainer("accordionsSpecificLogicApps", "Name: {{$AutoField.this.Subscriptions[$parent.$parent.$index].ResourceGroups[$parent.$index].LogicAppsSettings[$index].Name}}", fields);

            return new List<ISchema> { accordion };
        }

        /// <summary>
        /// These fields sit on the configuration root, not on a subscription. The CultureInfo
        /// select reads CultureInfoList from the static values, storing each key and showing its
        /// value as the label.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            return new List<ISchema>
            {
                new SchemaInputAttrMsgs("Environment", FieldType.text, "Environment", "The name for the type of environment (Test/Prod/QA)",
                    new AttributeRequired { Required = true },
                    new MessageRequired { Required = "Environment is required" }),
                new SchemaCheckbox("Debug", "Debug", "When checked, the monitoring agent writes detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };
        }

        /// <summary>
        /// Private extension that appends to the container's schema list, which GetSchema creates
        /// before calling it.
        /// </summary>
        private static void AddSchema(this AutoFieldsContainer container, ISchema schema)
        {
            container.schema.Add(schema);
        }
    }
}
