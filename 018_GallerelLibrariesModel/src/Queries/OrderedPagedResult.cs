/*
 * Paging settings plus an ordering string, reusing the base class's paging constructors.
 */
namespace Gallerel.Libraries.Model.Queries
{
	public class OrderedPagedResult : PagedResult
	{
		public OrderedPagedResult()
        {
			
        }

		/// <summary>
		/// Passing true to the base sets NumberOfItems and Page to -1, which turns paging off.
		/// </summary>
		public OrderedPagedResult(bool ignorePages, string orderBy) : base(ignorePages)
        {
			this.OrderBy = orderBy;
        }

		public OrderedPagedResult(int numberOfItems, int page, string orderBy): base(numberOfItems, page) 
        {
			this.OrderBy = orderBy;
        }

		public string OrderBy { get; set; }
	}
}
