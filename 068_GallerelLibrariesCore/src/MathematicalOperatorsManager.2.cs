/*
 * Gives each display field the comparison operators it may use in searches, along with its search
 * data type. ApplyKnownSearchFieldDataTypes picks one of four private helpers from the field's
 * DisplayFieldType. Each helper asks the field for its known data type and keeps only the
 * operators whose SearchFieldDataTypeId equals that type. Some field names narrow the list
 * further. Each helper then records the type id on the field. The operator list comes from GetAll
 * unless the caller passes one, so a caller handling many fields can load it once and reuse it.
 */
using Gallerel.Libraries.Core.Interfaces;

namespace Gallerel.Libraries.Core
{
	public class MathematicalOperatorsManager : BaseManager
	{
		private readonly SearchFieldLinkManager _searchFieldLinkManager;

		/// <summary>
		/// Operators allowed for the direction and state fields, compared with each operator's
		/// DisplayName through Common.Generic.Strings.Compare.
		/// </summary>
		readonly List<string> operatorsForDirectionAndState = ["=", "<>", "In", "Not In"];

		/// <summary>
		/// Operators removed for date-time fields: the LogDateTime event detail, the Created
		/// comment, and Mapify fields whose type is LogDateTime.
		/// </summary>
		readonly List<string> notOperatorsForLogDateTime = ["Not Empty", "Empty"];

		public MathematicalOperatorsManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			_searchFieldLinkManager = new SearchFieldLinkManager(connectionString, domainUser);
		}

		public List<Model.Config.MathematicalOperator> GetAll()
		{
			string theKey = "MathematicalOperatorsManager_GetAll";

			// Keeps the whole operator table in the base manager's cache under a fixed key,
			// reading it from the database again once the five-minute expiry passes.
			return _cache.GetOrAdd(theKey, () =>
			{
				var mathematicalOperatorDal = new DAL.Config.MathematicalOperators(_connectionString);
				return mathematicalOperatorDal.SelectAll();
			}, DateTimeOffset.Now.AddMinutes(5));
		}

		/// <summary>
		/// Applies mathematical operators and data type to display field.
		/// The field is either an EventDetail or a SearchField.
		/// </summary>
		public void ApplyKnownSearchFieldDataTypes(Model.Config.DisplayField displayField, IList<Model.Config.MathematicalOperator>? mathematicalOperators = null)
		{
			// Load mathematical operators once if not provided
			if (mathematicalOperators == null)
			{
				mathematicalOperators = GetAll();
			}

			// At most one branch runs; a field whose type matches no branch, or whose matching
			// member is null, is left unchanged and raises no error.
			if (displayField.DisplayFieldType == Model.Config.DisplayFieldType.EventDetail && displayField.EventDetail != null)
			{
				ApplyEventDetail(displayField.EventDetail, mathematicalOperators);
			}
			else if (displayField.DisplayFieldType == Model.Config.DisplayFieldType.SearchField && displayField.SearchField != null)
			{
				ApplySearchField(displayField.SearchField, mathematicalOperators);
			}
			else if (displayField.DisplayFieldType == Model.Config.DisplayFieldType.EventComment && displayField.EventComment != null)
			{
				ApplyEventComment(displayField.EventComment, mathematicalOperators);
			}
			else if (displayField.DisplayFieldType == Model.Config.DisplayFieldType.MapifyField && displayField.MapifyField != null)
			{
				ApplyMapifyField(displayField.MapifyField, mathematicalOperators);
			}
		}

