using Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings
{
    /// <summary>
    /// Define type of Partial Interval
    /// </summary>
    public enum PartialIntervalType
    {
        /// <summary>
        /// The numbers are not in declaration order: MultipleDays is 4, and 3 is unused. Stored
        /// values depend on these numbers, so changing them changes how saved settings are read.
        /// </summary>
        Default = 0,
        MultipleDays = 4,
        SlidingWindow = 1,
        SlidingWindowMultipleDays = 2
    }

    /// <summary>
    /// Really only used for UI.
    /// </summary>
    public enum ScheduleType
    {
        /// <summary>
        /// Numeric values may be stored or sent to the UI, so existing numbers should stay fixed.
        /// </summary>
        SingleRange = 0,
        MultipleDays = 1,
    }
}

namespace Gallerel.MonitoringAgent.NonEvents.Models.Settings.Interfaces
{
    /// <summary>
    /// The base view class that includes properties from all instances
    /// </summary>
    public interface IBaseView
    {
        /// <summary>
        /// Kept as an int rather than an enum, so any integer value can be stored here.
        /// </summary>
        int AuthenticationType { get; set; }
        string Description { get; set; }
        Impersonation Impersonation { get; set; }
        string LogViewId { get; set; }
        string Name { get; set; }
        OAuthSettings OAuthSettings { get; set; }
        string URI { get; set; }
    }
}
