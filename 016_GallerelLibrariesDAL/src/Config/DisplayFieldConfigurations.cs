/*
 * Reads and writes display field configurations and their display field memberships through stored
 * procedures run with Dapper. Every read goes through the private Query method, which folds a flat
 * multi-mapped result set into configurations with nested display fields and their type-specific
 * details. Insert and Update write the configuration row first and then reconcile the membership
 * rows, all inside one TransactionScope. Both then re-read the configuration by id after the scope
 * is disposed. Update loads the stored display fields before writing, so it can work out which
 * memberships to delete, insert or change.
 */
using Gallerel.Libraries.Common.Sql.DAL.Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Dapper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Xml.Serialization;

namespace Gallerel.Libraries.DAL.Config
{
	public class DisplayFieldConfigurations : DataAccess
	{
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DisplayFieldConfigurations" /> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="currentUser">The current user.</param>
        public DisplayFieldConfigurations(string connectionString, string currentUser) : base(connectionString, currentUser)
        {
		}

		#endregion Constructors

		#region Public Methods

		/// <summary>
		/// </summary>
		/// <param name="displayFieldConfigurationId"></param>
		/// <returns></returns>
		[Obsolete("Use SelectById", true)]
		public DisplayFieldConfiguration SelectByKey(int displayFieldConfigurationId)
		{
			// Marked obsolete with error set to true, so any call to it fails to compile; the body
			// only forwards to SelectById.
			return SelectById(displayFieldConfigurationId);
		}

		/// <summary>
		/// </summary>
		/// <param name="displayFieldConfigurationId"></param>
		/// <returns></returns>
		public DisplayFieldConfiguration SelectById(int displayFieldConfigurationId)
		{
			var p = new DynamicParameters();
			p.Add("@displayFieldConfigurationId", displayFieldConfigurationId);

			// FirstOrDefault yields null when no configuration has this id.
			return Query(p, "cnfg_DisplayFieldConfigurations_SelectByKey").FirstOrDefault();
		}

		/// <summary>
		/// </summary>
		/// <returns></returns>
		public List<DisplayFieldConfiguration> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter, DisplayFieldViewType displayFieldViewType, string orderBy)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			p.Add("@numberOfItems", numberOfItems);
			p.Add("@page", page);
			// When the filter is null or empty it is left out, so the procedure's own default
			// applies; a whitespace-only filter is still sent, unlike orderBy below.
			if (!String.IsNullOrEmpty(filter)) p.Add("@filter", filter);
			// All and None both mean no view type restriction, so the parameter is omitted for
			// either.
			if (displayFieldViewType != DisplayFieldViewType.All && displayFieldViewType != DisplayFieldViewType.None)
			{
				p.Add("@viewType", displayFieldViewType);
			}
			if (!string.IsNullOrWhiteSpace(orderBy)) p.Add("@orderBy", orderBy);

