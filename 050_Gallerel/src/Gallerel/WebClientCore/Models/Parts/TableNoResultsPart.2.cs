using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    /// <summary>
    /// Message shown when a table has no rows.
    /// </summary>
    public class TableNoResultsPart : BasePart
    {
        /// <summary>Internal HTML identifier. Conventional value: "none"</summary>
        public string Id { get; set; } = string.Empty;

        /// <summary>Angular expression holding the number of items. Example: NumberOfItems="numberOfItems"</summary>
        public string NumberOfItems { get; set; } = "numberOfItems";

        /// <summary>Returns an id attribute only if the Id property is specified.</summary>
        public HtmlString GetId
        {
            get
            {
                // With no Id, no attribute is emitted at all. This avoids a shared bare
                // "filter_noresult_" id on the page.
                if (string.IsNullOrWhiteSpace(Id)) { return new HtmlString(string.Empty); }
                return new HtmlString("id=\"filter_noresult_" + Id + "\"");
            }
        }
    }
}
