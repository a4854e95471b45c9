/*
 * Extends the filtered select with an icon helper and renders optional append-to-parent and
 * ng-disabled attributes as raw HTML, which stay empty when their value is blank or whitespace.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Select2
{
    public class PermitPart : DefaultFilterPart
    {
        public string IconHelper { get; set; }

        public string AppendTo { get; set; }

        public HtmlString appendToParent()
        {
            if (string.IsNullOrWhiteSpace(AppendTo)) return HtmlString.Empty;

            // AppendTo "#dlg" gives append-to-parent="#dlg".
            return new HtmlString("append-to-parent=\"" + AppendTo + "\"");
        }

        public string Disabled { get; set; }
        
        public HtmlString NgDisabled()
        {
            if (string.IsNullOrWhiteSpace(Disabled)) return HtmlString.Empty;

            return new HtmlString("ng-disabled=\"" + Disabled + "\"");
        }
    }
}
