namespace Gallerel.MonitoringAgent.LogicApps.Models
{
    /// <summary>
    /// Gallerel-anpassade typer för resurser som ska in i Integration Manager
    /// </summary>
    public static class ResourceCategories
    {
        /// <summary>
        /// These strings are category names shown to users, so changing them changes how resources
        /// are categorized.
        /// </summary>
        public const string LOGICAPP = "Logic App";
        public const string LOGICAPPRUNS = "Logic App - Runs";
        public const string LOGICAPPCONNECTORS = "Logic App - Connectors";
    }
}
