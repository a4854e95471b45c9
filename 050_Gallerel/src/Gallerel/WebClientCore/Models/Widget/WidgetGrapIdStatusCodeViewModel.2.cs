/*
 * Extends the chart widget model with an optional status code, an integration id, a true/false
 * option and a bar chart flag.
 */
namespace Gallerel.WebClientCore.Models.Widget;

public class WidgetGrapIdStatusCodeViewModel : WidgetGraphIdViewModel
{
   public string? StatusCode { get; set; }

   public string? IntegrationId { get; set; }
   public string? OptionTrueFalse { get; set; }
   public bool BarChart { get; set; }
}
