using System;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.MonitoringAgent.BizTalk.Helpers;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    /// <summary>
    /// Compares the group's assemblies with the servers' files when the assemblies check is on
    /// and hands the result to the source manager.
    /// </summary>
    public class BizTalkAssembliesCheckWorkItem : WorkItem
    {
        private readonly SourceManager _sourceManager;
        private IServiceSettings _settings;

        internal BizTalkAssembliesCheckWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
            : base(interval, currentUser, ref settings)
        {
            _sourceManager = sourceManager;
            _settings = settings;
            WorkItemName = nameof(BizTalkAssembliesCheckWorkItem);
        }

        protected override void Run()
        {
            try
            {
                _sourceManager.ResourcesUpdateAssembliesCheck(new AssemblyHelper(ref _settings, _sourceManager).DoHealthCheck());
            }
            catch (Exception ex)
            {
                LogError("There is a problem checking the BizTalk assemblies", ex);
            }
        }
    }
}
