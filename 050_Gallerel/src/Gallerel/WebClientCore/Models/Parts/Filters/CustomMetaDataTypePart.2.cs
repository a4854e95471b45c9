using Gallerel.WebClientCore.Models.Parts.Filters.Base;

namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Custom meta data type filter with an optional help icon.
    /// </summary>
    public class CustomMetaDataTypePart : SelectDirectorPart
    {
        /// <summary>Invokes the icon help-page &lt;a&gt; element with the use of @onclick event. Example: IconHelper="@(Html.IconHelp("HelpPageOnChangesIcon", "changes"))"</summary>
        public string? IconHelper { get; set; }
    }
}
