using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.SystemParameters;

namespace Gallerel.Plugin.Alarm.EmailOptions.Models
{
    /// <summary>
    ///  Model definition of "the Options JSON Record"!
    /// </summary>
    public class SettingsModel
    {
        #region Constructors/Destructors

        public SettingsModel()
        {
            MailTo = new List<MailTo>();
        }
        public static SettingsModel DefaultSettingsModel()
        {
            // Placeholder values (SERVER, ENVIRONMENT, yourdomain.com) are meant to be replaced
            // per installation; localhost on port 25 with SSL off is the starting mail server.
            var defaultModel = new SettingsModel
            {
                WebClientURL = "http://SERVER/Gallerel/ENVIRONMENT/WebClient/",
                Version = "3",
                Subject = "Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}",
                RecurrenceSubject = "Recurrent Status Report from Gallerel - [{Customer} | {Environment}] - With {Status}",
                From = "noreply@yourdomain.com",
                MailTo = new List<MailTo>() { new MailTo { Address = "support@yourdomain.com" } },
                Server = "localhost",
                Port = 25,
                EnableSSL = false,
                ForceDisableSSL = false,

                SendOnOK = true,
                SendOnWarning = true,
                SendOnError = true,
                SendOnUnavailable = true,
                SendOnSourceError = true,

                Authentication = new BasicAuth
                {
                    Enabled = false,
                    Type = ""
                },

                OverrideBasicOptions = false,
                OverrideMonitoringStateOptions = false,
                OverrideRecipientsOptions = false,
                OverrideRecurrenceOptions = false,
                OverrideSMTPOptions = false,
                OverrideStylesheetOptions = false,

                AllowRecurrence = false
            };


            return defaultModel;
        }

        #endregion


        #region Override properties that tells what plugin options defines the rule

        /// <summary>
        /// Host Settings bool, starts with Override in name Save in /Database/OptionsJSON/{hostname}
        /// </summary>
        public bool OverrideBasicOptions { get; set; }

        /// <summary>
        /// Host Settings bool, starts with Override in name Save in /Database/OptionsJSON/{hostname}
        /// </summary>
        public bool OverrideSMTPOptions { get; set; }

        /// <summary>
        /// Host Settings bool, starts with Override in name Save in /Database/OptionsJSON/{hostname}
        /// </summary>
        public bool OverrideRecipientsOptions { get; set; }

        /// <summary>
        /// Host Settings bool, starts with Override in name Save in /Database/OptionsJSON/{hostname}
        /// </summary>
        public bool OverrideMonitoringStateOptions { get; set; }

        /// <summary>
        /// Host Settings bool, starts with Override in name Save in /Database/OptionsJSON/{hostname}
        /// </summary>
        public bool OverrideRecurrenceOptions { get; set; }

        /// <summary>
        /// Host Settings bool, starts with Override in name Save in /Database/OptionsJSON/{hostname}
        /// </summary>
        public bool OverrideStylesheetOptions { get; set; }
        #endregion

        /// <summary>
        /// Settings defaults use Version "3" while per-rule options use "1"; the two models are
        /// versioned separately.
        /// </summary>
        public string Version { get; set; }
        public string WebClientURL { get; set; }

        /// <summary>
        /// Can overrideBasicOptions
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Can be overrideBasicOptions
        /// </summary>
        public string From { get; set; }
        /// <summary>
        /// Can be overridden by OverrideRecipientsOptions; the constructor ensures this is never
        /// null on a new instance.
        /// </summary>
        public List<MailTo> MailTo { get; set; }
        
        /// <summary>
        /// Can be overrideSMTPOptions
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Can be overrideSMTPOptions
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Can be overrideSMTPOptions
        /// </summary>
        public bool EnableSSL { get; set; }

        /// <summary>
        /// Can be overrideSMTPOptions
        /// </summary>
        public bool ForceDisableSSL { get; set; }

        /// <summary>
        /// Can be overrideSMTPOptions
        /// </summary>
        public bool IgnoreCertificateRevocationErrors { get; set; }

        /// <summary>
        /// Can be overrideStylesheetOptions: This templates always sends HTML, this property is deprecated and will be removed in upcoming releases
        /// </summary>
        public bool IsBodyText { get; set; }

        /// <summary>
        /// Can be overrideSMTPOptions
        /// </summary>
        public Authentication Authentication { get; set; }

        /// <summary>
        /// Can be overrideMonitoringStateOptions
        /// </summary>
        public AlarmTriggerTypes AlarmTriggerType { get; set; }

        /// <summary>
        /// Can be overrideMonitoringStateOptions
        /// </summary>
        public bool SendOnOK { get; set; }

        /// <summary>
        /// Can be overrideMonitoringStateOptions
        /// </summary>
        public bool SendOnWarning { get; set; }

        /// <summary>
        /// Can be overrideMonitoringStateOptions
        /// </summary>
        public bool SendOnError { get; set; }

        /// <summary>
        /// Can be overrideMonitoringStateOptions
        /// </summary>
        public bool SendOnUnavailable { get; set; }

        /// <summary>
        /// Can be overrideMonitoringStateOptions
        /// </summary>
        public bool SendOnSourceError { get; set; }
        /// <summary>
        /// Used instead of Subject for repeated mails when AllowRecurrence is true; shares the same
        /// placeholder tokens.
        /// </summary>
        public string RecurrenceSubject { get; set; }
   
        /// <summary>
        /// Can be overrideRecurrenceOptions
        /// </summary>
        public bool AllowRecurrence { get; set; }

        /// <summary>
        /// Can be overrideRecurrenceOptions
        /// </summary>
        public AlarmRecurrence Recurrence { get; set; }

    }
}
