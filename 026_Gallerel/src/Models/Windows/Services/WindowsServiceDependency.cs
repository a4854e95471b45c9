using System.Collections.Generic;

namespace Gallerel.Libraries.Models.Generic.Windows.Services
{
    /// <summary>
    /// One node of a service dependency tree; WindowsServiceDependencies holds the next level.
    /// </summary>
    public class WindowsServiceDependency
    {
        public string ServiceName { get; set; }
        public string DisplayName { get; set; }
        public WindowsServiceStatus? Status { get; set; }
        public List<WindowsServiceDependency> WindowsServiceDependencies { get; set; }
    }
}
