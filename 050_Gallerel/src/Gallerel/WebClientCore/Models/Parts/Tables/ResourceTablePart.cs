/*
 * Extends the pagination count settings of a resource table with the scope names of its rows and
 * item count, and with switches for placement in a card, the With Selected menu, tags and
 * articles.
 */
namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    public class ResourceTablePart : TablePaginationCountPart
    {
        public string NumberOfItems { get; set; } = "numberOfItems";

        public string NgTableData { get; set; } = "tableData";

        public bool IsInCard { get; set; }

        public bool ShowWithSelected { get; set; }

        public bool ShowTags { get; set; }

        public bool ShowArticles { get; set; }

        public string ActionButton = string.Empty;

        public ResourceTablePart(string singular) : base(singular)
        {
        }

        public ResourceTablePart(string singular, string plural) : base(singular, plural)
        {
        }
    }
}
