using Gallerel.Plugin.Alarm.EventLog.Models;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin;

#nullable disable

namespace Gallerel.Plugin.Alarm.EventLog.Models
{
    /// <summary>
    /// Contract between backend plugin processor and liquid html
    /// </summary>
    public class ToLiquid
    {
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>
        /// The settings.
        /// </value>
        public BaseModel Settings { get; set; }

        /// <summary>
        /// The alarm being rendered, handed to the liquid template alongside the plugin settings.
        /// </summary>
        public Libraries.Plugins.Core.Alarms.AlarmObject AlarmObject { get; set; }
    }
}
