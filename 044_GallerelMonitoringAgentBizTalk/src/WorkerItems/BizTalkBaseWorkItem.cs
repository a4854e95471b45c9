using System;
using System.Collections.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// Reads the BizTalk group from its management database on each tick: the group, its
    /// applications, send ports, receive locations, send port groups, orchestrations, pipeline
    /// tracking and message box instances, and hands them to the source manager.
    /// </summary>
    public class BizTalkBaseWorkItem : WorkItem
    {
        private readonly SourceManager _sourceManager;
        private IServiceSettings _settings;
        private readonly Dictionary<string, object> _lastRead = new Dictionary<string, object>();

        internal BizTalkBaseWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _settings = settings;
            WorkItemName = nameof(BizTalkBaseWorkItem);
        }

        protected override void Run()
        {
            var connector = _sourceManager.Connector;

            var group = Read("the group information", connector.GetGroupInformation, null);
            if (group != null)
            {
                _sourceManager.BizTalkGroupName = group.Name;
                _sourceManager.GroupUpdate(group);
            }

            _sourceManager.ResourcesUpdateApplications(Read("the applications", connector.GetApplicationResources, []));
            _sourceManager.ResourcesUpdateSendPorts(Read("the send ports", connector.GetSendPortResources, []));
            _sourceManager.ResourcesUpdateReceiveLocation(Read("the receive locations", connector.GetReceiveLocationResources, []));
            _sourceManager.ResourcesUpdateSendPortGroup(Read("the send port groups", connector.SelectAllSendPortGroups, []));
            _sourceManager.ResourcesUpdateOrchestration(Read("the orchestrations", connector.GetOrchestrationResources, []));
            _sourceManager.UpdatePipelines(Read("the pipeline tracking", () => new HealthCheckHelper(ref _settings).GetTrackingForPipelines(), []));

            var instanceHelper = new InstanceHelper(ref _settings, _sourceManager);
            _sourceManager.ResourcesUpdateInstances(Read("the instances", instanceHelper.GetInstanceResources, []));
            try
            {
                _sourceManager.PushInstanceMetrics(instanceHelper.GetInstancesMetrics());
            }
            catch (Exception ex)
            {
                LogError("There is a problem reading the instance metrics of the BizTalk group", ex);
            }
        }

        /// <summary>
        /// Reads one part of the group. A part that cannot be read keeps what its last read gave
        /// (nothing before the first), so the source answers with what the agent has.
        /// </summary>
        private T Read<T>(string part, Func<T> read, T none)
        {
            try
            {
                var value = read();
                _lastRead[part] = value;
                return value;
            }
            catch (Exception ex)
            {
                LogError($"There is a problem reading {part} of the BizTalk group from its management database", ex);
                return _lastRead.TryGetValue(part, out var last) ? (T)last : none;
            }
        }
    }
}