		/// <summary>
		/// Applies mathematical operators and data type to an EventDetail.
		/// </summary>
		private void ApplyEventDetail(Model.Config.EventDetail eventDetail, IList<Model.Config.MathematicalOperator> mathematicalOperators)
		{
			// The data type is read once and reused for both the filter and the stored
			// SearchFieldDataType.
			var dataType = eventDetail.GetKnownSearchFieldDataType();

			// Only allow special conditions for the constant fields
			if (eventDetail.Name == "EndPointDirection" || eventDetail.Name == "EventDirection" || eventDetail.Name == "ProcessingState")
			{
				// An operator passes if its type matches and it is either one of the four listed
				// names or marked IsPostGroup. For example, "In" passes by name, while ">" passes
				// only when IsPostGroup is true.
				eventDetail.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && (operatorsForDirectionAndState.Any(o => Common.Generic.Strings.Compare(o, mo.DisplayName, true)) || mo.IsPostGroup)).ToList();
			}
			else if (eventDetail.Name == "LogDateTime")
			{
				eventDetail.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && !notOperatorsForLogDateTime.Any(o => Common.Generic.Strings.Compare(o, mo.DisplayName, true))).ToList();
			}
			else
			{
				eventDetail.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType).ToList();
			}

			// Only the id is filled in on the new SearchFieldDataType; no other property is set
			// here.
			eventDetail.SearchFieldDataType = new Model.Config.SearchFieldDataType()
			{
				SearchFieldDataTypeId = (int)dataType
			};
		}

		/// <summary>
		/// Applies mathematical operators and data type to a SearchField.
		/// </summary>
		private void ApplySearchField(Model.Config.SearchField searchField, IList<Model.Config.MathematicalOperator> mathematicalOperators)
		{
			// SearchFieldId must have a value: the link lookup at the end of this method reads
			// SearchFieldId!.Value, which throws InvalidOperationException when it is null.
			var dataType = searchField.GetKnownSearchFieldDataType();
			searchField.MathematicalOperators = mathematicalOperators
				.Where(mo => mo.SearchFieldDataTypeId == (int)dataType).ToList();
			searchField.SearchFieldDataType = new Model.Config.SearchFieldDataType()
			{
				SearchFieldDataTypeId = (int)dataType
			};

			// Populate active links
			searchField.SearchFieldLinks = _searchFieldLinkManager.GetAllActiveBySearchFieldId(searchField.SearchFieldId!.Value);
		}

		/// <summary>
		/// Applies mathematical operators and data type to a EventComment.
		/// </summary>
		private void ApplyEventComment(Model.Config.EventComment eventComment, IList<Model.Config.MathematicalOperator> mathematicalOperators)
		{
			var dataType = eventComment.GetKnownSearchFieldDataType();
			// Created gets the same date-time exclusion that LogDateTime event details get.
			if (eventComment.Name == "Created")
			{
				eventComment.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && !notOperatorsForLogDateTime.Any(o => Common.Generic.Strings.Compare(o, mo.DisplayName, true))).ToList();
			}
			else
			{
				eventComment.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType).ToList();
			}
			eventComment.SearchFieldDataType = new Model.Config.SearchFieldDataType()
			{
				SearchFieldDataTypeId = (int)dataType
			};
		}

		/// <summary>
		/// Applies mathematical operators and data type to a MapifyField.
		/// </summary>
		private void ApplyMapifyField(Model.Config.MapifyField mapifyField, IList<Model.Config.MathematicalOperator> mathematicalOperators)
		{
			var dataType = mapifyField.GetKnownSearchFieldDataType();

			mapifyField.SearchFieldDataType = new Model.Config.SearchFieldDataType()
			{
				SearchFieldDataTypeId = (int)dataType
			};

			// ExactMatch is tested before the data type, so it takes this list even when its type
			// is LogDateTime. Its names are compared with plain ==, which is case-sensitive,
			// unlike the Strings.Compare filters elsewhere in this class.
			if(mapifyField.Name == "ExactMatch")
			{
				mapifyField.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && (mo.DisplayName == "=" || mo.DisplayName == "<>" || mo.DisplayName == "In" || mo.DisplayName == "Not In")).ToList();
			}
			else if(dataType == Model.Config.KnownSearchFieldDataTypes.LogDateTime)
			{
				mapifyField.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType && !notOperatorsForLogDateTime.Any(o => Common.Generic.Strings.Compare(o, mo.DisplayName, true))).ToList();
			}
			else
			{
				mapifyField.MathematicalOperators = mathematicalOperators
					.Where(mo => mo.SearchFieldDataTypeId == (int)dataType).ToList();
			}		
		}
	}
}
