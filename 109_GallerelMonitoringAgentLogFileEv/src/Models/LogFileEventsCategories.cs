namespace Gallerel.MonitoringAgent.LogFileEvents.Models
{
    /// <summary>
    /// These ids are assigned as CategoryId in CategoriesHelper.CreateCategories. Changing a value
    /// changes the id of the category created for it.
    /// </summary>
    public class LogFileEventsCategories
    {
        /// <summary>
        /// Log file events category - Check events in files that should or should not occur within a spacific time span.
        /// </summary>
        /// <remarks>
        /// Do not localize.
        /// </remarks>
        public static int LogFileEvents { get { return 1; } }

        /// <summary>
        /// Log file events category - Check the contents of files.
        /// </summary>
        /// <remarks>
        /// Do not localize.
        /// </remarks>
        public static int LogFileContent { get { return 2; } }
    }
}
