using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
	/// <summary>
	/// Configuration for SearchFields in message listings.
	/// </summary>
	[Serializable]
	public class SearchFieldConfiguration
	{
		/// <summary>
		/// Private variable to searchvalue
		/// </summary>
		private string _searchFieldValue;
		/// <summary>
		/// Constructor
		/// </summary>
		public SearchFieldConfiguration()
		{
		}

		public SearchFieldConfiguration(SearchField searchField, bool isRestriction)
		{
			this.SearchField = searchField;
			this.IsRestriction = isRestriction;
			this.IsDeleted = searchField.IsDeleted;
		}

		public SearchFieldConfiguration(SearchField searchField, RestrictionType restrictionType)
		{
			this.SearchField = searchField;
			if (restrictionType == RestrictionType.Restricted)
			{
				this.IsRestriction = true;
			}
			else
			{
				this.IsRestriction = false;
			}
			this.IsDeleted = searchField.IsDeleted;
		}
		/// <summary>
		/// Get or Set - SearchField.
		/// </summary>
		public SearchField SearchField { get; set; }
		/// <summary>
		/// Get or Set - Operator.
		/// A string containing SearchField compare operator like "Like", "=", "!=", "LessThan", "GreaterThan" and so on
		/// </summary>
		public string Operator { get; set; }
		/// <summary>
		/// Get or Set - OperatorId
		/// A numeric value containing Primary Key to a Database specific SearchField compare operator.
		/// This value is later used instead of a string containing the Database specific SearchField compare operator!
		/// </summary>
		public int OperatorId { get; set; }
		/// <summary>
		/// Get or Set - LeftParenthesis.
		/// </summary>
		public bool LeftParenthesis { get; set; }
		/// <summary>
		/// Get or Set - RightParenthesis.
		/// </summary>
		public bool RightParenthesis { get; set; }
		/// <summary>
		/// Get or Set - GroupOperator.
		/// </summary>
		public string GroupOperator { get; set; }
		/// <summary>
		/// Get or Set - GroupOperatorId.
		/// </summary>
		public int GroupOperatorId { get; set; }
		/// <summary>
		/// Get or Set - SearchValue.
		/// </summary>
		public string SearchValue
		{
			get
			{
				if (this.SearchField != null && this.SearchField.SearchFieldDataType != null)
				{
					if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Integer") == 0)
					{
						// Check for an empty value.
						if (string.IsNullOrWhiteSpace(_searchFieldValue))
						{
							return null;
						}

						// Validate that the data type is an integer
						var testInt = 0;
						if (Int32.TryParse(_searchFieldValue, out testInt))
							return _searchFieldValue;

						// Not an integer - throw exception back

						throw new ArithmeticException("Search Field value is expected to be a integer but the value '" + _searchFieldValue + "' is not a integer");
					}
					else if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Long Integer") == 0)
					{
						// Check for an empty value.
						if (string.IsNullOrWhiteSpace(_searchFieldValue))
						{
							return null;
						}

						// Validate that the data type is an integer
						var testLong = 0L;
						if (Int64.TryParse(_searchFieldValue, out testLong))
							return _searchFieldValue;

						// Not an integer - throw exception back

						throw new ArithmeticException("Search Field value is expected to be a long integer but the value '" + _searchFieldValue + "' is not a long integer");
					}
					else if (string.Compare(this.SearchField.SearchFieldDataType.Name, "Real number with 2 decimals") == 0)
					{
						// Check for an empty value.
						if (string.IsNullOrWhiteSpace(_searchFieldValue))
						{
							return null;
						}

						// Validate that the data type is a real number
						var testFloat = 0.0f;
						if (float.TryParse(_searchFieldValue, out testFloat))
							return _searchFieldValue;

						// Not a real number - throw exception back

						throw new ArithmeticException("Search Field value is expected to be a real number with 2 decimals but the value '" + _searchFieldValue + "' is not a real number with 2 decimals");
					}
					else
					{
						return _searchFieldValue ?? string.Empty;
					}
				}
				else
				{
					return _searchFieldValue ?? string.Empty;
				}
			}
			set
			{
				_searchFieldValue = value;
			}
		}

		/// <summary>
		/// Defines Search Field entitled as a search restriction vs normal search field. When Search Restriction fields are combined with other operator contusion parentheseses are added accordingly.
		/// </summary>
		public bool IsRestriction { get; set; }

		/// <summary>
		/// Mark as deleted
		/// </summary>
		public bool IsDeleted { get; set; }

		/// <summary>
		/// Returns name of Search Field
		/// </summary>
		public string Name
		{
			get
			{
				return SearchField.Name;
			}
		}

		/// <summary>
		/// Returns custom name of Search Field
		/// </summary>
		[Display(Name = "Artifact Renaming")]
		[StringLength(256)]
		public string ArtifactRenaming
		{
			get
			{
				return SearchField.ArtifactRenaming;
			}
		}
	}
}
