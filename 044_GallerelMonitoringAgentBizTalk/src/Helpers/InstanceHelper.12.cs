/*
 * Filters, pages and enriches BizTalk message box service instances for a monitoring agent.
 * GetInstanceDetails connects to the message box named in the connection string, loads every
 * service instance, narrows them by resource name, application and optional service type, then
 * sorts, pages and converts them. The suspended-instance helpers follow a similar chain: status
 * and type filters, a date, error-text and activity-identity narrowing, a suppression filter that
 * builds converted instances, correlation marking, message enrichment and comment loading. Comment
 * data is read through the comments data access only when the agent database is enabled in the
 * settings.
 */
#nullable enable

using Microsoft.BizTalk.Operations;

using Gallerel.Libraries.Agents;
using Gallerel.Libraries.Common.Generic;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers;

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;

public partial class InstanceHelper : BaseHelper
{
    /// <summary>
    /// The not-resumable resource name keeps SuspendedNotResumable instances of any service class.
    /// Every other name keeps plain Suspended instances of the messaging, orchestration or
    /// isolated-adapter classes only. The application is compared as given, so a null filter
    /// matches only instances whose Application is null.
    /// </summary>
    private static IEnumerable<MessageBoxServiceInstance> FilterByStatusWithServiceType(
        List<MessageBoxServiceInstance> serviceInstancesList,
        string resourceName,
        string? appNameFilter,
        Guid serviceTypeId)
    {
        if (resourceName.Equals("Suspended instance(s) (not resumable)"))
        {
            return serviceInstancesList.Where(msi =>
                msi.InstanceStatus == InstanceStatus.SuspendedNotResumable &&
                msi.ServiceTypeID == serviceTypeId &&
                msi.Application == appNameFilter);
        }

        return serviceInstancesList.Where(msi =>
            msi.InstanceStatus == InstanceStatus.Suspended &&
            msi.ServiceTypeID == serviceTypeId &&
            msi.Application == appNameFilter &&
            (msi.Class == ServiceClass.Messaging ||
             msi.Class == ServiceClass.Orchestration ||
             msi.Class == ServiceClass.IsolatedAdapter));
    }

    /// <summary>
    /// Both bounds are inclusive and are compared with the creation time converted to UTC. The
    /// error filter is a case-insensitive substring match. A blank filter disables it, while a set
    /// filter drops instances that have no error description. For example, "timeout" keeps
    /// "Connection Timeout expired".
    /// </summary>
    private static IEnumerable<MessageBoxServiceInstance> FilterByDateAndError(
        IEnumerable<MessageBoxServiceInstance> suspendedInstancesList,
        DateTime dateTimeFrom,
        DateTime dateTimeTo,
        string? errorDescription)
    {
        List<MessageBoxServiceInstance> result = new();
        string? lowerFilter = string.IsNullOrWhiteSpace(errorDescription) ? null : errorDescription!.ToLower();

        foreach (MessageBoxServiceInstance instance in suspendedInstancesList)
        {
            if (instance.CreationTime.ToUniversalTime() < dateTimeFrom || instance.CreationTime.ToUniversalTime() > dateTimeTo)
                continue;

            if (lowerFilter != null && (instance.ErrorDescription == null || !instance.ErrorDescription.ToLower().Contains(lowerFilter)))
                continue;

            result.Add(instance);
        }

        return result;
    }

    private static IEnumerable<MessageBoxServiceInstance> FilterByActivityIdentity(
        IEnumerable<MessageBoxServiceInstance> suspendedInstancesList, string activityIdentity)
    {
        // A blank or non-GUID identity leaves the sequence untouched.
        if (string.IsNullOrWhiteSpace(activityIdentity) ||
            !Guid.TryParse(activityIdentity, out var targetActivityId))
        {
            return suspendedInstancesList;
        }

        MessageBoxServiceInstance? instance = FindInstanceByActivityIdentity(
            suspendedInstancesList, targetActivityId, activityIdentity);

        // A match narrows the result to that single instance; when nothing matches, the whole
        // input is returned rather than an empty list.
        return instance != null ? new List<MessageBoxServiceInstance> { instance } : suspendedInstancesList;
    }

    /// <summary>
    /// Returns the first instance, in input order, that has any message whose tracked
    /// ActivityIdentity equals the target GUID. The scan stops at that first hit.
    /// </summary>
    private static MessageBoxServiceInstance? FindInstanceByActivityIdentity(
        IEnumerable<MessageBoxServiceInstance> suspendedInstancesList,
        Guid targetActivityId, string activityIdentity)
    {
        foreach (MessageBoxServiceInstance instance in suspendedInstancesList)
        {
            if (instance.Messages == null)
            {
                // Instances without a message collection cannot match and are skipped.
                continue;
            }

            List<BizTalkMessage> messages = instance.Messages.Cast<BizTalkMessage>().ToList();

            foreach (BizTalkMessage msg in messages)
            {
                if (TryGetActivityIdentity(msg, out Guid msgActivityId) && msgActivityId == targetActivityId)
                {
                    return instance;
                }
            }
        }

        return null;
    }

