namespace Gallerel.Agent.LogicApps.Models
{
    /// <summary>
    /// Resource Categories
    /// </summary>
    public static class ResourceCategories
    {
        /// <summary>
        /// The logicapp
        /// </summary>
        public const string LOGICAPP = "Logic App";

        /// <summary>
        /// The logicapp runs
        /// </summary>
        public const string LOGICAPPRUNS = "Logic App - Runs";

        /// <summary>
        /// The logicapp connectors
        /// </summary>
        public const string LOGICAPPCONNECTORS = "Logic App - Connectors";
    }
}
