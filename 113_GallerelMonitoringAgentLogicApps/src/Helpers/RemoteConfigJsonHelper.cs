/*
 * Builds the remote configuration form for this agent as a schema tree and returns it serialized
 * to JSON. GetSchema creates an AutoFieldsContainer with static values and an empty schema list,
 * then adds one tab container with a Subscriptions tab and a Settings tab. The Subscriptions tab
 * nests three repeat levels, each built by its own helper: subscriptions hold resource groups, and
 * resource groups hold logic apps, with the first two levels wrapped in accordions. The private
 * AddSchema extension appends to container.schema, so that list must exist before it is called.
 */
namespace Gallerel.MonitoringAgent.LogicApps.Helpers
{
    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
    using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Types;
    using Gallerel.Libraries.Models.Generic.AutoFields.Values;
    using Gallerel.MonitoringAgent.LogicApps.Models;
    using Gallerel.MonitoringAgent.LogicApps.Models.Settings;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Gets the Schema
        /// </summary>
        /// <returns></returns>
        public static string GetSchema()
        {
            var container = new Gallerel.Libraries.Models.Generic.AutoFields.AutoFieldsContainer();
            // The values object is serialized along with the schema, so form expressions can read
            // it; the Settings select reads $AutoField.values.CultureInfoList from here.
            container.values = new LogicAppsStaticValues();
            // This list must be created before AddSchema runs, because AddSchema calls Add on it
            // directly and would throw on a null list.
            container.schema = new List<ISchema>();

            //*****************************
            // 1. Tab Configuration
            // 2. Container that should be wrapped
            var schemaContainers = new SchemaContainers(ContainerType.tab);

            // The SubscriptionSettings passed last is the object used for a new repeat entry. It
            // has Name "Name", logging enabled with LogAgentId 5, monitoring enabled, and an empty
            // ResourceGroups list so the nested repeat starts with no entries.
            SchemaRepeat repeat = new SchemaRepeat(
                "Subscriptions",
                "Subscriptions",
                "Subscriptions are the places the Azure subscriptions where the Agent is looking for Logic Apps to Log from and Monitor",
                RepeatSubscriptionsSchema(),
                new SubscriptionSettings()
                {
                    Name = "Name",
                    Log = new LogSettings() { Enabled = true, LogAgentId = 5 },
                    Monitor = new MonitorSettings() { Enabled = true },
                    ResourceGroups = new List<ResourceGroupSettings>(),
                });

            // Tabs are added in call order, so Subscriptions appears before Settings; the first
            // argument is the tab id and the second is its title.
            schemaContainers.AddSchemaInContainer("tabSubscriptions", "Subscriptions", repeat);
            schemaContainers.AddSchemaInContainer("tabSettings", "Settings", GetSettings());

            // Add the container
            container.AddSchema(schemaContainers);

            // Json.NET serializes the whole container, including both the values and the schema
            // tree.
            return JsonConvert.SerializeObject(container);
        }

