/*
 * One sort key for a log search: field id, filter type and SearchSort.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Log.Search;

public class SearchOrderBy
{
	public int Id { get; set; }
	public FilterType Type { get; set; }

	public SearchSort Sort { get; set; }
}
