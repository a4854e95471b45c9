using System;

namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines where the evidence behind a diagram assistance suggestion comes from.
    /// </summary>
    [Serializable]
    public enum C4DiagramAssistanceEvidenceSource
    {
        /// <summary>
        /// Repository is 0, so an unset value of this type reads as Repository.
        /// </summary>
        Repository = 0,
        Monitoring = 1,
        LogEvents = 2,
        BpmProcess = 3,
        External = 4,
        Model = 5,
        Semantic = 6,
    }
}
