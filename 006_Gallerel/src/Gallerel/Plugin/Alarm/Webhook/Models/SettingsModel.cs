/*
 * Holds the webhook alarm plugin settings, which Newtonsoft.Json serializes by property name, with
 * a custom converter for ProxyMode. DefaultSettingsModel gives the starting values: every SendOn
 * flag is on, every Override flag is off, authentication and recurrence are off, there is no
 * proxy, and the header list is empty.
 */
using Newtonsoft.Json;
using Formatting = Newtonsoft.Json.Formatting;
using Gallerel.Libraries.Model.Config;
using Gallerel.Plugin.Alarm.Webhook.Helpers;
using Gallerel.Libraries.Model.Config.SystemParameters;
using Newtonsoft.Json.Serialization;

namespace Gallerel.Plugin.Alarm.Webhook.Models
{
    public class SettingsModel
    {
        /// <summary>
        /// Builds a new instance on each call, so callers can change the result without touching
        /// other copies. Recurrence is not assigned here and stays null.
        /// </summary>
        public static SettingsModel DefaultSettingsModel()
        {
            return new SettingsModel
            {
                WebClientURL = "http://localhost/Gallerel/WebClient/",
                Version = "2.2",
                URL = "https://gallerel.com/logapi/api",
                Compress = false,
                TestURL = "https://gallerel.com/test/logapi/api",

                SendOnOK = true,
                SendOnWarning = true,
                SendOnError = true,
                SendOnUnavailable = true, 
                SendOnSourceError = true,

                HTTPHeaders = [],
                
                Authentication = new BasicAuth
                {
                    Enabled = false,
                    Type = string.Empty
                },
                OverrideBasicOptions = false,
                OverrideMonitoringStateOptions = false,
                OverrideRecurrenceOptions = false,
                OverrideAuthenticationOptions = false,
                OverrideProxyOptions = false,
                ProxyMode = Models.ProxyMode.None,
                ProxyUrl = string.Empty,
                AllowRecurrence = false,

            };
        }

        /// <summary>
        /// All five Override flags start as false in DefaultSettingsModel.
        /// </summary>
        public bool OverrideBasicOptions { get; set; }

        public bool OverrideAuthenticationOptions { get; set; }

        public bool OverrideMonitoringStateOptions { get; set; }
        public bool OverrideRecurrenceOptions { get; set; }
        public bool OverrideProxyOptions { get; set; }

        #region Basic Options

        public string Version { get; set; }

        public string WebClientURL { get; set; }

        public string URL { get; set; }

        public bool Compress { get; set; }

        public string TestURL { get; set; }

        public bool SendOnOK { get; set; }

        public bool SendOnWarning { get; set; }

        public bool SendOnError { get; set; }

        public bool SendOnUnavailable { get; set; } 

        public bool SendOnSourceError { get; set; }

        /// <summary>
        /// The header schema's template refers to this property by the name HTTPHeaders, so the two
        /// names must stay in step.
        /// </summary>
        public List<HTTPHeader> HTTPHeaders { get; set; }

        /// <summary>
        /// The declared type is Authentication, but DefaultSettingsModel stores a disabled
        /// BasicAuth instance here.
        /// </summary>
        public Authentication Authentication { get; set; }

        /// <summary>
        /// Newtonsoft reads and writes this value through ProxyModeJsonConverter, not through its
        /// default handling.
        /// </summary>
        [JsonConverter(typeof(ProxyModeJsonConverter))]
        public ProxyMode ProxyMode { get; set; }
        /// <summary>
        /// The initializer keeps this value non-null even when an object is made with new
        /// SettingsModel() rather than DefaultSettingsModel.
        /// </summary>
        public string ProxyUrl { get; set; } = string.Empty;

        public bool AllowRecurrence { get; set; }

        /// <summary>
        /// This stays null unless it is assigned or deserialized, because DefaultSettingsModel
        /// never sets it.
        /// </summary>
        public AlarmRecurrence Recurrence { get; set; }

        #endregion Basic Options
    }
}
