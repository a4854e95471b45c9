using System;

namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the risk level of a diagram assistance suggestion.
    /// </summary>
    [Serializable]
    public enum C4DiagramAssistanceRiskLevel
    {
        /// <summary>
        /// Values rise with severity, so numeric comparison follows the order from Info to
        /// Critical.
        /// </summary>
        Info = 0,
        Low = 1,
        Medium = 2,
        High = 3,
        Critical = 4,
        None = 5,
    }
}
