/*
 * Pairs a resource with a monitor view; neither is set by default.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class ResourceDetailViewModel
{
    public Resource Resource { get; set; }
    public MonitorView MonitorView { get; set; }
}
