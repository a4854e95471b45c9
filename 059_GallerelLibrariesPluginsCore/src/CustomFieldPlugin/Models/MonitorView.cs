using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.CustomFieldPlugin.Models
{
    /// <summary>
    /// The monitor view handed to custom field plugins, with its status and integrations.
    /// </summary>
    public class MonitorView
    {
        public int MessageViewId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string WebSite { get; set; }
        public MonitorStatusCode StatusCode { get; set; }
        public List<Integration> Integrations { get; set; }
    }
}
