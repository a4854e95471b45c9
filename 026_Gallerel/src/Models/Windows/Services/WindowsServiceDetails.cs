/*
 * A data holder for one Windows service's name, description, executable path, account and startup
 * settings.
 */
namespace Gallerel.Libraries.Models.Generic.Windows.Services
{
    /// <summary>
    /// A Windows service as WMI's Win32_Service reports it.
    /// </summary>
    public class WindowsServiceDetails
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string PathToExecutable { get; set; }
        public string AccountName { get; set; }
        /// <summary>
        /// Status and StartupType are nullable, so null stands for a value that was not set.
        /// </summary>
        public WindowsServiceStatus? Status { get; set; }
        public WindowsServiceStartupType? StartupType { get; set; }
        public bool DelayedAutoStart { get; set; }
    }
}
