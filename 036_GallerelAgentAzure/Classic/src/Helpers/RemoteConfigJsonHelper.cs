/*
 * Builds the JSON for the remote configuration form: GetSchema puts a tab container with a
 * Subscriptions tab and a Settings tab into an AutoFieldsContainer whose values object is
 * AzureAppServicesStaticValues, and serializes it with Newtonsoft.Json. The Subscriptions tab
 * repeats one accordion per subscription, with a nested repeat for its resource groups. The
 * Required helper gives mandatory text and password fields both a required attribute and its
 * message.
 */
namespace Gallerel.Agent.Azure.Helpers
{
    using Gallerel.Agent.Azure.Models.Settings;
    using Gallerel.Libraries.Models.Generic.AutoFields;
    using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
    using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
    using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
    using Gallerel.Libraries.Models.Generic.AutoFields.Types;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    /// <summary>
    /// The form the remote configuration shows: the subscriptions (sign-in, Azure addresses and
    /// resource groups) and the agent's own settings, over AzureAppServicesStaticValues.
    /// </summary>
    public static class RemoteConfigJsonHelper
    {
        public static string GetSchema()
        {
            // The values object is what expressions under $AutoField.values read, such as the
            // CultureInfoList of the culture select.
            var container = new AutoFieldsContainer { values = new AzureAppServicesStaticValues(), schema = new List<ISchema>() };

            var tabs = new SchemaContainers(ContainerType.tab);
            // The repeat holds one item per subscription, built from the field list of
            // SubscriptionSchema; the SubscriptionSettings object with DisplayName "Name" is
            // passed alongside that list.
            tabs.AddSchemaInContainer("tabSubscriptions", "Subscriptions", new SchemaRepeat(
                "Subscriptions", "Subscriptions", "The Azure subscriptions the agent monitors",
                SubscriptionSchema(), new SubscriptionSettings { DisplayName = "Name" }));
            // The Settings tab takes its field list directly, with no repeat, so its three fields
            // appear once.
            tabs.AddSchemaInContainer("tabSettings", "Settings", SettingsSchema());
            container.schema.Add(tabs);

            return JsonConvert.SerializeObject(container);
        }

        private static List<ISchema> SubscriptionSchema()
        {
            var accordion = new SchemaContainers(ContainerType.accordion);
            // The title template reads the DisplayName of the subscription at $index, so each
            // accordion heading shows that entry's own name.
            accordion.AddSchemaInContainer("accordionAzureSubscriptions", "Azure subscription : {{$AutoField.this.Subscriptions[$index].DisplayName}}", new List<ISchema>
            {
                new SchemaCheckbox("Enabled", "Enabled", "When enabled, the subscription is monitored"),
                Required("DisplayName", FieldType.text, "Name", "The display name for the subscription"),
                Required("SubscriptionId", FieldType.text, "Subscription Id", "Id of the Azure subscription"),
                Required("TenantId", FieldType.text, "Tenant Id", "Id of the Azure AD tenant to sign in to"),
                Required("ClientId", FieldType.text, "Client Id", "Id of the client (service principal)"),
                Required("ClientSecret", FieldType.password, "Client Secret", "Secret of the client"),
                new SchemaInput("ManagementEndpoint", FieldType.text, "Management API", "The Azure management API, e.g. https://management.azure.com/"),
                new SchemaInput("AuthorityHost", FieldType.text, "Sign-in", "The Azure sign-in, e.g. https://login.microsoftonline.com/"),
                new SchemaInput("ApplicationInsightsEndpoint", FieldType.text, "Application Insights API", "The Application Insights query API, e.g. https://api.applicationinsights.io/"),
                new SchemaRepeat("ResourceGroups", "Resource Groups", "The resource groups to monitor", new List<ISchema>
                {
                    Required("Name", FieldType.text, "Resource Group", "Name of the Azure resource group to monitor"),
                    new SchemaCheckbox("Enabled", "Enabled", "When enabled, the resource group is monitored")
                }, new ResourceGroupSettings { Name = string.Empty })
            });

            // The accordion is returned in a list because the repeat takes a list of schemas.
            return new List<ISchema> { accordion };
        }

        private static List<ISchema> SettingsSchema()
        {
            // The select's last argument is an option expression in which each key of
            // CultureInfoList serves as an option's value.
            return new List<ISchema>
            {
                Required("Environment", FieldType.text, "Environment", "The name for the type of Environment (Test/Prod/QA)"),
                new SchemaCheckbox("Debug", "Debug", "When enabled, the agent writes detailed debug information to its log"),
                new SchemaSelect("CultureInfo", "Culture Information", "Culture information defines the format of dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };
        }

        private static ISchema Required(string key, FieldType type, string title, string description)
        {
            // For example, the title "Client Secret" gives the message "Client Secret is
            // required".
            return new SchemaInputAttrMsgs(key, type, title, description,
                new AttributeRequired { Required = true }, new MessageRequired { Required = title + " is required" });
        }
    }
}
