namespace Gallerel.WebClientCore.Models.Parts.Filters
{
    /// <summary>
    /// Permit filter with an optional help icon.
    /// </summary>
    public class PermitPart : Base.SelectDirectorPart
    {
        /// <summary>Invokes the icon help-page &lt;a&gt; element with the use of @onclick event. Example: IconHelper="@(Html.IconHelp("HelpPageOnChangesIcon", "changes"))"</summary> 
        public string? IconHelper { get; set; }
    }
}
