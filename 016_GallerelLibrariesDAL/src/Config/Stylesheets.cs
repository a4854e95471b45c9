/*
 * Reads and writes stylesheet records and their links to message types by calling named stored
 * procedures through Dapper and the DataAccess base helpers. Most reads go through
 * QueryMultiSelect with the shared fetch plan from GetDataToFetch, keyed by StylesheetId, so a
 * stylesheet comes back with its MessageTypes links. Insert and Update write the stylesheet row
 * and then sync its links inside one TransactionScope, and then read the stylesheet again with
 * SelectById once the scope is done. The link sync loads the stored links first, then updates the
 * matched ones, deletes stored ones that were not supplied, and inserts entries that have no link
 * id. Each write call here sends currentUser as @domainUser along with the caller's correlation
 * id.
 */
using Dapper;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Transactions;

namespace Gallerel.Libraries.DAL.Config
{
	public class Stylesheets : DataAccess
	{
		public Stylesheets(string connectionString, string currentUser) : base(connectionString, currentUser)
		{
		}

		#region Public methods

		/// <summary>
		/// Selects all styleheets.
		/// </summary>
		/// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
		public IList<Stylesheet> SelectAll(bool includeDeleted)
		{
			// Sends -1 for both numberOfItems and page, passed to the procedure unchanged, with no
			// filter and no ordering.
			return SelectAll(includeDeleted, -1, -1);
		}

		public IList<Stylesheet> SelectAll(bool includeDeleted, int numberOfItems, int page, string filter = "", string orderBy = "")
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@includeDeleted", includeDeleted);
			parameters.Add("@numberOfItems", numberOfItems);
			parameters.Add("@page", page);

			// An empty or null filter sends no @s parameter at all. A whitespace-only filter is
			// still sent, unlike orderBy below, which is skipped when it is only whitespace.
			if (!string.IsNullOrEmpty(filter))
			{
				parameters.Add("@s", filter);
			}

			if (!string.IsNullOrWhiteSpace(orderBy))
			{
				parameters.Add("@orderBy", orderBy);
			}

			// The key selector calls StylesheetId.Value, so a returned row with a null
			// StylesheetId throws InvalidOperationException.
			var @object = QueryMultiSelect<Stylesheet>(parameters, "cnfg_Stylesheets_SelectAll", GetDataToFetch(), x => x.StylesheetId.Value);

			return @object;
		}

		/// <summary>
		/// Cached fetch plan, built on the first call to GetDataToFetch and then reused by every
		/// read and write on this instance.
		/// </summary>
		private List<QueryMultiSelectData<Stylesheet>> _dataToFetch = null;
		List<QueryMultiSelectData<Stylesheet>> GetDataToFetch()
		{
			if (_dataToFetch != null)
			{
				return _dataToFetch;
			}


			// The single entry reads StylesheetsInMessageTypes rows and attaches them to each
			// Stylesheet under MessageTypes.
			_dataToFetch = new List<QueryMultiSelectData<Stylesheet>>
			{
				this.MakeReadMethod<Stylesheet, StylesheetsInMessageTypes>(null,null,null, "MessageTypes")
			};

			return _dataToFetch;
		}

		/// <summary>
		/// Count all styleheets.
		/// </summary>
		/// <param name="includeDeleted">if set to <c>true</c> [include deleted].</param>
		/// <param name="filter">Filter text.</param>
		public int CountAll(bool includeDeleted, string filter = "")
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@includeDeleted", includeDeleted);

			if (!string.IsNullOrEmpty(filter))
			{
				parameters.Add("@s", filter);
			}

