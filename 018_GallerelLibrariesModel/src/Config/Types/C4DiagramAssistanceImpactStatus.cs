using System;

namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the handling state of a diagram assistance impact.
    /// </summary>
    [Serializable]
    public enum C4DiagramAssistanceImpactStatus
    {
        /// <summary>
        /// Pending is 0, so a newly defaulted impact reads as Pending.
        /// </summary>
        Pending = 0,
        Acknowledged = 1,
        Resolved = 2,
        Dismissed = 3
    }
}
