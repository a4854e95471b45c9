using System;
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

        internal BizTalkBaseWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _settings = settings;
            WorkItemName = nameof(BizTalkBaseWorkItem);
        }

        protected override void Run()
        {
            try
            {
                var connector = _sourceManager.Connector;

                var group = connector.GetGroupInformation();
                _sourceManager.BizTalkGroupName = group.Name;
                _sourceManager.GroupUpdate(group);

                _sourceManager.ResourcesUpdateApplications(connector.GetApplicationResources());
                _sourceManager.ResourcesUpdateSendPorts(connector.GetSendPortResources());
                _sourceManager.ResourcesUpdateReceiveLocation(connector.GetReceiveLocationResources());
                _sourceManager.ResourcesUpdateSendPortGroup(connector.SelectAllSendPortGroups());
                _sourceManager.ResourcesUpdateOrchestration(connector.GetOrchestrationResources());
                _sourceManager.UpdatePipelines(new HealthCheckHelper(ref _settings).GetTrackingForPipelines());

                var instanceHelper = new InstanceHelper(ref _settings, _sourceManager);
                _sourceManager.ResourcesUpdateInstances(instanceHelper.GetInstanceResources());
                _sourceManager.PushInstanceMetrics(instanceHelper.GetInstancesMetrics());
            }
            catch (Exception ex)
            {
                LogError("There is a problem reading the BizTalk group from its management database", ex);
            }
        }
    }
}