			return Query(p, "cnfg_DisplayFieldConfigurations_SelectAll").ToList();
		}

		/// <summary>
		/// </summary>
		/// <returns></returns>
		public int CountAll(bool includeDeleted, string filter, DisplayFieldViewType displayFieldViewType)
		{
			var p = new DynamicParameters();
			p.Add("@includeDeleted", includeDeleted);
			if (!String.IsNullOrEmpty(filter)) p.Add("@filter", filter);
			if (displayFieldViewType != DisplayFieldViewType.All && displayFieldViewType != DisplayFieldViewType.None)
			{
				p.Add("@viewType", displayFieldViewType);
			}
		
			// Takes the same filter and view type rules as SelectAll, without paging and ordering.
			return Count(p, "cnfg_DisplayFieldConfigurations_CountAll");
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="displayFieldConfiguration"></param>
		/// <returns></returns>
		public DisplayFieldConfiguration Update(DisplayFieldConfiguration displayFieldConfiguration
            , Guid correlationId)
		{
			var p = new DynamicParameters();
			// The configuration must already carry an id, since Value is read from it here and
			// again in the helpers.
			p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
			p.Add("@name", displayFieldConfiguration.Name);
			p.Add("@description", displayFieldConfiguration.Description);
			p.Add("@viewType", displayFieldConfiguration.ViewType);
			p.Add("@isDeleted", displayFieldConfiguration.IsDeleted);
			p.Add("@domainUser", this.currentUser);
			p.Add("@correlationId", correlationId);

            DisplayFieldConfiguration updatedDisplayFieldConfiguration;

			// Required joins an ambient transaction or starts one; if Complete is not reached,
			// disposing the scope rolls back every write made inside it.
			using (var trans = new TransactionScope(TransactionScopeOption.Required))
			{
				var dalDisplayField = new DisplayFields(connectionString, this.currentUser);
				// The stored membership is read before the update so it can act as the baseline
				// for the delete, insert and change decisions below.
				List<DisplayField> oldDisplayFields = dalDisplayField.SelectForDisplayFieldConfiguration(displayFieldConfiguration.DisplayFieldConfigurationId.Value);

                // First throws when the procedure returns no row, which leaves the scope
                // incomplete and rolls it back.
                updatedDisplayFieldConfiguration = Query(p, "cnfg_DisplayFieldConfigurations_Update").First();

                // Query gives the returned row an empty DisplayFields list, so the caller's
                // desired list is copied onto it for the reconciliation helpers.
                updatedDisplayFieldConfiguration.DisplayFields = displayFieldConfiguration.DisplayFields;
	            // Removals run before inserts and updates, both working against the same baseline
	            // list.
	            DeleteDisplayFieldsInDisplayFieldConfiguration(updatedDisplayFieldConfiguration, oldDisplayFields, correlationId);
				InsertOrUpdateDisplayFieldsInDisplayFieldConfiguration(updatedDisplayFieldConfiguration, oldDisplayFields, correlationId);

				trans.Complete();
			}

			// The re-read happens after the scope is disposed and returns the stored state,
			// including the display fields as now saved.
			return SelectById(updatedDisplayFieldConfiguration.DisplayFieldConfigurationId.Value);
		}

		/// <summary>
		/// Selects the display field configuration used by a message view.
		/// </summary>
		/// <param name="messageViewId">The message view id.</param>
		/// <returns></returns>
		public DisplayFieldConfiguration SelectForMessageView(int messageViewId)
		{
			var p = new DynamicParameters();
			p.Add("@messageViewId", messageViewId);

			// Returns null when the message view has no configuration.
			return Query(p, "cnfg_DisplayFieldConfigurations_SelectByMessageViewId").FirstOrDefault();
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="displayFieldConfiguration"></param>
		/// <returns></returns>
		public DisplayFieldConfiguration Insert(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			var p = new DynamicParameters();

			p.Add("@name", displayFieldConfiguration.Name);
			p.Add("@description", displayFieldConfiguration.Description);
			p.Add("@viewType", displayFieldConfiguration.ViewType);
			p.Add("@domainUser", this.currentUser);
			p.Add("@correlationId", correlationId);

            DisplayFieldConfiguration createdDisplayFieldConfiguration;
            
			using (var trans = new TransactionScope(TransactionScopeOption.Required))
			{
                createdDisplayFieldConfiguration = Query(p, "cnfg_DisplayFieldConfigurations_Insert").First();

                createdDisplayFieldConfiguration.DisplayFields = displayFieldConfiguration.DisplayFields;
                // A null baseline makes every display field in the new list an insert.
                InsertOrUpdateDisplayFieldsInDisplayFieldConfiguration(createdDisplayFieldConfiguration, null, correlationId);

				trans.Complete();
			}

			return SelectById(createdDisplayFieldConfiguration.DisplayFieldConfigurationId.Value);
		}
		/// <summary>
		/// </summary>
		/// <param name="displayFieldConfiguration"></param>
		private void DeleteDisplayFieldsInDisplayFieldConfiguration(DisplayFieldConfiguration displayFieldConfiguration
			, List<DisplayField> oldDisplayFields
			, Guid correlationId)
		{
			// Except with the id comparer keeps old fields whose ids are absent from the new list;
			// for example, old ids {1,2,3} and new ids {2,4} delete memberships 1 and 3. A null
			// new list makes Except throw, which rolls back the update.
			List<DisplayField> notInNewList = oldDisplayFields.Except<DisplayField>(displayFieldConfiguration.DisplayFields, new DisplayField_Id_Comparer()).ToList();

			foreach (DisplayField displayField in notInNewList)
			{
				var p = new DynamicParameters();
				p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
				p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
				p.Add("@domainUser", this.currentUser);
				p.Add("@correlationId", correlationId);

				Execute(p, "cnfg_DisplayFieldsInDisplayFieldConfigurations_DeleteByDisplayFieldIdAndDisplayFieldConfigurationId");
			}
		}

		/// <summary>
		/// </summary>
        /// <param name="displayFieldConfiguration"></param>
		/// <param name="oldDisplayFields"></param>
		private void InsertOrUpdateDisplayFieldsInDisplayFieldConfiguration(DisplayFieldConfiguration displayFieldConfiguration, List<DisplayField> oldDisplayFields, Guid correlationId)
		{
            // A null or empty new list writes nothing here; during Update an empty list has
            // already had every old membership removed by the delete step.
            if (displayFieldConfiguration.DisplayFields == null || displayFieldConfiguration.DisplayFields.Count == 0)
                return;

			// Insert passes null, so an empty baseline stands in for "nothing stored yet".
			if (oldDisplayFields == null)
				oldDisplayFields = new List<DisplayField>();
			
			foreach (DisplayField displayField in displayFieldConfiguration.DisplayFields)
			{
				var p = new DynamicParameters();
				p.Add("@displayFieldId", displayField.DisplayFieldId.Value);
				p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
				// Blank or whitespace-only renamings are stored as null.
				if (!String.IsNullOrWhiteSpace(displayField.ArtifactRenaming))
					p.Add("@artifactRenaming", displayField.ArtifactRenaming);
				else
					p.Add("@artifactRenaming", null);
				p.Add("@order", displayField.Order);
				p.Add("@domainUser", this.currentUser);
				p.Add("@correlationId", correlationId);
				
				Standard_Id_Comparer cmp = new DisplayField_Id_Comparer();
				// Membership is matched by display field id only, through the same comparer the
				// delete step uses.
				if (oldDisplayFields.Contains(displayField, cmp))
				{
					// Single throws if the baseline holds two entries with the same id.
					DisplayField previouslyStored = oldDisplayFields.Single(df => cmp.Equals(df, displayField));
					// An existing membership is written only when its renaming or order differs;
					// for example, stored order 3 and new order 3 with the same renaming makes no
					// call. The check uses the raw renaming, so a whitespace value against a
					// stored null counts as a change and writes null.
					if (previouslyStored.ArtifactRenaming != displayField.ArtifactRenaming
						||
						previouslyStored.Order != displayField.Order)
					{
						Execute(p, "cnfg_DisplayFieldsInDisplayFieldConfigurations_Update");
					}
				}
				else
				{
					// Ids not in the baseline become new membership rows.
					Execute(p, "cnfg_DisplayFieldsInDisplayFieldConfigurations_Insert");
				}
			}
		}

		/// <summary>
		/// </summary>
		/// <param name="displayFieldConfiguration"></param>
		/// <param name="correlationId"></param>
		public virtual void Delete(DisplayFieldConfiguration displayFieldConfiguration, Guid correlationId)
		{
			var p = new DynamicParameters();
			p.Add("@displayFieldConfigurationId", displayFieldConfiguration.DisplayFieldConfigurationId.Value);
			p.Add("@domainUser", currentUser);
			p.Add("@correlationId", correlationId);
			
			using (var trans = new TransactionScope(TransactionScopeOption.Required))
			{
				// Only the configuration delete procedure is called; membership rows are not
				// touched here.
				Execute(p, "cnfg_DisplayFieldConfigurations_Delete");

				trans.Complete();
			}
		}

		public DisplayFieldConfiguration GetByName(string name)
		{
			var p = new DynamicParameters();
			p.Add("@name", name);

			// Returns null when no configuration has this name.
			return Query(p, "cnfg_DisplayFieldConfigurations_SelectByName").FirstOrDefault();
		}

		/// <summary>
		/// </summary>
		/// <param name="p"></param>
		/// <param name="procedureName"></param>
		/// <returns></returns>
		private IEnumerable<DisplayFieldConfiguration> Query(DynamicParameters p, string procedureName)
		{
			// Both trackers rely on the procedure returning rows grouped by configuration and then
			// by display field; if rows of one configuration are not contiguous, it is added to
			// the list more than once.
			DisplayFieldConfiguration current = null;
			DisplayField currentDisplayField = null;
			List<DisplayFieldConfiguration> displayFieldConfigurations = new List<DisplayFieldConfiguration>();

			// Each row is split into nine objects at the id columns named in splitOn, in the same
			// order as the type list. Results are buffered and no transaction object is passed.
			using (var connection = this.CreateConnection())
				AsSqlConnection(connection).Query<DisplayFieldConfiguration
					, DisplayField
					, EventDetail
					, Repository
					, SearchField
					, SearchFieldDataType
					, EventComment
					, ResourceDetail
					, ResourceDynamicValue
					, DisplayFieldConfiguration>(procedureName, (dfc, df, ed, r, sf, sfdt, ec, rd, rdv) =>
					{
						// A change of configuration id starts a new configuration with an empty
						// field list and resets the current display field.
						if (current == null || current.DisplayFieldConfigurationId != dfc.DisplayFieldConfigurationId)
						{
							dfc.DisplayFields = new List<DisplayField>();
							displayFieldConfigurations.Add(dfc);
							current = dfc;
							currentDisplayField = null;
						}
						// A display field is added once per id. A repeated id leaves
						// currentDisplayField pointing at the last field added, so details on
						// later rows attach to it.
						if (df != null && !current.DisplayFields.Any(displayField => (displayField.DisplayFieldId == df.DisplayFieldId)))
						{
							current.DisplayFields.Add(df);
							currentDisplayField = df;
						}
						// These detail types attach only when the row's field type matches and
						// nothing is set yet, so the first matching row wins. The type is read
						// from df, but the value is assigned to currentDisplayField.
						if (ed != null && df.DisplayFieldType == DisplayFieldType.EventDetail && currentDisplayField.EventDetail == null)
						{
							currentDisplayField.EventDetail = ed;
						}
						if (r != null && df.DisplayFieldType == DisplayFieldType.Repository && currentDisplayField.Repository == null)
						{
							currentDisplayField.Repository = r;
						}
						if (sf != null && df.DisplayFieldType == DisplayFieldType.SearchField && currentDisplayField.SearchField == null)
						{
							currentDisplayField.SearchField = sf;
							// The data type is attached together with its search field, so it can
							// be null when that row has none.
							currentDisplayField.SearchField.SearchFieldDataType = sfdt;
						}
						if (ec != null && df.DisplayFieldType == DisplayFieldType.EventComment && currentDisplayField.EventComment == null)
						{
							currentDisplayField.EventComment = ec;
						}
						// Resource details and dynamic values have no "already set" check, so each
						// later matching row overwrites the earlier one and the last row wins.
						if (rd != null && currentDisplayField.DisplayFieldType == DisplayFieldType.ResourceDetail)
						{
							currentDisplayField.ResourceDetail = rd;
						}
						if (rdv != null && currentDisplayField.DisplayFieldType == DisplayFieldType.ResourceDynamicValue)
						{
							currentDisplayField.ResourceDynamicValue = rdv;
						}

						// The value Dapper collects from this return is discarded; the
						// closure-built list is the result.
						return dfc;
					}, p, null, true, splitOn: "DisplayFieldId,EventDetailId,RepositoryId,SearchFieldId,SearchFieldDataTypeId,EventCommentId,ResourceDetailId,ResourceDynamicValueId", commandType: CommandType.StoredProcedure);

			// An empty list is returned when the procedure yields no rows.
			return displayFieldConfigurations;
		}
		#endregion Public Methods
	}
}
