namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>This class is used to generate the ng-if logic on both sides of the tables on pagination. Used in <i>all tables</i> with <i>pagination</i>.</summary>
    public class PagingPart
    {
        /// <summary>
        /// The entity name is required because pagination messages are built from it.
        /// </summary>
        public PagingPart(string entityName)
        {
            // Consumers must provide the singular name of the object being paginated (e.g. "menu", "message", "log").
            EntityName = entityName;
        }
        /// <summary>Singular name of the object being paginated. e.g. "Location", "Menu", "Message".</summary>
        public string EntityName { get; set; }

        /// <summary>NgModel expression representing the current page number. Default: "currentPage".</summary>
        public string NgCurrentPage { get; set; } = "currentPage";

        /// <summary>NgModel expression representing the number of items per page. Default: "pageSize".</summary>
        public string NgPageSize { get; set; } = "pageSize";

        /// <summary>Total count used for pagination controls. Default: "filteredTypes.length".</summary>
        public string NgTotalCount { get; set; } = "filteredTypes.length";

        /// <summary>Callback to go to the previous page. Default: "prevPage()".</summary>
        public string NgPrevClick { get; set; } = "prevPage()";

        /// <summary>Callback to go to the next page. Default: "nextPage()".</summary>
        public string NgNextClick { get; set; } = "nextPage()";
    }
}
