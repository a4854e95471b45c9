using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Types of Display fields viewtype.
    /// </summary>
    [Flags]
    public enum DisplayFieldViewType
    {
        /// <summary>
        /// None
        /// </summary>
        None = 0,

        /// <summary>
        /// Log View
        /// </summary>
        LogView = 1,

        /// <summary>
        /// Monitor View
        /// </summary>
        MonitorView = 2,

        /// <summary>
        /// Flag value 4.
        /// </summary>
        AvailableFields = 4,

        /// <summary>
        /// All Views
        /// </summary>
        All = LogView + MonitorView + AvailableFields,
        AdministrationView = 8,
        LogSearchView = LogView,
        LogCallView = 16,
        Flow = 32,
        FlowMonitoring = 64,
        HealthMonitoring = 128
    }
}
