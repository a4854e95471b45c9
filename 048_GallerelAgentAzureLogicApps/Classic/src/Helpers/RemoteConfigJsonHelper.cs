/*
 * Builds the JSON form definition that the remote configuration page renders for the settings
 * file. GetSchema puts two tabs in one AutoFieldsContainer: a repeatable list of subscriptions,
 * whose fields come from SubscriptionSchema, and the agent-wide fields from SettingsSchema. Every
 * mandatory input goes through Required, which attaches the required attribute together with its
 * message. The culture select takes its choices from the AzureLogicAppsStaticValues list that
 * travels in the same container, so the form and its value list are serialized together.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

using Newtonsoft.Json;

using Gallerel.Agent.AzureLogicApps.Models.Settings;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
    /// <summary>
    /// The form the remote configuration shows for the classic agent's settings file: the
    /// subscriptions (sign-in, Event Hubs, resource groups, Log API) and the agent's own settings.
    /// The resource group log filters and workflow thresholds are edited by the actions.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        /// <summary>
        /// Each call builds the schema anew, including a fresh AzureLogicAppsStaticValues whose
        /// field initializer reads and sorts the specific cultures again; ServiceApi.Configuration
        /// keeps the result in its cache so this runs only on a miss.
        /// </summary>
        public static string GetSchema()
        {
            // values is serialized next to schema, which is how the select expression on
            // $AutoField.values.CultureInfoList finds its entries.
            var container = new AutoFieldsContainer { values = new AzureLogicAppsStaticValues(), schema = new List<ISchema>() };

            // The tab container is the only top-level schema entry; both tabs are added to it
            // before it joins the container.
            var tabs = new SchemaContainers(ContainerType.tab);
            // The repeat's last argument is the item a newly added subscription starts from:
            // enabled, named with the placeholder "Name", and carrying the other
            // SubscriptionSettings defaults, such as the public Azure management and sign-in
            // addresses.
            tabs.AddSchemaInContainer("tabSubscriptions", "Logic Apps", new SchemaRepeat(
                "Subscriptions", "Azure Subscriptions", "The Azure subscriptions the agent monitors",
                SubscriptionSchema(), new SubscriptionSettings { Name = "Name", Enabled = true }));
            // The Settings tab binds to the top-level properties of SettingsModel; Version,
            // DaysToKeepResourceLogs and the certificate and encryption switches have no field in
            // it.
            tabs.AddSchemaInContainer("tabSettings", "Settings", SettingsSchema());
            container.schema.Add(tabs);

            return JsonConvert.SerializeObject(container);
        }

        private static List<ISchema> SubscriptionSchema()
        {
            // An accordion folds each subscription under its own heading. The Event Hubs and
            // resource groups are repeats nested inside one subscription item: a new Event Hub
            // starts enabled, and a new resource group starts enabled with an empty name. Keys
            // with a dot, such as Log.LogAPI, address the subscription's nested LogSettings
            // object.
            var accordion = new SchemaContainers(ContainerType.accordion);
            // The heading template is filled per item; for the second subscription, named "Prod",
            // $index is 1 and the heading reads "Azure subscription : Prod".
            accordion.AddSchemaInContainer("accordionAzureSubscriptions", "Azure subscription : {{$AutoField.this.Subscriptions[$index].Name}}", new List<ISchema>
            {
                new SchemaCheckbox("Enabled", "Enabled", "When enabled, the subscription is monitored"),
                Required("Name", FieldType.text, "Name", "The name of this configuration"),
                Required("AzureId", FieldType.text, "Subscription Id", "Id of the Azure subscription"),
                Required("TenantId", FieldType.text, "Tenant Id", "Id of the Azure AD tenant to sign in to"),
                Required("ClientId", FieldType.text, "Client Id", "Id of the client (service principal)"),
                Required("ClientSecret", FieldType.password, "Client Secret", "Secret of the client"),
                new SchemaInput("ManagementEndpoint", FieldType.text, "Management API", "The Azure management API, e.g. https://management.azure.com/"),
                new SchemaInput("AuthorityHost", FieldType.text, "Sign-in", "The Azure sign-in, e.g. https://login.microsoftonline.com/"),
                new SchemaRepeat("EventHubs", "Event Hubs", "The Event Hubs the Logic Apps' diagnostic logs are sent to", new List<ISchema>
                {
                    new SchemaCheckbox("Enabled", "Enabled", "When enabled, the Event Hub is read"),
                    Required("EventHubName", FieldType.text, "Event Hub", "Name of the Event Hub"),
                    Required("EventHubConnectionString", FieldType.password, "Event Hub connection string", "Connection string of the Event Hub namespace"),
                    Required("StorageContainerName", FieldType.text, "Storage container", "The blob container the checkpoints are kept in"),
                    Required("StorageConnectionString", FieldType.password, "Storage connection string", "Connection string of the storage account"),
                    new SchemaInput("WebProxy", FieldType.text, "Web proxy", "Address of a web proxy, if one is needed")
                }, new EventHubSettings { Enabled = true }),
                new SchemaRepeat("ResourceGroups", "Resource Groups", "The resource groups to monitor", new List<ISchema>
                {
                    Required("Name", FieldType.text, "Resource Group", "Name of the Azure resource group to monitor"),
                    new SchemaCheckbox("Enabled", "Enabled", "When enabled, the resource group is monitored"),
                    new SchemaCheckbox("EnableLogging", "Logging", "When enabled, the workflow runs of the resource group are logged"),
                    new SchemaInput("Description", FieldType.text, "Description", "A description of the resource group")
                }, new ResourceGroupSettings { Name = string.Empty, Enabled = true }),
                new SchemaCheckbox("Log.Enabled", "Logging", "When enabled, the workflow runs are sent to the Log API"),
                new SchemaInput("Log.LogAPI", FieldType.text, "Log API", "Address of the Log API"),
                new SchemaInput("Log.LogAgentId", FieldType.number, "Log Agent Id", "Id of the log agent the runs are logged for")
            });

            return new List<ISchema> { accordion };
        }

        /// <summary>
        /// Only Environment and the database connection string are mandatory here; the checkboxes,
        /// the culture and both retention counts may be left as they are.
        /// </summary>
        private static List<ISchema> SettingsSchema()
        {
            return new List<ISchema>
            {
                Required("Environment", FieldType.text, "Environment", "The name for the type of Environment (Test/Prod/QA)"),
                new SchemaCheckbox("Debug", "Debug", "When enabled, the agent writes detailed debug information to its log"),
                new SchemaCheckbox("ExtendedDebug", "Extended debug", "When enabled, the agent also writes the Event Hub traffic to its log"),
                new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the format of dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList"),
                Required("MonitorAgentConnectionString", FieldType.password, "Database", "Connection string of the agent's database"),
                new SchemaInput("DaysToKeepWorkflowRuns", FieldType.number, "Days to keep runs", "Workflow runs older than this are removed from the database"),
                new SchemaInput("DaysToKeepSuccessfulWorkflowRuns", FieldType.number, "Days to keep successful runs", "Successful workflow runs older than this are removed from the database")
            };
        }

        /// <summary>
        /// Builds a mandatory input whose message is made from the title, so the title "Client Id"
        /// gives the message "Client Id is required".
        /// </summary>
        private static ISchema Required(string key, FieldType type, string title, string description)
        {
            return new SchemaInputAttrMsgs(key, type, title, description,
                new AttributeRequired { Required = true }, new MessageRequired { Required = title + " is required" });
        }
    }

    /// <summary>
    /// Value lists the configuration schema reads from $AutoField.values.
    /// </summary>
    public class AzureLogicAppsStaticValues : IValues
    {
        /// <summary>
        /// Keyed by culture name, such as "en-US", for the CultureInfo select.
        /// </summary>
        public Dictionary<string, string> CultureInfoList = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .OrderBy(c => c.NativeName, System.StringComparer.OrdinalIgnoreCase)
            .ToDictionary(c => c.Name, c => c.NativeName + " (" + c.Name + ")");
    }
}
