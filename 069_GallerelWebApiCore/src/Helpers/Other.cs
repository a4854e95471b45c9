using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Api.v4.FlowSearch;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;

namespace Gallerel.WebAPICore.Helpers
{
	public static class Other
	{
		/// <summary>
		/// Gets parsed Ids from comma separated string.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static List<int> GetIntListFromString(string str)
		{
			List<int> parsedIntList = null;

			// Null, empty or whitespace input returns null, not an empty list. Entries that fail
			// to parse are skipped. Example: "3,x, 5" gives [3, 5], since int.TryParse accepts the
			// leading space.
			if (!string.IsNullOrWhiteSpace(str))
			{
				parsedIntList = new List<int>();

				foreach (var idStr in str.Split(','))
				{
					if (int.TryParse(idStr, out var idInt))
					{
						parsedIntList.Add(idInt);
					}
				}

				// Callers get null both for a missing list and for a list where nothing could be
				// parsed, so they must check for null.
				if (parsedIntList.Count() == 0)
				{
					// All Id's in list are incorrect or this is not a comma separated list.
					parsedIntList = null;
				}
			}

			return parsedIntList;
		}

		public static string GetRoleIdList(Gallerel.Libraries.Model.Config.User currentUser)
		{
			// Role ids are sorted as strings, so 10 comes before 9, giving "10,9". The same set of
			// roles always produces the same text.
			return string.Join(",", currentUser.Roles.Select(r => r.RoleId.ToString()).OrderBy(r => r).ToList());
		}

		/// <summary>
		/// Map ArticleTags to <seealso cref="MessageView"/>.
		/// </summary>
		/// <param name="mViews"></param>
		/// <param name="articleTagManager"></param>
		/// <returns></returns>
		public static void IncludeTagsInMessageViews(IEnumerable<MessageView> mViews, ArticleTagManager articleTagManager)
		{
			// Get Tags found in Config DB for all Message Views in the list.
			var tagsDictionary = articleTagManager.GetByMessageViewIds(mViews.Where(v => v.MessageViewId != null).Select(v => v.MessageViewId.Value)
				.ToList());

			// Map Tags to MessageViews.
			foreach (var mView in mViews)
			{
				if (mView.MessageViewId == null)
				{
					continue;
				}

				// Views with no tags keep whatever Tags value they already had.
				if (tagsDictionary.ContainsKey(mView.MessageViewId.Value))
				{
					mView.Tags = tagsDictionary[mView.MessageViewId.Value].Select(t => new Tag { TagId = t.ArticleTagId, Name = t.Name }).ToList();
				}
			}
		}


