namespace Gallerel.MonitoringAgent.LogFileEvents.Models.ViewModels
{
    /// <summary>
    /// One entry in the pager. ActiveClass is either empty or "active", and the current page is the
    /// one marked "active".
    /// </summary>
    public class Page
    {
        /// <summary>
        /// Page number
        /// </summary>
        /// <example>1</example>
        public int PageNumber { get; set; }

        /// <summary>
        /// Page number as link to be shown in UI.
        /// </summary>
        /// <example>1</example>
        public string DisplayName { get; set; }

        /// <summary>
        /// The CSS class used to mark the current page.
        /// </summary>
        /// <example>(Empty String) or active</example>
        public string ActiveClass { get; set; }
    }
}
