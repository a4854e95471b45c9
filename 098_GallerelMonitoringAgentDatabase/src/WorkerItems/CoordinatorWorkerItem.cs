/*
 * Periodic work item that keeps one SQL Server worker per configured server. On construction it
 * finds the SqlServerPartialManager registered with SourceManager and initialises it with the SQL
 * Server settings, using CreatePeasant as the worker factory. Each run reloads that manager from
 * the current settings. Any failure is logged, so the next interval still runs.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.Database.Managers;
using Gallerel.MonitoringAgent.Database.Models;
using Gallerel.MonitoringAgent.Database.Models.Settings.SqlServer;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;

namespace Gallerel.MonitoringAgent.Database.WorkerItems
{
    public class CoordinatorWorkerItem : WorkItem
    {
        public Dictionary<SqlServerSettings, RequestSqlServerWorkerItem> _workerItems;

        private readonly ExtendedServiceSettings _settings;
        private readonly SourceManager _sourceManager;

        private SqlServerPartialManager _partialManager;
       
        internal CoordinatorWorkerItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            WorkItemName = "CoordinatorWorkerItem";

            _sourceManager = sourceManager;
            _settings = (ExtendedServiceSettings)settings;
            _workerItems = new Dictionary<SqlServerSettings, RequestSqlServerWorkerItem>();

            // This lookup depends on Core having registered the SQL Server manager before it
            // creates this work item.
            _partialManager = _sourceManager.GetPartialManager<SqlServerPartialManager>();

            _partialManager.Init(_settings.SqlServers, CreatePeasant);
        }

        protected override void Run()
        {
            try
            {
                InternalRun();
            }
            catch (Exception exception)
            {
                LogError("Failure occurred while managing work threads", exception);
            }
        }

        private void InternalRun()
        {
            _partialManager.Reload(_settings.SqlServers);
        }

        private PeasantWorkItem CreatePeasant(KeyValuePair<long, SqlServerSettings> tSetting)
        {
            // Each worker polls its server every 15 seconds (15000 ms).
            var oneSecondInMilliseconds = TimeHelper.SecondsToMilliseconds(15);

            IServiceSettings settings = _settings;
            var s = new RequestSqlServerWorkerItem(tSetting.Value, ref _partialManager, oneSecondInMilliseconds, CurrentUser, ref settings, tSetting.Key);
            // The worker is registered with this item's controller before it is handed back to the
            // manager.
            workItemController.AddWorkItem(s, false);
            return s;
        }
    }
}
