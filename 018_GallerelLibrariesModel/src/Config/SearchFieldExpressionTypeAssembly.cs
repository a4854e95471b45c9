using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Basic model for the Search Field Expressions Assembly
	/// </summary>
	[Serializable]
	public class SearchFieldExpressionTypeAssembly
	{
		/// <summary>
		/// GUID for the class that implements ISearchFieldExpression.
		/// </summary>
		[Required]
		public Guid PluginGUID { get; set; }

		/// <summary>
		/// What version of ISearchFieldExpression interface
		/// </summary>
		public string Version { get; set; }
	}
}
