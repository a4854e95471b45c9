using System;

namespace Gallerel.Libraries.Model.Config.Types
{
    /// <summary>
    /// Defines the scope in which a diagram assistance suggestion is suppressed.
    /// </summary>
    [Serializable]
    public enum C4DiagramAssistanceSuppressionType
    {
        /// <summary>
        /// User is 0, so a defaulted suppression is scoped to the user.
        /// </summary>
        User = 0,
        Global = 1,
        DiagramSet = 2,
        Dismiss = 3,
        DontAskAgain = 4,
        YouAreHere = 5,
    }
}