		/// <summary>
		/// Gets a list of all <see cref="DisplayField"/> for this logview.
		/// The <seealso cref="DisplayField"/> define the Search criteria for the Log Item and the Columns that will be displayed in the result view.
		/// </summary>
		/// <param name="displayFieldManager"></param>
		/// <param name="filterGroupManager"></param>
		/// <param name="displayFieldConfigurationManager"></param>
		/// <param name="logView"></param>
		/// <param name="includeGroupBy"></param>
		/// <param name="includeColumnConfiguration"></param>
		/// <param name="includeRestrictions">If true, <see cref="DisplayField"/> for Restricted Filters will also be included.</param>
		/// <param name="forGroupBy">If true, the Event Detail 'EventId' is removed from the combination.</param>
		/// <returns></returns>
		internal static List<DisplayField> GetDisplayFieldsByLogView(DisplayFieldManager displayFieldManager, FilterGroupManager filterGroupManager,
			DisplayFieldConfigurationManager displayFieldConfigurationManager,
			LogView logView, bool includeGroupBy = true, bool includeColumnConfiguration = true, bool includeRestrictions = true, bool forGroupBy = false)
		{
			var combinedSearchFields = new List<DisplayField>();

			if (logView.IsSystemProperty)
			{
				// System Messages don't use filter groups.
				var allSearchFields = displayFieldManager.GetAll(-1, -1, null, new List<DisplayFieldType> { DisplayFieldType.SearchField });
				var allEventDetails = displayFieldManager.GetAll(-1, -1, null, new List<DisplayFieldType> { DisplayFieldType.EventDetail });
				var allEventComments = displayFieldManager.GetAll(-1, -1, null, new List<DisplayFieldType> { DisplayFieldType.EventComments });

				// EventId is removed only in group-by mode, so users cannot group or count on it.
				// It stays available as a normal search field and column.
				if (forGroupBy)
				{
					// System Monitoring - User should not be able to group by or count on EventId. 
					allEventDetails = allEventDetails
						.Where(f => !(string.Equals(f.EventDetail.Name, "EventId"))).ToList();
				}

				// System Message
				combinedSearchFields.AddRange(allEventDetails);
				combinedSearchFields.AddRange(allEventComments);
				combinedSearchFields.AddRange(allSearchFields);

				return combinedSearchFields.OrderBy(r => OrderByName(r)).ToList();
			}
			else
			{
				// Get all Filter Groups attached to this logview
				var filterGroups = filterGroupManager.GetByLogViewId((int)logView.LogViewId);

				// Get all fields from database..
				var allDisplayFields = displayFieldManager.GetAll(-1, -1, null, new List<DisplayFieldType> { DisplayFieldType.EventDetail, DisplayFieldType.SearchField, DisplayFieldType.EventComments });

				// If no restrictions is included, remove only restrictions.
				if (!includeRestrictions)
				{
					// Filters in groups with any restriction type are dropped. Their fields then
					// come in only through the other sources below, such as the available,
					// group-by or customized fields.
					filterGroups = filterGroups
						.Where(fg => fg.RestrictionType == RestrictionType.None)
						.ToList();
				}

				// Gets all DisplayFields that are used as a Filter
				ForEachFilter(filterGroups, filter =>
				{
					// Filters
					DisplayField displayField = null;

					// The checks run in order of precedence: SearchFieldId, then EventDetailId,
					// then EventCommentId. A filter that sets several ids is matched only by the
					// first one found. A filter with none of them is ignored.
					if (filter.SearchFieldId != null)
					{
						displayField = allDisplayFields
							.FirstOrDefault(d =>
								d.DisplayFieldType == DisplayFieldType.SearchField
								&& d.SearchField.SearchFieldId == filter.SearchFieldId
							);
					}
					else if (filter.EventDetailId != null)
					{
						displayField = allDisplayFields
							.FirstOrDefault(d =>
								d.DisplayFieldType == DisplayFieldType.EventDetail
								&& d.EventDetail.EventDetailId == filter.EventDetailId
							);
					}
					else if (filter.EventCommentId != null)
					{
						displayField = allDisplayFields
							.FirstOrDefault(d =>
								d.DisplayFieldType == DisplayFieldType.EventComments
								&& d.EventComment.EventCommentId == filter.EventCommentId
							);
					}

					if (displayField != null)
					{
						combinedSearchFields.Add(displayField);
					}
				});

				// Retrieves extra SearchFields that do not exist i any existing Filter for this LogView.
				combinedSearchFields.AddRange(displayFieldManager.GetLogViewAvailableDisplayFields((int)logView.LogViewId));

				if (includeGroupBy)
				{
					// Include GroupBy
					combinedSearchFields.AddRange(
						displayFieldManager.GetLogViewGroupBy((int)logView.LogViewId)
						.Where(g => g.DisplayFieldType == DisplayFieldType.SearchField
							|| g.DisplayFieldType == DisplayFieldType.EventDetail
							|| g.DisplayFieldType == DisplayFieldType.EventComments
						).ToList()
					);
				}

				var customizedColumns = new List<DisplayField>();
				if (includeColumnConfiguration)
				{
					if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Individual)
					{
						// Individual
						customizedColumns = displayFieldManager.GetByMessageViewId((int)logView.LogViewId);
						combinedSearchFields.AddRange(customizedColumns);
					}
					else if (logView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Custom)
					{
						// Custom
						var columns = displayFieldConfigurationManager.GetByMessageViewId((int)logView.LogViewId);
						// This assumes a configuration exists for the log view. A null result, or
						// a null DisplayFieldConfigurationId, makes this line throw.
						customizedColumns = displayFieldManager.GetByDisplayFieldConfigurationId((int)columns.DisplayFieldConfigurationId);
						combinedSearchFields.AddRange(customizedColumns);
					}
				}

				if (forGroupBy)
				{
					// This is the same EventId rule as for system views. Here it applies to every
					// source, including group-by and customized columns.
					combinedSearchFields = combinedSearchFields
						.Where(f => !(f.DisplayFieldType == DisplayFieldType.EventDetail
						&& string.Equals(f.EventDetail.Name, "EventId")))
						.ToList();
				}

				// Remove duplicates by Id, preferring fields that have a label.
				combinedSearchFields = combinedSearchFields.GroupBy(i => (int?)i.DisplayFieldId)
					.Select(duplicates => duplicates.OrderBy(i => i.Changed).Where(i => !string.IsNullOrEmpty(i.ArtifactRenaming)).DefaultIfEmpty(duplicates.First()).First()).OrderBy(r => OrderByName(r)).ToList();

				// Apply Label renaming
				ApplyArtifactRenamingTo(combinedSearchFields, customizedColumns);

				return combinedSearchFields;
			}
		}

