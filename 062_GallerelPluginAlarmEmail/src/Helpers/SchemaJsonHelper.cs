/*
 * Builds the JSON schema for the e-mail plugin's settings form. GetSettingsSchema puts five tabs
 * into an AutoFieldsContainer, fills each from one tab method and serializes the result with
 * Newtonsoft.Json. Every tab method first calls GetOverrideCheckbox, which returns the tab's
 * override checkbox and hands back a show attribute whose expression the tab's other fields reuse.
 * As a result, those fields appear only for the default alarm plugin or once the override box is
 * checked. StaticValues travels in the container as lookup data for the authentication type
 * select.
 */
using Gallerel.Libraries.Models.Generic.AutoFields;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Messages;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.Email.Helpers;

public static class SchemaJsonHelper
{
    public static string GetSettingsSchema()
    {
        // The schema list starts empty and receives the tab container at the end, while values
        // carries the static lookup data into the JSON.
        var container = new AutoFieldsContainer
        {
            values = new StaticValues(), schema = []
        };

        // \fa - Font Awesome CSS class: 
        var FontAwesomeBasicTab = "<span><i class=\"far fa-fw fa-cog\" title=\"" + "Basic event log options" + "\"></i></span> Basic";
        // Like the Basic title above, each tab title is an HTML fragment: a Font Awesome icon
        // whose title text serves as a tooltip, followed by the visible label.
        var FontAwesomeRecipientsTab = "<span><i class=\"far fa-fw fa-mail-bulk\" title=\"" + "Manage default recipients" + "\"></i></span> Recipients";
        var FontAwesomeAdvancedTab = "<span><i class=\"far fa-fw fa-traffic-light\" title=\"" + "Monitoring state options" + "\"></i></span> Monitoring state options";
        var FontAwesomeAuthenticationTab = "<span><i class=\"far fa-fw fa-user-secret\" title=\"" + "SMTP server settings" + "\"></i></span> SMTP options";
        var FontAwesomeRecurrenceTab = "<span><i class=\"far fa-fw fa-refresh\" title=\"" + "Recurrence settings" + "\"></i></span> Recurrence";

        var tabs = new SchemaContainers(Gallerel.Libraries.Models.Generic.AutoFields.Types.ContainerType.tab);
        // Tabs are added in this order: Basic, Recipients, Monitoring state, SMTP, Recurrence; the
        // first argument is the tab's key and the second its HTML title.
        tabs.AddSchemaInContainer("emailBasicTab", FontAwesomeBasicTab.ToString(), GetBasicOptionsTab());
        tabs.AddSchemaInContainer("emailRecipientsTab", FontAwesomeRecipientsTab.ToString(),
            GetRecipientsTab());

        tabs.AddSchemaInContainer("emailWithOptionsAdvancedTab", FontAwesomeAdvancedTab.ToString(),
            GetAdvancedOptionsTab());

        tabs.AddSchemaInContainer("emailAuthenticationTab", FontAwesomeAuthenticationTab.ToString(),
            GetSMTPTab());

        tabs.AddSchemaInContainer("emailWithOptionsRecurrenceTab", FontAwesomeRecurrenceTab.ToString(),
            GetRecurrenceTab());

        container.AddSchema(tabs);

        // Default Newtonsoft settings write public fields such as StaticValues.AuthenticationTypes
        // as well as properties, under their declared names.
        return JsonConvert.SerializeObject(container);
    }

    #region RecipientsTab

    /// <summary>
    ///     RecipientsTab
    /// </summary>
    private static List<ISchema> GetRecipientsTab()
    {
        // Recipients yields the checkbox OverrideRecipientsOptions, matching the SettingsModel
        // property, and ngHide.NgShow becomes (isDefaultAlarmPlugin ||
        // $AutoField.this.OverrideRecipientsOptions).
        var ngShow = GetOverrideCheckbox("Recipients", "Recipients", out var ngHide);

        // Both address fields use AttributeEmailShowRequiredOnCheckbox, which makes them required,
        // shows them with the section, disables them whenever it is hidden and checks them against
        // BasicEmailPattern. The message object supplies the texts for a missing value and for a
        // pattern failure.
        ngShow.AddRange([
            // For
            new SchemaInputAttrMsgs("From", Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text, "Sender address",
                "The e-mail address of the sender",
                new AttributeEmailShowRequiredOnCheckbox(ngHide.NgShow), new MessageEmailValidation
                {
                    Required = "Default sender address is required",
                    Pattern = "Sender address must be a valid e-mail address"
                }),

            // Test Recipient
            new SchemaInputAttrMsgs("TestMailTo", Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text, "Test recipient",
                "The Test recipient field is in use only for testing the Alarm plugin. This e-mail plugin uses the e-mail address for Users associated with a Monitor View",
                new AttributeEmailShowRequiredOnCheckbox(ngHide.NgShow), new MessageEmailValidation
                {
                    Required = "Test recipient is required", Pattern = "Test recipient must be a valid e-mail address"
                })
        ]);

        // Returned order: Recipients override checkbox, From, TestMailTo.
        return ngShow;
    }

