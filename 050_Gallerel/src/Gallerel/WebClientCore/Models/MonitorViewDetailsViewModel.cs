/*
 * A monitor view with history filter and notification field strings, optional display columns, an
 * actions button flag that is off by default, and a breadcrumb title and URL.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class MonitorViewDetailsViewModel
{
    public MonitorView MonitorView { get; set; }
    public string HistoryFilters { get; set; }
    public string NotificationsFields { get; set; }
    public List<DisplayField>? Columns { get; set; }
    public bool ShowActionsButton { get; set; } = false;
    public string? BredcrumbPageTitle { get; set; }
    public string? BredcrumbPageUrl { get; set; }
}
