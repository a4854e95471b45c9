namespace Gallerel.Libraries.Model.Queries
{
    public class PagedResult
    {
        /// <summary>
        /// Without ignorePages or explicit values both numbers stay zero, and UsePages is then true
        /// with an empty window.
        /// </summary>
        public PagedResult()
        {

        }

        public PagedResult(bool ignorePages)
        {
            if (ignorePages)
            {
                // Minus one for both values turns UsePages off, so all rows are returned.
                NumberOfItems = -1;
                Page = -1;
            }
        }

        public PagedResult(int numberOfItems, int page)
        {
            NumberOfItems = numberOfItems;
            Page = page;
        }

        public int NumberOfItems { get; set; }

        public int Page { get; set; }

        /// <summary>
        /// Used to determine if the a query is using page offset and rows for returning
        /// </summary>
        public bool UsePages => NumberOfItems > -1 && Page > -1;

        /// <summary>
        /// Used to determine where to start 
        /// 1 11 21
        /// </summary>
        /// <returns>SQL Paging rows x - y</returns>
        public int Start
        {
            get
            {
                // Page is one-based: with 10 items, page 3 gives Start 21 and End 30.
                var r = Page - 1;
                return (NumberOfItems * r) + 1;
            }
        }

        /// <summary>
        /// Used to determine where to end 
        /// 10 20 30
        /// </summary>
        /// <returns>SQL Paging rows x - y</returns>
        public int End => Start + NumberOfItems - 1;

        /// <summary>
        /// Just for convenience.
        /// </summary>
        public string SqlBetween => $"BETWEEN {Start.ToString()} AND {End.ToString()}";
    }
}