    #endregion

    #region BasicOptionsTab

    private static List<ISchema> GetBasicOptionsTab()
    {
        // Basic maps to OverrideBasicOptions; Subject and WebClientURL below reuse its expression
        // and have NgRequired fixed to "true" while visible.
        var ngShow = GetOverrideCheckbox("Basic", "Basic", out var ngHide);

        ngShow.AddRange([
            // Subject
            new SchemaInputAttrMsgs("Subject", Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text, "Default subject",
                "The default subject for the e-mail (You can use macros like: {Customer}, {Environment}, {Version}, {Status}, {DateTime}, {StatusAndCount} and {Alarm.JsonPath:...})",
                new AttributeShowRequiredOnCheckbox(string.Empty, false) // this is how you override/implement IAttribute. We only want to change the ngRequired and ngShow properties of this instance of the object.
                {
                    NgRequired = "true",
                    NgShow = ngHide.NgShow
                }, new MessageRequired
                {
                    Required = "Default subject is required"
                }),

            // WebClientURL
            new SchemaInputAttrMsgs("WebClientURL", Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text, "Web Client URL",
                "Embed a link to the signaling Monitor View. Enter the URL to this Gallerel instance (NOTE: Do not use 'localhost')",
                new AttributeShowRequiredOnCheckbox(string.Empty, false) // this is how you override/implement IAttribute.. We only want to change the ngRequired and ngShow properties of this instance of the object.
                {
                    NgRequired = "true",
                    NgShow = ngHide.NgShow
                }, new MessageRequired
                {
                    Required = "Web Client URL is required"
                })
        ]);

        // Behaviors
        ngShow.AddRange(GetOverrideCheckbox("Stylesheet", "Stylesheet", out var styleSheetShow));

        // The Basic tab carries a second override checkbox, OverrideStylesheetOptions, added just
        // above. The Stylesheet field follows that checkbox's expression rather than the Basic
        // one, and has an empty label and description.
        ngShow.Add(new SchemaInputAttr("Stylesheet",
            Gallerel.Libraries.Models.Generic.AutoFields.Types.FieldType.text,
            "",
            "", styleSheetShow));

        // Returned order: Basic override, Subject, WebClientURL, Stylesheet override, Stylesheet.
        return ngShow;
    }

    #endregion

    #region AdvancedOptionsTab

    private static List<ISchema> GetAdvancedOptionsTab()
    {
        // MonitoringState maps to OverrideMonitoringStateOptions, while the checkbox label reads
        // Override Monitoring state options.
        var ngShow = GetOverrideCheckbox("MonitoringState", "Monitoring state",
            out var ngHide);

        // AlarmTriggerType is a single checkbox shown with the section, and its label is HTML with
        // a bolt icon. When checked, an Alarm triggers on any Resource state change; when
        // unchecked, it triggers on the Monitor View's monitoring state.
        ngShow.Add(new SchemaInputAttr("AlarmTriggerType",
            Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox, "<span><i class=\"far fa-fw fa-bolt text-warning\" title=\"" + "OK" + "\"></i></span> Trigger on changed Resource state",
            "When checked, trigger an Alarm when any Resource changes its state. Otherwise, trigger an Alarm when the Monitor View changes its monitoring state",
            ngHide));

        return ngShow;
    }

    #endregion

    #region SMTPOptionsTab

