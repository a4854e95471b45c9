using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;

/// <summary>
/// Test Expression object.
/// </summary>
public class ExpressionTest
{
	/// <summary>
	/// The SearchFieldExpressionTypeId.
	/// </summary>
	public int SearchFieldExpressionTypeId { get; set; }

	/// <summary>
	/// Expression.
	/// </summary>
	public string Expression { get; set; }

	/// <summary>
	/// The Body.
	/// </summary>
	public byte[] Body { get; set; }

	/// <summary>
	/// Context of BizTalk.Distributed.Notification.Context.
	/// </summary>
	public Dictionary<string, string> Context { get; set; }

	/// <summary>
	/// Field values.
	/// </summary>
	public Dictionary<string, object> FieldValues { get; set; }
}
