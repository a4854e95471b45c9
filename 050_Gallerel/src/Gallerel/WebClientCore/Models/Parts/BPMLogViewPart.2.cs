/*
 * Carries a log view configuration and whether it renders inline.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts;

public class BPMLogViewPart : BasePart
{
   public LogView LogView { get; set; } = null!;
   public bool Inline { get; set; } = false;
}
