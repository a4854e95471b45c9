namespace Gallerel.MonitoringAgent.BizTalk.Models
{
    /// <summary>
    /// Negative values are used so these indexes never collide with real application indexes, which
    /// are presumably zero or above.
    /// </summary>
    public static class ApplicationIndexs
    {
        /// <summary>
        /// We use -1 to point to the common configuration path.
        /// </summary>
        public static int Configuration
        {
            get => -1;
        }

        /// <summary>
        /// We use -2 to point to the common pipeline component folder.
        /// </summary>
        public static int PipelineComponentFolder
        {
            get => -2;
        }

        /// <summary>
        /// We use -3 to point to the installation folder files.
        /// </summary>
        public static int InstallionFolderFiles
        {
            get => -3;
        }
    }
}