    private static List<ISchema> GetSMTPTab()
    {
        // Here the returned list is held in ngHide and the show attribute in ngShow, the reverse
        // of the other tabs; SMTP maps to OverrideSMTPOptions.
        var ngHide = GetOverrideCheckbox("SMTP", "SMTP Settings", out var ngShow);

        // Port hides with '!' prefixed to the show expression, and the parentheses added by
        // GetOverrideCheckbox make that negate the whole test, e.g. !(isDefaultAlarmPlugin ||
        // $AutoField.this.OverrideSMTPOptions). Those parentheses also keep the '&&' extensions
        // below correct. The values 65535 and 1 passed for Port match the valid TCP port range.
        ngHide.AddRange([
            new SchemaInputAttrMsgs("Server", Libraries.Models.Generic.AutoFields.Types.FieldType.text, "SMTP Server",
                "The SMTP server in use to send or relay e-mails (DNS name or IP-address)",
                new AttributeShowRequiredOnCheckbox(string.Empty, false) // this is how you override/implement IAttribute.. We only want to change the ngRequired and ngShow properties of this instance of the object.
                {
                    NgRequired = "true",
                    NgShow = ngShow.NgShow
                }, new MessageRequired
                {
                    Required = "Server is required"
                }),

            new SchemaInputAttrMsgs("Port", Libraries.Models.Generic.AutoFields.Types.FieldType.number, "Port",
                "Specify the port to use connecting with the SMTP server. The default is port 25. For encrypted connections, use port 587 or 465",
                new AttributeHideRequiredMaxMinOnCheckbox(string.Empty, 65535, 1) // this is how you override/implement IAttribute.. We only want to change the ngHide, ngRequired properties of this instance of the object.
                {
                    NgHide = "!" + ngShow.NgShow,
                    NgRequired = "true"
                }, new MessageRequired
                {
                    Required = "Port is required"
                }),

            // EnableSSL
            new SchemaInputAttr("EnableSSL",
                Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox, "SSL is required",
                "When enabled, the connection must use SSL. When disabled, the connection will automatically determine whether SSL is required or not.", ngShow),

            // ForceDisableSSL
            new SchemaInputAttr("ForceDisableSSL",
                Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox, "Force Disable SSL",
                "<span class=\"text-danger\"><i class=\"far fa-fw fa-triangle-exclamation text-danger\" title=\"" + "Warning" + "\"></i> This option disables SSL/TLS negotiation entirely and is not recommended for security reasons.</span>",
                new AttributeShowOnCheckbox("")
                {
                    NgShow = ngShow.NgShow + " && !$AutoField.this.EnableSSL"
                }),

            // Authentication
            new SchemaInputAttr("Authentication.Enabled",
                Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox, "Enable Authentication",
                "Check when the SMTP server requires authentication to process requests.", ngShow),

            new SchemaSelectAttr("Authentication.Type", "Authentication Type",
                "Choose authentication type",
                "(key) as value for (key,value) in $AutoField.values.AuthenticationTypes",
                new AttributeShowOnCheckbox("Authentication.Enabled && " + ngShow.NgShow)),

            new SchemaInputAttrMsgs("Authentication.Username", Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                "Username", "Basic authentication username",
                new AttributeShowOnSelect("Authentication.Type",
                        "'basic' && " + ngShow.NgShow + " && $AutoField.this.Authentication.Enabled"
                    ),
                new MessageRequired
                {
                    Required = "Username is required"
                }),

            new SchemaInputAttrMsgs("Authentication.Password",
                Libraries.Models.Generic.AutoFields.Types.FieldType.password, "Password",
                "Basic authentication password",
                new AttributeShowOnSelect("Authentication.Type",
                        "'basic' && " + ngShow.NgShow + " && $AutoField.this.Authentication.Enabled"
                    ),
                new MessageRequired
                {
                    Required = "Password is required"
                }),

            // OAuth2 Client Credentials

            new SchemaInputAttrMsgs("Authentication.ClientId", Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                "Client ID", "Client ID for OAuth2 authentication",
                new AttributeShowOnSelect("Authentication.Type",
                        "'client_credentials' && " + ngShow.NgShow + " && $AutoField.this.Authentication.Enabled"
                    ),
                new MessageRequired
                {
                    Required = "Client ID is required"
                }),

            new SchemaInputAttrMsgs("Authentication.ClientSecret",
                Libraries.Models.Generic.AutoFields.Types.FieldType.password, "Client Secret",
                "Client Secret for OAuth2 authentication",
                new AttributeShowOnSelect("Authentication.Type",
                        "'client_credentials' && " + ngShow.NgShow + " && $AutoField.this.Authentication.Enabled"
                    ),
                new MessageRequired
                {
                    Required = "Client Secret is required"
                }),

            new SchemaInputAttrMsgs("Authentication.OpenIdEndpointConfiguration",
                Libraries.Models.Generic.AutoFields.Types.FieldType.text, "OpenID Endpoint Configuration",
                "Endpoint Configuration for OAuth2 authentication",
                new AttributeShowOnSelect("Authentication.Type",
                        "'client_credentials' && " + ngShow.NgShow + " && $AutoField.this.Authentication.Enabled"
                    ),
                new MessageRequired
                {
                    Required = "OpenID Endpoint Configuration is required"
                }),

            new SchemaInputAttrMsgs("Authentication.Scope", Libraries.Models.Generic.AutoFields.Types.FieldType.text,
                "Scope", "Scope for OAuth2 authentication. For more than one scope, separate each with a comma.",
                new AttributeShowOnSelect("Authentication.Type",
                        "'client_credentials' && " + ngShow.NgShow + " && $AutoField.this.Authentication.Enabled"
                    ),
                new MessageRequired
                {
                    Required = "Scope is required"
                })
        ]);

        // The fields above split by the Authentication.Type value: Username and Password for
        // 'basic', and ClientId, ClientSecret, OpenIdEndpointConfiguration and Scope for
        // 'client_credentials'. Each quoted value must equal a key of
        // StaticValues.AuthenticationTypes, and each field also needs the section visible and
        // Authentication.Enabled checked. ForceDisableSSL shows only while EnableSSL is unchecked.
        return ngHide;
    }

