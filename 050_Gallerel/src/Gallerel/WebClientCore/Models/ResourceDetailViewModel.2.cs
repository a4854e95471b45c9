/*
 * Holds a resource for its detail page and an optional monitor view.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models;

public class ResourceDetailViewModel
{
   public Libraries.Model.Config.Resource Resource { get; set; } = null!;
   public MonitorView? MonitorView { get; set; }
}
