/*
 * Builds the JSON description of the webhook alarm plugin's settings form and returns it as a
 * string. The form is one tab container with five tabs: basic, monitoring state, authentication,
 * proxy and recurrence. Each tab's field list begins with an override checkbox made by
 * GetOverrideCheckbox, which also hands back a shared visibility expression. Every other field in
 * that tab reuses the expression, so those fields appear only for the default alarm plugin or
 * after the override box is checked. StaticValues is serialized with the schema and supplies the
 * option lists that the select fields read.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Plugin.Alarm.Webhook.Models;
using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.Webhook.Helpers
{
    public static class SchemaJsonHelper
    {
        /// <summary>
        /// Builds the whole settings form and serializes it with Newtonsoft.Json. Each
        /// AddSchemaInContainer call pairs a tab key and an HTML header label with the field list
        /// from one Get...Tab method.
        /// </summary>
        public static string GetSettingsSchema()
        {
            // The StaticValues instance is placed in values so its dictionaries are serialized
            // with the schema, where select fields reach them as
            // $AutoField.values.AuthenticationTypes and $AutoField.values.ProxyModes.
            AutoFieldsContainer objContainer = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = new List<ISchema>()
            };

            // Groups the five field lists as tabs of one container instead of adding them to the
            // top level one by one.
            SchemaContainers schemaWebhookOptionsContainer = new SchemaContainers(ContainerType.tab);

            // Add Schema for Basic Webhook options
            //--------------------------------------
            schemaWebhookOptionsContainer.AddSchemaInContainer("webhookGlobalOptionsBasicTab", "<span><i class=\"far fa-fw fa-gear\" title=\"Basic Webhook options\"></i></span> Basic", GetBasicOptionsTab());

            // Add Schema for monitoring state options
            //--------------------------------------
            schemaWebhookOptionsContainer.AddSchemaInContainer("webhookGlobalOptionsAdvancedTab", "<span><i class=\"far fa-fw fa-traffic-light\" title=\"Monitoring state options\"></i></span> Monitoring state options", GetAdvancedOptionsTab());

            // Add Schema for Authentication
            //------------------------------
            schemaWebhookOptionsContainer.AddSchemaInContainer("webhookGlobalOptionsAuthentication", "<span><i class=\"far fa-fw fa-user-secret\" title=\"Authentication\"></i></span> Authentication", GetAuthenticationTab());

            // Add Schema for Proxy
            //---------------------
            schemaWebhookOptionsContainer.AddSchemaInContainer("webhookGlobalOptionsProxy", "<span><i class=\"far fa-fw fa-network-wired\" title=\"Proxy settings\"></i></span> Proxy", GetProxyTab());

            // Add Schema for Recurrence
            //----------------------
            schemaWebhookOptionsContainer.AddSchemaInContainer("emailWithOptionsRecurrenceTab", "<span><i class=\"far fa-fw fa-refresh\" title=\"Recurrence settings\"></i></span> Recurrence", GetRecurrenceTab());

            // The tab container is the only entry added to the top-level schema list.
            objContainer.AddSchema(schemaWebhookOptionsContainer);

            // Newtonsoft serializes public fields by default, so both dictionaries of StaticValues
            // end up in the output JSON.
            return JsonConvert.SerializeObject(objContainer);
        }

        /// <summary>
        /// Returns the override checkbox followed by the URL fields, the compression flag and a
        /// repeatable HTTP header list.
        /// </summary>
        private static List<ISchema> GetBasicOptionsTab()
        {
            AttributeShowOnCheckbox showOnCheckbox;
            // The out parameter receives the section's visibility expression, and each field below
            // copies its NgShow so the whole section hides together.
            List<ISchema> basicOptionsTab = GetOverrideCheckbox("Basic", "Basic", out showOnCheckbox);

            // Web Client URL, URL and Test URL are marked required by NgRequired "true". Test URL
            // and Compress get an empty required message. The header list uses the shared repeat
            // schema and starts each new row with an empty key and value that is already enabled.
            basicOptionsTab.AddRange(
            [
                new SchemaInputAttrMsgs("WebClientURL", FieldType.text, "Web Client URL", "Embed a link to the signaling Monitor View. Enter the URL to this Gallerel instance (NOTE: Do not use 'localhost')",
                        new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = showOnCheckbox.NgShow }, new MessageRequired { Required = "Web Client URL is required" }),

                new SchemaInputAttrMsgs("URL", FieldType.text, "URL", "The URL to the Webhook in use to send alarms to",
                        new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = showOnCheckbox.NgShow }, new MessageRequired { Required = "URL is required" }),

                new SchemaInputAttrMsgs("Compress", FieldType.checkbox, "Compress Body", "When checked, the body for the alarm is sent in compressed format", new AttributeShowOnCheckbox("") { NgShow = showOnCheckbox.NgShow }, new MessageRequired { Required = string.Empty }),

                new SchemaInputAttrMsgs("TestURL", FieldType.text, "Test URL", "The URL in use to test the Webhook",
                        new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = showOnCheckbox.NgShow }, new MessageRequired { Required = string.Empty }),

                new SchemaRepeatAttr("HTTPHeaders", "HTTP Headers", "List of HTTP headers", BaseSchemaJsonHelper.RepeatHTTPHeadersSchema(), new HTTPHeader {Key = string.Empty, Value = string.Empty, Enabled = true }, showOnCheckbox)
            ]);

            return basicOptionsTab;
        }

        /// <summary>
        /// Returns the override checkbox, a trigger-type checkbox and one checkbox per monitoring
        /// state that decides whether a change to that state sends an alarm.
        /// </summary>
        private static List<ISchema> GetAdvancedOptionsTab()
        {
            AttributeShowOnCheckbox showOnCheckbox;
            List<ISchema> advancedOptionsTab = GetOverrideCheckbox("MonitoringState", "Monitoring state", out showOnCheckbox);

            // Chooses the alarm trigger. When checked, any Resource state change triggers an
            // alarm. When unchecked, only the Monitor View's own state change does.
            advancedOptionsTab.Add(
                new SchemaInputAttr("AlarmTriggerType", FieldType.checkbox,
                    "<span><i class=\"far fa-fw fa-bolt text-warning\" title=\"OK\"></i></span> Trigger on changed Resource state",
                    "When checked, trigger an Alarm when any Resource changes its state. Otherwise, trigger an Alarm when the Monitor View changes its monitoring state",
                    showOnCheckbox));

            // The five SendOn checkboxes share one pattern: the section's visibility attribute
            // plus an empty MessageRequired, because a checkbox has no required text to report.
            advancedOptionsTab.Add(
                new SchemaInputAttrMsgs("SendOnOK", FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-check text-success\" title=\"OK\"></i></span> Send Alarm on OK",
                "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'OK' state",
                showOnCheckbox, new MessageRequired()));

            advancedOptionsTab.Add(
                new SchemaInputAttrMsgs("SendOnWarning", FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-triangle-exclamation text-warning\" title=\"Warning\"></i></span> Send Alarm on Warning",
                "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Warning' state",
                showOnCheckbox, new MessageRequired()));

            advancedOptionsTab.Add(
                new SchemaInputAttrMsgs("SendOnError", FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-circle-xmark text-danger\" title=\"Error\"></i></span> Send Alarm on Error",
                "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Error' state",
                showOnCheckbox, new MessageRequired()));

            advancedOptionsTab.Add(
                new SchemaInputAttrMsgs("SendOnUnavailable", FieldType.checkbox,
                "<span><i class=\"far fa-fw fa-octagon-xmark text-secondary\" title=\"Unvailable\"></i></span> Send Alarm on Unavailable",
                "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Unavailable' state",
                showOnCheckbox, new MessageRequired()));

            advancedOptionsTab.Add(
               new SchemaInputAttrMsgs("SendOnSourceError", FieldType.checkbox,
               "<span><i class=\"far fa-fw fa-hexagon-xmark text-dark\" title=\"Connection Error\"></i></span> Send Alarm on Connection Error",
               "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Connection Error' state",
               showOnCheckbox, new MessageRequired()));

            return advancedOptionsTab;
        }

        /// <summary>
        /// Returns the override checkbox, an enable flag, a type selector and the credential fields
        /// for each authentication type.
        /// </summary>
        private static List<ISchema> GetAuthenticationTab()
        {
            AttributeShowOnCheckbox showOnCheckbox;
            List<ISchema> authenticationTab = GetOverrideCheckbox("Authentication", "Authentication", out showOnCheckbox);

            // Visibility is layered. The type selector needs both the section expression and
            // Authentication.Enabled. Each credential field is an AttributeShowOnSelect on
            // Authentication.Type whose expression starts with the quoted key it belongs to
            // ('basic' or 'client_credentials', the keys of AuthenticationTypes), then adds the
            // section and Enabled conditions. Username and Password belong to 'basic'. Client ID,
            // Client Secret, the OpenID endpoint and Scope belong to 'client_credentials'.
            authenticationTab.AddRange(
            [
                new SchemaInputAttr("Authentication.Enabled", FieldType.checkbox, "Enable Authentication", "Check when the SMTP server requires authentication to process requests.", showOnCheckbox),

                new SchemaSelectAttr("Authentication.Type", "Authentication Type", "Choose authentication type", "(key) as value for (key,value) in $AutoField.values.AuthenticationTypes",
                    new AttributeShowOnCheckbox($"Authentication.Enabled && {showOnCheckbox.NgShow}")),

                new SchemaInputAttrMsgs("Authentication.Username", FieldType.text, "Username", "Basic authentication username",
                    new AttributeShowOnSelect("Authentication.Type", $"'basic' && {showOnCheckbox.NgShow} && $AutoField.this.Authentication.Enabled"), new MessageRequired { Required = "Username is required" }),

                new SchemaInputAttrMsgs("Authentication.Password", FieldType.password, "Password", "Basic authentication password",
                    new AttributeShowOnSelect("Authentication.Type", $"'basic' && {showOnCheckbox.NgShow} && $AutoField.this.Authentication.Enabled"), new MessageRequired { Required = "Password is required" }),

                new SchemaInputAttrMsgs("Authentication.ClientId", FieldType.text, "Client ID", "Client ID for OAuth2 authentication",
                    new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {showOnCheckbox.NgShow} && $AutoField.this.Authentication.Enabled"), new MessageRequired { Required = "Client ID is required" }),

                new SchemaInputAttrMsgs("Authentication.ClientSecret", FieldType.password, "Client Secret", "Client Secret for OAuth2 authentication",
                    new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {showOnCheckbox.NgShow} && $AutoField.this.Authentication.Enabled"), new MessageRequired { Required = "Client Secret is required" }),

                new SchemaInputAttrMsgs("Authentication.OpenIdEndpointConfiguration", FieldType.text, "OpenID Endpoint Configuration", "Endpoint Configuration for OAuth2 authentication",
                    new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {showOnCheckbox.NgShow} && $AutoField.this.Authentication.Enabled"), new MessageRequired { Required = "OpenID Endpoint Configuration is required" }),

                new SchemaInputAttrMsgs("Authentication.Scope", FieldType.text, "Scope", "Scope for OAuth2 authentication. For more than one scope, separate each with a comma.",
                    new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {showOnCheckbox.NgShow} && $AutoField.this.Authentication.Enabled"), new MessageRequired { Required = "Scope is required" })
            ]);

            return authenticationTab;
        }

        /// <summary>
        /// Returns the override checkbox, a proxy mode selector and a proxy URL field.
        /// </summary>
        private static List<ISchema> GetProxyTab()
        {
            AttributeShowOnCheckbox showOnCheckbox;
            List<ISchema> proxyTab = GetOverrideCheckbox("Proxy", "Proxy", out showOnCheckbox);

            // The URL field's expression starts with 'Custom', one of the ProxyModes keys, so it
            // appears only for that mode while the section is visible. 'None' and 'System' need no
            // URL.
            proxyTab.AddRange(
            [
                new SchemaSelectAttr("ProxyMode", "Proxy Mode", "Controls whether webhook calls honor a proxy. 'None' sends traffic directly and is the recommended default for server-to-server webhook traffic. 'System' honors the OS / WPAD / PAC proxy (using Windows credentials for NTLM/Kerberos). 'Custom' uses the proxy URL specified below.",
                    "(key) as value for (key,value) in $AutoField.values.ProxyModes",
                    new AttributeShowOnCheckbox("") { NgShow = showOnCheckbox.NgShow }),
                new SchemaInputAttrMsgs("ProxyUrl", FieldType.text, "Proxy URL", "Format: http(s)://host:port — e.g. http://proxy.example.com:8080",
                    new AttributeShowOnSelect("ProxyMode", $"'Custom' && {showOnCheckbox.NgShow}"), new MessageRequired { Required = "Proxy URL is required when Proxy Mode is Custom" })
            ]);

            return proxyTab;
        }

        /// <summary>
        /// Returns the override checkbox, the recurrence switch and the time interval field. Both
        /// fields reuse the section visibility expression.
        /// </summary>
        private static List<ISchema> GetRecurrenceTab()
        {
            AttributeShowOnCheckbox showOnCheckbox;
            List<ISchema> recurrenceTab = GetOverrideCheckbox("Recurrence", "Recurrence", out showOnCheckbox);

            recurrenceTab.Add(
                new SchemaInputAttr("AllowRecurrence", FieldType.checkbox, "Enable Recurrence", "Configure the recurrence for redistributing alarms", showOnCheckbox));

            // The interval field is a plain text input with an empty label and description.
            recurrenceTab.Add(
                new SchemaInputAttr("Recurrence.TimeInterval", FieldType.text, "", "", showOnCheckbox));

            return recurrenceTab;
        }

        /// <summary>
        /// Creates the first entry of every tab and the visibility rule the tab's other fields
        /// share. For optName "Proxy" the NgShow becomes "(isDefaultAlarmPlugin ||
        /// $AutoField.this.OverrideProxyOptions)", and the checkbox binds to OverrideProxyOptions.
        /// The checkbox itself has NgShow "!isDefaultAlarmPlugin". So the default plugin never sees
        /// it and always sees the section fields, while any other plugin sees those fields only
        /// once the box is checked. A new list is returned on each call, so callers can append
        /// their fields to it.
        /// </summary>
        private static List<ISchema> GetOverrideCheckbox(string optName, string optTitle, out AttributeShowOnCheckbox ngShow)
        {
            ngShow = new AttributeShowOnCheckbox("")
            {
                NgShow = $"(isDefaultAlarmPlugin || $AutoField.this.Override{optName}Options)"
            };

            return
            [
                new SchemaInputAttr($"Override{optName}Options", FieldType.checkbox, $"Override {optTitle} options", $"When checked, allows configuration of this section. When unchecked, inherits the options for this section from the default Webhook plugin",
            new AttributeShowOnCheckbox("") { NgShow = $"!isDefaultAlarmPlugin" }),
            ];
        }

        /// <summary>
        /// Holds the option lists for the select fields. In each dictionary the key is the stored
        /// value and the value is the label shown to the user, following the "(key) as value for
        /// (key,value)" expressions above.
        /// </summary>
        public class StaticValues : IValues
        {
            /// <summary>
            /// Its keys are the literals the authentication credential fields compare against, so
            /// renaming a key means updating those expressions too.
            /// </summary>
            public Dictionary<string, string> AuthenticationTypes = new()
            {
                { "basic", "Basic Authentication" },
                { "client_credentials", "OAuth 2.0 - Client Credentials" }
            };

            /// <summary>
            /// Its "Custom" key is the literal that shows the Proxy URL field.
            /// </summary>
            public Dictionary<string, string> ProxyModes = new()
            {
                { "None", "No proxy (default, recommended for server-to-server traffic)" },
                { "System", "Use system / WPAD / PAC proxy (with Windows credentials)" },
                { "Custom", "Custom proxy URL" }
            };
        }
    }
}
