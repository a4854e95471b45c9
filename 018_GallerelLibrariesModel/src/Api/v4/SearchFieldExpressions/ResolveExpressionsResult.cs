using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// The Result of the expression input to Evaluate all expressions.
/// </summary>
public class ResolveExpressionsResult
{
	/// <summary>
	/// Resolved expression the resulting values that applies to SearchFieldExpressions.
	/// </summary>
	public string Expression { get; set; }

	/// <summary>
	/// All Expressions resulting values that applies to SearchFieldExpression.
	/// </summary>
	public HashSet<string> Values { get; set; }

	/// <summary>
	/// Returns the NumberOfValues in the Values, if maximum is reached, there may be more in the result.
	/// </summary>
	public long NumberOfValues { get; set; }
}
