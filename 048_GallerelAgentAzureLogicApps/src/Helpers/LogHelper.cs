using Gallerel.Libraries.Api;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Service.Contracts;
using log4net;
using Gallerel.Agent.AzureLogicApps.DAL.Data;
using Gallerel.Agent.AzureLogicApps.Managers;
using Gallerel.Agent.AzureLogicApps.Models;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings;
using Gallerel.Libraries.Azure.Connections.Interfaces;
using Gallerel.Libraries.Contracts.LogRestApi;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Gallerel.Agent.AzureLogicApps.Helpers
{
#pragma warning disable S3925 // "ISerializable" should be implemented correctly
#pragma warning disable S3241 // Methods should not return values that are never used
	public class LogHelper
    {
		private ExtendedServiceSettings _settings = null;
		static readonly ILog _log = LogManager.GetLogger("LogHelper");
		private bool _stop = false;
		private ThreadSyncHelper threadSyncHelper = null;

		/// <summary>
		/// Sets the flag the sync loop checks after its workers finish, and stops the current
		/// helper so running workers can end early.
		/// </summary>
		internal void Stop()
		{
			_stop = true;

			// The sync loop sets the field to null after each batch, so it is read once.
			var helper = this.threadSyncHelper;
			if (helper != null)
			{
				helper.Stop();
			}
		}

		public LogHelper(ref IServiceSettings settings)
        {
			_stop = false;
			_settings = (ExtendedServiceSettings)settings;
		}

		/// <summary>
		/// Runs on each worker thread; every worker registers with the shared helper before it
		/// starts taking runs from the current batch.
		/// </summary>
		private void ThreadEntry(object parameter)
		{
			string id = (string)parameter;
			var info = new ThreadSyncWorker(ref _settings, threadSyncHelper, id);
			threadSyncHelper.Add(info);
			info.StartSyncEvents();
		}

		/// <summary>
		/// Forwards unsent workflow runs in batches until a batch comes back smaller than 500 or
		/// the service stops. Exceptions are logged and swallowed, and a summary is always logged
		/// at the end. The failed-run worker (largeRecords) takes the failed runs of each batch,
		/// the other worker the rest.
		/// </summary>
		public void SyncEvents(SubscriptionSettings subscription, IAzureApiConnection azureApiConnection, bool largeRecords)
        {
			// Performance
			Stopwatch swTotal = new Stopwatch();
			swTotal.Start();
			int doneRunCount = 0, doneEventCount = 0, doneErrorCount = 0;
			
			try
			{
				LogDebug("Start SyncEvents from Agent Database to Gallerel LogAPI: " + subscription.Log.LogAPI);

				// Create new LogApi Connection Manager
				LogApiConnectionManager logApiConnection = new LogApiConnectionManager(subscription.Log.LogAPI);

				ApiResponse responseIsAlive = logApiConnection.GetRequest($"api/IsAlive");
				LogDebug($"api/IsAlive, status code: {(int)responseIsAlive.StatusCode}, body: {responseIsAlive.Body}");

				// Only an HTTP 200 whose body compares to "true" counts as alive; anything else
				// skips the sync for this call.
				if (responseIsAlive.StatusCode == System.Net.HttpStatusCode.OK && responseIsAlive.Body.Compare("true"))
				{
					// we have LogApi connected. 
					// Get SubscriptionId (could be a new subscription)
					SubscriptionsDataAccess subscriptionsDataAccess = new SubscriptionsDataAccess(_settings.MonitorAgentConnectionString);

					var currentDbSubscription = subscriptionsDataAccess.SelectByUniqueKey(subscription.GetAzureId);
					if (currentDbSubscription != null)
					{
						ResourceGroupsDataAccess resourceGroupsDataAccess = new ResourceGroupsDataAccess(_settings.MonitorAgentConnectionString);

						// Get all Workflow Runs with IsMessageSentToLogDatabase false and subscriptionId
						var workflowRunsDataAccess = new WorkflowRunsDataAccess(_settings.MonitorAgentConnectionString);
						List<DbWorkflowRun> workflowRuns;
						List<DbWorkflowRun> batch;

						do
						{
							Stopwatch swLocal = new Stopwatch();
							swLocal.Start();

							// Get messages from database
							batch = workflowRunsDataAccess.SelectNotLogged(currentDbSubscription.SubscriptionId);
							workflowRuns = batch?.Where(r => Strings.Compare(r.Status, "Failed", true) == largeRecords).ToList();
							// Null and empty results both end the loop; the empty list keeps the
							// loop condition from reading a null.
							if (workflowRuns == null || workflowRuns.Count <= 0)
							{
								// no more events, break
								workflowRuns = new List<DbWorkflowRun>();
								break;
							}

							LogDebug($"Started to process {workflowRuns.Count} events from database, took {swLocal.ElapsedMilliseconds} milliseconds to get events");
							swLocal.Restart();

							// Setup
							ThreadPool threadPool = new ThreadPool();
							// A new helper per batch holds only that batch's runs; counts of finished
							// batches are added up for the summary at the end.
							this.threadSyncHelper = new ThreadSyncHelper(subscription, azureApiConnection, workflowRuns);

							// Thread count scales with batch size: 50 or more runs use 10 threads,
							// 5 to 49 use 2, fewer than 5 use 1.
							int threadCounter = 10; // Number of threads, max is 10

							// Dynamic thread count
							if (workflowRuns.Count < 50)
							{
								threadCounter = 2;
							}

							if (workflowRuns.Count < 10)
							{
								threadCounter = 2;
							}

							if (workflowRuns.Count < 5)
							{
								threadCounter = 1;
							}

							Thread thread = null;
							for (int i = 0; i < threadCounter; i++)
							{
								string id = string.Format("SyncEventsThread_{0}", i);

								thread = new Thread(ThreadEntry);
								thread.IsBackground = true;
								thread.Name = id;

								threadPool.Add(thread);
							}

							// Lets start
							threadPool.Start();

							// Lets so some debug logging since this could be long running. We will log every min if we have worker alive...
							long lastRunTotal = 0;
							long lastEventTotal = 0;

							// Polls every 50 ms until all workers are done, logging progress about
							// once a minute.
							while (threadPool.IsAlive())
							{
								// Print debug every minute
								if (swLocal.ElapsedMilliseconds > 60000)
								{
									PrintLogged(swLocal, ref lastRunTotal, ref lastEventTotal);
									swLocal.Restart();
								}

								// Sleep for a while
								Thread.Sleep(50);
							}

							// Look if we where killed...
							if (this._stop)
							{
								// forced stop
								SummariesSyncEvents("Exit since service is stopping", subscription, swTotal, doneRunCount + this.threadSyncHelper.DebugRunCount, doneEventCount + this.threadSyncHelper.DebugEventCount, doneErrorCount + this.threadSyncHelper.DebugErrorCount);
								return;
							}

							// Same clean-up
							this.threadSyncHelper.Stop();
							doneRunCount += this.threadSyncHelper.DebugRunCount;
							doneEventCount += this.threadSyncHelper.DebugEventCount;
							doneErrorCount += this.threadSyncHelper.DebugErrorCount;
							this.threadSyncHelper = null;
						} while (batch.Count == 500);
					}
					else
					{
						_log.Warn($"Did not find subscription in database: {subscription.Name}, {subscription.GetAzureId}");
					}
				}
				else
				{
					_log.Warn($"LogAPI {subscription.Log.LogAPI} is not available");
				}
			}
			catch (Exception ex)
			{
				_log.Error("SyncEvents failed", ex);
			}

			int summaryRunCount = doneRunCount;
			int summaryEventCount = doneEventCount;
			int summaryErrorCount = doneErrorCount;

			if (this.threadSyncHelper != null)
			{
				// Lets summarize data

				summaryRunCount += this.threadSyncHelper.DebugRunCount;
				summaryEventCount += this.threadSyncHelper.DebugEventCount;
				summaryErrorCount += this.threadSyncHelper.DebugErrorCount;
			}

			SummariesSyncEvents("Finished", subscription, swTotal, summaryRunCount, summaryEventCount, summaryErrorCount);
		}

		/// <summary>
		/// Logs only the work done since the last call. The last-total refs are updated even when
		/// nothing was logged, so each interval starts from the latest counts.
		/// </summary>
		private void PrintLogged(Stopwatch sw, ref long lastRunTotal, ref long lastEventTotal)
		{
			long totalRuns = this.threadSyncHelper.DebugRunCount;
			long totalEvents = this.threadSyncHelper.DebugEventCount;

			long timeSpanRuns = totalRuns - lastRunTotal;
			long timeSpanEvents = totalEvents - lastEventTotal;

			if (timeSpanRuns > 0 || timeSpanEvents > 0)
			{
				// Only log if we have actually done anything YES!

				string averageSpeedRuns = "N/A";
				string averageSpeedEvents = "N/A";

				if (timeSpanRuns > 0)
				{
					// Calc speed runs
					var tickPerEvent = Convert.ToInt64(((double)(sw.ElapsedMilliseconds) / (double)timeSpanRuns) * 10000d);

					// Convert and format display
					TimeSpan averageTimeRuns = TimeSpan.FromTicks((long)tickPerEvent);
					averageSpeedRuns = TimeSpans.ToReadableString(TimeSpans.Floor(averageTimeRuns, 1), 1, TimeSpans.DisplayFormat.Total_Milliseconds);
				}

				if (timeSpanEvents > 0)
				{
					// Calc speed events
					var tickPerEvent = Convert.ToInt64(((double)(sw.ElapsedMilliseconds) / (double)timeSpanEvents) * 10000d);

					// Convert and format display
					TimeSpan averageTimeEvents = TimeSpan.FromTicks((long)tickPerEvent);
					averageSpeedEvents = TimeSpans.ToReadableString(TimeSpans.Floor(averageTimeEvents, 1), 1, TimeSpans.DisplayFormat.Total_Milliseconds);
				}

				LogDebug($"Logged {timeSpanRuns} runs (events {timeSpanEvents}) in {sw.ElapsedMilliseconds} ms, average speed runs: {averageSpeedRuns}, average speed events: {averageSpeedEvents}");
			}

			// Store last run
			lastRunTotal = totalRuns;
			lastEventTotal = totalEvents;
		}

		private void SummariesSyncEvents(string info, SubscriptionSettings subscription, Stopwatch swTotal, int debugRunCount, int debugEventCount, int debugErrorCountOut)
		{
			string errorMessage = "";

			// The failure part of the message appears only when at least one run failed.
			if (debugErrorCountOut > 0)
			{
				errorMessage = $"Runs failed to transfer {debugErrorCountOut}, ";
			}

			LogDebug($"{info} SyncEvents from Agent Database to Gallerel LogAPI: {subscription.Log.LogAPI}, {errorMessage}Runs transfered {debugRunCount}, Log Events transfered {debugEventCount} time used {swTotal.ElapsedMilliseconds} milliseconds");
		}

		private void LogDebug(string logText)
        {
            if (this._settings.EnableDebugOutput)
            {
                _log.Debug(logText);
            }
        }
    }
#pragma warning restore S3925 // "ISerializable" should be implemented correctly
#pragma warning restore S3241 // Methods should not return values that are never used
}
