/*
 * Extends the filtered select with an icon helper and an append-to-parent attribute, rendered as
 * raw HTML and left empty when AppendTo is blank or whitespace.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class StatusCodePart : DefaultFilterPart
    {
        public string IconHelper { get; set; }

        public string AppendTo { get; set; }

        public HtmlString appendToParent()
        {
            if (string.IsNullOrWhiteSpace(AppendTo)) return HtmlString.Empty;

            return new HtmlString("append-to-parent=\"" + AppendTo + "\"");
        }
    }
}
