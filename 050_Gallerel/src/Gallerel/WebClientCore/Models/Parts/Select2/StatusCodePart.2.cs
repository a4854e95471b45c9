using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>Status code selection.</summary>
    public class StatusCodePart : DefaultFilterPart
    {
        /// <summary>Renders the help page icon link with onclick event. <b>Should be placed outside of the div</b> prefixed with <i>@Model</i>. Example: <code>@IconHelper</code></summary>
        public string? IconHelper { get; set; }
        /// <summary>Parent for the opening modal. Example: AppendTo="AppendModalId".</summary>
        public string? AppendTo { get; set; }
        /// <summary>
        /// Same rule as the permit picker: a blank AppendTo produces no attribute.
        /// </summary>
        public HtmlString appendToParent()
        {
            if (!string.IsNullOrWhiteSpace(AppendTo)) { return new HtmlString("append-to-parent=\"" + AppendTo + "\""); }
            return HtmlString.Empty;
        }
    }
}
