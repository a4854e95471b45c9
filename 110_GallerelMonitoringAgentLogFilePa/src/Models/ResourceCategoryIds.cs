namespace Gallerel.MonitoringAgent.LogFileParser.Models
{
    /// <summary>
    /// Resource Category Ids for Logfile Category in Gallerel
    /// </summary>
    public class ResourceCategoryIds
    {
        // Custom ids
        public static int LogFileEvents { get { return 1; } }
        /// <summary>
        /// Ids are fixed values returned by getters, so every read yields the same number.
        /// </summary>
        public static int ContentFile { get { return 2; } }
        public static int LogFileContent { get { return 3; } }
    }
}
