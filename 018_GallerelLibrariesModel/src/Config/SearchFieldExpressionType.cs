using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Predefined Type of a Search Field Expressions.
	/// </summary>
	[Serializable]
	public class SearchFieldExpressionType
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SearchFieldExpressionType()
		{
			this.IsActive = true;
			this.Assembly = new SearchFieldExpressionTypeAssembly();
		}

		/// <summary>
		/// Primary Key for Search Field Expression
		/// </summary>
		public int? SearchFieldExpressionTypeId { get; set; }

		/// <summary>
		/// Name of Search Field Expression in Gallerel Service Management(NSM)
		/// </summary>
		[Required]
		public string Name { get; set; }

		/// <summary>
		/// Search Field Expression Description.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// URL to Website that is selectable in Gallerel Service Management(NSM)
		/// </summary>
		public string WebSite { get; set; }
		/// <summary>
		/// Settings
		/// </summary>
		public string SettingsSchema { get; set; }
		/// <summary>
		/// Assembly GUID
		/// </summary>
		[Required]
		public SearchFieldExpressionTypeAssembly Assembly { get; set; }
		/// <summary>
		/// Is Active
		/// </summary>
		public bool IsActive { get; set; }

		/// <summary>
		/// Mark as deleted
		/// </summary>
		public bool IsDeleted { get; set; }

		/// <summary>
		/// Who created the Search Field Expression Type
		/// </summary>
		public string CreatedBy { get; set; }
		/// <summary>
		/// When is the Search Field Expression Type created
		/// </summary>
		public DateTime Created { get; set; }
		/// <summary>
		/// Who changed the Search Field Expression Type last
		/// </summary>
		public string ChangedBy { get; set; }
		/// <summary>
		/// When is the Search Field Expression Type changed
		/// </summary>
		public DateTime Changed { get; set; }
	}
}
