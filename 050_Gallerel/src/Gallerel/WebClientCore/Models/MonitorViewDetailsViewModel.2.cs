/*
 * Bundles a monitor view with its history filters and notification fields as strings, its display
 * columns, an actions-button flag, and the breadcrumb page title and URL.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    public class MonitorViewDetailsViewModel
    {
        public MonitorView MonitorView { get; set; }
        public string HistoryFilters { get; set; }
        public string NotificationsFields { get; set; }
        public List<DisplayField> Columns { get; set; }
        public bool ShowActionsButton { get; set; }

        public string BredcrumbPageTitle { get; set; }
        public string BredcrumbPageUrl { get; set; }
    }
}