			// Uses the same rule as SelectAll for @s, so the same filter text gives the same
			// filter parameter to both procedures.
			return Count(parameters, "cnfg_Stylesheets_CountAll");
		}

		/// <summary>
		/// Selects all styleheets for a MessageType.
		/// </summary>
		/// <param name="messageTypeId">The message type identifier.</param>
		/// <param name="includeNameLinks">if set to <c>true</c> [include name links].</param>
		/// <returns>IList&lt;Stylesheet&gt;.</returns>
		public virtual IList<Stylesheet> SelectAllForMessageTypeByKey(int messageTypeId, bool includeNameLinks = false)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@messageTypeId", messageTypeId);
			parameters.Add("@includeNameLinks", includeNameLinks);

			// Uses the same fetch plan as SelectAll, so each stylesheet comes back with its
			// message-type links.
			var @object = QueryMultiSelect<Stylesheet>(parameters, "cnfg_StyleSheets_SelectAllForMessageTypeByKey", GetDataToFetch(), x => x.StylesheetId.Value);

			return @object;
		}

		/// <summary>
		/// Selects all light styleheets for a MessageType.
		/// </summary>
		/// <param name="messageTypeId">The message type identifier.</param>
		/// <param name="includeNameLinks">if set to <c>true</c> [include name links].</param>
		/// <returns>IList&lt;Stylesheet&gt;.</returns>
		public virtual IList<Stylesheet> SelectLightByMessageType(int messageTypeId, bool includeNameLinks = false)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@messageTypeId", messageTypeId);
			parameters.Add("@includeNameLinks", includeNameLinks);

			// Unlike the other selects, no fetch plan is passed here, so this call does not ask
			// for the link rows.
			var @object = QueryLight<Stylesheet>(parameters, "cnfg_StyleSheets_SelectLightByMessageType").ToList();

			return @object;
		}
		#endregion

		#region SelectByKey methods

		/// <summary>
		/// The true argument makes any compiled call to SelectByKey a build error, not just a
		/// warning.
		/// </summary>
		[Obsolete("Use SelectById", true)]
		public virtual Stylesheet SelectByKey(int stylesheetId)
		{
			return SelectById(stylesheetId);
		}

		public Stylesheet SelectById(int stylesheetId)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@stylesheetId", stylesheetId);

			// Returns null when the procedure gives back no row for this id.
			var @object = QueryMultiSelect<Stylesheet>(parameters, "cnfg_StyleSheets_SelectByKey", GetDataToFetch(), x => x.StylesheetId.Value).FirstOrDefault();

			return @object;
		}

		#endregion

		#region Select by String methods

		/// <summary>
		/// Select Stylesheet by name.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>Stylesheet object.</returns>
		public virtual Stylesheet SelectByName(string name)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@name", name);

			// Returns null when no stylesheet matches the name.
			var @object = QueryMultiSelect<Stylesheet>(parameters, "cnfg_Stylesheets_SelectByName", GetDataToFetch(), x => x.StylesheetId.Value).FirstOrDefault();

			return @object;
		}

		#endregion


		#region Delete methods
		/// <summary>
		/// Opens its own connection and runs the procedure directly rather than through the base
		/// Execute helper. Only StylesheetId is read from the object, so a null stylesheet throws
		/// before any call is made.
		/// </summary>
		public virtual void Delete(Stylesheet stylesheet, Guid correlationId)
		{
			using (var connection = this.CreateConnection())
			{
				DynamicParameters parameters = new DynamicParameters();

				parameters.Add("@stylesheetId", stylesheet.StylesheetId);
				parameters.Add("@domainUser", currentUser);
				parameters.Add("@correlationId", correlationId);

				connection.Execute("cnfg_Stylesheets_Delete", parameters, commandType: System.Data.CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Flags the stylesheet as a system (shipped) one.
		/// </summary>
		public virtual void SetSystem(int stylesheetId, Guid correlationId)
		{
			// No transaction scope is opened here. A scope opened by the caller is joined only
			// through the base Execute helper.
			var parameters = new DynamicParameters();
			parameters.Add("@stylesheetId", stylesheetId);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);

			Execute(parameters, "cnfg_Stylesheets_SetSystem");
		}

		#endregion

		#region Insert methods
		public Stylesheet Insert(Stylesheet stylesheet, Guid correlationId)
		{
			var parameters = new DynamicParameters();

			parameters.Add("@name", stylesheet.Name);
			parameters.Add("@description", stylesheet.Description);
			parameters.Add("@template", stylesheet.Template);
			parameters.Add("@templateType", stylesheet.TemplateType);
			parameters.Add("@renderAsHTML", stylesheet.RenderAsHTML);
			parameters.Add("@contentIsJson", stylesheet.ContentIsJson);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);

			Stylesheet @object = null;

			// Required joins a scope the caller already opened, or else starts a new one. If
			// Complete is not reached, the stylesheet insert and all link writes are rolled back
			// together.
			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				@object = this.QueryMultiSelect<Stylesheet>(parameters, "cnfg_Stylesheets_Insert", GetDataToFetch(), x => x.StylesheetId.Value).FirstOrDefault();


				// If the insert returns no row, @object is null and this line throws inside the
				// scope, so nothing is committed.
				var stylesheetId = @object.StylesheetId.Value;

				// stylesheet.MessageTypes must not be null, and each MessageType must have a
				// MessageTypeId, because the mapping overload calls Select on the list and reads
				// MessageTypeId.Value.
				UpdateStylesheetsInMessageTypes(stylesheetId, stylesheet.MessageTypes, correlationId);

				scope.Complete();
			}

			
			var newStylesheetId = @object.StylesheetId.Value;

			// Read again after the scope is disposed, so the returned object carries the links as
			// they were saved.
			return SelectById(newStylesheetId);
		}

		#endregion

		#region Update methods
		public Stylesheet Update(Stylesheet stylesheet, Guid correlationId)
		{
			var parameters = new DynamicParameters();

			parameters.Add("@stylesheetId", stylesheet.StylesheetId);
			parameters.Add("@name", stylesheet.Name);
			parameters.Add("@description", stylesheet.Description);
			parameters.Add("@template", stylesheet.Template);
			parameters.Add("@templateType", stylesheet.TemplateType);
			parameters.Add("@renderAsHTML", stylesheet.RenderAsHTML);
			parameters.Add("@contentIsJson", stylesheet.ContentIsJson);
			// IsActive and IsDeleted are read through the two config base types.
			parameters.Add("@isActive", ((ConfigActiveDeletedItem)stylesheet).IsActive);
			parameters.Add("@isDeleted", ((ConfigDeletedItem)stylesheet).IsDeleted);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);

			Stylesheet @object = null;

			using (var scope = new TransactionScope(TransactionScopeOption.Required))
			{
				// @object may be null here, yet the link sync below still runs with the id taken
				// from the input stylesheet.
				@object = this.QueryMultiSelect<Stylesheet>(parameters, "cnfg_Stylesheets_Update", GetDataToFetch(), x => x.StylesheetId.Value).FirstOrDefault();

				UpdateStylesheetsInMessageTypes(stylesheet, correlationId);

				scope.Complete();
			}
			
			// The stylesheet is read again after commit so the returned object includes the synced
			// links.
			return @object == null ? null : SelectById(@object.StylesheetId.Value);
		}

		/// <summary>
		/// Takes the id from the input object, so a stylesheet without a StylesheetId throws
		/// InvalidOperationException.
		/// </summary>
		protected void UpdateStylesheetsInMessageTypes(Stylesheet stylesheet, Guid correlationId)
		{
			UpdateStylesheetsInMessageTypes(stylesheet.StylesheetId.Value, stylesheet.MessageTypes, correlationId);
		}

		/// <summary>
		/// Updates the stylesheets in message types.
		/// </summary>
		/// <param name="stylesheetId">The stylesheet identifier.</param>
		/// <param name="messageTypes">The message types.</param>
		protected void UpdateStylesheetsInMessageTypes(int stylesheetId, List<MessageType> messageTypes, Guid correlationId)
		{
			// The mapping sets only StylesheetId and MessageTypeId on each entry and never a link
			// id, and the result is handed to the private sync overload.
			UpdateStylesheetsInMessageTypes(stylesheetId, messageTypes.Select(mt => new StylesheetsInMessageTypes() { StylesheetId = stylesheetId, MessageTypeId = mt.MessageTypeId.Value }).ToList(), correlationId);
		}

		/// <summary>
		/// Example: if the stored links have ids 5 and 6, and the supplied entries are one with id
		/// 5 and one with no id, then 5 is updated, 6 is deleted and one new link is inserted. This
		/// assumes Standard_Id_Comparer matches entries by link id.
		/// </summary>
		private void UpdateStylesheetsInMessageTypes(int stylesheetId, List<StylesheetsInMessageTypes> styleSheetsInMessageTypes, Guid correlationId)
		{
			// A null list leaves the stored links alone. An empty list is handled differently:
			// every stored link is deleted.
			if (styleSheetsInMessageTypes == null)
			{
				return;
			}

			// Force StylesheetId to same value
			styleSheetsInMessageTypes.ForEach(i => { i.StylesheetId = stylesheetId; });

			// Loaded once, before any write, so all three loops compare against the links as they
			// stood before the sync.
			var existingRecordsInDb = GetMessageTypesByStylesheetId(stylesheetId);

			// Update - Existing records
			foreach (var item in styleSheetsInMessageTypes.Where(i => i.StylesheetsInMessageTypesId.HasValue).Intersect(existingRecordsInDb, new Standard_Id_Comparer()).Select(i => (StylesheetsInMessageTypes)i))
			{
				var unitParameter = new DynamicParameters();

				unitParameter.Add("@stylesheetsInMessageTypesId", item.StylesheetsInMessageTypesId);
				unitParameter.Add("@stylesheetId", stylesheetId);

				// The message type id and name are sent only when present, so a missing value is
				// not sent as null.
				if (item.MessageTypeId.HasValue)
				{
					unitParameter.Add("@messageTypeId", item.MessageTypeId);
				}

				if (item.MessageTypeName != null)
				{
					unitParameter.Add("@messageTypeName", item.MessageTypeName);
				}

				unitParameter.Add("@domainUser", currentUser);
				unitParameter.Add("@correlationId", correlationId);

				Execute(unitParameter, "cnfg_StylesheetsInMessageTypes_Update");
			}

			// Delete - Records not in list
			foreach (var item in existingRecordsInDb.Except(styleSheetsInMessageTypes.Where(i => i.StylesheetsInMessageTypesId.HasValue), new Standard_Id_Comparer()))
			{
				var unitParameter = new DynamicParameters();

				unitParameter.Add("@stylesheetsInMessageTypesId", item.GetItemId());

				unitParameter.Add("@domainUser", currentUser);
				unitParameter.Add("@correlationId", correlationId);

				Execute(unitParameter, "cnfg_StylesheetsInMessageTypes_Delete");
			}

			// Insert - New records
			foreach (var item in styleSheetsInMessageTypes.Where(i => i.StylesheetsInMessageTypesId.HasValue == false))
			{
				InsertMessageTypeInStylesheet(stylesheetId, item.MessageTypeId, item.MessageTypeName, correlationId: correlationId);
			}
		}

		#endregion

		#region Custom Select methods
		private List<StylesheetsInMessageTypes> GetMessageTypesByStylesheetId(int stylesheetId)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@stylesheetId", stylesheetId);

			// Light read of the stored link rows, with no fetch plan.
			var @object = QueryLight<StylesheetsInMessageTypes>(parameters, "cnfg_StyleSheetsInMessageTypes_SelectByStylesheetId");

			return @object;
		}

		#endregion

		#region Custom insert methods
		/// <summary>
		/// Internal, so other classes in this assembly can add a link directly. The id and name are
		/// sent only when they are present.
		/// </summary>
		internal void InsertMessageTypeInStylesheet(int stylesheetId, int? messageTypeId, string messageTypeName, Guid correlationId)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@stylesheetId", stylesheetId);

			if (messageTypeId.HasValue)
			{
				parameters.Add("@messageTypeId", messageTypeId.Value);
			}

			if (messageTypeName != null)
			{
				parameters.Add("@messageTypeName", messageTypeName);
			}

			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);


			Execute(parameters, "cnfg_StylesheetsInMessageTypes_Insert");
		}

		#endregion

		#region Custom delete methods
		/// <summary>
		/// Keyed by the message type only; no stylesheet id is sent to the procedure.
		/// </summary>
		internal void DeleteMessageTypeInStylesheetByMessageTypeId(int messageTypeId, Guid correlationId)
		{
			DynamicParameters parameters = new DynamicParameters();

			parameters.Add("@messageTypeId", messageTypeId);
			parameters.Add("@domainUser", currentUser);
			parameters.Add("@correlationId", correlationId);

			Execute(parameters, "cnfg_StyleSheetsInMessageTypes_DeleteByMessageTypeId");
		}

		#endregion
	}
}
