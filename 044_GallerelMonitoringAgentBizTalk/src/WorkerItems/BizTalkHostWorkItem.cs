/*
 * Each run takes the group's host instances from the connector's extended group information and
 * asks the host helper for each instance's running state. It turns every instance into a resource
 * keyed by host@server and hands the whole set to the source manager. Any exception is logged and
 * skips the update for that run.
 */
using System;
using System.Linq;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// Rates each host instance of the group by its Windows service: running is OK, stopped is an
    /// error, and a state that cannot be read is unavailable.
    /// </summary>
    public class BizTalkHostWorkItem : WorkItem
    {
        private readonly SourceManager _sourceManager;
        private IServiceSettings _settings;

        internal BizTalkHostWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _settings = settings;
            WorkItemName = nameof(BizTalkHostWorkItem);
        }

        protected override void Run()
        {
            try
            {
                var hosts = _sourceManager.Connector.GetExtendedGroupInformation().ServiceHosts;
                var hostHelper = new HostHelper(ref _settings, _sourceManager);

                // ToDictionary throws on a duplicate host@server pair, so such a group lands in
                // the catch and loses the whole update.
                var resources = hosts.ToDictionary(h => h.Host + "@" + h.Server, h =>
                {
                    // The return value is not used. The status below reads IsRunning and
                    // IsDisabled from h, so this call comes first.
                    hostHelper.GetHostRunningState(h);
                    // Disabled wins over the running state and gives Warning. Otherwise IsRunning
                    // true gives OK, false gives Error, and null gives Unavailable. Every host
                    // instance gets ApplicationId int.MaxValue.
                    return new Resource
                    {
                        ApplicationId = int.MaxValue,
                        CategoryId = BizTalkCategories.HostInstance,
                        Name = h.Host + "@" + h.Server,
                        Description = h.Description,
                        StatusCode = h.IsDisabled ? ResourceStatusCode.Warning : h.IsRunning == true ? ResourceStatusCode.OK : h.IsRunning == false ? ResourceStatusCode.Error : ResourceStatusCode.Unavailable
                    };
                });

                _sourceManager.ResourcesUpdateHosts(resources);
            }
            catch (Exception ex)
            {
                LogError("There is a problem reading the host instances of the BizTalk group", ex);
            }
        }
    }
}