		/// <summary>
		/// Iterate over all filters in the recursive group list.
		/// </summary>
		/// <param name="filterGroups"></param>
		/// <param name="callback"></param>
		private static void ForEachFilter(List<FilterGroup> filterGroups, Action<Filter> callback)
		{
			if (filterGroups == null)
			{
				return;
			}

			// The list is copied so that child groups can be appended while it is walked by index.
			// This gives a breadth-first walk without recursion and leaves the caller's list
			// unchanged. A group that contains itself would never end the loop.
			var groupsToCheck = filterGroups.ToList();
			for (int i = 0; i < groupsToCheck.Count; i++)
			{
				var group = groupsToCheck[i];

				// Filters
				if (group.Filters != null)
				{
					foreach (var filter in group.Filters)
					{
						callback(filter);
					}
				}

				// Child Filter Groups
				if (group.FilterGroups != null && group.FilterGroups.Count > 0)
				{
					groupsToCheck.AddRange(group.FilterGroups);
				}
			}
		}

		private static string OrderByName(DisplayField r)
		{
			if (!string.IsNullOrEmpty(r.ArtifactRenaming))
			{
				return r.ArtifactRenaming;
			}

			if (r.DisplayFieldType == DisplayFieldType.EventDetail)
			{
				return r.EventDetail.DisplayName;
			}
			else if (r.DisplayFieldType == DisplayFieldType.EventComments)
			{
				return r.EventComment.DisplayName;
			}
			else if (r.DisplayFieldType == DisplayFieldType.SearchField)
			{
				return r.SearchField.Name;						// NOTE: This differs from above - too long history why, just accept the different..
			}
			else if (r.DisplayFieldType == DisplayFieldType.Repository)
			{
				return r.Repository.Name;
			}

			// Repository fields are handled above, but any other type, such as ResourceDetail,
			// throws here. That includes the type filtered out earlier, so only the four listed
			// types may reach the sorting.
			throw new NotImplementedException("OrderByName for unknown display field type");
		}

