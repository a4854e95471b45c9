/*
 * Feeds the no-results row of a table: the scope expression that holds the item count and an
 * optional element id.
 */
using Microsoft.AspNetCore.Html;
using Gallerel.WebClientCore.Models.Parts.Base;

namespace Gallerel.WebClientCore.Models.Parts
{
    public class TableNoResultsPart : BasePart
    {
        public string NumberOfItems { get; set; } = "numberOfItems";
 
        public string Id { get; set; } = string.Empty;

        /// <summary>
        /// A blank Id yields empty markup; Id "users" yields id="filter_noresult_users".
        /// </summary>
        public HtmlString GetId => string.IsNullOrWhiteSpace(Id) ? new HtmlString(string.Empty) : new HtmlString($"id=\"filter_noresult_{Id}\"");

    }
}
