/*
 * Builds the JSON form schema that a remote configuration UI renders to edit this agent's
 * settings. GetSchema assembles one tab container holding a repeatable list of Mule 3.x entries, a
 * repeatable list of Mule 4.x entries and a global settings tab, then serializes it together with
 * MuleStaticValues as the values source. Each repeat gets its per-item layout from
 * RepeatResourceGroupsSchema, which picks MuleSchema or Mule_4_Schema. The Mule 4 layout splits
 * into basic and authentication tabs and nests a repeat of Anypoint environments. The heading
 * strings read item data by repeat name, so the names given to SchemaRepeat and the paths written
 * in headings must stay in step.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Libraries.Models.Generic.Base.Data;
using Gallerel.MonitoringAgent.Mule.Models;
using Gallerel.MonitoringAgent.Mule.Models.Settings;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.Mule.Helpers
{
    /// <summary>
    /// Generates dynamic Json Schema for Remote Agent Configuration.
    /// </summary>
    public static class RemoteConfigSchemaJsonHelper
    {
        /// <summary>
        /// Returns the dynamic schema.
        /// </summary>
        /// <returns></returns>
        public static string GetSchema()
        {
            // The values object is what the settings select reads as
            // $AutoField.values.CultureInfoList; schema starts empty and receives the tab
            // container through AddSchema further down.
            var schemaContainer = new AutoFieldsContainer
            {
                values = new MuleStaticValues(),
                schema = new List<ISchema>()
            };
            var tabComponents = new SchemaContainers(ContainerType.tab);

            // The repeat name "Mules" is the path the Mule 3.x accordion heading reads
            // ($AutoField.this.Mules[$index]); renaming one without the other leaves the heading
            // expressions pointing at nothing.
            var repeatSchemaMules = new SchemaRepeat("Mules", "Mules", "", RepeatResourceGroupsSchema(false),
                new MuleObject { Name = "Name", Address = "http://localhost:8084/gallerel/api" });
            // Same pairing for "Mules4"; the Mule4Object given here carries placeholder values,
            // with Environments set to an empty list rather than null.
            var repeatSchemaMules4 = new SchemaRepeat("Mules4", "Mules 4", "", RepeatResourceGroupsSchema(true),
                new Mule4Object
                {
                    Enabled = false,
                    Name = "Name",
                    UserName = "Anypoint platform user name",
                    Password = "Anypoint platform password",
                    OrganizationId = "OrganizationId",
                    IsEUPanel = false,
                    Environments = new List<AnypointEnvironment>(),
                    UseProxy = false,
                    UseConnectedAppsAuth = false,
                });
            // Tabs are added in display order, and the ids tabMules, tabMulesCloudHub and
            // tabSettings tell them apart.
            tabComponents.AddSchemaInContainer("tabMules", "Mule 3.x", repeatSchemaMules);
            tabComponents.AddSchemaInContainer("tabMulesCloudHub", "Mule 4.x", repeatSchemaMules4);

            // The tab title shows a bug icon only while the Debug checkbox from GetSettings is
            // ticked.
            tabComponents.AddSchemaInContainer("tabSettings", "<span ng-show=\"$AutoField.this.Debug\"><i class=\"far fa-fw fa-bug text-warning\" title=\"Debug enabled\"></i></span> Settings", GetSettings());

            // The tab container is the sole top-level entry of the schema list.
            schemaContainer.AddSchema(tabComponents);

            // The whole container, values included, is serialized in one call, so every schema
            // object must be serializable by Newtonsoft.Json.
            return Newtonsoft.Json.JsonConvert.SerializeObject(schemaContainer);
        }

        /// <summary>
        /// Returns the repeatable Resource Group schema.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> RepeatResourceGroupsSchema(bool cloudHubVersion)
        {
            // Each repeated item is laid out as a single accordion pane whose heading summarises
            // that item.
            var accordionServer = new SchemaContainers(ContainerType.accordion);

            // The Mules repeat passes false and the Mules4 repeat passes true.
            if (!cloudHubVersion)
            {
                var heading = "<span ng-show =\"!$AutoField.this.Mules[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Mule 3.x: {{$AutoField.this.Mules[$index].Name}} - {{$AutoField.this.Mules[$index].Address}}";
                accordionServer.AddSchemaInContainer("accordionServer", heading, MuleSchema());
            }
            else
            {
                // The Mule 4 heading reads the Mules4 path and shows only the name, since these
                // items have no Address field.
                var heading = "<span ng-show =\"!$AutoField.this.Mules4[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Mule 4.x: {{$AutoField.this.Mules4[$index].Name}}";
                accordionServer.AddSchemaInContainer("accordionServer", heading, Mule_4_Schema());
            }

            return new List<ISchema> { accordionServer };
        }

        /// <summary>
        /// Returns the repeatable Environment schema.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> RepeatEnvironment()
        {
            // Environment items sit in their own accordion inside each Mule 4 item.
            var accordionEndpoints = new SchemaContainers(ContainerType.accordion);
            // The environment repeat is nested inside the Mules4 repeat, so $parent.$index is the
            // Mule 4 item and $index the environment; for the second Mule 4 entry's third
            // environment the path is Mules4[1].Environments[2].
            var heading = "<span ng-show =\"!$AutoField.this.Mules4[$parent.$index].Environments[$index].Enabled\"><i class=\"far fa-fw fa-ban text-danger\" title=\"Disabled\"></i></span> Environment: {{$AutoField.this.Mules4[$parent.$index].Environments[$index].Environment}}";
            accordionEndpoints.AddSchemaInContainer("accordionEnv", heading, EnvironmentSchema());
            return new List<ISchema> { accordionEndpoints };
        }

        /// <summary>
        /// Returns the Instance Schema Mule 3.x.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> MuleSchema()
        {
            // nameof yields only the member name, so the field keys here are "Enabled", "Name" and
            // "Address" whichever class they are taken from.
            return new List<ISchema>()
            {
                new SchemaInput(nameof(Mule4Object.Enabled), FieldType.checkbox, "Enabled", "When checked, this configuration is monitored"),
                new SchemaInputAttrMsgs(nameof(Mule4Object.Name), FieldType.text, "Display name", "The user friendly name of this configuration", new AttributeRequired{Required = true},
                new MessageRequired{Required = "Name is required"}),
                 new SchemaInputAttrMsgs(nameof(MuleObject.Address), FieldType.text, "Address", "The address to the Gallerel Monitoring Agent Mule application (Installed Mule Application from ZIP)", new AttributeRequired{Required = true},
                new MessageRequired{Required = "Address is required"}),
            };
        }

        /// <summary>
        /// Returns the Instance schema.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> Mule_4_Schema()
        {
            var list = new List<ISchema>();
            // A Mule 4 item gets its own tabs nested within its accordion pane.
            var tabComponents = new SchemaContainers(ContainerType.tab);
            // The container is added to the list before it is filled; because the list holds the
            // same reference, the tabs added below still appear in the returned list.
            list.Add(tabComponents);
            tabComponents.AddSchemaInContainer("tabBasic", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Basic", GetBasicSchema());
            tabComponents.AddSchemaInContainer("tabAuth", "<span><i class=\"far fa-fw fa-cog\" title=\"Basic settings\"></i></span> Authentication", GetAuthenticationSchema());

            return list;
        }

        /// <summary>
        /// Identity of the Anypoint organisation plus the nested Environments repeat, whose blank
        /// AnypointEnvironment is passed as that repeat's item object.
        /// </summary>
        private static List<ISchema> GetBasicSchema()
        {
            return new List<ISchema>
            {
                new SchemaInput(nameof(Mule4Object.Enabled), FieldType.checkbox, "Enabled", "When checked, monitoring this configuration is Enabled"),
                new SchemaInputAttrMsgs(nameof(Mule4Object.Name), FieldType.text, "Display name", "The user friendly name of this configuration", new AttributeRequired{Required = true},
                new MessageRequired{Required = "Name is required"}),
                new SchemaInputAttrMsgs(nameof(Mule4Object.OrganizationId), FieldType.text, "Organization Id", "The Organization Id of Anypoint Platform", new AttributeRequired{Required = true},
                new MessageRequired{Required = "OrganizationId is required"}),
                new SchemaInput(nameof(Mule4Object.IsEUPanel), FieldType.checkbox, "Use EU Anypoint Platform panel", "When checked, monitoring EU Anypoint Platform is Enabled"),
                 new SchemaRepeat(nameof(Mule4Object.Environments), "AnyPoint Environments", "", RepeatEnvironment(),
                new AnypointEnvironment { Environment ="" , EnvironmentId = ""}),
            };
        }

        /// <summary>
        /// UserName and Password each appear twice: one pair labelled Client Id and Client Secret
        /// uses AttributeShowRequiredOnCheckbox, the other labelled Username and Password uses
        /// AttributeHideOnCheckbox, both keyed on UseConnectedAppsAuth, so the form switches labels
        /// while storing into the same two properties. The proxy fields work alike on UseProxy:
        /// ProxyUri and ProxyPort carry required messages, while ProxyUsername and ProxyPassword
        /// use AttributeShowOnCheckbox with no required message.
        /// </summary>
        private static List<ISchema> GetAuthenticationSchema()
        {
            return new List<ISchema>
            {
                new SchemaCheckbox(nameof(Mule4Object.UseConnectedAppsAuth), "Use Connected Apps", "When checked; Client credentials is used for Authentication and Authorization."),
                new SchemaInputAttrMsgs(nameof(Mule4Object.UserName), FieldType.text, "Client Id", "The client id of Anypoint Platform", new AttributeShowRequiredOnCheckbox(nameof(Mule4Object.UseConnectedAppsAuth), false),
                new MessageRequired{Required = "Username is required"}),
                new SchemaInputAttrMsgs(nameof(Mule4Object.Password), FieldType.password, "Client Secret", "The client secret of Anypoint Platform", new AttributeShowRequiredOnCheckbox(nameof(Mule4Object.UseConnectedAppsAuth), false),
                new MessageRequired{Required = "Password is required"}),
                new SchemaInputAttrMsgs(nameof(Mule4Object.UserName), FieldType.text, "Username", "The username of Anypoint Platform", new AttributeHideOnCheckbox(nameof(Mule4Object.UseConnectedAppsAuth)),
                new MessageRequired{Required = "Username is required"}),
                new SchemaInputAttrMsgs(nameof(Mule4Object.Password), FieldType.password, "Password", "The password of Anypoint Platform", new AttributeHideOnCheckbox(nameof(Mule4Object.UseConnectedAppsAuth)),
                new MessageRequired{Required = "Password is required"}),
                new SchemaCheckbox(nameof(Mule4Object.UseProxy), "Use Proxy", "When checked; proxy is used while connecting to the Anypoint Platform."),
                new SchemaInputAttrMsgs(nameof(Mule4Object.ProxyUri), FieldType.text, "Proxy Uri", "The Proxy Uri", new AttributeShowRequiredOnCheckbox(nameof(Mule4Object.UseProxy), false),
                new MessageRequired{Required = "Proxy Uri is required"}),
                new SchemaInputAttrMsgs(nameof(Mule4Object.ProxyPort), FieldType.number, "Proxy Port", "The Proxy Port", new AttributeShowRequiredOnCheckbox(nameof(Mule4Object.UseProxy), false),
                new MessageRequired{Required = "Proxy Port is required"}),
                new SchemaInputAttr(nameof(Mule4Object.ProxyUsername), FieldType.text, "User name", "The Proxy username", new AttributeShowOnCheckbox(nameof(Mule4Object.UseProxy))),
                new SchemaInputAttr(nameof(Mule4Object.ProxyPassword), FieldType.password, "Password", "The Proxy password", new AttributeShowOnCheckbox(nameof(Mule4Object.UseProxy)))
            };
        }

        /// <summary>
        /// Each field key is an AnypointEnvironment property name; Environment and Enabled must
        /// keep these names because the accordion heading built in RepeatEnvironment reads them by
        /// path.
        /// </summary>
        private static List<ISchema> EnvironmentSchema()
        {
            return new List<ISchema>()
            {
                new SchemaInput(nameof(AnypointEnvironment.Enabled), FieldType.checkbox, "Enabled", "When checked, this configuration is monitored"),
                new SchemaInputAttrMsgs(nameof(AnypointEnvironment.Environment), FieldType.text, "Environment", "The Environment name of the Anypoint Platform", new AttributeRequired{Required = true},
                new MessageRequired{Required = "Environment is required"}),
                new SchemaInputAttrMsgs(nameof(AnypointEnvironment.EnvironmentId), FieldType.text, "Environment Id", "The Environment Id of the Anypoint Platform", new AttributeRequired{Required = true},
                new MessageRequired{Required = "EnvironmentId is required"}),
            };
        }

        /// <summary>
        /// Returns the Global Settings schema.
        /// </summary>
        /// <returns></returns>
        private static List<ISchema> GetSettings()
        {
            // These are agent-wide settings, stored once on the SettingsModel rather than per Mule
            // item; the culture list comes from MuleStaticValues.
            return new List<ISchema>()
            {
                new SchemaInputAttrMsgs(nameof(SettingsModel.Environment), FieldType.text, "Environment", "The Environment (Test/Prod/QA)", new AttributeRequired{Required = true},
                new MessageRequired{Required = "Environment is required"}),
                new SchemaCheckbox(nameof(SettingsModel.Debug), "Debug", "When enabled, the agent will write detailed debug information to the local log file. This option is disabled by default"),
                new SchemaSelect(nameof(SettingsModel.CultureInfo), "Culture Information", "Gets or sets the culture information that defines the culturally appropriate format of displaying dates and times", "(key) as value for (key,value) in $AutoField.values.CultureInfoList")
            };
        }
    }
}
