/*
 * Names the scope pager object and its go-to-page and set-size functions for the simple pager,
 * with its CSS class and test id.
 */
namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    public class SimplePagerPart
    {
        public string CssClass { get; set; } = "";

        public string NgPager { get; set; } = "pager";

        public string NgGoTo { get; set; } = "goToPage";

        public string NgSetSize { get; set; } = "setPageSize";

        public string TestId { get; set; } = "pager";
    }
}
