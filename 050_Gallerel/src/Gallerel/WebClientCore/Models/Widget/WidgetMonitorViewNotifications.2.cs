/*
 * Holds the optional monitor view id for a notifications widget.
 */
namespace Gallerel.WebClientCore.Models.Widget;

public class WidgetMonitorViewNotifications
{
   public int? MonitorViewId { get; set; }

}