		/// <summary>
		/// Apply user defined label for DisplayField
		/// </summary>
		/// <param name="displayFields"></param>
		/// <param name="CustomizedColumns"></param>
		private static void ApplyArtifactRenamingTo(List<DisplayField> displayFields, List<DisplayField> CustomizedColumns)
		{
			// ToDictionary throws on duplicate keys. So the customized columns must not contain
			// the same DisplayFieldId twice, or every caller of GetDisplayFieldsByLogView fails.
			var customDict = CustomizedColumns.Where(i => i.DisplayFieldId != null)
				.ToDictionary(i => (int)i.DisplayFieldId, i => i);

			foreach (var displayField in displayFields)
			{
				if (!string.IsNullOrEmpty(displayField.ArtifactRenaming))
				{
					// If ArtifactRenaming has been set by above logic, leave as is!
					continue;
				}

				if (displayField.DisplayFieldId != null)
				{
					if (customDict.ContainsKey((int)displayField.DisplayFieldId))
					{
						displayField.ArtifactRenaming = customDict[(int)displayField.DisplayFieldId].ArtifactRenaming;
					}
				}
			}
		}



		/// <summary>
		/// Create new tags if any has been added to a LogItem - tags must be saved first and then added to correct Log Item..
		/// </summary>
		/// <param name="tags"></param>
		/// <param name="correlationId"></param>
		/// <param name="articleTagManager"></param>
		internal static void SaveAndUpdateTags(List<ArticleTag> tags, Guid correlationId, ArticleTagManager articleTagManager)
		{
			// Create Tags that does not exist from before in ConfigDB.
			if (tags == null || tags.Count == 0)
			{
				return;
			}

			foreach (var tag in tags)
			{
				// Only tags without an id are looked up by name. The first tag found with that
				// name is reused, otherwise a new one is saved. Tags that already have an id are
				// left unchanged.
				if (tag.ArticleTagId == null)
				{
					// Save to Config if tags does not already exist.

					var existingTag = articleTagManager.GetByName(tag.Name);

					if (existingTag == null)
					{
						// Insert new Tag
						tag.ArticleTagId = articleTagManager.Save(tag, correlationId).ArticleTagId;
					}
					else
					{
						// We know that ArticleTagId has not already been set when in this part of the logic..
						tag.ArticleTagId = existingTag.ArticleTagId;
					}
				}
			}
		}

		internal static void PermissionsClearIdOnDuplicate(List<Gallerel.Libraries.Model.Config.Permission> permissions)
		{
			if (permissions != null)
			{
				foreach (var permission in permissions)
				{
					// Ids are cleared at every nesting level, so the copied tree is saved as new
					// rows. A null child list ends the recursion.
					permission.PermissionId = null;
					Gallerel.WebAPICore.Helpers.Other.PermissionsClearIdOnDuplicate(permission.Permissions);
				}
			}
		}

		internal static List<int> VerifyInputIdList(string ids, string name, List<Error> inputErrors)
		{
			var idList = new List<int>();
			if (!string.IsNullOrWhiteSpace(ids))
			{
				// The first id that cannot be parsed stops the loop and adds one error. Ids parsed
				// before it stay in the returned list. Example: "1,a,3" returns [1] plus an error.
				try
				{
					var idArray = ids.Split(',');

					foreach (var item in idArray)
					{
						idList.Add(int.Parse(item));
					}
				}
				catch
				{
					inputErrors.Add(
						new Error()
						{
							Title = name,
							Message = $"The {name} should be a comma separated list, containing only the available {name}"
						}
					);
				}
			}

			return idList;
		}

		internal static List<SearchField> GetSearchFieldsByLogView(DisplayFieldManager displayFieldManager, FilterGroupManager filterGroupManager, DisplayFieldConfigurationManager displayFieldConfigurationManager, LogView logView)
		{
			return FilterToSearchFields(GetDisplayFieldsByLogView(displayFieldManager, filterGroupManager, displayFieldConfigurationManager, logView, includeGroupBy: true, includeColumnConfiguration: true, includeRestrictions: false));
		}

		/// <summary>
		/// Filter and convert to <see cref="SearchField"/> from <see cref="DisplayField"/>, also note <see cref="EventComment"/> and <see cref="EventDetail"/> will be removed..
		/// </summary>
		/// <param name="displayFields"></param>
		/// <returns></returns>
		private static List<SearchField> FilterToSearchFields(List<DisplayField> displayFields)
		{
			return displayFields
				.Where(df => df.SearchField != null)
				.Select(df => df.SearchField).ToList();
		}

