/*
 * One pagination link: page number, label and the CSS class that marks the active page.
 */
namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class Page
    {
        public int PageNumber { get; set; }
        public string DisplayName { get; set; }
        public string ActiveClass { get; set; }
    }
}
