using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.MonitorSearch;

/// <summary>
/// A Search Filter.
/// </summary>
public class MonitorSearchFilter
{
	/// <summary>
	/// The order of the SearchFilter.
	/// </summary>
	public int Order { get; set; }

	/// <summary>
	/// The id of the SearchField or SearchFieldExpression.
	/// </summary>
	public int Id { get; set; }

	/// <summary>
	/// Is the filter a SearchField or SearchFieldExpression.
	/// </summary>
	public FilterType Type { get; set; }

	/// <summary>
	/// the Filter logical operator.
	/// </summary>
	public MonitorSearchLogicalOperator Operator { get; set; }

	/// <summary>
	/// the Mathematical operator.
	/// </summary>
	public int MathematicalOperatorId { get; set; }

	/// <summary>
	/// The value of the filter.
	/// </summary>
	public string Value { get; set; }
}
