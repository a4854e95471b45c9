/*
 * Gives callers one entry point for log agent records: each method forwards to a LogAgents data
 * context built from the same connection string and user in the constructor, and some add caching
 * from the base class. Reads go straight to the context, while Save and Delete clear every cached
 * entry whose key starts with the class prefix, which covers both cached lookups below.
 * CreateIfNotExistsByValueId turns an unknown value id into a stored agent, inserting a
 * placeholder or restoring a deleted row.
 */
using System;
using System.Collections.Generic;

using Microsoft.Extensions.Logging;

using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Factories;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.DAL.Interfaces.Config;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	public class LogAgentManager : BaseManager
	{
		private readonly LogAgents logAgentsContext;

		public LogAgentManager(string connectionString, string currentUser)
			: base(connectionString, currentUser)
		{
			this.logAgentsContext = new LogAgents(connectionString, currentUser);
		}


		/// <summary>
		/// The GetAll and GetAllActive pairs differ only in the boolean passed first to SelectAll
		/// or CountAll: true in the plain variants, false in the Active ones.
		/// </summary>
		public List<LogAgent> GetAll()
		{
			return this.logAgentsContext.SelectAll(true);
		}

		public List<LogAgent> GetAllActive()
		{
			return this.logAgentsContext.SelectAll(false);
		}

		public List<LogAgent> GetAll(int numberOfItems, int page, string filter, long? filterByLogAgentValueId, string orderBy = null)
		{
			return this.logAgentsContext.SelectAll(true, numberOfItems, page, filter, filterByLogAgentValueId, orderBy);
		}

		public List<LogAgent> GetAllActive(int numberOfItems, int page, string filter, long? filterByLogAgentValueId, string orderBy = null)
		{
			return this.logAgentsContext.SelectAll(false, numberOfItems, page, filter, filterByLogAgentValueId, orderBy);
		}

		public List<LogAgent> GetAllByLogViewId(int messageViewId)
		{
			// Passes -1 for item count and page with no filter or order, the same values
			// GetAllActiveByLogViewId uses by default.
			return this.logAgentsContext.SelectAllByLogViewId(messageViewId, true, -1, -1, null, null);
		}

		public List<LogAgent> GetAllActiveByLogViewId(int logViewId, int numberOfItems = -1, int page = -1, string filter = null, string orderBy = null)
		{
			return this.logAgentsContext.SelectAllByLogViewId(logViewId, false, numberOfItems, page, filter, orderBy);
		}

		public int CountByLogViewId(bool includeDeleted, int logViewId, string filter)
		{
			return this.logAgentsContext.CountByLogViewId(includeDeleted, logViewId, filter);
		}

		public LogAgent GetById(int logAgentId)
		{
			return this.logAgentsContext.SelectById(logAgentId);
		}

		public LogAgent GetByName(string name)
		{
			return this.logAgentsContext.SelectByName(name);
		}

		public int CountAll(string filter, long? filterByLogAgentValueId)
		{
			return this.logAgentsContext.CountAll(true, filter, filterByLogAgentValueId);
		}

		public int CountAllActive(string filter, long? filterByLogAgentValueId)
		{
			return this.logAgentsContext.CountAll(false, filter, filterByLogAgentValueId);
		}

		public void Delete(LogAgent logAgent, Guid correlationId)
		{
			this.logAgentsContext.Delete(logAgent, GetGuid(correlationId));
			this.InvalidateCache();
		}

		public void Restore(LogAgent logAgent, Guid correlationId)
		{
			this.logAgentsContext.Restore(logAgent, GetGuid(correlationId));
			// Mirrors the restore on the caller's object so it matches the stored row without a
			// reload.
			logAgent.IsDeleted = false;
		}

		public LogAgent Save(LogAgent logAgent, Guid correlationId)
		{
			LogAgent madeChangeLogAgent;
			// An id above zero means an existing row to update; a null, zero or negative id
			// inserts. Example: LogAgentId = 0 goes to Insert.
			if (logAgent.LogAgentId.HasValue && logAgent.LogAgentId > 0)
			{
				madeChangeLogAgent = this.logAgentsContext.Update(logAgent, GetGuid(correlationId));
			}
			else
			{
				madeChangeLogAgent = this.logAgentsContext.Insert(logAgent, GetGuid(correlationId));
			}

			this.InvalidateCache();

			return madeChangeLogAgent;
		}

		public bool IsLogAgentBizTalkLogAgent(long logAgentValueId)
		{
			var cacheKey = $"LogAgentManager_IsLogAgentBizTalkLogAgent_{logAgentValueId}";

			// The result is cached per value id for five minutes; the key starts with the class
			// prefix, so InvalidateCache drops it.
			return this._cache.GetOrAdd(cacheKey, () => this.IsLogAgentBizTalkLogAgentInternal(logAgentValueId), DateTimeOffset.Now.AddMinutes(5));
		}

		private bool IsLogAgentBizTalkLogAgentInternal(long logAgentValueId)
		{
			var logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId);

			return logAgent != null && logAgent.BizTalkLogAgent != null;
		}

		public LogAgent CreateIfNotExistsByValueId(long logAgentValueId, Guid correlationId)
		{
			string cacheKey = $"LogAgentManager_ValueId_{logAgentValueId}";

			// For one minute after the first call per value id, the cached agent is returned
			// without reaching the database, so the factory, and the correlation id it carries,
			// runs only on a cache miss.
			return this._cache.GetOrAdd(cacheKey, () => this.CreateIfNotExistsByValueIdInternal(logAgentValueId, GetGuid(correlationId)), DateTimeOffset.Now.AddMinutes(1));
		}

		internal LogAgent CreateIfNotExistsByValueIdInternal(long logAgentValueId, Guid correlationId)
		{
			var logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId);

			if (logAgent == null)
			{
				// Unknown value ids get a placeholder name that embeds the id, e.g. value id 42
				// gives "Not Set (Value Id 42)".
				logAgent = this.logAgentsContext.Insert(new LogAgent { LogAgentValueId = logAgentValueId, Description = "Inserted from some external service", Name = $"Not Set (Value Id {logAgentValueId})" }, GetGuid(correlationId));
			}
			else if (logAgent.IsDeleted)
			{
				this.logAgentsContext.Restore(logAgent, GetGuid(correlationId));
				// Reselects after restoring so the returned object reflects the stored row rather
				// than the deleted copy.
				logAgent = this.logAgentsContext.SelectByValueId(logAgentValueId);
			}

			return logAgent;
		}

		public LogAgent GetByLogAgentValueId(long logAgentValueId)
		{
			return this.logAgentsContext.SelectByValueId(logAgentValueId);
		}

		public bool IsNameAvailable(string logAgentName)
		{
			// A name counts as available only when SelectByName finds no agent.
			return this.logAgentsContext.SelectByName(logAgentName) == null;
		}

		public void InvalidateCache()
		{
			this._cache.Invalidate(new List<string>()
			{
				"LogAgentManager_", // Every thing in class
			});
		}

		public List<LogAgent> GetAllByEndPointsInLogView(int id, int numberOfItems = -1, int page = -1, string filter = null)
		{
			return this.logAgentsContext.SelectAllByEndPointsInLogView(id, numberOfItems, page, filter);
		}
	}
}