    private static bool TryGetActivityIdentity(BizTalkMessage msg, out Guid activityIdentity)
    {
        // Reads the ActivityIdentity property from the message context in the BizTalk
        // message-tracking namespace. Formatting turns a missing (null) value into text that does
        // not parse, so the method then returns false.
        return Guid.TryParse(
            string.Format("{0}",
                msg.Context.Read("ActivityIdentity", "http://schemas.microsoft.com/BizTalk/2003/messagetracking-properties")),
            out activityIdentity);
    }

    /// <summary>
    /// Returns an empty list for a null or empty input. Otherwise it applies the reason filter and
    /// converts each remaining instance. Index numbers run 0, 1, 2… over the filtered order, so
    /// they reflect positions after suppression filtering.
    /// </summary>
    private List<(MessageBoxServiceInstance msInstance, ServiceInstance serviceInstance)> BuildSuspendedInstancesList(
        IEnumerable<MessageBoxServiceInstance>? suspendedInstancesList,
        List<SuspendedInstanceMgmtInfo> found,
        List<int> reasonsIds)
    {
        List<(MessageBoxServiceInstance, ServiceInstance)> result = new();

        if (suspendedInstancesList == null || !suspendedInstancesList.Any())
            return result;

        IEnumerable<MessageBoxServiceInstance> filteredList = ApplyReasonFilter(suspendedInstancesList, found, reasonsIds);

        int index = 0;

        foreach (MessageBoxServiceInstance instance in filteredList)
        {
            // Suppress and HasComments come from the management records matched by instance ID; an
            // instance without a record gets false for both.
            bool suppress = found.Any(f => f.Suppress && f.SuspendedInstanceId == instance.ID);
            bool hasComments = found.Any(f => f.HasComments && f.SuspendedInstanceId == instance.ID);

            ServiceInstance gallerelInstance = ConvertMessageBoxServiceInstanceToGallerelServiceInstance(instance);
            gallerelInstance.Index = index++;
            gallerelInstance.Suppress = suppress;
            gallerelInstance.HasComments = hasComments;

            result.Add((instance, gallerelInstance));
        }

        return result;
    }

    /// <summary>
    /// Only the first reason ID is used. An empty or null list, or -1 as the first entry, disables
    /// filtering. A first entry of 10 keeps only suppressed instances, 11 keeps only unsuppressed
    /// ones, and any other value keeps none.
    /// </summary>
    private static IEnumerable<MessageBoxServiceInstance> ApplyReasonFilter(
        IEnumerable<MessageBoxServiceInstance> instances,
        List<SuspendedInstanceMgmtInfo> found,
        List<int> reasonsIds)
    {
        if (reasonsIds == null || reasonsIds.Count == 0 || reasonsIds[0] == -1)
        {
            return instances;
        }

        return instances.Where(instance =>
        {
            bool suppressed = found.Any(f => f.Suppress && f.SuspendedInstanceId == instance.ID);
            return (suppressed && reasonsIds[0] == 10) || (!suppressed && reasonsIds[0] == 11);
        });
    }

    /// <summary>
    /// Groups instances by LocalInterchangeId, ignoring those without one, and flags every member
    /// of a group with more than one instance. For example, instances A and B sharing interchange X
    /// are both flagged, while a lone C on interchange Y is not.
    /// </summary>
    private static void MarkCorrelatedInstances(
        List<(MessageBoxServiceInstance msInstance, ServiceInstance serviceInstance)> suspendedInstances)
    {
        IEnumerable<IGrouping<Guid?, (MessageBoxServiceInstance msInstance, ServiceInstance serviceInstance)>>? correlations =
            suspendedInstances
                .Where(s => s.serviceInstance.LocalInterchangeId != null)
                .GroupBy(s => s.serviceInstance.LocalInterchangeId);

        if (correlations == null)
            return;

        foreach (IGrouping<Guid?, (MessageBoxServiceInstance msInstance, ServiceInstance serviceInstance)> group in
                 correlations.Where(group => group.Count() > 1))
        {
            foreach ((MessageBoxServiceInstance _, ServiceInstance serviceInstance) in group)
            {
                serviceInstance.IsPartOfCorrelation = true;
            }
        }
    }

    private static void AdjustPageIfNeeded(ref int page, int numberOfItems, int totalNumberOfItemsAvailable)
    {
        // Resets to the first page when the page start lies at or beyond the total; for 20 items per
        // page and 45 available, page 4 starts at 60 and becomes page 1, while page 3 (start 40)
        // is kept.
        if ((page - 1) * numberOfItems >= totalNumberOfItemsAvailable)
            page = 1;
    }