		public static List<DisplayField> DefaultDisplayFields(DisplayFieldViewType viewType, DisplayFieldManager _displayFieldManager)
		{
			var viewTypes = new List<DisplayFieldType>();
			List<DisplayField> searchFields;

			// Either Flow flag selects the Flow defaults. HealthMonitoring is accepted only as the
			// exact value, not combined with other flags.
			if (viewType.HasFlag(DisplayFieldViewType.Flow) || viewType.HasFlag(DisplayFieldViewType.FlowMonitoring))
			{
				viewTypes.Add(DisplayFieldType.EventDetail);
				viewTypes.Add(DisplayFieldType.Repository);

				// Message Flow
				searchFields = new List<DisplayField> {
					// EventDetail LogDateTime
					new DisplayField{Order = 0, DisplayFieldType = DisplayFieldType.EventDetail, EventDetail = new EventDetail {Name = "LogDateTime", DisplayName = "Log Date Time"}},
					// EventDetail ProcessingState
					new DisplayField{Order = 1, DisplayFieldType = DisplayFieldType.EventDetail, EventDetail = new EventDetail {Name = "ProcessingState", DisplayName = "State"}},

					// Respository MessageType
					new DisplayField{Order = 2, DisplayFieldType = DisplayFieldType.Repository, Repository = new Repository {Name = "MessageType", DisplayName = "Message Type"}},
					// Repository EndPoint
					new DisplayField{Order = 3, DisplayFieldType = DisplayFieldType.Repository, Repository = new Repository {Name = "EndPoint", DisplayName = "End Point"}},

					// EventDetail Direction
					new DisplayField{Order = 4, DisplayFieldType = DisplayFieldType.EventDetail, EventDetail = new EventDetail {Name = "EndPointDirection", DisplayName = "Direction"}},

					// EventDetail LogText
					new DisplayField{Order = 5, DisplayFieldType = DisplayFieldType.EventDetail, EventDetail = new EventDetail {Name = "LogText", DisplayName = "Log Text"}}
				};
			}
			else if (viewType == DisplayFieldViewType.HealthMonitoring)
			{
				viewTypes.Add(DisplayFieldType.ResourceDetail);

				// Health Monitoring
				searchFields = new List<DisplayField> {
				// ResourceDetail StatusCode
					new DisplayField{Order = 0, DisplayFieldType = DisplayFieldType.ResourceDetail, ResourceDetail = new ResourceDetail {Name = "StatusCode", DisplayName = ""}},
					// ResourceDetail Name
					new DisplayField{Order = 1, DisplayFieldType = DisplayFieldType.ResourceDetail, ResourceDetail = new ResourceDetail {Name = "Name", DisplayName = "Name"}},
					// ResourceDetail MonitorAgent
					new DisplayField{Order = 2, DisplayFieldType = DisplayFieldType.ResourceDetail, ResourceDetail = new ResourceDetail {Name = "MonitorAgent", DisplayName = "Monitoring Agent"}},
					// ResourceDetail Category
					new DisplayField{Order = 3, DisplayFieldType = DisplayFieldType.ResourceDetail, ResourceDetail = new ResourceDetail {Name = "Category", DisplayName = "Category"}},
					// ResourceDetail Application
					new DisplayField{Order = 4, DisplayFieldType = DisplayFieldType.ResourceDetail, ResourceDetail = new ResourceDetail {Name = "Application", DisplayName = "Application"}},
					// ResourceDetail LogText
					new DisplayField{Order = 5, DisplayFieldType = DisplayFieldType.ResourceDetail, ResourceDetail = new ResourceDetail {Name = "LogText", DisplayName = "Log Text"}} };
			}
			else
			{
				throw new Exception($"ViewType with value '{viewType} is not a valid ViewType");
			}

			var outresult = new List<DisplayField>();
			// Only fields that exist in the database are returned, with their Order taken from the
			// template. A default with no matching database row is silently left out.
			var dbSeachFields = _displayFieldManager.GetAll(-1, -1, null, viewTypes);

			foreach (var df in searchFields)
			{
				foreach (var df2 in dbSeachFields)
				{
					if (df2.DisplayFieldType == df.DisplayFieldType)
					{
						if (df2.DisplayFieldType == DisplayFieldType.EventDetail)
						{
							if (Strings.Compare(df2.EventDetail.Name, df.EventDetail.Name))
							{
								// ProcessingState is renamed by hand so that its label matches the
								// template's "State".
								if (Strings.Compare(df2.EventDetail.Name, "ProcessingState"))
								{
									df2.ArtifactRenaming = "State";
								}

								df2.Order = df.Order;
								outresult.Add(df2);
							}
						}
						else if (df2.DisplayFieldType == DisplayFieldType.Repository)
						{
							if (Strings.Compare(df2.Repository.Name, df.Repository.Name))
							{
								df2.Order = df.Order;
								outresult.Add(df2);
							}
						}
						else if (df2.DisplayFieldType == DisplayFieldType.ResourceDetail)
						{
							if (Strings.Compare(df2.ResourceDetail.Name, df.ResourceDetail.Name))
							{
								df2.Order = df.Order;
								outresult.Add(df2);
							}
						}
					}
				}
			}

			return outresult;
		}

