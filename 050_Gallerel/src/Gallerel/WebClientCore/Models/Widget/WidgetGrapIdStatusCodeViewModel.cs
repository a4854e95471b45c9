/*
 * Adds a status code, an integration id, a true/false option string and a bar chart flag, off by
 * default, to the chart id and JSManager of its base.
 */
namespace Gallerel.WebClientCore.Models.Widget;

public class WidgetGrapIdStatusCodeViewModel : WidgetGraphIdViewModel
{
    /// <summary>
    /// Gets or sets the status code.
    /// </summary>
    /// <value>
    /// The status code.
    /// </value>
    public string? StatusCode { get; set; }

    public string? IntegrationId { get; set; }
    public string? OptionTrueFalse { get; set; }
    public bool BarChart { get; set; } = false;
}
