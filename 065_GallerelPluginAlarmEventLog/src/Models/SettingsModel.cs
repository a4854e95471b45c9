using System.Diagnostics;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Plugin.Alarm.EventLog.Models
{
    /// <summary>
    /// Model describing values for this plugin
    /// </summary>
    public class SettingsModel : OptionsModel
    {
        /// <summary>
        /// Defaults the settings model.
        /// </summary>
        /// <returns></returns>
        public static SettingsModel DefaultSettingsModel()
        {
            // Defaults for a fresh plugin: every state sends, split and send-on choices follow the
            // shared defaults, and no section overrides the default Event Log plugin.
            return new SettingsModel()
            {
                Version = "5.4",

                UseDefaultSendOnForEventLog = true,
                UseDefaultSplitByResource = true,

                WebClientURL = "http://localhost/Gallerel/Test/WebClient/",

                EventId = "4377",
                Source = "Gallerel: {Customer} | {Environment}",

                // When UseDefaultSendOn is false this value is read
                SplitByResource = false,

                SendOnOKForEventLog = true,
                SendOnWarningForEventLog = true,
                SendOnErrorForEventLog = true,
                SendOnUnavailableForEventLog = true,
                SendOnSourceErrorForEventLog = true,

                OverrideBasicOptions = false,
                OverrideMonitoringStateOptions = false,
                OverrideRecurrenceOptions = false,
                OverrideStylesheetOptions = false,

                AllowRecurrence = false
            };
        }

        /// <summary>
        /// Gets or sets the URL to this Gallerel instance.
        /// </summary>
        /// <value>
        /// The web client URL.
        /// </value>
        [JsonProperty("webclienturl")]
        public string WebClientURL { get; set; }

        // To use Common Alarm settings, or override for each plugin

        /// <summary>
        /// Gets or sets a value indicating whether Basic options are overridden.
        /// </summary>
        /// <value>
        ///   <c>true</c> if basic options are overridden; otherwise, <c>false</c>.
        /// </value>
        public bool OverrideBasicOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Monitoring States options are overridden.
        /// </summary>
        /// <value>
        ///   <c>true</c> if monitoring  states options are overridden; otherwise, <c>false</c>.
        /// </value>
        public bool OverrideMonitoringStateOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether amount of recurrence options are overridden.
        /// </summary>
        /// <value>
        ///   <c>true</c> if amount of recurrence options is overridden; otherwise, <c>false</c>.
        /// </value>
        public bool OverrideRecurrenceOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether stylesheet options are overridden.
        /// </summary>
        /// <value>
        ///   <c>true</c> if Stylesheet options are overridden; otherwise, <c>false</c>.
        /// </value>
        public bool OverrideStylesheetOptions { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this alarm plugin offers recurrence options.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [allow recurrence]; otherwise, <c>false</c>.
        /// </value>
        public bool AllowRecurrence { get; set; }

        /// <summary>
        /// Gets or sets the recurrence settings.
        /// </summary>
        /// <value>
        /// The recurrence.
        /// </value>
        public AlarmRecurrence Recurrence { get; set; }
    }
}
