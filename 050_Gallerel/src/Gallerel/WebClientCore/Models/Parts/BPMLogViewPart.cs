/*
 * A BasePart carrying a log view and a flag choosing whether it is shown inline or in a modal.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class BPMLogViewPart : BasePart
{
    /// <summary>
    /// Log view
    /// </summary>
    public LogView LogView { get; set; }

    /// <summary>
    /// Display Log-view inline in containing page or as a separation Modal?
    /// </summary>
    public bool Inline { get; set; }
}
