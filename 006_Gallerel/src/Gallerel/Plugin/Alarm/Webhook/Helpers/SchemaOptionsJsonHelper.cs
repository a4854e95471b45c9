/*
 * Builds the JSON that describes the webhook plugin's settings form for a schema-driven GUI.
 * GetSettingsSchema creates a container holding a StaticValues lookup and an empty schema list. It
 * then fills a tab container with three field lists built by the private methods and serializes
 * the result with Newtonsoft.Json. Field visibility is driven by expression strings that name
 * other fields and the lookup values, so field names, dictionary keys and those strings must stay
 * in step. No state is kept between calls, and each call builds a fresh object graph.
 */
using Newtonsoft.Json;

using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;

using Gallerel.Plugin.Alarm.Webhook.Models;

namespace Gallerel.Plugin.Alarm.Webhook.Helpers
{
    /// <summary>
    /// Helper class for assembling the schema for web based option GUI. Using Schema Driven GUI:s / Automatic GUI by JSON Schema.
    /// </summary>
    public static class SchemaOptionsJsonHelper
    {
        /// <summary>
        /// Get the complete Schema as JSON used by the Gallerel Management Portal GUI to
        /// automatically generate the option and test dialogs.
        /// </summary>
        /// <returns></returns>
        public static string GetSettingsSchema()
        {
            // The values member carries StaticValues so the Authentication.Type select can read
            // its options from $AutoField.values.AuthenticationTypes; the schema list starts empty
            // and receives only the tab container added below.
            var autoFieldsContainer = new AutoFieldsContainer()
            {
                values = new StaticValues(),
                schema = []
            };

            // Each call below gives this tab container an id, a title written as HTML with an icon
            // element rather than plain text, and one field list from a private builder.
            var schemaContainer = new SchemaContainers(ContainerType.tab); // Contains all schemas for the plugin

            schemaContainer.AddSchemaInContainer("webhookOptionsTab", "<span><i class=\"far fa-fw fa-globe-europe\" title=\"Manage Webhook options\"></i></span> Webhook options", GetWebhookOptionsTab());

            schemaContainer.AddSchemaInContainer("webhookOptionsStateOptions", "<span><i class=\"far fa-fw fa-traffic-light\" title=\"Monitoring state options\"></i></span> Monitoring state options", GetAdvancedOptionsTab());

            schemaContainer.AddSchemaInContainer("webhookOptionsAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication\"></i></span> Authentication", GetAuthenticationTab());

            // The tab container is the only schema added, so every field reaches the GUI through
            // one of the three tabs.
            autoFieldsContainer.AddSchema(schemaContainer);

            // Newtonsoft serializes public fields as well as properties by default, which is how
            // the AuthenticationTypes field of StaticValues ends up in the JSON.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }

        /// <summary>
        /// Builds the first tab: an optional URL override and a Compress checkbox, followed by a
        /// repeatable list of HTTP headers.
        /// </summary>
        private static List<ISchema> GetWebhookOptionsTab()
        {
            // Both inputs are marked not required through AttributeRequired, so either may be left
            // empty.
            List<ISchema> schemaContainersWebhookOptions =
            [
                new SchemaInputAttrMsgs("URL",
                    FieldType.text,
                    "Override the default URL",
                    "The URL to the Webhook in use for this Monitor View to send alarms to. Leave this field empty to use the default value.",
                    new AttributeRequired { Required = false },
                    new MessageRequired { Required = string.Empty }),
                new SchemaInputAttrMsgs("Compress",
                        FieldType.checkbox,
                        "Override Compress Body",
                        "When checked, the body for the alarm is sent in compressed format. This setting is honoured if the 'Override default URL' property is also set.",
                        new AttributeRequired { Required = false },
                        new MessageRequired { Required = string.Empty }),
            ];

            // Add the HTTP headers schema
            var schemaRepeat = new SchemaRepeat(
                "HTTPHeaders",
                "HTTP Headers",
                "List of HTTP headers",
                BaseSchemaJsonHelper.RepeatHTTPHeadersSchema(),
                new HTTPHeader { Key = string.Empty, Value = string.Empty, Enabled = true }
                );

            // The HTTPHeaders repeat takes its row layout from
            // BaseSchemaJsonHelper.RepeatHTTPHeadersSchema and is given an HTTPHeader with empty
            // Key and Value and Enabled set to true as its entry shape; it is appended last, so it
            // follows URL and Compress in the tab.
            schemaContainersWebhookOptions.Add(schemaRepeat);

            return schemaContainersWebhookOptions;
        }

        /// <summary>
        /// Builds the monitoring state tab: a UseDefaultSendOn checkbox followed by five per-state
        /// checkboxes (OK, Warning, Error, Unavailable, Connection Error) that share one visibility
        /// attribute.
        /// </summary>
        private static List<ISchema> GetAdvancedOptionsTab()
        {
            List<ISchema> schemaContainersAdvancedOptions =
            [
                new SchemaCheckbox("UseDefaultSendOn",
                    "Use default Monitoring state options",
                    "When checked, use the default Monitoring state options"),
            ];

            // All five state checkboxes reuse this one AttributeShowOnCheckbox instance, so
            // editing its NgShow changes the rule for every one of them; the expression negates
            // UseDefaultSendOn, tying them to that checkbox being unchecked.
            var useDefaultSendOn = new AttributeShowOnCheckbox(string.Empty)
            {
                NgShow = "!$AutoField.this.UseDefaultSendOn",
            };

            // Monitoring state
            schemaContainersAdvancedOptions.Add(new SchemaInputAttrMsgs("SendOnOK",
                FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-check text-success\" title=\"OK\"></i></span> Send Alarm on OK",
                "When checked, send alarms to the Webhook for Monitor Views changing its state to the 'OK' state",
                useDefaultSendOn,
                new MessageRequired()));

            schemaContainersAdvancedOptions.Add(new SchemaInputAttrMsgs("SendOnWarning",
                FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-triangle-exclamation text-warning\" title=\"Warning\"></i></span> Send Alarm on Warning",
                "When checked, send alarms to the Webhook for Monitor Views changing its state to the 'Warning' state",
                useDefaultSendOn,
                new MessageRequired()));

            schemaContainersAdvancedOptions.Add(new SchemaInputAttrMsgs("SendOnError",
                FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-circle-xmark text-danger\" title=\"Error\"></i></span> Send Alarm on Error",
                "When checked, send alarms to the Webhook for Monitor Views changing its state to the 'Error' state",
                useDefaultSendOn,
                new MessageRequired()));

            schemaContainersAdvancedOptions.Add(new SchemaInputAttrMsgs("SendOnUnavailable",
                FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-octagon-xmark text-secondary\" title=\"Unvailable\"></i></span> Send Alarm on Unavailable",
                "When checked, send alarms to the Webhook for Monitor Views changing its state to the 'Unavailable' state",
                useDefaultSendOn,
                new MessageRequired()));

            // The field is named SendOnSourceError but is labelled Connection Error in the GUI, so
            // the stored name and the displayed state differ.
            schemaContainersAdvancedOptions.Add(new SchemaInputAttrMsgs("SendOnSourceError",
                FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-hexagon-xmark text-dark\" title=\"Connection Error\"></i></span> Send Alarm on Connection Error",
                "When checked, send alarms to the Webhook for Monitor Views changing its state to the 'Connection Error' state",
                useDefaultSendOn,
                new MessageRequired()));

            return schemaContainersAdvancedOptions;
        }

        /// <summary>
        /// Builds the authentication tab as a flat list of dotted names under Authentication; the
        /// Enabled checkbox gates the type select, and the selected type together with Enabled
        /// gates the credential fields.
        /// </summary>
        private static List<ISchema> GetAuthenticationTab()
        {
            // The type select lists the keys of StaticValues.AuthenticationTypes, while the show
            // conditions below compare against the literal keys 'basic' and 'client_credentials'.
            // Renaming a key in the dictionary therefore requires editing these strings too.
            // Choosing 'none' matches no condition and shows no credential fields. Each condition
            // also ANDs Authentication.Enabled, so unchecking Enabled hides the credentials even
            // while a type is still selected.
            return
            [
                new SchemaCheckbox("Authentication.Enabled", "Enabled", "If checked, override authentication. If unchecked, use global configuration."),

                new SchemaSelectAttr(
                    "Authentication.Type",
                    "Authentication Type",
                    "Choose authentication type",
                    "(key) as value for (key,value) in $AutoField.values.AuthenticationTypes",
                    new AttributeShowOnCheckbox("Authentication.Enabled")),

                // Basic Authentication - conditionally shown
                new SchemaInputAttrMsgs("Authentication.Username",
                    FieldType.text,
                    "Username",
                    "Basic authentication username",
                    new AttributeShowOnSelect("Authentication.Type", "'basic' && $AutoField.this.Authentication.Enabled"),
                    new MessageRequired { Required = "Username is required" }),

                new SchemaInputAttrMsgs("Authentication.Password",
                    FieldType.password,
                    "Password",
                    "Basic authentication password",
                    new AttributeShowOnSelect("Authentication.Type", "'basic' && $AutoField.this.Authentication.Enabled"),
                    new MessageRequired { Required = "Password is required" }),

                // OpenID Authentication - conditionally shown
                new SchemaInputAttrMsgs("Authentication.ClientId",
                    FieldType.text,
                    "Client ID",
                    "Client ID for OpenID authentication",
                    new AttributeShowOnSelect("Authentication.Type", "'client_credentials' && $AutoField.this.Authentication.Enabled"),
                    new MessageRequired { Required = "Client ID is required" }),

                new SchemaInputAttrMsgs("Authentication.ClientSecret",
                    FieldType.password,
                    "Client Secret",
                    "Client Secret for OpenID authentication",
                    new AttributeShowOnSelect("Authentication.Type", "'client_credentials' && $AutoField.this.Authentication.Enabled"),
                    new MessageRequired { Required = "Client Secret is required" }),

                new SchemaInputAttrMsgs("Authentication.OpenIdEndpointConfiguration",
                    FieldType.text,
                    "OpenID Endpoint Configuration",
                    "Endpoint Configuration for OpenID authentication",
                    new AttributeShowOnSelect("Authentication.Type", "'client_credentials' && $AutoField.this.Authentication.Enabled"),
                    new MessageRequired { Required = "OpenID Endpoint Configuration is required" }),
            ];
        }

        /// <summary>
        /// Lookup data serialized into the container's values. In the select expression, each
        /// dictionary key is stored as the chosen value and its text is shown as the option label.
        /// </summary>
        public class StaticValues : IValues
        {
            public Dictionary<string, string> AuthenticationTypes = new()
            {
                { "none", "No authentication" },
                { "basic", "Basic Authentication" },
                { "client_credentials", "OpenID Authentication" }
            };
        }
    }
}
