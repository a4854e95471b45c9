/*
 * Maps previous/next paging controls onto scope expressions; the defaults expect currentPage,
 * pageSize, prevPage() and nextPage(), and take the total from filteredTypes.length.
 */
namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    public class PagingPart(string entityName)
    {
        public string EntityName { get; set; } = entityName;

        public string NgCurrentPage { get; set; } = "currentPage";
        public string NgPageSize { get; set; } = "pageSize";
        
        public string NgTotalCount { get; set; } = "filteredTypes.length";

        public string NgPrevClick { get; set; } = "prevPage()";
        public string NgNextClick { get; set; } = "nextPage()";
    }
}
