using System;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Models;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// Follows the agent's Enabled setting: starts the monitoring once it is on and stops it
    /// when it goes off. A start that fails is tried again on the next tick.
    /// </summary>
    public class AgentWorkItem : WorkItem
    {
        private readonly IServiceSettings _settings;
        private readonly Action _startOnEnabled;
        private readonly Action _stopOnEnabled;
        private bool _started;

        internal AgentWorkItem(double interval, string currentUser, ref IServiceSettings settings, Action startOnEnabled, Action stopOnEnabled)
            : base(interval, currentUser, ref settings)
        {
            _settings = settings;
            _startOnEnabled = startOnEnabled;
            _stopOnEnabled = stopOnEnabled;
            WorkItemName = nameof(AgentWorkItem);
        }

        protected override void Run()
        {
            var enabled = ((ExtendedServiceSettings)_settings).Enabled;

            try
            {
                if (enabled && !_started)
                {
                    _startOnEnabled();
                    _started = true;
                }
                else if (!enabled && _started)
                {
                    _stopOnEnabled();
                    _started = false;
                }
            }
            catch (Exception ex)
            {
                LogError($"The agent could not be {(enabled ? "started" : "stopped")}; it is tried again in {TimeSpan.FromMilliseconds(Interval)}", ex);
            }
        }
    }
}
