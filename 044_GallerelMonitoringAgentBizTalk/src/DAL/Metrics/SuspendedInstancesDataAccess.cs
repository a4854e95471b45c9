/*
 * Reads and writes suspended-instance records and their comments through SQL Server stored
 * procedures, using Dapper over connections supplied by the DataAccessConnect base class. Each
 * read comes as a synchronous method plus an Async twin that sends the same procedure and
 * parameters but also takes an optional command timeout and a cancellation token, while the writes
 * are synchronous only. Each call builds its own DynamicParameters, and, apart from the counts
 * routed through the base Count helper, obtains its connection in a using block that ends before
 * the method returns, so no connection or parameter state is shared between calls. Lists of ids
 * and application names go out as table-valued parameters, and the history queries share one
 * helper that reduces a reason-filter list to a single isTerminated value.
 */
using Dapper;
using Gallerel.Libraries.Common.Sql.DAL.Base;
using Gallerel.MonitoringAgent.BizTalk.DAL.TableTypes;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.BizTalk;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.MonitoringAgent.BizTalk.DAL.Metrics
{
	/// <summary>
	/// Data access for the suspended-instance tables; every method maps to one stored procedure,
	/// whose name is passed with CommandType.StoredProcedure rather than as SQL text.
	/// </summary>
	public class SuspendedInstancesDataAccess : DataAccessConnect
	{
		/// <summary>
		/// The connection string is handed to the base class, which supplies GetSqlConnection and
		/// Count.
		/// </summary>
		public SuspendedInstancesDataAccess(string connectionString)
			: base(connectionString)
		{
		}

		/// <summary>
		/// Adds a comment to a suspended instance via Comments_Insert; it is public, unlike the
		/// other data methods, which are internal. The result of Execute is discarded, so the
		/// caller learns nothing about rows written, and a database error surfaces as an exception.
		/// </summary>
		public void InsertComment(Comment comment)
		{
			// Parameter names must match the procedure's own parameter names, since Dapper binds
			// them by name.
			var parameters = new DynamicParameters();
			parameters.Add("suspendedInstanceId", comment.SuspendedInstanceId);
			parameters.Add("text", comment.Text);
			parameters.Add("createdBy", comment.CreatedBy);

			using (var connection = GetSqlConnection())
			{
				connection.Execute(
					sql: "Comments_Insert",
					param: parameters,
					commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Writes one suspended instance via SuspendedInstances_Insert, copying each model field
		/// into a parameter of matching name. resumeTryCount is not read from the item but passed
		/// separately and defaults to 0, so a caller re-inserting a known instance must supply the
		/// count itself.
		/// </summary>
		internal void Insert(SuspendedInstance item, int resumeTryCount = 0)
		{
			var parameters = new DynamicParameters();

			parameters.Add("suspendedInstanceId", item.SuspendedInstanceId);
			parameters.Add("localInterchangeId", item.LocalInterchangeId);
			parameters.Add("activityIdentity", item.ActivityIdentity);
			parameters.Add("suspendedInstanceType", item.SuspendedInstanceType);
			parameters.Add("class", item.Class);
			parameters.Add("creationTime", item.CreationTime);
			parameters.Add("suspendTime", item.SuspendTime);
			parameters.Add("application", item.Application);
			parameters.Add("serviceType", item.ServiceType);
			parameters.Add("serviceName", item.ServiceName);
			// Null, empty and whitespace-only URIs are all sent as NULL, so "", " " and null store
			// the same way; any other value is sent unchanged, surrounding spaces included.
			parameters.Add("serviceURI", string.IsNullOrWhiteSpace(item.ServiceURI) ? null : item.ServiceURI);
			parameters.Add("errorCode", item.ErrorCode);
			parameters.Add("errorDescription", item.ErrorDescription);
			parameters.Add("resumeTryCount", resumeTryCount);

			using (var connection = GetSqlConnection())
			{
				connection.Execute(
						 sql: "SuspendedInstances_Insert",
						 param: parameters,
						 commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Counts active suspended instances through the base Count helper; the parameter set is
		/// empty because the procedure is given no arguments.
		/// </summary>
		internal long CountAllActive()
		{
			var parameters = new DynamicParameters();

			return this.Count("SuspendedInstances_CountAllActive", parameters);
		}

		/// <summary>
		/// Async twin of CountAllActive. It reads the first column as int and widens it to long; if
		/// the procedure returns no row, FirstOrDefault yields 0. ConfigureAwait(false) lets the
		/// continuation run without returning to the caller's synchronization context.
		/// </summary>
		internal async Task<long> CountAllActiveAsync(int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var parameters = new DynamicParameters();

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<int>
					(new CommandDefinition("SuspendedInstances_CountAllActive", parameters, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.FirstOrDefault();
			}
		}

		/// <summary>
		/// Applies both windows, creation time and end time, sending all four bounds to
		/// SuspendedInstances_CountAll; CountAllCreated and CountAllEnded call the same procedure
		/// with only one pair each. How the bounds compare (inclusive or not) is decided inside the
		/// procedure.
		/// </summary>
		internal long CountAllCreatedAndEnded(DateTime creationTimeStart, DateTime creationTimeEnd, DateTime endTimeStart, DateTime endTimeEnd)
		{
			var parameters = new DynamicParameters();

			parameters.Add("creationTimeStart", creationTimeStart);
			parameters.Add("creationTimeEnd", creationTimeEnd);
			parameters.Add("endTimeStart", endTimeStart);
			parameters.Add("endTimeEnd", endTimeEnd);

			return this.Count("SuspendedInstances_CountAll", parameters);
		}

		/// <summary>
		/// Async twin of CountAllCreatedAndEnded with the same four bounds; an empty result gives
		/// 0.
		/// </summary>
		internal async Task<long> CountAllCreatedAndEndedAsync(DateTime creationTimeStart, DateTime creationTimeEnd, DateTime endTimeStart, DateTime endTimeEnd, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var parameters = new DynamicParameters();

			parameters.Add("creationTimeStart", creationTimeStart);
			parameters.Add("creationTimeEnd", creationTimeEnd);
			parameters.Add("endTimeStart", endTimeStart);
			parameters.Add("endTimeEnd", endTimeEnd);

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<int>
					(new CommandDefinition("SuspendedInstances_CountAll", parameters, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.FirstOrDefault();
			}
		}
		/// <summary>
		/// Sends only the creation-time pair; endTimeStart and endTimeEnd are never added, so the
		/// procedure runs without them.
		/// </summary>
		internal long CountAllCreated(DateTime creationTimeStart, DateTime creationTimeEnd)
		{
			var parameters = new DynamicParameters();

			parameters.Add("creationTimeStart", creationTimeStart);
			parameters.Add("creationTimeEnd", creationTimeEnd);

			return this.Count("SuspendedInstances_CountAll", parameters);
		}

		/// <summary>
		/// Async twin of CountAllCreated; the int result is widened to long, and no row gives 0.
		/// </summary>
		internal async Task<long> CountAllCreatedAsync(DateTime creationTimeStart, DateTime creationTimeEnd, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var parameters = new DynamicParameters();

			parameters.Add("creationTimeStart", creationTimeStart);
			parameters.Add("creationTimeEnd", creationTimeEnd);

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<int>
					(new CommandDefinition("SuspendedInstances_CountAll", parameters, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.FirstOrDefault();
			}
		}

		/// <summary>
		/// Mirror of CountAllCreated: only the end-time pair is sent to
		/// SuspendedInstances_CountAll, the creation-time pair is left out.
		/// </summary>
		internal long CountAllEnded(DateTime endTimeStart, DateTime endTimeEnd)
		{
			var parameters = new DynamicParameters();

			parameters.Add("endTimeStart", endTimeStart);
			parameters.Add("endTimeEnd", endTimeEnd);

			return this.Count("SuspendedInstances_CountAll", parameters);
		}

		/// <summary>
		/// Async twin of CountAllEnded; the int result is widened to long, and no row gives 0.
		/// </summary>
		internal async Task<long> CountAllEndedAsync(DateTime endTimeStart, DateTime endTimeEnd, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var parameters = new DynamicParameters();

			parameters.Add("endTimeStart", endTimeStart);
			parameters.Add("endTimeEnd", endTimeEnd);

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<int>
					(new CommandDefinition("SuspendedInstances_CountAll", parameters, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.FirstOrDefault();
			}
		}

		/// <summary>
		/// Counts history rows using the same filters as SelectHistory, minus the paging values.
		/// The long returned by the base Count helper is cast to int.
		/// </summary>
		internal int CountHistory(int suspendedInstanceType, List<int> filters,
									  DateTime dateTimeFrom, DateTime dateTimeTo, List<App> filterApplicationNames, string errorDescription = null, string serviceName = null, string filterActivityIdentity = null)
		{
			var parameters = new DynamicParameters();

			parameters.Add("suspendedInstanceType", suspendedInstanceType);
			parameters.Add("serviceName", serviceName);
			parameters.Add("errorDescription", errorDescription);
			parameters.Add("dateTimeFrom", dateTimeFrom);
			parameters.Add("dateTimeTo", dateTimeTo);
			// Only the first element of filters affects this value; see GetIncludeWhereByReason.
			parameters.Add("isTerminated", GetIncludeWhereByReason(filters));
			parameters.Add("filterActivityIdentity", filterActivityIdentity);

			// A null application list still sends an empty string table, so the table-valued
			// parameter is always present and the procedure sees zero names rather than a missing
			// argument.
			if (filterApplicationNames == null)
				parameters.AddStringTable(new List<string>(), "filterApplicationNames");
			else
			{
				// Only each App's Name is sent; duplicate names are kept as they are.
				var apps = filterApplicationNames.Select(v => v.Name).ToList();

				parameters.AddStringTable(apps, "filterApplicationNames");
			}

			return (int)this.Count("SuspendedInstances_CountHistory", parameters);
		}

		/// <summary>
		/// Async twin of CountHistory with identical filter handling; it reads the count directly
		/// as int, and an empty result gives 0.
		/// </summary>
		internal async Task<int> CountHistoryAsync(int suspendedInstanceType, List<int> filters,
									  DateTime dateTimeFrom, DateTime dateTimeTo, List<App> filterApplicationNames, string errorDescription = null, string serviceName = null, string filterActivityIdentity = null, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var parameters = new DynamicParameters();

			parameters.Add("suspendedInstanceType", suspendedInstanceType);
			parameters.Add("serviceName", serviceName);
			parameters.Add("errorDescription", errorDescription);
			parameters.Add("dateTimeFrom", dateTimeFrom);
			parameters.Add("dateTimeTo", dateTimeTo);
			parameters.Add("isTerminated", GetIncludeWhereByReason(filters));
			parameters.Add("filterActivityIdentity", filterActivityIdentity);

			// Same null-to-empty-table rule as CountHistory.
			if (filterApplicationNames == null)
				parameters.AddStringTable(new List<string>(), "filterApplicationNames");
			else
			{
				var apps = filterApplicationNames.Select(v => v.Name).ToList();

				parameters.AddStringTable(apps, "filterApplicationNames");
			}

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<int>
					(new CommandDefinition("SuspendedInstances_CountHistory", parameters, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.FirstOrDefault();
			}
		}

		/// <summary>
		/// Look at the first item in the list to determine what to include in the where clause.
		/// </summary>
		/// <param name="ids"></param>
		/// <returns></returns>
		private static int? GetIncludeWhereByReason(List<int> ids)
		{
			// Include all rows.
			if (ids == null || ids.Count == 0)
				return -1;

			// Use IsTerminated as filter
			if (ids[0] == 0)
				return 0;

			// Any other first value passes through unchanged, so the result is -1 for a null or
			// empty list and ids[0] otherwise: [] gives -1, [0, 2] gives 0, [3, 1] gives 3. The
			// int? return is never null here.
			return ids[0];
		}

		/// <summary>
		/// Returns counts of active suspended instances grouped by application; byServiceName is
		/// passed to the procedure as a flag. buffered: true makes Dapper read every row before the
		/// using block disposes the connection, so the returned list does not depend on an open
		/// connection.
		/// </summary>
		internal List<GroupCountByApplication> GroupCountByApplication(int suspendedInstanceType, bool byServiceName = false)
		{
			var p = new DynamicParameters();
			// The leading @ here and the bare names used elsewhere in this class name the same
			// parameter; Dapper strips the prefix.
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages
			p.Add("@byServiceName", byServiceName);

			using (var connection = GetSqlConnection())
			{

				// The buffered rows are copied into a new List, which is the declared return type.
				return new List<GroupCountByApplication>(connection.Query<GroupCountByApplication>("SuspendedInstances_GroupCountAllActiveByApplication", p, buffered: true, commandType: CommandType.StoredProcedure));
			}
		}

		/// <summary>
		/// Async twin of GroupCountByApplication; ToList materializes the rows before the
		/// connection is disposed.
		/// </summary>
		internal async Task<List<GroupCountByApplication>> GroupCountByApplicationAsync(int suspendedInstanceType, bool byServiceName = false, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages
			p.Add("@byServiceName", byServiceName);

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<GroupCountByApplication>
					(new CommandDefinition("SuspendedInstances_GroupCountAllActiveByApplication", p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.ToList();
			}
		}

		/// <summary>
		/// Returns the ids of active suspended instances of one type as a HashSet, so any duplicate
		/// ids collapse into one entry and membership tests are constant time.
		/// </summary>
		internal HashSet<Guid> SelectActiveSuspendedInstanceIds(int suspendedInstanceType)
		{
			using (var connection = GetSqlConnection())
			{
				var p = new DynamicParameters();
				p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages

				// Buffered so the set is fully built from read rows before the connection is
				// disposed.
				return new HashSet<Guid>(connection.Query<Guid>("SuspendedInstances_SelectAll_SuspendedInstanceId", p, buffered: true, commandType: CommandType.StoredProcedure));
			}
		}

		/// <summary>
		/// Async twin of SelectActiveSuspendedInstanceIds; the awaited rows are copied into a
		/// HashSet inside the using block.
		/// </summary>
		internal async Task<HashSet<Guid>> SelectActiveSuspendedInstanceIdsAsync(int suspendedInstanceType, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			using (var connection = GetSqlConnection())
			{
				var p = new DynamicParameters();
				p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages

				// Execute query.
				var result = await connection.QueryAsync<Guid>
					(new CommandDefinition("SuspendedInstances_SelectAll_SuspendedInstanceId", p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return new HashSet<Guid>(result);
			}
		}

		/// <summary>
		/// Looks up stored resume try counts for the given ids, which go to the procedure as a Guid
		/// table parameter named data.
		/// </summary>
		internal List<SuspendedInstanceResumeTryCount> SelectResumeTryCount(List<Guid> ids)
		{
			var p = new DynamicParameters();
			p.AddGuidTable(ids, "data");

			using (var connection = GetSqlConnection())
			{
				// ToList over a buffered query returns plain in-memory rows, so nothing is read
				// after the connection closes.
				return connection.Query<SuspendedInstanceResumeTryCount>("SuspendedInstances_SelectResumeTryCount", p, buffered: true, commandType: CommandType.StoredProcedure).ToList();
			}
		}

		/// <summary>
		/// Async twin of SelectResumeTryCount, passing the same Guid table plus timeout and token.
		/// </summary>
		internal async Task<List<SuspendedInstanceResumeTryCount>> SelectResumeTryCountAsync(List<Guid> ids, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var p = new DynamicParameters();
			p.AddGuidTable(ids, "data");

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<SuspendedInstanceResumeTryCount>
					(new CommandDefinition("SuspendedInstances_SelectResumeTryCount", p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.ToList();
			}
		}

		/// <summary>
		/// Reads suppression information for the listed instances, sent as a Guid table parameter
		/// named guids, one procedure call for the whole list.
		/// </summary>
		internal List<SuspendedInstanceMgmtInfo> SelectSuppressed(List<Guid> guids)
		{
			var p = new DynamicParameters();
			p.AddGuidTable(guids, "guids");

			using (var connection = GetSqlConnection())
			{
				return connection.Query<SuspendedInstanceMgmtInfo>("SuspendedInstances_SelectIsSuppressedByGuids", p, buffered: true, commandType: CommandType.StoredProcedure).ToList();
			}
		}

		/// <summary>
		/// Async twin of SelectSuppressed with the same guids table.
		/// </summary>
		internal async Task<List<SuspendedInstanceMgmtInfo>> SelectSuppressedAsync(List<Guid> guids, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var p = new DynamicParameters();
			p.AddGuidTable(guids, "guids");

			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<SuspendedInstanceMgmtInfo>
					(new CommandDefinition("SuspendedInstances_SelectIsSuppressedByGuids", p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.ToList();
			}
		}

		/// <summary>
		/// Sets the suppressed flag to one value for every guid in the list in a single procedure
		/// call and returns the count Execute reports.
		/// </summary>
		internal int UpdateSuppressed(List<Guid> guids, bool suppressed)
		{
			var p = new DynamicParameters();
			p.AddGuidTable(guids, "guids");

			p.Add("@suppress", suppressed);

			using (var connection = GetSqlConnection())
			{
				return connection.Execute("SuspendedInstances_UpdateIsSuppressedByGuids", p, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Passes an instance's id, type and endTime to SuspendedInstances_End. endTime is a
		/// DateTimeOffset, unlike the DateTime bounds the count and select methods take, so its
		/// offset is sent with it.
		/// </summary>
		internal void EndLogDateTime(Guid suspendedInstanceId, int suspendedInstanceType, DateTimeOffset endTime)
		{
			var p = new DynamicParameters();
			p.Add("suspendedInstanceId", suspendedInstanceId);
			p.Add("suspendedInstanceType", suspendedInstanceType);
			p.Add("endTime", endTime);

			using (var connection = GetSqlConnection())
			{
				connection.Execute("SuspendedInstances_End", p, commandType: CommandType.StoredProcedure);
			}
		}
		/// <summary>
		/// Stores the terminated flag and lastManagedBy for one instance; the result of Execute is
		/// discarded.
		/// </summary>
		internal void Update(Guid suspendedInstanceId, bool isTerminated, string lastManagedBy)
		{
			var p = new DynamicParameters();
			p.Add("suspendedInstanceId", suspendedInstanceId);
			p.Add("isTerminated", isTerminated);
			p.Add("lastManagedBy", lastManagedBy);

			using (var connection = GetSqlConnection())
			{
				connection.Execute("SuspendedInstances_Update", p, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Loads every instance of one type from SuspendedInstances_SelectAll into a list, read in
		/// full before the connection is disposed.
		/// </summary>
		internal List<SuspendedInstance> SelectSuspendedInstancs(int suspendedInstanceType)
		{
			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages

			using (var connection = GetSqlConnection())
			{
				return new List<SuspendedInstance>(connection.Query<SuspendedInstance>("SuspendedInstances_SelectAll", p, buffered: true, commandType: CommandType.StoredProcedure));
			}
		}

		/// <summary>
		/// Async twin of SelectSuspendedInstancs with timeout and cancellation support.
		/// </summary>
		internal async Task<List<SuspendedInstance>> SelectSuspendedInstancsAsync(int suspendedInstanceType, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			using (var connection = GetSqlConnection())
			{
				var p = new DynamicParameters();
				p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages

				// Execute query.
				var result = await connection.QueryAsync<SuspendedInstance>
					(new CommandDefinition("SuspendedInstances_SelectAll", p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.ToList();
			}
		}

		/// <summary>
		/// Filters by application as well as the date window; the overload without application
		/// calls a different procedure instead of sending a null application.
		/// </summary>
		internal List<SuspendedInstance> SelectSuspendedInstancsByCreationTimeAndEndTime(int suspendedInstanceType, string application, DateTime startDate, DateTime endDate)
		{
			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages
			p.Add("@application", application);
			p.Add("@startDate", startDate);
			p.Add("@endDate", endDate);

			// Delegates to the private Query helper, which owns the connection lifetime.
			return Query("SuspendedInstances_SelectByApplicationAndCreationTimeAndEndTime", p);
		}

		/// <summary>
		/// No application parameter is sent here; the overload is chosen by the argument list, and
		/// SuspendedInstances_SelectByCreationTimeAndEndTime is used instead.
		/// </summary>
		internal List<SuspendedInstance> SelectSuspendedInstancsByCreationTimeAndEndTime(int suspendedInstanceType, DateTime startDate, DateTime endDate)
		{
			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages
			p.Add("@startDate", startDate);
			p.Add("@endDate", endDate);

			return Query("SuspendedInstances_SelectByCreationTimeAndEndTime", p);
		}

		/// <summary>
		/// Async twin of the application overload; timeout and token are forwarded to QueryAsync.
		/// </summary>
		internal async Task<List<SuspendedInstance>> SelectSuspendedInstancsByCreationTimeAndEndTimeAsync(int suspendedInstanceType, string application, DateTime startDate, DateTime endDate, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages
			p.Add("@application", application);
			p.Add("@startDate", startDate);
			p.Add("@endDate", endDate);

			return await QueryAsync("SuspendedInstances_SelectByApplicationAndCreationTimeAndEndTime", p, commandTimeoutSeconds, cancellationToken)
							.ConfigureAwait(false);
		}

		/// <summary>
		/// Async twin of the overload without application, using the same procedure and forwarding
		/// timeout and token to QueryAsync.
		/// </summary>
		internal async Task<List<SuspendedInstance>> SelectSuspendedInstancsByCreationTimeAndEndTimeAsync(int suspendedInstanceType, DateTime startDate, DateTime endDate, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstanceType); //suspendedInstanceType = 1 == MessageBox messages
			p.Add("@startDate", startDate);
			p.Add("@endDate", endDate);

			return await QueryAsync("SuspendedInstances_SelectByCreationTimeAndEndTime", p, commandTimeoutSeconds, cancellationToken)
							.ConfigureAwait(false);
		}

		/// <summary>
		/// Returns one page of history rows: numberOfItems and page go to the procedure, which does
		/// the paging, together with the same filters CountHistory takes.
		/// </summary>
		internal List<SuspendedInstance> SelectHistory(int suspendedInstancesType, int numberOfItems, int page,
															List<int> filters,
															DateTime dateTimeFrom, DateTime dateTimeTo, List<App> filterApplicationNames, string errorDescription = null, string serviceName = null, string filterActivityIdentity = null)
		{
			// apps starts empty, so a null filterApplicationNames still sends an empty table, as
			// in CountHistory.
			var apps = new List<string>();
			if (filterApplicationNames != null)
				apps = filterApplicationNames.Select(v => v.Name).ToList();

			var p = new DynamicParameters();
			p.Add("@suspendedInstanceType", suspendedInstancesType);
			p.AddStringTable(apps, "filterApplicationNames");
			p.Add("@numberOfItems", numberOfItems);
			p.Add("@page", page);
			p.Add("@serviceName", serviceName);
			p.Add("@errorDescription", errorDescription);
			p.Add("@dateTimeFrom", dateTimeFrom);
			p.Add("@dateTimeTo", dateTimeTo);
			// The reason filters are reduced to one value, as in CountHistory: an empty or null
			// list sends -1.
			p.Add("@isTerminated", GetIncludeWhereByReason(filters));
			p.Add("@filterActivityIdentity", filterActivityIdentity);

			using (var connection = GetSqlConnection())
			{
				return new List<SuspendedInstance>(connection.Query<SuspendedInstance>("SuspendedInstances_SelectHistory", p, buffered: true, commandType: CommandType.StoredProcedure));
			}
		}

		/// <summary>
		/// Async twin of SelectHistory; the parameters are built inside the using block but carry
		/// the same values, plus timeout and token.
		/// </summary>
		internal async Task<List<SuspendedInstance>> SelectHistoryAsync(int suspendedInstancesType, int numberOfItems, int page,
															List<int> filters,
															DateTime dateTimeFrom, DateTime dateTimeTo, List<App> filterApplicationNames, string errorDescription = null, string serviceName = null, string filterActivityIdentity = null, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			var apps = new List<string>();
			if (filterApplicationNames != null)
				apps = filterApplicationNames.Select(v => v.Name).ToList();

			using (var connection = GetSqlConnection())
			{
				var p = new DynamicParameters();
				p.Add("@suspendedInstanceType", suspendedInstancesType);
				p.AddStringTable(apps, "filterApplicationNames");
				p.Add("@numberOfItems", numberOfItems);
				p.Add("@page", page);
				p.Add("@serviceName", serviceName);
				p.Add("@errorDescription", errorDescription);
				p.Add("@dateTimeFrom", dateTimeFrom);
				p.Add("@dateTimeTo", dateTimeTo);
				p.Add("@isTerminated", GetIncludeWhereByReason(filters));
				p.Add("@filterActivityIdentity", filterActivityIdentity);

				// Execute query.
				var result = await connection.QueryAsync<SuspendedInstance>
					(new CommandDefinition("SuspendedInstances_SelectHistory", p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.ToList();
			}
		}

		/// <summary>
		/// Passes the retention in days to SuspendedInstances_Cleanup; the procedure decides which
		/// rows are old enough to remove, and nothing is returned.
		/// </summary>
		internal void Cleanup(int daysToKeepSuspendedInstances)
		{
			var p = new DynamicParameters();
			p.Add("daysToKeepSuspendedInstances", daysToKeepSuspendedInstances);

			using (var connection = GetSqlConnection())
			{
				connection.Execute("SuspendedInstances_Cleanup", p, commandType: CommandType.StoredProcedure);
			}
		}

		/// <summary>
		/// Shared by the synchronous date-window selects: runs the named procedure with the given
		/// parameters and returns the rows as a list, buffered so they are read before the
		/// connection is disposed.
		/// </summary>
		private List<SuspendedInstance> Query(string storedProcedure, DynamicParameters p)
		{
			using (var connection = GetSqlConnection())
			{
				return new List<SuspendedInstance>(connection.Query<SuspendedInstance>(storedProcedure, p, buffered: true, commandType: CommandType.StoredProcedure));
			}
		}

		/// <summary>
		/// Async counterpart of Query, used by the async date-window selects; the timeout and token
		/// go into the CommandDefinition, and ToList runs before the connection is disposed.
		/// </summary>
		private async Task<List<SuspendedInstance>> QueryAsync(string storedProcedure, DynamicParameters p, int? commandTimeoutSeconds = null, CancellationToken cancellationToken = default)
		{
			using (var connection = GetSqlConnection())
			{
				// Execute query.
				var result = await connection.QueryAsync<SuspendedInstance>
					(new CommandDefinition(storedProcedure, p, commandTimeout: commandTimeoutSeconds, commandType: CommandType.StoredProcedure, cancellationToken: cancellationToken))
							.ConfigureAwait(continueOnCapturedContext: false);

				// Return result;
				return result.ToList();
			}
		}
	}
}
