/*
 * The state of an InstanceHelper and the instance operations its callers name: the message box
 * list of one resource (terminate, suspend, resume, list with filters and paging), the message
 * context and parts read from BizTalk messages, comments, and rows of the Monitoring database
 * shown as instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.BizTalk.Operations;
using Microsoft.Data.SqlClient;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.BizTalk.DAL;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.MonitoringAgent.BizTalk.Models.Data;
using Gallerel.MonitoringAgent.BizTalk.Models.Database;

namespace Gallerel.MonitoringAgent.BizTalk.Helpers
{
    public partial class InstanceHelper
    {
        private readonly SourceManager _sourceManager;
        private SuspendedInstancesDataAccess _suspendedInstancesDataAccess;
        internal CommentsDataAccess _commentsDataAccess;
        private List<InstancesStatistic> _instancesStatistics = new List<InstancesStatistic>();

        public InstanceHelper(ref IServiceSettings settings, SourceManager sourceManager)
            : base(ref settings, "InstanceHelper")
        {
            _sourceManager = sourceManager;

            if (_settings.UseMonitorAgentDatabase && !string.IsNullOrWhiteSpace(_settings.MonitorAgentConnectionString))
            {
                _commentsDataAccess = new CommentsDataAccess(_settings.MonitorAgentConnectionString);
            }
        }

        #region Message context and parts

        /// <summary>
        /// The context properties of a message, by namespace and name; a value is left out when
        /// the settings hide message contexts.
        /// </summary>
        internal static List<ContextProperty> GetContextFromMessage(BizTalkMessage message, ExtendedServiceSettings settings)
        {
            var result = new List<ContextProperty>();
            if (message?.Context == null)
                return result;

            for (var i = 0; i < message.Context.CountProperties; i++)
            {
                var value = message.Context.ReadAt(i, out var name, out var ns);
                result.Add(new ContextProperty
                {
                    Namespace = ns,
                    Property = name,
                    Value = settings == null || settings.SuspendedMessagesContextVisibility ? $"{value}" : string.Empty
                });
            }

            return result;
        }

        /// <summary>
        /// A copy of the message's first (body) part, positioned at its start, or null when the
        /// message has no part.
        /// </summary>
        internal static MemoryStream GetPartOneBodyFromMessage(BizTalkMessage message)
        {
            if (message == null || message.PartCount < 1)
                return null;

            using var source = message.GetPartByIndex(0, out _).GetOriginalDataStream();
            if (source == null)
                return null;

            var copy = new MemoryStream();
            source.CopyTo(copy);
            copy.Position = 0;
            return copy;
        }

        /// <summary>
        /// Every part of the message after the body: its index, its name and at most 1024
        /// characters of it.
        /// </summary>
        private List<Part> GetAllParts(BizTalkMessage message)
        {
            var parts = new List<Part>();

            for (var i = 1; i < message.PartCount; i++)
            {
                var part = message.GetPartByIndex(i, out var partName);
                using var stream = part.GetOriginalDataStream();
                var text = string.Empty;
                var partial = false;

                if (stream != null)
                {
                    using var reader = new StreamReader(stream);
                    var buffer = new char[1024];
                    var length = reader.Read(buffer, 0, buffer.Length);
                    text = new string(buffer, 0, length);
                    partial = !reader.EndOfStream;
                }

                parts.Add(new Part { PartIndex = i, PartName = partName, BodyPart = text, Partial = partial });
            }

            return parts;
        }

        #endregion

        #region Comments

        internal void AddComment(Comment comment)
        {
            ValidateSuspendedInstancesDataAccess();

            if (!_settings.UseMonitorAgentDatabase)
                throw new InvalidOperationException("Comments are kept in the Monitoring database, which is not activated.");

            _suspendedInstancesDataAccess.InsertComment(comment);
        }

        #endregion

        #region Instances check

        /// <summary>
        /// The instance resources of every application, each state rated against its limits,
        /// from the message box of the management database; the rights problem is logged when
        /// the instances cannot be read.
        /// </summary>
        internal List<Libraries.Contracts.DataContracts.Resource> GetInstanceResources()
        {
            var services = _sourceManager.Connector.GetServices();
            var orchestrationApplicationIds = new HashSet<int>(services.Where(s => s.Type == BizTalkCategories.Orchestration).Select(s => s.ApplicationId));

            var byApplication = GetInstancesWithBizTalkConnector(_sourceManager._applications, services, orchestrationApplicationIds, out var rightsOk, out var logText);
            if (!rightsOk)
                LogWarning(logText);

            return byApplication.SelectMany(kv => kv.Value).ToList();
        }

        #endregion

        #region Terminate, suspend and resume

        internal MultiActionCount TerminateInstances(string applicationName, List<Guid> instanceIds, string userIdentity, string comment)
            => RunOnInstances(instanceIds, userIdentity, comment, (operations, id) => operations.TerminateInstance(id), true);

        internal MultiActionCount SuspendInstances(string applicationName, List<Guid> instanceIds, string userIdentity, string comment)
            => RunOnInstances(instanceIds, userIdentity, comment, (operations, id) => operations.SuspendInstance(id), false);

        internal MultiActionCount ResumeInstances(string applicationName, List<Guid> instanceIds, string userIdentity, string comment)
            => RunOnInstances(instanceIds, userIdentity, comment, (operations, id) => operations.ResumeInstance(id), false);

        /// <summary>
        /// Runs the operation on each instance through the message box of the management database,
        /// counting successes and failures; each success is recorded in the Monitoring database
        /// when it is activated, with the comment when one is given.
        /// </summary>
        private MultiActionCount RunOnInstances(List<Guid> instanceIds, string userIdentity, string comment, Action<BizTalkOperations, Guid> operation, bool terminated)
        {
            var count = new MultiActionCount();
            if (instanceIds == null || instanceIds.Count == 0)
                return count;

            var builder = new SqlConnectionStringBuilder(_settings.ConnectionString);
            using (var operations = new BizTalkOperations(builder.DataSource, builder.InitialCatalog))
            {
                foreach (var id in instanceIds.Distinct())
                {
                    try
                    {
                        operation(operations, id);
                        count.SucceedCount++;

                        if (_settings.UseMonitorAgentDatabase)
                        {
                            ValidateSuspendedInstancesDataAccess();
                            _suspendedInstancesDataAccess.Update(id, terminated, userIdentity);

                            if (!string.IsNullOrWhiteSpace(comment))
                                _suspendedInstancesDataAccess.InsertComment(new Comment { SuspendedInstanceId = id, Text = comment, CreatedBy = userIdentity });
                        }
                    }
                    catch (Exception ex)
                    {
                        count.FailCount++;
                        LogError($"The operation failed for service instance '{id}'", ex);
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// The ids of the message box instances of one resource (a state, possibly of one service)
        /// in the application; appType names the kind of service the category is about.
        /// </summary>
        internal List<Guid> GetAllInstancesToTerminateOrResumeOrSuspend(string resourceName, string categoryName, string applicationName, Guid serviceTypeId, out string appType)
        {
            appType = ServiceKindOf(categoryName);

            var builder = new SqlConnectionStringBuilder(_settings.ConnectionString);
            using var operations = new BizTalkOperations(builder.DataSource, builder.InitialCatalog);

            var instances = GetServiceInstancesListWithRightsCheck(operations, System.Diagnostics.Stopwatch.StartNew());
            var stateName = StateNameOf(resourceName);

            var selected = stateName.StartsWith("Suspended instance(s)", StringComparison.Ordinal) && serviceTypeId != Guid.Empty
                ? FilterByStatusWithServiceType(instances, stateName, applicationName, serviceTypeId)
                : FilterInstancesByResourceAndServiceType(instances, stateName, applicationName, serviceTypeId);

            return selected.Select(i => i.ID).ToList();
        }

        /// <summary>
        /// One page of the suspended instances of a resource, filtered by reason, time span, error
        /// text and activity identity, with their messages (unless for CSV) and comments.
        /// </summary>
        internal List<ServiceInstance> ActionGetSuspendedInstances(string resourceName, string applicationName, Guid serviceTypeId, int numberOfItems, ref int page, out int totalNumberOfItemsAvailable,
            List<int> reasonsIds, string errorDescription, DateTime dateTimeFrom, DateTime dateTimeTo, string activityIdentity, bool isCSVDownload)
        {
            var builder = new SqlConnectionStringBuilder(_settings.ConnectionString);
            using var operations = new BizTalkOperations(builder.DataSource, builder.InitialCatalog);

            var instances = GetServiceInstancesListWithRightsCheck(operations, System.Diagnostics.Stopwatch.StartNew());
            var stateName = StateNameOf(resourceName);

            var selected = serviceTypeId != Guid.Empty
                ? FilterByStatusWithServiceType(instances, stateName, applicationName, serviceTypeId)
                : FilterInstancesByResourceType(instances, stateName, applicationName);
            selected = FilterByActivityIdentity(FilterByDateAndError(selected, dateTimeFrom, dateTimeTo, errorDescription), activityIdentity);

            var found = GetSuspendedInstanceMgmtInfo(selected.Select(i => i.ID).ToList());
            var suspendedInstances = BuildSuspendedInstancesList(selected, found, reasonsIds);
            MarkCorrelatedInstances(suspendedInstances);

            totalNumberOfItemsAvailable = suspendedInstances.Count;
            var pageSize = numberOfItems > 0 ? numberOfItems : Math.Max(1, totalNumberOfItemsAvailable);
            AdjustPageIfNeeded(ref page, pageSize, totalNumberOfItemsAvailable);

            var pageItems = isCSVDownload ? suspendedInstances : suspendedInstances.Skip((Math.Max(page, 1) - 1) * pageSize).Take(pageSize).ToList();
            var result = EnrichInstancesWithMessages(pageItems, isCSVDownload);

            ProcessComments(result, result.Where(r => r.HasComments).Select(r => r.InstanceId).ToList(), isCSVDownload);

            return result;
        }

        /// <summary>
        /// A suspended instance kept in the Monitoring database, shown like a live one.
        /// </summary>
        internal static ServiceInstanceHistory ConvertDBServiceInstanceToIMServiceInstance(SuspendedInstance dbInstance, int index, ExtendedServiceSettings settings)
        {
            return new ServiceInstanceHistory
            {
                Index = index,
                InstanceId = dbInstance.SuspendedInstanceId,
                ActivityIdentity = dbInstance.ActivityIdentity,
                LocalInterchangeId = dbInstance.LocalInterchangeId,
                Status = GetStatusName(dbInstance.SuspendedInstanceType),
                ServiceClass = GetServiceClassName(dbInstance.Class),
                CreationDateTime = dbInstance.CreationTime.UtcDateTime,
                SuspendDateTime = (dbInstance.SuspendTime ?? dbInstance.CreationTime).UtcDateTime,
                EndDateTime = dbInstance.EndTime?.UtcDateTime,
                TotalSuspendedTime = dbInstance.EndTime.HasValue ? (dbInstance.EndTime.Value - (dbInstance.SuspendTime ?? dbInstance.CreationTime)).ToString() : string.Empty,
                ApplicationName = dbInstance.Application,
                ServiceName = dbInstance.ServiceName,
                ServiceURI = CredentialMasker.Mask(dbInstance.ServiceURI),
                ErrorCode = AddErrorCodeShortDescription(dbInstance.ErrorCode),
                ErrorDescription = dbInstance.ErrorDescription,
                IsTerminated = dbInstance.IsTerminated,
                LastManagedBy = dbInstance.LastManagedBy,
                ResumeTryCount = dbInstance.ResumeTryCount,
                Suppress = dbInstance.Suppress,
                HasComments = dbInstance.HasComments,
                Comments = dbInstance.Comments,
                CommentsCount = dbInstance.CommentsCount,
                UseMonitorAgentDatabase = settings.UseMonitorAgentDatabase,
                VisibleBody = settings.SuspendedMessagesBodyVisibility,
                VisibleContext = settings.SuspendedMessagesContextVisibility
            };
        }

        /// <summary>
        /// "Orders - Suspended instance(s) (resumable)" names the state "Suspended instance(s)
        /// (resumable)" of the service Orders; a name without a service is the state itself.
        /// </summary>
        internal static string StateNameOf(string resourceName)
        {
            if (string.IsNullOrEmpty(resourceName))
                return resourceName;

            var index = resourceName.LastIndexOf(" - ", StringComparison.Ordinal);
            return index < 0 ? resourceName : resourceName.Substring(index + 3);
        }

        /// <summary>
        /// "Suspended instance(s) (resumable) - Send Port" is about send ports; a category without
        /// a service kind is about the application.
        /// </summary>
        internal static string ServiceKindOf(string categoryName)
        {
            if (string.IsNullOrEmpty(categoryName))
                return "Application";

            var index = categoryName.LastIndexOf(" - ", StringComparison.Ordinal);
            return index < 0 ? "Application" : categoryName.Substring(index + 3);
        }

        #endregion
    }
}
