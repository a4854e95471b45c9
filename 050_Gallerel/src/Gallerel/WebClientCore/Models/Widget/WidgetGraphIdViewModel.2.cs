/*
 * Holds a chart element id and the name of its JavaScript manager.
 */
namespace Gallerel.WebClientCore.Models.Widget;

public class WidgetGraphIdViewModel
{
   public string ChartId { get; set; } = null!;

   public string JSManager { get; set; } = null!;
}
