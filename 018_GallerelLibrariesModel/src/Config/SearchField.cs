/*
 * Describes one configurable search field as a StandardItem: it holds the field id, its links,
 * expressions, operators and a data type record, and turns that data type's Name text into a
 * KnownSearchFieldDataTypes value. The id and config item type overrides let generic config
 * handling treat it like any other item, and a new instance starts active.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Search Field definition
	/// </summary>
	[Serializable]
	public class SearchField : StandardItem
	{
		/// <summary>
		/// Get or Set - SearchFieldId
		/// </summary>
		public int? SearchFieldId { get; set; }

		/// <summary>
		/// Get or set - SearchFieldLinks
		/// </summary>
		[Display(Name = "Search Field Links")]
		public List<SearchFieldLink> SearchFieldLinks { get; set; }


		/// <summary>
		/// Return Artifact Renaming
		/// </summary>
		[Display(Name = "Artifact Renaming")]
		[StringLength(256)]
		public string ArtifactRenaming { get; set; }

		/// <summary>
		/// Get or Set - SearchFieldExpressions
		/// </summary>
		public IList<SearchFieldExpression> SearchFieldExpressions { get; set; }

		/// <summary>
		/// Get or Set - SearchFieldDataTypes
		/// </summary>
		public SearchFieldDataType SearchFieldDataType { get; set; }

		/// <summary>
		/// Get or Set - MathematicalOperators
		/// </summary>
		public IList<MathematicalOperator> MathematicalOperators { get; set; }
		/// <summary>
		/// Get Known Search Field Data Type
		/// </summary>
		public KnownSearchFieldDataTypes GetKnownSearchFieldDataType()
		{
			// Text is the fallback, so a null SearchFieldDataType or a Name matching none of the
			// listed strings yields Text; for example, Name "Decimal" returns Text.
			var result = KnownSearchFieldDataTypes.Text;

			if (this.SearchFieldDataType != null)
			{
				// string.Compare without options is case-sensitive, so a Name of "integer" matches
				// nothing and ends up as Text.
				if (string.Compare(this.SearchFieldDataType.Name, "Text") == 0)
				{
					result = KnownSearchFieldDataTypes.Text;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Integer") == 0)
				{
					result = KnownSearchFieldDataTypes.Integer;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Long Integer") == 0)
				{
					result = KnownSearchFieldDataTypes.LongInteger;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "GUID") == 0)
				{
					result = KnownSearchFieldDataTypes.GUID;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Double") == 0)
				{
					result = KnownSearchFieldDataTypes.Double;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
				{
					result = KnownSearchFieldDataTypes.RealNumberWith2Decimals;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Date time with offset") == 0)
				{
					result = KnownSearchFieldDataTypes.DateTimeWithOffset;
				}
				else if (string.Compare(this.SearchFieldDataType.Name, "Bitwise Integer") == 0)
				{
					result = KnownSearchFieldDataTypes.BitwiseInteger;
				}

			}

			return result;
		}


		/// <summary>
		/// The item id is SearchFieldId itself, so it can be null because the property is nullable.
		/// </summary>
		public override int? GetItemId()
		{
			return this.SearchFieldId;
		}

		public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.SearchField;
		}


		/// <summary>
		/// IsActive is set here so a field built with the parameterless constructor, as a
		/// deserializer would use, starts active.
		/// </summary>
		public SearchField()
		{
			IsActive = true;
		}




	}
}
