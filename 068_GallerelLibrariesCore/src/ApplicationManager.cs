/*
 * Manages application records through one Applications data-access object. It offers paged and
 * unpaged listing, counts, and lookups by id, name, monitor agent, article, message view and
 * service or contract ids, as well as insert, update, soft delete and restore. Save chooses
 * between Insert and Update by whether the application already has an id, and Restore goes through
 * that same path. Nothing here is cached and no write is wrapped in a transaction, so each call
 * goes straight to the data layer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	/// <summary>
	/// Application manager
	/// </summary>
	public class ApplicationManager : BaseManager
	{
		/// <summary>
		/// Data-access object used by every method, created with the same connection string and
		/// user as the base class.
		/// </summary>
		private readonly Applications _applicationContext;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="ApplicationManager"/> class.
		/// </summary>
		/// <param name="connectionString">The connection string.</param>
		/// <param name="domainUser">The DOMAIN\Username.</param>
		public ApplicationManager(string connectionString, string domainUser)
			: base(connectionString, domainUser)
		{
			_applicationContext = new Applications(connectionString, domainUser);
		}

		/// <summary>
		/// Gets all applications.
		/// </summary>
		/// <returns>IList&lt;Application&gt;.</returns>
		public IList<Application> GetAll()
		{
			// The leading flag is true in every all variant and false in every active variant of
			// the listing and counting methods.
			return _applicationContext.SelectAll(true);
		}

		/// <summary>
		/// Gets all active applications.
		/// </summary>
		/// <returns>IList&lt;Application&gt;.</returns>
		public IList<Application> GetAllActive()
		{
			return _applicationContext.SelectAll(false);
		}

		/// <summary>
		/// Gets all.
		/// </summary>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="sourceIds">The source ids.</param>
		/// <param name="orderBy">The order by.</param>
		/// <returns>IList&lt;Application&gt;.</returns>
		public IList<Application> GetAll(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
		{
			// Here sourceIds is a string passed through unchanged, while the message view methods
			// take an int array; ToList copies the result into a new list.
			return _applicationContext.SelectAll(true, numberOfItems, page, filter, sourceIds, orderBy).ToList();
		}

		/// <summary>
		/// Gets all active.
		/// </summary>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="sourceIds">The source ids.</param>
		/// <param name="orderBy">The order by.</param>
		/// <returns>IList&lt;Application&gt;.</returns>
		public IList<Application> GetAllActive(int numberOfItems, int page, string filter = "", string sourceIds = "", string orderBy = "")
		{
			return _applicationContext.SelectAll(false, numberOfItems, page, filter, sourceIds, orderBy).ToList();
		}

		/// <summary>
		/// Counts all.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="sourceIds">The source ids.</param>
		/// <returns>The total number of items.</returns>
		public int CountAll(string filter = "", string sourceIds = "")
		{
			return _applicationContext.CountAll(true, filter, sourceIds);
		}

		/// <summary>
		/// Counts all active.
		/// </summary>
		/// <param name="filter">The filter.</param>
		/// <param name="sourceIds">The source ids.</param>
		/// <returns>The total number of items.</returns>
		public int CountAllActive(string filter = "", string sourceIds = "")
		{
			return _applicationContext.CountAll(false, filter, sourceIds);
		}

		/// <summary>
		/// Gets by id.
		/// </summary>
		/// <param name="applicationId">The application id.</param>
		/// <returns>Application.</returns>
		public Application GetById(int applicationId)
		{
			return _applicationContext.SelectById(applicationId);
		}

		/// <summary>
		/// Returns whatever SelectByName gives; IsNameAvailable treats a null result from that call
		/// as a free name.
		/// </summary>
		public Application GetByName(string name)
		{
			return _applicationContext.SelectByName(name);
		}

		/// <summary>
		/// Gets the applications by monitor agent id.
		/// </summary>
		/// <param name="sourceId">The source identifier.</param>
		/// <returns>Application.</returns>
		public IList<Application> GetByMonitorAgentId(int sourceId)
		{
			// The monitor agent id is passed as sourceId. true is used here and false in
			// GetActiveByMonitorAgentId, matching the all and active pattern of the listing
			// methods.
			return _applicationContext.SelectByMonitorAgentId(sourceId, true);
		}

		/// <summary>
		/// Gets the active applications by monitor agent id.
		/// </summary>
		/// <param name="sourceId">The source identifier.</param>
		/// <returns>Application.</returns>
		public IList<Application> GetActiveByMonitorAgentId(int sourceId)
		{
			return _applicationContext.SelectByMonitorAgentId(sourceId, false);
		}

		/// <summary>
		/// Gets all applications by article id.
		/// </summary>
		/// <param name="articleId">The article id.</param>
		/// <returns>List&lt;Application&gt;.</returns>
		public List<Application> GetAllByArticleId(int articleId)
		{
			return _applicationContext.SelectAllByArticleId(articleId);
		}

		/// <summary>
		/// Gets all related by message view id.
		/// </summary>
		/// <param name="messageViewId">The message view identifier.</param>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="orderBy">The order by.</param>
		/// <param name="sourceIds">The source ids.</param>
		/// <returns>IList&lt;Application&gt;.</returns>
		public IList<Application> GetAllRelatedByMessageViewId(int messageViewId, int numberOfItems, int page, string filter = "", string orderBy = null, int[] sourceIds = null)
		{
			// orderBy and sourceIds default to null rather than to empty values, and both are
			// passed to the data layer unchanged.
			return _applicationContext.SelectAllRelatedByMessageViewId(messageViewId, numberOfItems, page, filter, orderBy, sourceIds);
		}

		/// <summary>
		/// Counts all related by message view id.
		/// </summary>
		/// <param name="messageViewId">The message view identifier.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="sourceIds">The source ids.</param>
		/// <returns>The total number of items.</returns>
		public int CountAllRelatedByMessageViewId(int messageViewId, string filter = "", int[] sourceIds = null)
		{
			return _applicationContext.CountAllRelatedByMessageViewId(messageViewId, filter, sourceIds);
		}

		/// <summary>
		/// Inserts the specified application.
		/// </summary>
		/// <param name="application">The application.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Application.</returns>
		public Application Insert(Application application, Guid correlationId)
		{
			// Callers that do not know whether the application exists yet can use Save, which
			// picks this method or Update.
			return _applicationContext.Insert(application, GetGuid(correlationId))
				;
		}

		/// <summary>
		/// Updates the specified application.
		/// </summary>
		/// <param name="application">The application.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Application.</returns>
		public Application Update(Application application, Guid correlationId)
		{
			return _applicationContext.Update(application, GetGuid(correlationId));
		}

		/// <summary>
		/// Saves the specified application.
		/// </summary>
		/// <param name="application">The application.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Application.</returns>
		public Application Save(Application application, Guid correlationId)
		{
			if (!application.ApplicationId.HasValue)
			{
				// An application without an ApplicationId is inserted. Any application that has
				// one, including a soft-deleted one being restored, is updated.
				return Insert(application, GetGuid(correlationId));
			}

			return Update(application, GetGuid(correlationId));
		}

		/// <summary>
		/// Deletes the specified application.
		/// </summary>
		/// <param name="application">The application.</param>
		/// <param name="correlationId">The correlation id.</param>
		public void Delete(Application application, Guid correlationId)
		{
			// The whole application object is handed to the data layer, whereas
			// AlarmManager.Delete passes only the id.
			_applicationContext.Delete(application, GetGuid(correlationId));
		}

		/// <summary>
		/// Undo delete.
		/// </summary>
		/// <param name="applicationId">The application id.</param>
		/// <param name="correlationId">The correlation id.</param>
		/// <returns>Application.</returns>
		public Application Restore(int applicationId, Guid correlationId)
		{
			// The row is loaded by id, its IsDeleted flag is cleared and it is written back
			// through Save, which updates it because a loaded row carries an id.
			var application = GetById(applicationId);
			if (application == null)
			{
				throw new KeyNotFoundException($"Application {applicationId} was not found.");
			}
			application.IsDeleted = false;

			return Save(application, GetGuid(correlationId));
		}

		/// <summary>
		/// Determines whether [is name available] [the specified application name].
		/// </summary>
		/// <param name="applicationName">Name of the application.</param>
		/// <returns>
		///   <c>true</c> if name is available; otherwise, <c>false</c>.
		/// </returns>
		public bool IsNameAvailable(string applicationName)
		{
			// Returns true if name is available to be used
			if (_applicationContext.SelectByName(applicationName) == null)
			{
				// Any existing application with this name, including the one being edited, makes
				// the name unavailable, because no id is excluded from the check;
				// AlarmManager.IsNameAvailable, by contrast, accepts an optional id.
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets the applications by ServiceIds or ContractIds.
		/// </summary>
		/// <param name="serviceIds">The list of service ids.</param>
		/// <param name="contractIds">The list of contract ids.</param>
		/// <param name="numberOfItems">The number of items.</param>
		/// <param name="page">The page.</param>
		/// <param name="filter">The filter.</param>
		/// <returns>A List of applications.</returns>
		public List<Application> GetAllByServiceIdsOrContractIds(List<int> serviceIds, List<int> contractIds, int numberOfItems = -1, int page = -1, string filter = "")
		{
			// Both id lists and the -1 paging defaults are passed through unchanged; how the two
			// lists combine is decided by the data layer.
			return this._applicationContext.SelectByServiceIdsOrContractIds(serviceIds, contractIds, numberOfItems, page, filter);
		}

		/// <summary>
		/// Light-model fetch by explicit ids.
		/// </summary>
		/// <param name="applicationIds">The application id selection.</param>
		/// <param name="includeDeleted">Whether soft-deleted rows are included.</param>
		/// <returns>The resolved light-model applications.</returns>
		public List<Application> GetLightByApplicationIds(List<int> applicationIds, bool includeDeleted)
		{
			// includeDeleted has no default here, so callers must choose whether soft-deleted rows
			// come back among the light models.
			return this._applicationContext.SelectLightByApplicationIds(applicationIds, includeDeleted);
		}
	}
}
