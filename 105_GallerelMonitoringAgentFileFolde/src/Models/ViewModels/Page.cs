/*
 * One pagination entry: its page number, display name and the CSS class marking the active page.
 */
namespace Gallerel.MonitoringAgent.FileFolder.Models.ViewModels
{
    public class Page
    {
        public string ActiveClass { get; set; }

        public string DisplayName { get; set; }

        public int PageNumber { get; set; }
    }
}