    /// <summary>
    /// CSV downloads skip message types and blocking-message details. The instances are returned
    /// unchanged apart from the existing fields.
    /// </summary>
    private static List<ServiceInstance> EnrichInstancesWithMessages(
        List<(MessageBoxServiceInstance msInstance, ServiceInstance serviceInstance)> suspendedInstances,
        bool isCSVDownload)
    {
        return suspendedInstances.Select(s =>
        {
            if (!isCSVDownload)
            {
                AddMessageTypesToInstance(s.msInstance, s.serviceInstance);
                AddBlockingMessageIfNeeded(s.msInstance, s.serviceInstance);
            }

            return s.serviceInstance;
        }).ToList();
    }

    private static void AddMessageTypesToInstance(
        MessageBoxServiceInstance mbInstance,
        ServiceInstance serviceInstance)
    {
        // Message types are appended in message creation order, skipping messages with an empty or
        // null type. Repeated calls on the same instance would append the types again.
        IEnumerable<BizTalkMessage> messages = mbInstance.Messages.Cast<BizTalkMessage>();

        serviceInstance.MessageTypes.AddRange(
            messages
                .Where(m => !string.IsNullOrEmpty(m.MessageType))
                .OrderBy(a => a.CreationTime)
                .Select(m => m.MessageType)
                .ToList()
        );
    }

    private static void AddBlockingMessageIfNeeded(
        MessageBoxServiceInstance mbInstance,
        ServiceInstance serviceInstance)
    {
        // Only send port instances carry a blocking message; other instance kinds leave
        // BlockingMessage as it was.
        if (mbInstance is SendPortInstance spi)
        {
            serviceInstance.BlockingMessage = new BlockingMessage(spi);
        }
    }

    /// <summary>
    /// Nothing is read when no instance has comments. CSV output gets the full comment lists, while
    /// the screen view only gets counts.
    /// </summary>
    private void ProcessComments(List<ServiceInstance> result, List<Guid> instanceWithComments, bool isCSVDownload)
    {
        if (instanceWithComments == null || instanceWithComments.Count == 0)
            return;

        if (isCSVDownload)
        {
            AddComments(result, instanceWithComments);
        }
        else
        {
            CountComments(result, instanceWithComments);
        }
    }

    private void AddComments(List<ServiceInstance> suspendedInstances, List<Guid> instancesWithComments)
    {
        List<Comment>? comments = GetCommentsFromDB(instancesWithComments);

        // When the lookup returns null or an empty list, the instances keep their existing
        // Comments. Otherwise each instance gets its own comments, newest first, and instances
        // without any get an empty list.
        if (comments is { Count: > 0 })
        {
            foreach (ServiceInstance item in suspendedInstances)
            {
                item.Comments = comments
                    .Where(c => c.SuspendedInstanceId == item.InstanceId)
                    .OrderByDescending(c => c.Created)
                    .ToList();
            }
        }
    }

    /// <summary>
    /// Blocks synchronously on the async query, using the configured command timeout. It returns
    /// null whenever the agent database is disabled.
    /// </summary>
    public List<Comment>? GetCommentsFromDB(List<Guid> instancesWithComments)
    {
        if (_settings.UseMonitorAgentDatabase)
        {
            return _commentsDataAccess
                .SelectBySuspendedInstancesAsync(instancesWithComments, _settings.SqlCommandTimeoutSeconds)
                .GetAwaiter().GetResult();
        }

        return null;
    }

    private void CountComments(List<ServiceInstance> suspendedInstances, List<Guid> instancesWithComments)
    {
        if (_settings.UseMonitorAgentDatabase)
        {
            Dictionary<Guid, int> commentCount = _commentsDataAccess
                .CountBySuspendedInstancesAsync(instancesWithComments, _settings.SqlCommandTimeoutSeconds)
                .GetAwaiter().GetResult();

            // Only instances present in the count dictionary are touched. For those, HasComments
            // is recomputed from the count, so a stored count of 0 clears a flag that was set
            // earlier.
            foreach (ServiceInstance instance in suspendedInstances.Where(i => commentCount.ContainsKey(i.InstanceId)))
            {
                instance.CommentsCount = commentCount[instance.InstanceId];
                instance.HasComments = instance.CommentsCount > 0;
            }
        }
    }

