using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// Resolve all context and body Expressions.
/// </summary>
public class ResolveExpressions
{
	/// <summary>
	/// The SearchFieldExpressionTypeId.
	/// </summary>
	public int SearchFieldExpressionTypeId { get; set; }

	/// <summary>
	/// The current SearchFieldExpressionBody or SearchfieldExpressionContext
	/// </summary>
	public string CurrentExpression { get; set; }

	/// <summary>
	/// The body
	/// </summary>
	public byte[] Body { get; set; }

	/// <summary>
	/// Where the user selected part of Body to be the input for the CurrentExpression.
	/// </summary>
	public ResolveExpressionsInputSelection BodyInputSelection { get; set; }

	/// <summary>
	/// Context of BizTalk.Distributed.Notification.Context.
	/// </summary>
	public Dictionary<string, string> Context { get; set; }

	/// <summary>
	/// Where the end user has selected a Key 
	/// </summary>
	public string ContextKeySelected { get; set; }

	/// <summary>
	/// Where the user selected part of Context ValueText to be the input for the CurrentExpression.
	/// </summary>
	public ResolveExpressionsInputSelection ContextValueInputSelection { get; set; }
}
