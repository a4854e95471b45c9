using System;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Class that contains information about SearchFieldDatatype.
	/// </summary>
	[Serializable]
	public class SearchFieldDataType
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public SearchFieldDataType()
		{
		}
		/// <summary>
		/// Get or Set - Primary key to Serach Field Data Types
		/// </summary>
		public int? SearchFieldDataTypeId { get; set; }
		/// <summary>
		/// Get or Set - Search Field Data Type Name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Get or Set - Search Field Data Type Description
		/// </summary>
		public string Description { get; set; }
		/// <summary>
		/// Get or Set - Search Field Data Type Display Order
		/// </summary>
		public int DisplayOrder { get; set; }
		/// <summary>
		/// Who created the Search Field Data Type
		/// </summary>
		public string CreatedBy { get; set; }
		/// <summary>
		/// When is the Search Field Data Type created
		/// </summary>
		public DateTime Created { get; set; }
		/// <summary>
		/// Who changed the Search Field Data Type last
		/// </summary>
		public string ChangedBy { get; set; }
		/// <summary>
		/// When is the Search Field Data Type changed
		/// </summary>
		public DateTime Changed { get; set; }
	}
}
