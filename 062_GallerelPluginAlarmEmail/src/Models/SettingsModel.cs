/*
 * Holds the e-mail plugin settings, whose property names match the field names in the settings
 * schema, including the six Override flags set by its section checkboxes; DefaultSettingsModel
 * returns the starting values.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Plugin.Alarm.Email.Models;

public class SettingsModel
{
    public SettingsModel()
    {
    }

    /// <summary>
    /// Defaults have every override flag false, no authentication type chosen and port 25 without
    /// required SSL. Recurrence stays null and IgnoreCertificateRevocationErrors false.
    /// </summary>
    public static SettingsModel DefaultSettingsModel()
    {
        var settings = new SettingsModel
        {
            WebClientURL = "http://localhost/Gallerel/WebClient/",
            Version = "1",
            Subject =
                "Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}",

            From = "noreply@yourdomain.com",
            Server = "localhost",
            Port = 25,
            EnableSSL = false,
            ForceDisableSSL = false,

            TestMailTo = "noreply@yourdomain.com",
            Authentication = new BasicAuth
            {
                Enabled = false,
                Type = ""
            },

            OverrideSMTPOptions = false,
            OverrideRecurrenceOptions = false,
            OverrideMonitoringStateOptions = false,
            OverrideBasicOptions = false,
            OverrideStylesheetOptions = false,
            OverrideRecipientsOptions = false,
            AllowRecurrence = false
        };

        return settings;
    }

    /// <summary>
    /// Each flag binds to the schema checkbox of the same name, e.g. OverrideBasicOptions to the
    /// one from GetOverrideCheckbox("Basic", ...).
    /// </summary>
    public bool OverrideBasicOptions { get; set; }

    public bool OverrideStylesheetOptions { get; set; }

    public bool OverrideSMTPOptions { get; set; }

    public bool OverrideRecipientsOptions { get; set; }

    public bool OverrideMonitoringStateOptions { get; set; }

    public bool OverrideRecurrenceOptions { get; set; }

    // Basic

    /// <summary>
    ///     8.1.0 Used to support migration
    /// </summary>
    public string Version { get; set; }

    public string WebClientURL { get; set; }

    public string Subject { get; set; }

    // Recipients
    public string From { get; set; }

    // Smtp
    public string Server { get; set; }
    /// <summary>
    /// Bound to the Port field, whose schema passes the bounds 65535 and 1.
    /// </summary>
    public int Port { get; set; }
    public bool EnableSSL { get; set; }
    public bool ForceDisableSSL { get; set; }
    public bool IgnoreCertificateRevocationErrors { get; set; }

    public string TestMailTo { get; set; }

    /// <summary>
    /// The defaults assign a BasicAuth instance; the schema's Authentication fields, such as Type
    /// with 'basic' or 'client_credentials', map onto it.
    /// </summary>
    public Authentication Authentication { get; set; }
    public bool AllowRecurrence { get; set; }
    public AlarmRecurrence Recurrence { get; set; }
}