    #endregion

    #region RecurrenceTab

    /// <summary>
    ///     RecurrenceTab
    /// </summary>
    private static List<ISchema> GetRecurrenceTab()
    {
        // Recurrence maps to OverrideRecurrenceOptions; both fields below depend only on that
        // section expression, not on AllowRecurrence.
        var ngShow =
            GetOverrideCheckbox("Recurrence", "Recurrence", out var ngHide);

        ngShow.Add(new SchemaInputAttr("AllowRecurrence",
            Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox, "Enable Recurrence",
            "Configure the recurrence for redistributing alarms", ngHide));

        // Recurrence.TimeInterval has an empty label and description and uses a dotted name, like
        // the Authentication fields.
        ngShow.Add(new SchemaInputAttr("Recurrence.TimeInterval",
            Libraries.Models.Generic.AutoFields.Types.FieldType.text, "",
            "",
            ngHide));

        return ngShow;
    }

    #endregion

    #region OverrideCheckbox

    /// <summary>
    /// optName names the SettingsModel flag and optTitle only fills the label. For example, 'SMTP'
    /// produces the field OverrideSMTPOptions, labelled Override SMTP Settings options, and the
    /// expression (isDefaultAlarmPlugin || $AutoField.this.OverrideSMTPOptions).
    /// </summary>
    private static List<ISchema> GetOverrideCheckbox(string optName, string optTitle,
        out AttributeShowOnCheckbox ngShow)
    {
        // Sections show for the default alarm plugin, which has no override checkbox, or otherwise
        // once the override box is checked.
        ngShow = new AttributeShowOnCheckbox(string.Empty) // this is how you override/implement IAttribute. We only want to change the ngRequired and ngShow properties of this instance of the object.
        {
            // Different logic depending on if the owner is Alarm Create/Edit or Actual My Alarm.
            NgShow = "(isDefaultAlarmPlugin || $AutoField.this.Override" + optName + "Options)"
        };

        // The checkbox itself shows only when isDefaultAlarmPlugin is false, so the default plugin
        // edits every section directly.
        return new List<ISchema>
        {
            new SchemaInputAttr("Override" + optName + "Options",
                Libraries.Models.Generic.AutoFields.Types.FieldType.checkbox, "Override " + optTitle + " options",
                "When checked, allows configuration of this section. When unchecked, inherits the options for this section from the default Email plugin",
                new AttributeShowOnCheckbox(string.Empty)
                {
                    NgShow = "!isDefaultAlarmPlugin"
                })
        };
    }

    #endregion

    /// <summary>
    /// Serialized as the container's values, where the Authentication.Type select reads it through
    /// $AutoField.values.AuthenticationTypes.
    /// </summary>
    public class StaticValues : IValues
    {
        /// <summary>
        /// Keys are the stored Authentication.Type values that the show conditions compare against.
        /// The values are the texts shown in the select, since its expression picks (key) as value.
        /// </summary>
        public Dictionary<string, string> AuthenticationTypes = new()
        {
            {
                "basic", "Basic Authentication"
            },
            {
                "client_credentials", "OAuth 2.0 - Client Credentials"
            }
        };
    }
}
