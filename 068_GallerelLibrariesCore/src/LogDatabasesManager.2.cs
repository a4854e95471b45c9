/*
 * Manages log database records and answers which databases hold data for a time range. The full
 * list and the active database are cached for one minute and per-database availability for twenty
 * seconds; all three cache keys share the LogDatabasesManager_ prefix, so InvalidateCache, called
 * after Save and Delete, drops them together. SelectLogDatabasesInInterval and GetByServerAndName
 * both work on the cached GetAll list, so they can lag a change made elsewhere by up to a minute.
 * Report, maintenance and access methods pass straight to the LogDatabases context.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Gallerel.Libraries.Core.Extensions;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL.Config;
using Gallerel.Libraries.Model.Api.v4.LogDatabaseReport;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core
{
	public class LogDatabasesManager : BaseManager
	{
		private readonly LogDatabases logDatabasesContext;
		private const string cacheKey_GetAll = "LogDatabasesManager_GetAll";
		private const string cacheKey_GetActive = "LogDatabasesManager_GetActive";
		private const string cacheKey_IsAvailable = "LogDatabasesManager_IsAvailable";

		public LogDatabasesManager(string connectionString, string domainUser) : base(connectionString, domainUser)
		{
			this.logDatabasesContext = new LogDatabases(connectionString, domainUser);
		}

		public List<LogDatabase> GetAll()
		{
			return this._cache.GetOrAdd(cacheKey_GetAll, () => this.logDatabasesContext.SelectAll(), DateTimeOffset.Now.AddMinutes(1));
		}

		public List<LogDatabase> GetAll(int numberOfItems, int page, string filter, string orderBy = "")
		{
			return this.logDatabasesContext.SelectAll(numberOfItems, page, filter, orderBy);
		}

		public LogDatabase GetById(int logDatabaseId)
		{
			return this.logDatabasesContext.SelectById(logDatabaseId);
		}

		public LogDatabase GetArchiveTime(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.SelectArchiveTime(logDatabase);
		}

		public virtual int CountAll(string filter)
		{
			return this.logDatabasesContext.CountAll(filter);
		}

		public List<KeyValuePair<string, string>> GetPropertiesForLogDatabase(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetPropertiesForLogDatabase(logDatabase);
		}

		public LogDatabaseReport LogDatabaseReport(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetLogDatabaseReport(logDatabase);
		}

		public List<LogDatabaseReportIndex> LogDatabaseReport_Indexes(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetLogDatabaseReportIndexes(logDatabase);
		}

		public List<LogDatabaseReportBackup> LogDatabaseReport_Backups(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetLogDatabaseReportBackups(logDatabase);
		}

		public LogDatabaseReportServer LogDatabaseReport_Server(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetLogDatabaseReportServer(logDatabase);
		}

		public LogDatabaseReportInformation LogDatabaseReport_Information(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetLogDatabaseReportInformation(logDatabase);
		}

		public List<LogDatabaseReportEventCount> LogDatabaseReport_EventCount(LogDatabase logDatabase)
		{
			return this.logDatabasesContext.GetLogDatabaseReportEventCount(logDatabase);
		}

		public LogDatabase Save(LogDatabase logDatabase, Guid correlationId)
		{
			LogDatabase madeChangeLogDatabase;
			// Any id value, zero included, is treated as an existing row and updated; only a null
			// id inserts.
			if (logDatabase.LogDatabaseId.HasValue)
			{
				madeChangeLogDatabase = this.logDatabasesContext.Update(logDatabase, GetGuid(correlationId));
			}
			else
			{
				// FirstOrDefault yields a default pair with a null Key when no Archive entry
				// exists, which the pattern rejects; the value must then parse as boolean true
				// ("true" in any letter case) before archive dates are looked up.
				if (logDatabase.DatabaseProperties != null && logDatabase.DatabaseProperties.FirstOrDefault(k => k.Key == "Archive") is { Key: not null } pair && bool.TryParse(pair.Value, out var value) && value)
				{
					// Archive databases get their start and end dates from SelectArchiveTime
					// before insert, overwriting whatever the caller supplied.
					var archive = this.logDatabasesContext.SelectArchiveTime(logDatabase);
					logDatabase.StartDate = archive.StartDate;
					logDatabase.EndDate = archive.EndDate;
				}

				madeChangeLogDatabase = this.logDatabasesContext.Insert(logDatabase, GetGuid(correlationId));
			}

			this.InvalidateCache();

			return madeChangeLogDatabase;
		}

		public void Delete(int logDatabaseId, Guid correlationId)
		{
			this.logDatabasesContext.Delete(logDatabaseId, GetGuid(correlationId));
			this.InvalidateCache();
		}

		public List<LogDatabase> SelectLogDatabasesInInterval(DateTime fromDate, DateTime toDate, bool onlyAvailable = false)
		{
			var matchingDatabases = new List<LogDatabase>();

			// Sorting by StartDate makes the first element the oldest database, which the first
			// branch of the loop relies on.
			var all =
				this
					.GetAll()
					.OrderBy(t => t.StartDate)
					.ToList();

			if (all == null || all.Count == 0) return matchingDatabases;

			var first = all.First();

			foreach (LogDatabase logDatabase in all)
			{
				bool isMatch;
				// the oldest database also covers intervals that end before it started
				if (logDatabase.LogDatabaseId == first.LogDatabaseId && toDate < logDatabase.StartDate)
				{
					isMatch = true;
				}
				// started before the start and still running or Database inside interval [startDate, endDate]
				else if (logDatabase.EndDate != DateTime.MinValue)
				{
					// A closed database matches when the range spans it or either range end falls
					// inside it. Example: database covering day 1 to day 31, range day 15 to day
					// 40: fromDate day 15 is after day 1 and on or before day 31, so it matches.
					// An open database starting day 32 matches the same range through the else
					// branch, since day 40 is after day 32.
					isMatch = (fromDate <= logDatabase.StartDate && toDate > logDatabase.EndDate) ||
							  (fromDate > logDatabase.StartDate && fromDate <= logDatabase.EndDate) ||
							  (toDate > logDatabase.StartDate && toDate <= logDatabase.EndDate);
				}
				else // non closed database
				{
					// An EndDate of DateTime.MinValue is taken as no end, so the database matches
					// any range ending after its start.
					isMatch = toDate > logDatabase.StartDate;
				}

				if (isMatch)
				{
					if (onlyAvailable)
					{
						// With onlyAvailable, an unreachable database is skipped; availability
						// results are cached for twenty seconds per server and database.
						if (this.IsAvailable(logDatabase)) matchingDatabases.Add(logDatabase);
						continue;
					}
					matchingDatabases.Add(logDatabase);
				}
			}

			return matchingDatabases;
		}

		public LogDatabase SelectActiveLogDatabase()
		{
			return this._cache.GetOrAdd(cacheKey_GetActive, () => this.logDatabasesContext.SelectActive(), DateTimeOffset.Now.AddMinutes(1));
		}

		public List<LogDatabase> SelectAllNoneActive(bool includeReadOnly)
		{
			return this.logDatabasesContext.SelectAllNoneActive(includeReadOnly);
		}

		public bool IsAvailable(LogDatabase logDatabase)
		{
			// The key names server and database, so two records pointing at the same server and
			// database share one cached availability result.
			string cacheKey = $"{cacheKey_IsAvailable}_[{logDatabase.Server}].[{logDatabase.Database}]";

			return this._cache.GetOrAdd(cacheKey, () => this.logDatabasesContext.CheckAvailability(logDatabase), DateTimeOffset.Now.AddSeconds(20));
		}

		public bool IsAvailableOnCreate(LogDatabase logDatabase) => this.logDatabasesContext.CheckAvailabilityOnCreate(logDatabase);

		public bool IsConsistent(LogDatabase logDatabase) => this.logDatabasesContext.CheckConsistency(logDatabase);

		public void Shrink(LogDatabase logDatabase)
		{
			this.logDatabasesContext.Shrink(logDatabase);
		}

		public int IndexesReorganize(LogDatabase logDatabase) => this.logDatabasesContext.IndexesReorganize(logDatabase);

		public int SizeInMegabyte(LogDatabase logDatabase) => this.logDatabasesContext.SizeInMegabyte(logDatabase);

		public LogDatabase GetByServerAndName(string server, string databaseName)
		{
			// Matching ignores case under the current culture; SingleOrDefault throws if more than
			// one record matches and returns null when none does.
			return this.GetAll().SingleOrDefault(l => string.Compare(l.Server, server, StringComparison.CurrentCultureIgnoreCase) == 0 && string.Compare(l.Database, databaseName, StringComparison.CurrentCultureIgnoreCase) == 0);
		}

		public void GrantServicesAccess(LogDatabase logDatabase, string serviceUser, string role, Guid correlationId)
		{
			this.logDatabasesContext.GrantServicesAccess(logDatabase, serviceUser, role, GetGuid(correlationId));
		}

		public bool IsServerAndDatabaseNameAvailable(string server, string database)
		{
			// Relies on the same case-insensitive match, so a name differing only in case counts
			// as taken.
			return this.GetByServerAndName(server, database) == null;
		}

		public void VerifyLinkedServer(string linkedServerName)
		{
			this.logDatabasesContext.VerifyLinkedServer(linkedServerName);
		}

		public void InvalidateCache()
		{
			this._cache.Invalidate(new List<string>()
			{
				"LogDatabasesManager_", // Every thing in class
			});
		}
	}
}
