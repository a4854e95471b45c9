/*
 * Holds the JSON shapes of the event log channel settings. BaseModel carries only the split flag
 * that is handed to the stylesheet, and OptionsModel adds the version, templates and per-state
 * send flags with their defaults. The JSON names are lowercase, unlike the legacy keys read by
 * UpdateTo54.
 */
using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.EventLog.Models
{
    /// <summary>
    /// Used alone as the Settings part of the stylesheet data, so templates see only the split
    /// mode.
    /// </summary>
    public class BaseModel
    {
        [JsonProperty("splitbyresource")]
        public bool SplitByResource { get; set; }
    }

    public class OptionsModel : BaseModel
    {
        /// <summary>
        /// These defaults apply to new settings and to any property missing from deserialized JSON.
        /// Every state is sent, per view, and the version is 5.4, so UpdateSettings does not
        /// upgrade them again.
        /// </summary>
        public OptionsModel()
        {
            this.Version = "5.4";

            //EventLog
            this.EventId = null;
            this.UseDefaultSplitByResource = true;
            this.UseDefaultSendOnForEventLog = true;
            this.SendOnOKForEventLog = true;
            this.SendOnWarningForEventLog = true;
            this.SendOnErrorForEventLog = true;
            this.SendOnUnavailableForEventLog = true;
            this.SendOnSourceErrorForEventLog = true;
            this.SplitByResource = false;
        }

        #region Generic Options
        /// <summary>
        /// Version of setting to handler settingsUpdate to latest version
        /// </summary>
        [JsonProperty("version")]
        public string? Version { get; set; }
        #endregion

        #region Event Log

        [JsonProperty("usedefaultsplitbyresource")]
        public bool UseDefaultSplitByResource { get; set; }

        /// <summary>
        /// A template string that may hold JsonPath placeholders; it must resolve to an integer
        /// from 0 to 65535, or GetEventId uses 0.
        /// </summary>
        [JsonProperty("eventid")]
        public string EventId { get; set; }

        /// <summary>
        /// A template that may use {Customer}, {Environment} and JsonPath placeholders; GetSource
        /// registers the resolved name if it is missing.
        /// </summary>
        [JsonProperty("source")]
        public string Source { get; set; }

        [JsonProperty("usedefaultsendonforeventlog")]
        public bool UseDefaultSendOnForEventLog { get; set; }

        [JsonProperty("sendonokforeventlog")]
        public bool SendOnOKForEventLog { get; set; }

        [JsonProperty("sendonwarningforeventlog")]
        public bool SendOnWarningForEventLog { get; set; }

        [JsonProperty("sendonerrorforeventlog")]
        public bool SendOnErrorForEventLog { get; set; }

        [JsonProperty("sendonunavailableforeventlog")]
        public bool SendOnUnavailableForEventLog { get; set; }

        [JsonProperty("sendonsourceerrorforeventlog")]
        public bool SendOnSourceErrorForEventLog { get; set; }
        #endregion
    }
}
