/*
 * Each run builds a new health-check helper from the current settings, runs its check, and passes
 * the resulting resources to the shared source manager. If the check or the update throws, the
 * error is logged and that run makes no update.
 */
using System;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// Runs the group health check (message box, SQL Agent jobs, SSO, tracking) and hands its
    /// resources to the source manager.
    /// </summary>
    public class BizTalkHealthCheckWorkItem : WorkItem
    {
        private readonly SourceManager _sourceManager;
        private IServiceSettings _settings;

        internal BizTalkHealthCheckWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _settings = settings;
            WorkItemName = nameof(BizTalkHealthCheckWorkItem);
        }

        protected override void Run()
        {
            try
            {
                // A new helper is built on every run, so each check uses the settings as they
                // stand at that run.
                _sourceManager.ResourcesUpdateHealthCheck(new HealthCheckHelper(ref _settings).DoHealthCheck());
            }
            catch (Exception ex)
            {
                LogError("There is a problem running the BizTalk health check", ex);
            }
        }
    }
}
