/*
 * Settings model for the event log plugin. It extends BaseModel with a version, event id and
 * source templates, a SendOn flag for each state, and use-default flags. The constructor supplies
 * the defaults, and Json.NET keeps them for any key missing from the input JSON.
 */
using Newtonsoft.Json;

namespace Gallerel.Plugin.Alarm.EventLog.Models
{
    public class OptionsModel : BaseModel
    {
        public OptionsModel()
        {
			// UpdateSettings migrates legacy keys only when the version is blank or "1".
			this.Version = "5.4";

            this.EventId = null;
            this.UseDefaultSplitByResource = true;
            this.UseDefaultSendOnForEventLog = true;
            // Every state is enabled by default, so all changed items are written unless the
            // settings turn a state off.
            this.SendOnOKForEventLog = true;
            this.SendOnWarningForEventLog = true;
            this.SendOnErrorForEventLog = true;
            this.SendOnUnavailableForEventLog = true;
            this.SendOnSourceErrorForEventLog = true;
            //Default settings
            this.SplitByResource = false;
        }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("usedefaultsplitbyresource")]
        public bool UseDefaultSplitByResource { get; set; }

        [JsonProperty("eventid")]
        public string EventId { get; set; }

		/// <summary>
		/// This property has no default in the constructor, so it stays null unless the JSON sets
		/// it.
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
	}
}