    internal List<ServiceInstance> GetInstanceDetails(string resourceName, string applicationName,
        Guid serviceTypeId, int numberOfItems, int page, out int totalNumberOfItemsAvailable)
    {
        // The stopwatch only feeds the debug timing messages logged along the way.
        Stopwatch watch = new();
        watch.Start();

        totalNumberOfItemsAvailable = 0;

        // The server and database names for BizTalkOperations are taken from the configured SQL
        // connection string. The operations object is disposed when the method returns.
        SqlConnectionStringBuilder csb = new(_settings.ConnectionString);

        using (BizTalkOperations operations = new(csb.DataSource, csb.InitialCatalog))
        {
            LogDebug(string.Format("Start fetching instances time to connect {0} ms", watch.Elapsed.TotalMilliseconds));

            List<MessageBoxServiceInstance>? instanceList = GetServiceInstancesListWithRightsCheck(operations, watch);
            IEnumerable<MessageBoxServiceInstance> filtered = FilterInstancesByResourceAndServiceType(instanceList, resourceName, applicationName, serviceTypeId);
            // Sorting and paging run after filtering, so the total count covers the filtered set,
            // not every instance in the message box.
            IEnumerable<MessageBoxServiceInstance> sortedAndPaginated = SortAndPaginateInstances(filtered, numberOfItems, page, out totalNumberOfItemsAvailable);

            return BuildServiceInstanceList(sortedAndPaginated);
        }
    }

    private List<MessageBoxServiceInstance> GetServiceInstancesListWithRightsCheck(BizTalkOperations operations, System.Diagnostics.Stopwatch sw)
    {
        // A null result from the operations API is treated as an empty list.
        var instances = operations.GetServiceInstances();

        if (instances == null)
            return new List<MessageBoxServiceInstance>();

        LogDebug(string.Format("Make sure we have access rights {0} ms", sw.Elapsed.TotalMilliseconds));

        try
        {
            // Materializing the sequence is the step the log messages treat as the access-rights
            // check. Any exception is logged with the prerequisites hint and rethrown unchanged.
            List<MessageBoxServiceInstance> list = instances.Cast<MessageBoxServiceInstance>().ToList();
            LogDebug(string.Format("Access rights OK! {0} ms", sw.Elapsed.TotalMilliseconds));

            return list;
        }
        catch (Exception e)
        {
            base.LogError("Missing rights to access suspended service instances! Check the prerequisites", e);
            throw;
        }
    }

    private static IEnumerable<MessageBoxServiceInstance> FilterInstancesByResourceAndServiceType(
        List<MessageBoxServiceInstance> serviceInstancesList, string resourceName, string? applicationName, Guid serviceTypeId)
    {
        // Guid.Empty means no service type was chosen, so only the resource name and application
        // filter apply.
        if (serviceTypeId != Guid.Empty)
        {
            return FilterInstancesByResourceAndService(serviceInstancesList, resourceName, applicationName, serviceTypeId);
        }

        return FilterInstancesByResourceType(serviceInstancesList, resourceName, applicationName);
    }

    private static IEnumerable<MessageBoxServiceInstance> FilterInstancesByResourceType(
        List<MessageBoxServiceInstance> serviceInstancesList, string resourceName, string? applicationName)
    {
        // An empty application name becomes null, so it then matches only instances whose
        // Application is null.
        string? appFilter = string.IsNullOrEmpty(applicationName) ? null : applicationName;

        // This first name is matched with exact string equality; the later names go through
        // Strings.Compare with its flag set.
        if (resourceName.Equals("Active instance(s)"))
        {
            return serviceInstancesList.Where(
                msi =>
                    msi.InstanceStatus == InstanceStatus.Active &&
                    msi.Application == appFilter);
        }

        if (Strings.Compare(resourceName, "Scheduled instance(s)", true))
        {
            return serviceInstancesList.Where(
                msi =>
                    (int)msi.InstanceStatus == 256 &&
                    msi.Application == appFilter);
        }

        if (Strings.Compare(resourceName, "Ready to run instance(s)", true))
        {
            return serviceInstancesList.Where(
                msi =>
                    msi.InstanceStatus == InstanceStatus.ReadyToRun &&
                    msi.Application == appFilter);
        }

        // Dehydrated orchestrations and retrying instances share the Dehydrated status. They are
        // told apart only by whether the class is Orchestration.
        if (Strings.Compare(resourceName, "Dehydrated orchestration instance(s)", true))
        {
            return serviceInstancesList.Where(
                msi =>
                msi.InstanceStatus == InstanceStatus.Dehydrated &&
                msi.Class == ServiceClass.Orchestration &&
                msi.Application == appFilter);
        }

        if (Strings.Compare(resourceName, "Retrying instance(s)", true))
        {
            return serviceInstancesList.Where(
                msi =>
                    msi.InstanceStatus == InstanceStatus.Dehydrated &&
                    msi.Class != ServiceClass.Orchestration &&
                    msi.Application == appFilter);
        }

        // An unrecognized resource name yields no instances instead of raising an error.
        return Enumerable.Empty<MessageBoxServiceInstance>();
    }
}
