/*
 * One grouping key for a log search: field id, filter type and data type.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Log.Search;

public class SearchGroupBy
{
	public int Id { get; set; }
	public FilterType Type { get; set; }
	public KnownSearchFieldDataTypes DataType { get; set; }
}