		public static List<FlowSearchFilter> FilterRecursive(List<FlowSearchFilterGroup> filterGroups)
		{
			var result = new List<FlowSearchFilter>();
			if (filterGroups != null)
			{
				foreach (var filterGroup in filterGroups)
				{
					if (filterGroup.Filters != null)
					{
						result.AddRange(filterGroup.Filters);
					}

					if (filterGroup.FilterGroups != null)
					{
						result.AddRange(FilterRecursive(filterGroup.FilterGroups));
					}
				}
			}

			return result;
		}

		public static List<DisplayField> GetDefaultColumnsForLogView(
			LogView logView,
			FlowSearchJson flowSearchJson,
			DisplayFieldManager _displayFieldManager,
			MathematicalOperatorsManager _mathematicalOperatorsManager,
			FilterGroupManager _filterGroupManager,
			DisplayFieldConfigurationManager _displayFieldConfigurationManager)
		{
			var displayFields = DefaultDisplayFields(DisplayFieldViewType.Flow, _displayFieldManager);
			var mathematicalOperatorsManager = _mathematicalOperatorsManager.GetAll();

			// Filters using these operators are skipped at line 633 when columns are built. The
			// operators are picked by their exact DisplayName text, so renaming an operator in the
			// database changes which filters become columns.
			var yesNoMathematicalOperators = mathematicalOperatorsManager
				.Where(mo => mo.DisplayName == "Empty" || mo.DisplayName == "Equals" || mo.DisplayName == "=")
				.ToList();

			// GroupBy columns from the log view are only included when the search itself groups on
			// nothing. A null GroupBy and an empty GroupBy are treated the same way.
			var includeGroupBy = flowSearchJson.GroupBy == null || flowSearchJson.GroupBy.Count() == 0;

			var defaultColumnsForLogView = GetDisplayFieldsByLogView(_displayFieldManager, _filterGroupManager,
				_displayFieldConfigurationManager, logView, includeGroupBy);

			// Extra columns are numbered from Count - 1. With the six Flow defaults (Order 0 to 5)
			// this gives 5, so the first added column takes the Order of Log Text.
			// LogText is then moved to the end at line 691.
			var order = displayFields.Count() - 1;

			// Selected in UI
			void AddIt(DisplayField df)
			{
				// A field counts as already present only when its type and its type-specific id
				// match an existing column. Flow defaults hold only EventDetail and Repository
				// fields, and Repository is never checked here. So a Repository field is always
				// appended.
				if (displayFields.Any(df_ =>
				{
					if (df_.DisplayFieldType == df.DisplayFieldType)
					{
						if (df.DisplayFieldType == DisplayFieldType.SearchField
							&& df_.SearchField.SearchFieldId == df.SearchField.SearchFieldId)
						{

						}
						else if (df.DisplayFieldType == DisplayFieldType.EventDetail
							&& df_.EventDetail.EventDetailId == df.EventDetail.EventDetailId)
						{

						}
						else if (df.DisplayFieldType == DisplayFieldType.EventComments
							&& df_.EventComment.EventCommentId == df.EventComment.EventCommentId)
						{

						}
						else if (df.DisplayFieldType == DisplayFieldType.ResourceDetail
							&& df_.ResourceDetail.ResourceDetailId == df.ResourceDetail.ResourceDetailId)
						{

						}
						else
						{
							return false;
						}

						return true;
					}

					return false;
				}
				))
				{
					// Already exist in defaultDisplayFields..
					return;
				}

				// Add the field.
				df.Order = order++;
				displayFields.Add(df);
			}

			if (!logView.IsSystemProperty)
			{
				foreach (var df in defaultColumnsForLogView)
				{
					AddIt(df);
				}
			}
			else
			{
				// System Monitoring

				// This select including all fields in FilterGroup recursive structure
				var filters = FilterRecursive(flowSearchJson.FilterGroups)
					.OrderBy(f => f.Order)
					.ToList();

				// Plus add Post Group Filters
				filters.AddRange(FilterRecursive(flowSearchJson.PostGroupFilterGroups)
					.OrderBy(f => f.Order)
					.ToList());

				foreach (var f in filters)
				{
					// Skip
					if (yesNoMathematicalOperators.Any(skip =>
						skip.MathematicalOperatorId == f.MathematicalOperatorId
						))
					{
						continue;
					}

					// Skip filters that are grouped on.
					if (flowSearchJson.GroupBy != null)
					{
						// A filter is matched to a GroupBy entry on both Type and Id. Columns that
						// are grouped on are not added a second time as ordinary columns.
						var groupByMatch = flowSearchJson.GroupBy.Any(g =>
							g.Type == f.Type
							&& g.Id == f.Id
						);

						if (groupByMatch)
						{
							continue;
						}
					}

					// The filter is looked up among the log view's display fields, not added
					// directly. A filter whose field is not in that set never becomes a column.
					var deLogId = defaultColumnsForLogView.FirstOrDefault(df =>
					{
						if (f.Type == FilterType.SearchField
							&& df.DisplayFieldType == DisplayFieldType.SearchField
							&& df.SearchField.SearchFieldId == f.Id)
						{
							return true;
						}
						else if (f.Type == FilterType.EventDetail
							&& df.DisplayFieldType == DisplayFieldType.EventDetail
							&& df.EventDetail.EventDetailId == f.Id)
						{
							return true;
						}
						else if (f.Type == FilterType.EventComment
							&& df.DisplayFieldType == DisplayFieldType.EventComments
							&& df.EventComment.EventCommentId == f.Id)
						{
							return true;
						}
						else if (f.Type == FilterType.ResourceDetail
							&& df.DisplayFieldType == DisplayFieldType.ResourceDetail
							&& df.ResourceDetail.ResourceDetailId == f.Id)
						{
							return true;
						}

						return false;
					});

					if (deLogId != null)
					{
						AddIt(deLogId);
					}
				}
			}

			// LogText is always forced to be the last column. Its Order becomes one above the next
			// free number, so it sorts after every field AddIt appended.
			var textField = displayFields.FirstOrDefault(df => df.DisplayFieldType == DisplayFieldType.EventDetail && string.Equals(df.EventDetail.Name, "LogText"));
			if (textField != null)
			{
				displayFields.Remove(textField);
				// The value is order + 1, not order. Example: if order has reached 7 after the
				// appends, LogText gets 8, which is above the last added field's 6.
				textField.Order = order + 1;
				displayFields.Add(textField);
			}

			return displayFields;
		}
	}
}
