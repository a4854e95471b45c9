namespace Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// Where the user selected part of Body to be the input for the CurrentExpression.
/// </summary>
public class ResolveExpressionsInputSelection
{
	/// <summary>
	/// Starting line number.
	/// </summary>
	public int StartLine { get; set; }

	/// <summary>
	/// Staring char on StartLine.
	/// </summary>
	public int StartChar { get; set; }

	/// <summary>
	/// End line number.
	/// </summary>
	public int? EndLine { get; set; }

	/// <summary>
	/// End char on EndLine.
	/// </summary>
	public int? EndChar { get; set; }
}
