/*
 * Abstract base for the statistics parts. Subclasses only set the inherited NgModel and share
 * these chart settings.
 */
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public abstract class LogPointStatisticsPart : BasePart
{
    public bool ShowInformation { get; set; } = true;

    /// <summary>
    /// The ids are fixed by default. Two charts on one page need distinct values.
    /// </summary>
    public string DateRangePickerId { get; set; } = "searchDateRangePicker";

    public string ChartId { get; set; } = "MetricsChart";

    /// <summary>
    /// Flag to show the option to open Links in a View Modal instead of new Page.
    /// </summary>
    public bool OpenLinksInViewModal { get; set; } = false;
}
