using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Custom Expression to Collect Search Field with a predefined value.
	/// </summary>
	[Serializable]
	public class SearchFieldExpression
	{
		/// <summary>
		/// Primary Key for a Search Field Expression
		/// </summary>
		public int? SearchFieldExpressionId { get; set; }
		/// <summary>
		/// Search Field for this Expression.
		/// </summary>
		public int SearchFieldId { get; set; }
		/// <summary>
		/// Expression that resolves to a value.
		/// </summary>
		[Required]
		public string Expression { get; set; }
		/// <summary>
		/// Expression Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Type of Search Field Expression.
		/// </summary>
		public SearchFieldExpressionType SearchFieldExpressionType { get; set; }
		/// <summary>
		/// Message Types Affected by Search Field Expression, if not specified, all Message Types will be used.
		/// </summary>
		public List<MessageType> MessageTypes { get; set; }
		/// <summary>
		/// Is Global - if true Message Typess selector is ignored!
		/// </summary>
		public bool IsGlobal { get; set; }
		/// <summary>
		/// Suppress Warnings.
		/// </summary>
		public bool SuppressWarnings { get; set; }
		/// <summary>
		/// Who created the search expression.
		/// </summary>
		public string CreatedBy { get; set; }
		/// <summary>
		/// When was the search expression created.
		/// </summary>
		public DateTime Created { get; set; }
		/// <summary>
		/// Who changed the search expression last.
		/// </summary>
		public string ChangedBy { get; set; }
		/// <summary>
		/// When was the search expression changed last.
		/// </summary>
		public DateTime Changed { get; set; }
	}
}
