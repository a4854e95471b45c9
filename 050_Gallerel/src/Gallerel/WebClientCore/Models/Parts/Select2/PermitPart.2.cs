using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    /// <summary>
    /// Select2 permit picker.
    /// </summary>
    public class PermitPart : DefaultFilterPart
    {
        /// <summary>Invokes the icon help-page &lt;a&gt; element with the use of @onclick event. <b>Should be placed outside of the div</b> prefixed with <i>@Model</i>. Example: <code>@IconHelper</code></summary>
        public string IconHelper { get; set; }
        /// <summary>Parent for the opening modal. Example: AppendTo="mappingcomponents".</summary>
        public string? AppendTo { get; set; }
        /// <summary>
        /// Emits nothing when AppendTo is blank, so the dropdown keeps its default parent.
        /// </summary>
        public HtmlString appendToParent()
        {
            if (!string.IsNullOrWhiteSpace(AppendTo)) { return new HtmlString("append-to-parent=\"" + AppendTo + "\""); }
            return HtmlString.Empty;
        }
        /// <summary>Boolean State for making the element disabled or locked. Example: Disabled="false"</summary>
        public string Disabled { get; set; }
        /// <summary>
        /// Emits nothing when Disabled is blank; otherwise Disabled is written verbatim as an
        /// Angular expression.
        /// </summary>
        public HtmlString NgDisabled()
        {
            if (!string.IsNullOrWhiteSpace(Disabled)) { return new HtmlString("ng-disabled=\"" + Disabled + "\""); }
            return HtmlString.Empty;
        }
    }
}
