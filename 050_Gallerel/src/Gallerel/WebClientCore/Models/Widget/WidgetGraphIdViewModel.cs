/*
 * Chart element id and JSManager name, inherited by graph widget models.
 */
namespace Gallerel.WebClientCore.Models.Widget;

public class WidgetGraphIdViewModel
{
    public string ChartId { get; set; }
    public string JSManager { get; set; }
}
