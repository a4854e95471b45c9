using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Auto-healing state filter with the fixed name "autoHealingState".
    /// </summary>
    public class AutoHealingStatePart : SelectDirectorPart
    {
        /// <summary>
        /// The name passed to the base constructor fixes the key used by this filter.
        /// </summary>
        public AutoHealingStatePart() : base("autoHealingState")
        {
        }

        /// <summary>Invokes the icon help-page &lt;a&gt; element with the use of @onclick event. Example: IconHelper="@(Html.IconHelp("HelpPageOnChangesIcon", "changes"))"</summary> 
        public string IconHelper { get; set; }
    }
}
