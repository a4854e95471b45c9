/*
 * Work item that fetches orchestration resources through the source manager's connector and hands
 * them to the source manager, timing the step with a stopwatch. The constructor stores the shared
 * source manager and settings, then runs the work once.
 */
using System;
using System.Diagnostics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.WorkItems.Base;
using log4net;

namespace Gallerel.MonitoringAgent.BizTalk.WorkerItems
{
    public class BizTalkOrchestrationWorkItem : WorkItem
    {
        private static readonly ILog _log = LogManager.GetLogger("Gallerel Monitoring Agent - BizTalk (OrchestrationWork)");
        private SourceManager _sourceManager;
        private readonly string _connectionString;
        private IServiceSettings _settings;

        /// <summary>
        /// The fields must be assigned before Run is called at the end, because Run reads
        /// _sourceManager and _settings.
        /// </summary>
        internal BizTalkOrchestrationWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings) : base(interval, currentUser, ref settings)
        {
            _settings = settings;
            _connectionString = settings.ConnectionString;
            _sourceManager = sourceManager;

            WorkItemName = "BizTalkOrchestrationWorkItem";

            Run();
        }

        protected override void Run()
        {
		    var timer = new Stopwatch();
            timer.Start();
			
            try
            {
                #region <<<<====Orchestration===>>>>

                //  Update the OrchestrationHandler with the latest information about orchestrations
                _sourceManager.ResourcesUpdateOrchestration(_sourceManager.Connector.GetOrchestrationResources());

				// Elapsed is read while the stopwatch is still running, so the logged time covers
				// both the fetch and the update.
				if (_settings.EnableDebugOutput)
				{
					_log.Debug("Time used to get orchestrations " + TimeSpans.ToReadableString(timer.Elapsed));
				}
				
                timer.Stop();
				#endregion

            }
            catch (Exception ex)
            {
                // Any exception from the fetch or the update is logged as a warning with the time
                // elapsed so far and is not rethrown.
                _log.Warn("Failed to get orchestration " + TimeSpans.ToReadableString(timer.Elapsed), ex);
            }
        }
    }
}
