using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Direction filter with the fixed name "direction".
    /// </summary>
    public class DirectionPart : SelectDirectorPart
    {
        /// <summary>
        /// The name passed to the base constructor fixes the key used by this filter.
        /// </summary>
        public DirectionPart() : base("direction")
        {
        }

        /// <summary>Invokes the icon help-page &lt;a&gt; element with the use of @onclick event. Example: IconHelper="@(Html.IconHelp("HelpPageDirectionIcon", "direction"))"</summary> 
        public string IconHelper { get; set; }
    }
}
