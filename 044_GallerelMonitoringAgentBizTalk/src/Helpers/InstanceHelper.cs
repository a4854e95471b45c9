/*
 * Lists message-box service instances for one monitored resource and shapes them for display or
 * CSV export. GetInstanceDetails loads every instance through one BizTalkOperations connection and
 * narrows the set by resource, application, service type and service-name text. It then clamps the
 * page, sorts and pages the set, converts it, and adds queue data for retrying or scheduled
 * resources. The suspended-instance helpers form a second pipeline: filter by status, date, error
 * text and activity id, then apply the reason filter, convert and mark correlated groups. That
 * pipeline then adds message types, blocking messages and comments, which come from the agent
 * database only when it is enabled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using Microsoft.BizTalk.Operations;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
	/// <summary>
	/// Class InstanceHelper.
	/// Implements the <see cref="Gallerel.MonitoringAgent.BizTalk.Helpers.BaseHelper" />.
	/// </summary>
	/// <seealso cref="Gallerel.MonitoringAgent.BizTalk.Helpers.BaseHelper" />
	public partial class InstanceHelper : BaseHelper
	{
		#region SuspendedInstance
		#region === 1. ARRANGE SUSPENDED INSTANCES === FILTERING METHODS ===

		/// <summary>
		/// Filters service instances by status (Suspended or Suspended not resumable) and application name.
		/// </summary>
		/// <param name="serviceInstancesList">The list of service instances to filter.</param>
		/// <param name="resourceName">The resource name.</param>
		/// <param name="appNameFilter">The application name filter.</param>
		/// <param name="serviceTypeId">The service type identifier.</param>
		/// <returns>Filtered collection of service instances.</returns>
		private static IEnumerable<MessageBoxServiceInstance> FilterByStatusWithServiceType(
			List<MessageBoxServiceInstance> serviceInstancesList,
			string resourceName,
			string appNameFilter,
			Guid serviceTypeId)
		{
			// The resource name is matched with an ordinal, case-sensitive Equals, so any other
			// spelling or casing falls through to the resumable branch below.
			if (resourceName.Equals("Suspended instance(s) (not resumable)"))
			{
				// Not-resumable instances are accepted whatever their service class, while the
				// resumable branch below keeps only messaging, orchestration and isolated-adapter
				// instances.
				return serviceInstancesList.Where(msi => msi.InstanceStatus == InstanceStatus.SuspendedNotResumable
										   && msi.ServiceTypeID == serviceTypeId
										   && msi.Application == appNameFilter);
			}

			return serviceInstancesList.Where(msi => msi.InstanceStatus == InstanceStatus.Suspended
							&& (msi.Class == ServiceClass.Messaging
							 || msi.Class == ServiceClass.Orchestration
							 || msi.Class == ServiceClass.IsolatedAdapter)
							&& msi.ServiceTypeID == serviceTypeId
							&& msi.Application == appNameFilter);
		}

		/// <summary>
		/// Filters suspended instances by date range and error description.
		/// </summary>
		/// <param name="suspendedInstancesList">The list of suspended instances to filter.</param>
		/// <param name="dateTimeFrom">The start date/time for filtering.</param>
		/// <param name="dateTimeTo">The end date/time for filtering.</param>
		/// <param name="errorDescription">The error description to filter by.</param>
		/// <returns>Filtered collection of suspended instances.</returns>
		private static IEnumerable<MessageBoxServiceInstance> FilterByDateAndError(
			IEnumerable<MessageBoxServiceInstance> suspendedInstancesList,
			DateTime dateTimeFrom,
			DateTime dateTimeTo,
			string errorDescription)
		{
			// Results are copied into a new list, so the filter runs once and later enumeration
			// does not repeat it.
			var filteredList = new List<MessageBoxServiceInstance>();
			// Only one lower-cased copy of the filter text is made; a blank or whitespace filter
			// turns the error check off entirely.
			var hasErrorFilter = !string.IsNullOrWhiteSpace(errorDescription);
			var errorFilter = hasErrorFilter ? errorDescription.ToLower() : null;

			foreach (var s in suspendedInstancesList)
			{
				// Creation times are converted to UTC before they are compared, so both bounds are
				// expected in UTC; both bounds are inclusive.
				if (s.CreationTime.ToUniversalTime() < dateTimeFrom) continue;
				if (s.CreationTime.ToUniversalTime() > dateTimeTo) continue;
				// The match is a case-insensitive substring test; for example, the filter
				// "Timeout" keeps an instance whose error reads "Connection TIMEOUT expired".
				if (errorFilter != null && (s.ErrorDescription == null || !s.ErrorDescription.ToLower().Contains(errorFilter))) continue;

				filteredList.Add(s);
			}

			return filteredList;
		}

		/// <summary>
		/// Filter instances down to those whose ActivityIdentity matches the given value.
		/// Returns the full list unchanged when the value is blank or not a valid GUID.
		/// </summary>
		private static IEnumerable<MessageBoxServiceInstance> FilterByActivityIdentity(
			IEnumerable<MessageBoxServiceInstance> suspendedInstancesList,
			string activityIdentity)
		{
			if (string.IsNullOrWhiteSpace(activityIdentity))
			{
				return suspendedInstancesList;
			}

			if (!Guid.TryParse(activityIdentity, out var targetActivityId))
			{
				return suspendedInstancesList;
			}

			// Only the first instance whose messages carry the identity is kept, even if several
			// instances share it.
			var matchingInstance = FindInstanceByActivityIdentity(suspendedInstancesList, targetActivityId, activityIdentity);
			if (matchingInstance != null)
			{
				return new List<MessageBoxServiceInstance> { matchingInstance };
			}

			// An identity that is valid but matches no instance leaves the list unfiltered rather
			// than returning an empty result.
			return suspendedInstancesList;
		}

		/// <summary>
		/// Locate the first instance whose message context contains the target ActivityIdentity.
		/// </summary>
		private static MessageBoxServiceInstance FindInstanceByActivityIdentity(
			IEnumerable<MessageBoxServiceInstance> suspendedInstancesList,
			Guid targetActivityId,
			string activityIdentity)
		{
			foreach (MessageBoxServiceInstance currentInstance in suspendedInstancesList)
			{
				if (currentInstance.Messages == null)
				{
					continue;
				}

				// The messages are copied to a list before they are scanned; the search returns on
				// the first message whose identity parses and equals the target.
				foreach (BizTalkMessage message in currentInstance.Messages.Cast<BizTalkMessage>().ToList())
				{
					if (TryGetActivityIdentity(message, out Guid messageActivityId) && messageActivityId == targetActivityId)
					{
						return currentInstance;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Read the ActivityIdentity from a message context property, handling any type the property is stored as.
		/// </summary>
		private static bool TryGetActivityIdentity(BizTalkMessage msg, out Guid activityIdentity)
		{
			// Reads the tracking property from the message context as an untyped object.
			var rawValue = msg.Context.Read("ActivityIdentity", "http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties");

			// Interpolating the raw value into a string lets a Guid or string value both parse;
			// any value whose text is not a GUID makes the method return false.
			return Guid.TryParse($"{rawValue}", out activityIdentity);
		}
		#endregion
		#region === 2. ARRANGE SUSPENDED INSTANCES === DATA TRANSFORMATION METHODS ===

		/// <summary>
		/// Builds suspended instances list from filtered results.
		/// Applies reason filtering, marks suspended/commented instances, and converts to Gallerel format.
		/// </summary>
		/// <param name="suspendedInstancesList">The list of suspended instances to process.</param>
		/// <param name="found">The list of management info found for suspended instances.</param>
		/// <param name="reasonsIds">The reasons IDs to filter by.</param>
		/// <returns>List of tuples containing BizTalk instances and converted Gallerel service instances.</returns>
		private List<(MessageBoxServiceInstance instance, ServiceInstance serviceInstance)> BuildSuspendedInstancesList(
			IEnumerable<MessageBoxServiceInstance> suspendedInstancesList,
			List<SuspendedInstanceMgmtInfo> found,
			List<int> reasonsIds)
		{
			var result = new List<(MessageBoxServiceInstance instance, ServiceInstance serviceInstance)>();
			// A null or empty input returns an empty list, so callers never receive null.
			if (suspendedInstancesList == null || !suspendedInstancesList.Any())
			{
				return result;
			}

			// The reason filter runs before numbering, so the Index values count only the
			// instances that remain.
			var filteredInstances = ApplyReasonFilter(suspendedInstancesList, found, reasonsIds);
			var index = 0;

			foreach (var instance in filteredInstances)
			{
				// Both flags are looked up by scanning all management rows for each instance; an
				// instance with no row gets false for both.
				var suppressed = found.Any(f => f.Suppress && f.SuspendedInstanceId == instance.ID);
				var hasComments = found.Any(f => f.HasComments && f.SuspendedInstanceId == instance.ID);
				var serviceInstance = ConvertMessageBoxServiceInstanceToGallerelServiceInstance(instance);
				// Index numbers are zero-based and follow the order of the incoming sequence, for
				// example 0, 1, 2 for three kept instances.
				serviceInstance.Index = index++;
				serviceInstance.Suppress = suppressed;
				serviceInstance.HasComments = hasComments;
				result.Add((instance, serviceInstance));
			}

			return result;
		}

		/// <summary>
		/// Applies reason-based filtering to instances.
		/// </summary>
		/// <param name="instances">The instances to filter.</param>
		/// <param name="found">The management info list.</param>
		/// <param name="reasonsIds">The reasons IDs to filter by.</param>
		/// <returns>Filtered collection of instances.</returns>
		private static IEnumerable<MessageBoxServiceInstance> ApplyReasonFilter(
			IEnumerable<MessageBoxServiceInstance> instances,
			List<SuspendedInstanceMgmtInfo> found,
			List<int> reasonsIds)
		{
			// Only the first reason id is consulted: a null or empty list, or -1 first, means no
			// reason filter.
			if (reasonsIds == null || reasonsIds.Count == 0 || reasonsIds[0] == -1)
			{
				return instances;
			}

			// Returns a deferred query, so the suppression lookup runs each time the result is
			// enumerated.
			return instances.Where(instance =>
			{
				var suppressed = found.Any(f => f.Suppress && f.SuspendedInstanceId == instance.ID);
				// Reason 10 keeps suppressed instances and reason 11 keeps instances that are not
				// suppressed; any other first id matches nothing and empties the result.
				return (suppressed && reasonsIds[0] == 10) || (!suppressed && reasonsIds[0] == 11);
			});
		}

		/// <summary>
		/// Marks instances that are part of correlation groups.
		/// </summary>
		/// <param name="suspendedInstances">The list of suspended instances to mark.</param>
		private static void MarkCorrelatedInstances(List<(MessageBoxServiceInstance instance, ServiceInstance serviceInstance)> suspendedInstances)
		{
			// Instances without a LocalInterchangeId are left out of the grouping and so are never
			// flagged as correlated.
			var grouped = suspendedInstances
				.Where(s => s.serviceInstance.LocalInterchangeId.HasValue)
				.GroupBy(s => s.serviceInstance.LocalInterchangeId);
			
			if (grouped == null)
			{
				return;
			}

			// A group counts as correlated only when it has more than one member; for example,
			// interchange ids A, A, B flag the two A instances and leave B unflagged.
			var correlatedGroups = grouped.Where(group => group.Count() > 1);

			foreach (var group in correlatedGroups)
			{
				foreach (var item in group)
				{
					// The flag is set on the shared ServiceInstance object, so the change shows in
					// the caller's tuple list without any copy.
					item.serviceInstance.IsPartOfCorrelation = true;
				}
			}
		}
		#endregion
		#region === 3. ARRANGE SUSPENDED INSTANCES === PAGINATION AND ORDERING METHODS ===

		/// <summary>
		/// Adjusts page number if out of bounds.
		/// </summary>
		/// <param name="page">The current page number.</param>
		/// <param name="numberOfItems">The number of items per page.</param>
		/// <param name="totalNumberOfItemsAvailable">The total number of items available.</param>
		private static void AdjustPageIfNeeded(ref int page, int numberOfItems, int totalNumberOfItemsAvailable)
		{
			// A page is reset when its zero-based start offset reaches the total; for example,
			// page 5 with 10 per page starts at 40, which exceeds 20 items, so the page becomes 1.
			if ((page - 1) * numberOfItems >= totalNumberOfItemsAvailable)
			{
				// Move to first page if out of bounds as that is where any issues will surface
				page = 1;
			}
		}
		#endregion
		#region === 4. ARRANGE SUSPENDED INSTANCES === DATA ENRICHMENT METHODS ===

		/// <summary>
		/// Enriches instances with message information.
		/// </summary>
		/// <param name="suspendedInstances">The suspended instances to enrich.</param>
		/// <param name="isCSVDownload">Indicates if this is for CSV download.</param>
		/// <returns>List of enriched service instances.</returns>
		private static List<ServiceInstance> EnrichInstancesWithMessages(
			List<(MessageBoxServiceInstance instance, ServiceInstance serviceInstance)> suspendedInstances,
			bool isCSVDownload)
		{
			// ToList forces the Select at once, so the enrichment side effects run exactly once
			// per instance and in list order.
			return suspendedInstances
				.Select(s =>
				{
					// CSV exports skip the message and blocking-message lookups and return the
					// converted instances unchanged.
					if (!isCSVDownload)
					{
						AddMessageTypesToInstance(s.instance, s.serviceInstance);
						AddBlockingMessageIfNeeded(s.instance, s.serviceInstance);
					}

					return s.serviceInstance;
				})
				.ToList();
		}

		/// <summary>
		/// Adds message types to a service instance.
		/// </summary>
		/// <param name="mbInstance">The BizTalk instance.</param>
		/// <param name="serviceInstance">The service instance to enrich.</param>
		private static void AddMessageTypesToInstance(MessageBoxServiceInstance mbInstance, ServiceInstance serviceInstance)
		{
			// Reads the instance's message collection, which is typed only as a non-generic
			// enumerable, as BizTalkMessage objects.
			var bizTalkMessages = mbInstance.Messages.Cast<BizTalkMessage>();
			// Appends to the existing MessageTypes list instead of replacing it, oldest message
			// first, and skips messages with no type; calling it twice would duplicate entries.
			serviceInstance.MessageTypes.AddRange(bizTalkMessages
				.Where(m => !string.IsNullOrEmpty(m.MessageType))
				.OrderBy(a => a.CreationTime)
				.Select(m => m.MessageType)
				.ToList());
		}

		/// <summary>
		/// Adds blocking message information if instance is a send port.
		/// </summary>
		/// <param name="mbInstance">The BizTalk instance.</param>
		/// <param name="serviceInstance">The service instance to enrich.</param>
		private static void AddBlockingMessageIfNeeded(MessageBoxServiceInstance mbInstance, ServiceInstance serviceInstance)
		{
			// Only send-port instances receive a BlockingMessage; for every other instance type
			// the property is left as it was.
			if (mbInstance is SendPortInstance sendPortInstance)
			{
				serviceInstance.BlockingMessage = new BlockingMessage(sendPortInstance);
			}
		}
		#endregion
		#region === 5. ARRANGE SUSPENDED INSTANCES === PROCESSING HELPERS ===

		/// <summary>
		/// Processes and enriches instances with comment data.
		/// </summary>
		/// <param name="result">The service instances list to enrich with comment data.</param>
		/// <param name="instanceWithComments">The list of instance identifiers that have comments.</param>
		/// <param name="isCSVDownload">Indicates if this is for CSV download.</param>
		private void ProcessComments(List<ServiceInstance> result, List<Guid> instanceWithComments, bool isCSVDownload)
		{
			// Without any commented instance ids the database is not queried at all.
			if (instanceWithComments == null || instanceWithComments.Count == 0)
			{
				return;
			}

			// CSV exports need the full comment text, while the on-screen list needs only counts,
			// which is the smaller query.
			if (isCSVDownload)
			{
				AddComments(result, instanceWithComments);
			}
			else
			{
				CountComments(result, instanceWithComments);
			}
		}

		/// <summary>
		/// Add comments (as strings) to suspended instances.
		/// </summary>
		/// <param name="suspendedInstances">The suspended instances.</param>
		/// <param name="instancesWithComments">Instances with comments.</param>
		private void AddComments(List<Models.ServiceInstance> suspendedInstances, List<Guid> instancesWithComments)
		{
			// Gets null when the agent database is disabled; in that case, and when no rows come
			// back, every instance's Comments is left untouched.
			var comments = GetCommentsFromDB(instancesWithComments);
			if (comments != null && comments.Count > 0)
			{
				foreach (var serviceInstance in suspendedInstances)
				{
					// Every instance is assigned a list, newest comment first, so an instance
					// without comments gets an empty list rather than keeping an older value.
					serviceInstance.Comments = comments
						.Where(c => c.SuspendedInstanceId == serviceInstance.InstanceId)
						.OrderByDescending(c => c.Created)
						.ToList();
				}
			}
		}

		/// <summary>
		/// Gets the comments for the given instances from the database.
		/// </summary>
		/// <param name="instancesWithComments">Instances with comments.</param>
		/// <returns>The comments from database.</returns>
		public List<Comment> GetCommentsFromDB(List<Guid> instancesWithComments)
		{
			// Map comments to suspended service instances
			if (_settings.UseMonitorAgentDatabase)
			{
				// Lägg till kommentarer
				return _commentsDataAccess.SelectBySuspendedInstancesAsync(
					instancesWithComments,
					_settings.SqlCommandTimeoutSeconds,
					default).GetAwaiter().GetResult();
			}

			// Callers must handle null, which here means the agent database is not in use and not
			// that no comments exist.
			return null;
		}

		/// <summary>
		/// Count comments and update suspended instances.
		/// </summary>
		/// <param name="suspendedInstances">The suspended instances.</param>
		/// <param name="instancesWithComments">Instances with comments.</param>
		private void CountComments(List<Models.ServiceInstance> suspendedInstances, List<Guid> instancesWithComments)
		{
			// Just count comments and then map count to suspended service instances
			if (_settings.UseMonitorAgentDatabase)
			{
				// Blocks on the asynchronous count with no cancellation token, so the calling
				// thread waits for the query and its timeout.
				var commentCount = _commentsDataAccess.CountBySuspendedInstancesAsync(
					instancesWithComments,
					_settings.SqlCommandTimeoutSeconds,
					default).GetAwaiter().GetResult();

				// Only instances that have an entry in the count dictionary are changed; the
				// others keep their earlier CommentsCount and HasComments values.
				var instancesWithCommentCount = suspendedInstances
					.Where(i => commentCount.ContainsKey(i.InstanceId))
					.ToList();

				foreach (var instance in instancesWithCommentCount)
				{
					instance.CommentsCount = commentCount[instance.InstanceId];
					// HasComments is recomputed from the database count, overriding the value
					// taken from the management info, so a count of zero clears the flag.
					instance.HasComments = instance.CommentsCount > 0;
				}
			}
		}
		#endregion
		#endregion

		#region === 3. GET INSTANCE DETAILS === BASE METHODS ===

		/// <summary>
		/// Gets the instance details.
		/// </summary>
		/// <param name="resourceName">Name of the resource.</param>
		/// <param name="applicationName">Name of the application.</param>
		/// <param name="serviceTypeId">The service type unique identifier.</param>
		/// <param name="query">Query containing sort, filter, paging and timespan options.</param>
		/// <param name="totalNumberOfItemsAvailable">The total number of items available (pagination).</param>
		/// <param name="oldestCreationTime">The oldest instance creation time in the filtered set (UTC), or null if the set is empty.</param>
		/// <returns>List{ServiceInstance}.</returns>
		internal List<ServiceInstance> GetInstanceDetails(
			string resourceName,
			string applicationName,
			Guid serviceTypeId,
			InstanceListQuery query,
			out int totalNumberOfItemsAvailable,
			out DateTime? oldestCreationTime)
		{
			// The stopwatch only feeds the elapsed times written to the debug log during the
			// fetch.
			var stopwatch = new Stopwatch();
			stopwatch.Start();
			// The count is set first because it is an out parameter; it is assigned again later by
			// the paging call.
			totalNumberOfItemsAvailable = 0;

			// This is the SQL Connection that we want to query instances for.
			var connectionString = new SqlConnectionStringBuilder(_settings.ConnectionString);
			// The operations object is built from the server and database named in the configured
			// connection string and is disposed when the method returns.
			using (var operations = new BizTalkOperations(connectionString.DataSource, connectionString.InitialCatalog))
			{
				// Logs how long it took to create the operations object.
				LogDebug($"Start fetching instances time to connect {stopwatch.Elapsed.TotalMilliseconds} ms");

				// This thing both check rights and creates a list
				var suspendedInstancesList = FilterByServiceName(
					FilterInstancesByResourceAndServiceType(
						GetServiceInstancesListWithRightsCheck(operations, stopwatch),
						resourceName, applicationName, serviceTypeId
					),
					query.Filter)
					.ToList();

				// Oldest instance creation time in the full filtered set.
				oldestCreationTime = suspendedInstancesList.Count > 0 ? suspendedInstancesList.Min(i => i.CreationTime).ToUniversalTime() : (DateTime?)null;

				// If paging info is out of bounds, move to first page
				query.Page = ClampPage(query.Page, query.PageSize, suspendedInstancesList.Count);

				// Sort and paginate instances
				var page = SortAndPaginateInstances(suspendedInstancesList, query.PageSize, query.Page, query.OldestFirst, out totalNumberOfItemsAvailable).ToList();

				// Convert to list of Service Instances
				var result = BuildServiceInstanceList(page);

                // Enrich 'Retrying' and 'Scheduled' instances with info from SQL Server session and rolestable.
                if (Strings.Compare(resourceName, "Retrying instance(s)", true) || Strings.Compare(resourceName, "Scheduled instance(s)", true))
                {
					// The reader gets both the page of raw instances and their converted
					// counterparts, so it can fill in the results; its warnings go to the warning
					// log instead of throwing.
					new QueueInfoReader(
						_settings.ConnectionString,
						_settings.SqlCommandTimeoutSeconds,
						logWarning: message => LogWarning(message))
							.Fill(page, result);
                }

				// The oldest creation time was taken before paging, so it covers the whole
				// filtered set and not just the returned page.
				return result;
			}
		}

		/// <summary>
		/// Filters instances by service name.
		/// </summary>
		/// <param name="instances">Instances as returned from BizTalk.</param>
		/// <param name="filter">Text fragment to match against <see cref="Microsoft.BizTalk.Operations.Instance.ServiceType"/>.
		/// Matching is case-insensitive. Empty or whitespace-only filter is a pass-through.</param>
		/// <returns>Subset of <paramref name="instances"/> whose service type contains the filter.</returns>
		internal static IEnumerable<MessageBoxServiceInstance> FilterByServiceName(IEnumerable<MessageBoxServiceInstance> instances, string filter)
		{
			// A blank or whitespace filter returns the same sequence without wrapping it in a
			// query.
			if (string.IsNullOrWhiteSpace(filter))
			{
				return instances;
			}

			// Instances with no service type are always excluded once a filter is given; for
			// example, "orders" matches "MyApp.ProcessOrders".
			return instances.Where(i => i.ServiceType != null && i.ServiceType.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0);
		}

		/// <summary>
		/// Gets the service instances list with rights check.
		/// </summary>
		/// <param name="operations">The operations.</param>
		/// <param name="sw">The sw.</param>
		/// <returns>A list of <see cref="MessageBoxServiceInstance"/>.</returns>
		private List<MessageBoxServiceInstance> GetServiceInstancesListWithRightsCheck(BizTalkOperations operations, Stopwatch sw)
		{
			// Intentionally calls without InstanceStatus — see comment on silent-miss bug at
			// https://learn.microsoft.com/en-us/answers/questions/102654/biztalk-get-service-instances-return-random-list-o
			IEnumerable serviceInstancesListTemp = operations.GetServiceInstances();

			// A null result from the operations API becomes an empty list so later filters can
			// enumerate it.
			if (serviceInstancesListTemp == null) return new List<MessageBoxServiceInstance>();

			// Logs the elapsed time before the instances are materialized.
			LogDebug($"Make sure we have access rights {sw.Elapsed.TotalMilliseconds} ms");

			// Make sure we have rights to read this stuff when not done.
			// Creating the list in try/catch since GetServiceInstances() is lazy and will throw exception when iterating.
			try
			{
				// ToList forces the full enumeration here, so a permission error is raised inside
				// this try block rather than later in the filters.
				var serviceInstancesList = serviceInstancesListTemp.Cast<MessageBoxServiceInstance>().ToList();
				// Logs the elapsed time once the full list has loaded without error.
				LogDebug($"Access rights OK! {sw.Elapsed.TotalMilliseconds} ms");
				return serviceInstancesList;
			}
			catch (Exception ex)
			{
				// The message names rights only, but the catch handles any exception thrown while
				// the list is enumerated.
				var noRightsMessage = $"Missing rights to access suspended service instances! Check the prerequisites";
				LogError(noRightsMessage, ex);
				// Rethrowing with a bare throw keeps the original exception and stack trace after
				// it has been logged.
				throw;
			}
		}

		/// <summary>
		/// Removes all SuspendedInstances that do not meet criteria depending on resource name, application name and service type id.
		/// </summary>
		/// <param name="serviceInstancesList">List of ServiceInstances</param>
		/// <param name="resourceName">Name of the resource.</param>
		/// <param name="applicationName">Name of the application.</param>
		/// <param name="serviceTypeId">The service type unique identifier.</param>
		/// <returns>IEnumerable{MessageBoxServiceInstance}.</returns>
		private static IEnumerable<MessageBoxServiceInstance> FilterInstancesByResourceAndServiceType(List<MessageBoxServiceInstance> serviceInstancesList, string resourceName, string applicationName, Guid serviceTypeId)
		{
			// Filter instances on service type if any service is selected.
			if (serviceTypeId != Guid.Empty)
			{
				// When filtering on specific service
				return FilterInstancesByResourceAndService(serviceInstancesList, resourceName, applicationName, serviceTypeId);
			}

			// An empty service type id means no single service is selected, so only resource type
			// and application restrict the list.
			return FilterInstancesByResourceType(serviceInstancesList, resourceName, applicationName);
		}
		#endregion
	}
}
