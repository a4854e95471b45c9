/*
 * Builds the JSON schema for the settings form of an e-mail alarm plugin, laid out as five tabs of
 * fields. GetSettingsSchema puts one tab container into an AutoFieldsContainer and serializes it
 * with Json.NET. Each tab is filled by a private builder. Every builder starts from
 * GetOverrideCheckbox, which returns a list holding an "Override…Options" checkbox and also passes
 * back, through an out parameter, a show condition that the tab's other fields reuse. Visibility
 * and validation rules are expression strings carried in the JSON. They refer to
 * isDefaultAlarmPlugin, $AutoField.this and $AutoField.values, so whatever consumes the schema
 * must supply those names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Types;
using Gallerel.Plugin.Alarm.EmailOptions.Models;

namespace Gallerel.Plugin.Alarm.EmailOptions.Helpers
{
    /// <summary>
    /// Holds only static members; nothing here keeps state between calls, so each call to
    /// GetSettingsSchema builds a fresh object graph.
    /// </summary>
    public class SchemaJsonHelper
    {
        /// <summary>
        /// Returns the whole settings schema as one JSON string. Nested tab schemas and
        /// StaticValues are serialized along with the container.
        /// </summary>
        public static string GetSettingsSchema()
        {
            // values is set to StaticValues so the Authentication.Type select on the SMTP tab can
            // read its options from $AutoField.values.AuthenticationTypes. schema starts empty and
            // receives only the tab container further down.
            var autoFieldsContainer = new AutoFieldsContainer
            {
                values = new StaticValues(),
                schema = new List<ISchema>()
            };

            // One container of type tab holds all five sections; each AddSchemaInContainer call
            // below adds a key, an HTML title with an icon and that tab's field list.
            var tabsContainer = new SchemaContainers(ContainerType.tab);

            // Titles are raw HTML markup rather than plain text. The monitoring-state tab is added
            // before the SMTP tab, which differs from the order of the builder methods in this
            // class.
            tabsContainer.AddSchemaInContainer("emailWithOptionsBasicTab",
               "<span><i class=\"far fa-fw fa-gear\" title=\"Basic e-mail options\"></i></span> Basic",
               GetBasicOptionsTab());

            tabsContainer.AddSchemaInContainer("emailWithOptionsRecipientsTab",
               "<span><i class=\"far fa-fw fa-envelopes-bulk\" title=\"Manage recipients\"></i></span> Recipients",
               GetRecipientsTab());

            tabsContainer.AddSchemaInContainer("emailWithOptionsAdvancedTab",
               "<span><i class=\"far fa-fw fa-traffic-light\" title=\"Monitoring state options\"></i></span> Monitoring state options",
               GetAdvancedOptionsTab());

            tabsContainer.AddSchemaInContainer("emailWithOptionsAuthenticationTab",
               "<span><i class=\"far fa-fw fa-user-secret\" title=\"SMTP server settings\"></i></span> SMTP options",
               GetSMTPTab());

            tabsContainer.AddSchemaInContainer("emailWithOptionsRecurrenceTab",
               "<span><i class=\"far fa-fw fa-refresh\" title=\"Recurrence settings\"></i></span> Recurrence",
               GetRecurrenceTab());

            // The tab container is the only schema added at the top level, so every field in the
            // form sits inside one of the tabs.
            autoFieldsContainer.AddSchema(tabsContainer);

            // Json.NET serializes the public fields and properties of the container, including the
            // AuthenticationTypes dictionary.
            return JsonConvert.SerializeObject(autoFieldsContainer);
        }

        /// <summary>
        /// Builds the Basic tab: subject lines, web client link and body format, then a second,
        /// separate override for the stylesheet.
        /// </summary>
        private static List<ISchema> GetBasicOptionsTab()
        {
            AttributeShowOnCheckbox ngShow;

            // Returns a list already holding the OverrideBasicOptions checkbox. ngShow comes back
            // with the condition that shows the rest of this section.
            var fieldSchemas = GetOverrideCheckbox("Basic", "Basic", out ngShow);

            // The three text inputs get NgRequired "true" together with the section's show
            // condition, so they are required only while shown. The subject help text lists the
            // macros that the subjects accept.
            fieldSchemas.AddRange(new List<ISchema>()
            {
               new SchemaInputAttrMsgs("Subject", FieldType.text, "Subject", "The subject for the e-mail (You can use macros like: {Customer}, {Environment}, {Version}, {Status}, {DateTime}, {StatusAndCount} and {Alarm.JsonPath:...})",
                   new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = ngShow.NgShow },
                   new MessageRequired() { Required = "Subject is required" }),
               new SchemaInputAttrMsgs("RecurrenceSubject", FieldType.text, "Recurrence subject", "The recurrence subject for the e-mail (You can use macros like: {Customer}, {Environment}, {Version}, {Status}, {DateTime}, {StatusAndCount} and {Alarm.JsonPath:...})",
                   new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = ngShow.NgShow },
                   new MessageRequired() { Required = "Recurrence subject is required" }),
               new SchemaInputAttrMsgs("WebClientURL", FieldType.text, "Web Client URL", "Embed a link to the signaling Monitor View. Enter the URL to this Gallerel instance (NOTE: Do not use 'localhost')",
                   new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = ngShow.NgShow },
                   new MessageRequired() { Required = "Web Client URL is required" }),
               new SchemaInputAttr("IsBodyText", FieldType.checkbox, "Send body as text",
                   "When checked, send the e-mail in plain text instead of HTML",
                    ngShow),
            });

            // A second override checkbox in the same tab, OverrideStylesheetOptions, with its own
            // condition. The stylesheet can therefore be overridden without overriding the basic
            // options, and the other way round.
            fieldSchemas.AddRange(
                GetOverrideCheckbox("Stylesheet", "Stylesheet", out AttributeShowOnCheckbox ngShowStyleSheet));

            // The stylesheet input has an empty label and help text and is shown only under the
            // stylesheet override condition, not the basic one.
            fieldSchemas.Add(
                new SchemaInputAttr("Stylesheet", FieldType.text, "", "", ngShowStyleSheet));

            return fieldSchemas;
        }

        /// <summary>
        /// Builds the Recipients tab: the sender address plus a repeatable list of MailTo entries,
        /// both gated by OverrideRecipientsOptions.
        /// </summary>
        private static List<ISchema> GetRecipientsTab()
        {
            AttributeShowOnCheckbox ngShow;

            var fieldSchemas = GetOverrideCheckbox("Recipients", "Recipients", out ngShow);

            // The repeat uses the item schema from MailSchemaJsonHelper.RepeatMailToSchema, and a
            // MailTo with an empty Address as the template for new rows. It reuses ngShow so the
            // whole list hides with the section.
            SchemaRepeat repeatAttr = new SchemaRepeatAttr("MailTo", "Recipient list", "The list of recipient e-mail addresses",
                MailSchemaJsonHelper.RepeatMailToSchema(),
                new MailTo()
                {
                    Address = string.Empty,
                }, ngShow);

            // From is checked with an e-mail pattern and is required. The attribute receives only
            // the show string, and the message object carries texts for both the required and the
            // pattern failure.
            fieldSchemas.AddRange(new List<ISchema>()
            {
                new SchemaInputAttrMsgs("From", FieldType.text, "Sender address", "The e-mail address of the sender",
                    new AttributeEmailShowRequiredOnCheckbox(ngShow.NgShow),
                    new MessageEmailValidation()
                        { Required = "Sender address is required", Pattern = "Sender address must be a valid e-mail address" }),
                repeatAttr
            });

            return fieldSchemas;
        }
        /// <summary>
        /// Builds the SMTP tab: server, port, SSL flags and an authentication block whose fields
        /// depend on the chosen authentication type.
        /// </summary>
        private static List<ISchema> GetSMTPTab()
        {
            AttributeShowOnCheckbox ngShow;

            // The title passed here is "SMTP Settings", so the checkbox label reads "Override SMTP
            // Settings options", while the field name stays OverrideSMTPOptions.
            var fieldSchemas = GetOverrideCheckbox("SMTP", "SMTP Settings", out ngShow);

            // Port is limited to 1–65535 and uses NgHide with the negated condition instead of
            // NgShow. For example, when the plugin is not the default and the override is
            // unchecked, the condition is false, so "!(…)" is true and the port is hidden.
            // ForceDisableSSL is shown only while EnableSSL is unchecked. The Username/Password
            // and ClientId/Secret/Endpoint/Scope groups each start their condition with the quoted
            // AuthenticationTypes key, 'basic' or 'client_credentials', and also require the
            // section condition and Authentication.Enabled.
            fieldSchemas.AddRange(new List<ISchema>()
            {
                new SchemaInputAttrMsgs("Server", FieldType.text, "SMTP Server", "The SMTP server in use to send or relay e-mails (DNS name or IP-address)",
                    new AttributeShowRequiredOnCheckbox("") { NgRequired = "true", NgShow = ngShow.NgShow},
                    new MessageRequired() { Required = "Server is required" }),
                new SchemaInputAttrMsgs("Port", FieldType.number, "Port",
                    "Specify the port to use connecting with the SMTP server. The default is port 25. For encrypted connections, use port 587 or 465",
                new AttributeHideRequiredMaxMinOnCheckbox("", 65535, 1) { NgHide = $"!{ngShow.NgShow}", NgRequired = "true" },
                    new MessageRequired() { Required = "Port is required" }),
                new SchemaInputAttr("EnableSSL", FieldType.checkbox, "SSL is required",
                    "When enabled, the connection must use SSL. When disabled, the connection will automatically determine whether SSL is required or not.", ngShow),
                new SchemaInputAttr("ForceDisableSSL", FieldType.checkbox, "Force Disable SSL",
                    "<span class=\"text-danger\"><i class=\"far fa-fw fa-triangle-exclamation text-danger\" title=\"Warning\"></i> This option disables SSL/TLS negotiation entirely and is not recommended for security reasons.</span>",
                    new AttributeShowOnCheckbox("") { NgShow = $"{ngShow.NgShow} && !$AutoField.this.EnableSSL" }),
                new SchemaInputAttr("IgnoreCertificateRevocationErrors", FieldType.checkbox, "Ignore certificate revocation errors",
                    "Check to ignore SSL certificate revocation errors when the revocation server is offline or unavailable. Use with caution and only in environments where revocation checks are problematic.", ngShow),
                new SchemaInputAttr("Authentication.Enabled", FieldType.checkbox, "Enable Authentication", "Check when the SMTP server requires authentication to process requests.", ngShow),
                new SchemaSelectAttr("Authentication.Type",
                "Authentication Type",
                "Choose authentication type",
                "(key) as value for (key,value) in $AutoField.values.AuthenticationTypes",
                new AttributeShowOnCheckbox($"Authentication.Enabled && {ngShow.NgShow}")),
                new SchemaInputAttrMsgs("Authentication.Username", FieldType.text, "Username", "Basic authentication username",
                new AttributeShowOnSelect("Authentication.Type", $"'basic' && {ngShow.NgShow} && $AutoField.this.Authentication.Enabled"),
                new MessageRequired() { Required = "Username is required" }),
                new SchemaInputAttrMsgs("Authentication.Password", FieldType.password, "Password", "Basic authentication password",
                new AttributeShowOnSelect("Authentication.Type", $"'basic' && {ngShow.NgShow} && $AutoField.this.Authentication.Enabled"),
                new MessageRequired() { Required = "Password is required" }),
                new SchemaInputAttrMsgs("Authentication.ClientId", FieldType.text, "Client ID", "Client ID for OAuth2 authentication",
                new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {ngShow.NgShow} && $AutoField.this.Authentication.Enabled"),
                new MessageRequired() { Required = "Client ID is required" }),
                new SchemaInputAttrMsgs("Authentication.ClientSecret", FieldType.password, "Client Secret", "Client Secret for OAuth2 authentication",
                new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {ngShow.NgShow} && $AutoField.this.Authentication.Enabled"),
                new MessageRequired() { Required = "Client Secret is required" }),
                new SchemaInputAttrMsgs("Authentication.OpenIdEndpointConfiguration", FieldType.text, "OpenID Endpoint Configuration", "Endpoint Configuration for OAuth2 authentication",
                new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {ngShow.NgShow} && $AutoField.this.Authentication.Enabled"),
                new MessageRequired() { Required = "OpenID Endpoint Configuration is required" }),
                new SchemaInputAttrMsgs("Authentication.Scope", FieldType.text, "Scope", "Scope for OAuth2 authentication. For more than one scope, separate each with a comma.",
                new AttributeShowOnSelect("Authentication.Type", $"'client_credentials' && {ngShow.NgShow} && $AutoField.this.Authentication.Enabled"),
                new MessageRequired() { Required = "Scope is required" })
            });

            return fieldSchemas;
        }

        /// <summary>
        /// Builds the monitoring state tab: the trigger source checkbox and one send flag per
        /// monitoring state, all gated by OverrideMonitoringStateOptions.
        /// </summary>
        private static List<ISchema> GetAdvancedOptionsTab()
        {
            AttributeShowOnCheckbox ngShow;

            // The name "MonitoringState" yields the field OverrideMonitoringStateOptions, even
            // though the tab key elsewhere is emailWithOptionsAdvancedTab.
            var fieldSchemas = GetOverrideCheckbox("MonitoringState", "Monitoring state", out ngShow);

            // AlarmTriggerType is a boolean checkbox despite its name. Checked means resource
            // state changes trigger alarms; unchecked means Monitor View state changes do.
            fieldSchemas.Add(
              new SchemaInputAttr("AlarmTriggerType", FieldType.checkbox, "<span><i class=\"far fa-fw fa-bolt text-warning\" title=\"OK\"></i></span> Trigger on changed Resource state",
                 "When checked, trigger an Alarm when any Resource changes its state. Otherwise, trigger an Alarm when the Monitor View changes its monitoring state",
                 ngShow));

            // The send flags pass a MessageRequired with no message text set, and plain ngShow
            // with no NgRequired. This differs from the required text fields on the Basic tab.
            fieldSchemas.Add(
               new SchemaInputAttrMsgs("SendOnOK", FieldType.checkbox, "<span><i class=\"far fa-fw fa-check text-success\" title=\"OK\"></i></span> Send Alarm on OK",
                  "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'OK' state",
                  ngShow,
                  new MessageRequired() { }));

            fieldSchemas.Add(
               new SchemaInputAttrMsgs("SendOnWarning", FieldType.checkbox, "<span><i class=\"far fa-fw fa-triangle-exclamation text-warning\" title=\"Warning\"></i></span> Send Alarm on Warning",
                 "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Warning' state",
                  ngShow,
                  new MessageRequired() { }));

            fieldSchemas.Add(
               new SchemaInputAttrMsgs("SendOnError", FieldType.checkbox, "<span><i class=\"far fa-fw fa-circle-xmark text-danger\" title=\"Error\"></i></span> Send Alarm on Error",
                  "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Error' state",
                  ngShow,
                  new MessageRequired() { }));

            fieldSchemas.Add(
               new SchemaInputAttrMsgs("SendOnUnavailable", FieldType.checkbox, "<span><i class=\"far fa-fw fa-octagon-xmark text-secondary\" title=\"Unvailable\"></i></span> Send Alarm on Unavailable",
                  "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Unavailable' state",
                  ngShow,
                  new MessageRequired() { }));

            fieldSchemas.Add(
               new SchemaInputAttrMsgs("SendOnSourceError", FieldType.checkbox, "<span><i class=\"far fa-fw fa-hexagon-xmark text-dark\" title=\"Connection Error\"></i></span> Send Alarm on Connection Error",
                  "When checked, send alarms to the e-mail recipients for Monitor Views changing its state to the 'Connection Error' state",
                  ngShow,
                  new MessageRequired() { }));

            return fieldSchemas;
        }

        /// <summary>
        /// Builds the Recurrence tab: the on/off flag and the interval value, both shown under the
        /// recurrence override condition.
        /// </summary>
        private static List<ISchema> GetRecurrenceTab()
        {
            AttributeShowOnCheckbox ngShow;

            var fieldSchemas = GetOverrideCheckbox("Recurrence", "Recurrence", out ngShow);

            fieldSchemas.Add(
              new SchemaInputAttr("AllowRecurrence", FieldType.checkbox, "Enable Recurrence", "Configure the recurrence for redistributing alarms", ngShow));

            // Recurrence.TimeInterval is a plain text input with no label or help text. It does
            // not depend on AllowRecurrence, only on the section condition.
            fieldSchemas.Add(
               new SchemaInputAttr("Recurrence.TimeInterval", FieldType.text, "", "", ngShow));

            return fieldSchemas;
        }

        /// <summary>
        /// Shared start for every section. For example, optName "SMTP" gives the field
        /// "OverrideSMTPOptions" and the condition "(isDefaultAlarmPlugin ||
        /// $AutoField.this.OverrideSMTPOptions)". optTitle only affects the label.
        /// </summary>
        private static List<ISchema> GetOverrideCheckbox(string optName, string optTitle, out AttributeShowOnCheckbox ngShow)
        {
            // The parentheses matter because callers embed this string inside larger "&&"
            // expressions and negate it with "!" for the port field. Without them, "!" and "&&"
            // would bind only to part of the "||".
            ngShow = new("") { NgShow = $"(isDefaultAlarmPlugin || $AutoField.this.Override{optName}Options)" };
            // A new list is returned on every call, so callers can AddRange into it without
            // affecting other tabs.
            return new()
            {
                new SchemaInputAttr($"Override{optName}Options", FieldType.checkbox, $"Override {optTitle} options",
                $"When checked, allows configuration of this section. When unchecked, inherits the options for this section from the default Email options plugin",
                new AttributeShowOnCheckbox("") { NgShow = "!isDefaultAlarmPlugin" })
            };
        }

        /// <summary>
        /// Serialized as the container's values. Its public fields become lookup tables that schema
        /// expressions reach through $AutoField.values.
        /// </summary>
        public class StaticValues : IValues
        {
            /// <summary>
            /// The keys must match the quoted strings 'basic' and 'client_credentials' in the SMTP
            /// tab's show conditions, or those fields never appear. The values are the labels shown
            /// in the select.
            /// </summary>
            public Dictionary<string, string> AuthenticationTypes = new Dictionary<string, string>
            {
                { "basic", "Basic Authentication" },
                { "client_credentials", "OAuth 2.0 - Client Credentials" },
            };
        }
    }
}