        /// <summary>
        /// Returns a one-element list holding an accordion that wraps every field of a single
        /// subscription entry. Dotted keys such as Log.LogAgentId follow the property paths of the
        /// SubscriptionSettings template, where Log is a LogSettings with LogAgentId.
        /// </summary>
        private static List<ISchema> RepeatSubscriptionsSchema()
        {
            //*****************
            // Container
            var schema = new SchemaContainers(ContainerType.accordion);

            // Most text inputs here are marked required and each has its own message, but the two
            // checkboxes carry no validation. ClientSecret uses the password field type.
            var repeatSections = new List<ISchema>()
            {
                new SchemaInputAttrMsgs(
                    "Name",
                    FieldType.text,
                    "Name",
                    "The display name for the configuration",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Name is required" }),

                new SchemaInputAttrMsgs(
                    "SubscriptionId",
                    FieldType.text,
                    "Subscription Id",
                    "Id of the Azure Subscription",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Subscription Id is required" }),

                new SchemaInputAttrMsgs(
                    "TenantId",
                    FieldType.text,
                    "Tenant Id",
                    "Id of the Azure AD where to authenticate against",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Tenant Id is required" }),

                new SchemaInputAttrMsgs(
                    "ClientId",
                    FieldType.text,
                    "Client Id",
                    "Id of client",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Client Id is required" }),

                new SchemaInputAttrMsgs(
                    "ClientSecret",
                    FieldType.password,
                    "Client Secret",
                    "Secret for the client",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Client Secret is required" }),

                new SchemaCheckbox(
                    "Log.Enabled",
                    "Enable logging",
                    "When enabled, the Logic App runs will be logged to Integration Manager"),

                new SchemaInputAttrMsgs(
                    "Log.LogAPI",
                    FieldType.text,
                    "LogAPI URI",
                    "The LogAPI URI, e.g. http://localhost/IM/LogAPI/",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "LogAPI URI is required" }),

                new SchemaInputAttrMsgs(
                    "Log.LogAgentId",
                    FieldType.number,
                    "Log Agent Value Id",
                    "A unique id for this log agent",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Log Agent Value Id is required" }),

                new SchemaCheckbox(
                    "Monitor.Enabled",
                    "Enable monitoring",
                    "When enabled, the Logic Apps will be monitored"),

                new SchemaRepeat(
                   "ResourceGroups",
                   "Resource Groups",
                   "",
                   RepeatResourceGroupsSchema(),
                   new ResourceGroupSettings()
                   {
                       Name = ""
                   }),
            };

            // The accordion title interpolates the Name of the subscription at the current repeat
            // index. A subscription entry named Prod would therefore show its name in the header.
            schema.AddSchemaInContainer("accordionAzureSubscriptions", "Azure subscription : {{$AutoField.this.Subscriptions[$index].Name}}", repeatSections);

            var section = new List<ISchema>();
            section.Add(schema);

            return section;
        }

        /// <summary>
        /// Builds the fields of one resource group entry: a required Name input followed by a
        /// nested repeat for specific logic apps. Both are wrapped in an accordion.
        /// </summary>
        private static List<ISchema> RepeatResourceGroupsSchema()
        {
            var repeatSection = new List<ISchema>()
            {
                new SchemaInputAttrMsgs(
                    "Name",
                    FieldType.text,
                    "Resource Group",
                    "Name of the Azure resource group to monitor",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Name is required" })
            };

            // Each resource group can list logic apps, and a new entry starts with an empty Name
            // and an empty ClearDateTime.
            SchemaRepeat repeat = new SchemaRepeat(
                "LogicAppsSettings",
                "Specific Logic Apps",
                "",
                RepeatLogicAppsSchema(),
                new LogicAppSettings()
                {
                    Name = string.Empty,
                    ClearDateTime = string.Empty
                });

            repeatSection.Add(repeat);

            //*****************
            // Container
            var schema = new SchemaContainers(ContainerType.accordion);
            // $parent.$index selects the enclosing subscription and $index selects the resource
            // group within it. If another repeat level is inserted between them, this path must
            // change too.
            schema.AddSchemaInContainer("accordionResourceGroupsSpecifics", "Resource Group : {{$AutoField.this.Subscriptions[$parent.$index].ResourceGroups[$index].Name}}", repeatSection);

            return new List<ISchema>() {
                schema
            };
        }

        /// <summary>
        /// Returns a flat field list with no accordion, so logic app entries are not collapsed
        /// under their own headers.
        /// </summary>
        private static List<ISchema> RepeatLogicAppsSchema()
        {
            // Name is marked not required, so a logic app entry may be left blank, although a
            // required message is still supplied. ClearDateTime is a plain SchemaInput of type
            // text, so the form applies no validation or date format to it.
            var repeatSection = new List<ISchema>()
            {
                new SchemaInputAttrMsgs(
                    "Name",
                    FieldType.text,
                    "Logic Apps",
                    "Name of the Azure Logic App to monitor",
                    new AttributeRequired() { Required = false },
                    new MessageRequired() { Required = "Name is required" }),

                new SchemaInput(
                    "ClearDateTime",
                    FieldType.text,
                    "Clear Date Time",
                    "Clear/Ignore all failed runs that occurred before this time, runs with an older date time will not be evaluated/displayed"),
            };

            return repeatSection;
        }

        /// <summary>
        /// Builds the fields of the Settings tab as a flat list: a required Environment, a Debug
        /// checkbox and a culture select.
        /// </summary>
        private static List<ISchema> GetSettings()
        {
            var settings = new List<ISchema>();

            settings.Add(
                new SchemaInputAttrMsgs(
                    "Environment",
                    FieldType.text,
                    "Environment",
                    "The name for the type of Environment (Test/Prod/QA)",
                    new AttributeRequired() { Required = true },
                    new MessageRequired() { Required = "Environment is required" }));

            settings.Add(new SchemaCheckbox("Debug", "Debug", "When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"));

            // The options expression loops over the key/value pairs of CultureInfoList and uses
            // each key as the option value, so the list must be present in the static values set
            // on the container.
            settings.Add(new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList"));

            return settings;
        }

        // HELPERS
        private static void AddSchema(this Gallerel.Libraries.Models.Generic.AutoFields.AutoFieldsContainer container, ISchema schema)
        {
            // This extension method is private to this class, so only GetSchema here uses it to
            // add the top-level tab container.
            container.schema.Add(schema);
        }
    }
}
