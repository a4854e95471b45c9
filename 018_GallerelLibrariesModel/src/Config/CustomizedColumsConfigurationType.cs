/*
 * Byte-backed column configuration kinds with five distinct values: Default (0), Advanced (1),
 * DisplayFieldConfiguration (2), Table (3) and Dashboard (4).
 */
namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Types of configuration.
    /// </summary>
    public enum CustomizedColumsConfigurationType : byte
    {
        /// <summary>
        /// Default configuration, cannot be updated.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Advanced configuration. Can be updated.
        /// </summary>
        Advanced = 1,

        DisplayFieldConfiguration = 2,
        Table = 3,
        Dashboard = 4,
        /// <summary>
        /// Every name from here on aliases Default, Advanced or DisplayFieldConfiguration, so
        /// parsing one yields one of those three values and adds no new stored number.
        /// </summary>
        TurnedOn = Advanced,
        UseDisplayFieldConfiguration = DisplayFieldConfiguration,
        TurnedOff = Default,
        None = Default,
        Off = Default,
        UseSelection = Advanced,
        Customized = Advanced,
        ConfigurationSet = DisplayFieldConfiguration,
        Individual = Advanced,
        Custom = Advanced,
        Standard = Advanced,
        Specific = DisplayFieldConfiguration,
        UseDefaultMonitorViewConfiguration = Advanced,
        UseResourceIdentifierMonitorViewConfiguration = DisplayFieldConfiguration
    }
}
