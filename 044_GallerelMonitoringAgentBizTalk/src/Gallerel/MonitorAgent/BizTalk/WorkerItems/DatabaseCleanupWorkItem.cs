using System;
using Gallerel.MonitoringAgent.BizTalk.DAL.Metrics;
using Gallerel.MonitoringAgent.BizTalk.Helpers;
using Gallerel.MonitoringAgent.BizTalk.Models;
using Gallerel.Libraries.Common.Time;
using Gallerel.Libraries.Service.WorkItems.Base;
using Gallerel.Libraries.Service.Contracts;

namespace Gallerel.MonitorAgent.BizTalk.WorkerItems
{
	/// <summary>
	/// Runs once a day between 03:00 and 03:30 local time; outside that window Run only reschedules
	/// itself through UpdateInterval.
	/// </summary>
	public class DatabaseCleanupWorkItem : WorkItem
	{
		#region Private Fields

		private readonly ExtendedServiceSettings _settings;
		private readonly SourceManager _sourceManager;

		#endregion

		#region Ctors

		internal DatabaseCleanupWorkItem(ref SourceManager sourceManager, double interval, string currentUser, ref IServiceSettings settings)
			: base(interval, currentUser, ref settings)
		{
			WorkItemName = "DatabaseCleanupWorkItem";
			_sourceManager = sourceManager;
			_settings = (ExtendedServiceSettings)settings;
		}

		#endregion

		protected override void Run()
		{
			if (_settings.UseMonitorAgentDatabase == true)
			{
				var cleanUpMonitorDatabaseTime = 3; // when should we clean up the database

				// Check if we are within our scheduling time window, otherwise sleep until next daily run
				var startSchedulingTime = TimeSpan.FromHours(cleanUpMonitorDatabaseTime);

				// Local wall-clock time of day, so a daylight-saving change can shift the next run
				// by an hour.
				var now = DateTime.Now.TimeOfDay;

				// Calculate wait time interval until next cleanup execution
				TimeSpan? sleepTime = null;

				// Example: at 01:15 the sleep is 1h45m; at 10:00 it is 24h + 3h - 10h = 17h. From
				// 03:00 to 03:30 inclusive no sleep is set and cleanup runs.
				if (now < startSchedulingTime)
				{
					// Schedule cleanup at the start of today's time window
					sleepTime = startSchedulingTime.Subtract(now);
				}
				else if (now > startSchedulingTime.Add(TimeSpan.FromMinutes(30))) // Wait at least 30 minutes
				{
					// Schedule to run tomorrow
					sleepTime = TimeSpan.FromHours(24).Add(startSchedulingTime).Subtract(now);
				}

				if (sleepTime != null)
				{
					// Next execution time
					// We just need to wait until we are within our allowed timewindow (we want to run the database cleanup between 3am - 3.30am)
					// We use a sleep-timer
					UpdateInterval(sleepTime.Value.TotalMilliseconds);
				}
				else
				{
					// Cleanup only happens if the database is reachable; otherwise nothing is
					// paused and the interval is left unchanged.
					var suspendedInstanceEventsDataAccess = new SuspendedInstancesDataAccess(_settings.MonitorAgentConnectionString);
					if (suspendedInstanceEventsDataAccess.CanConnect)
						try
						{
							// Don't let the system suspend messages after we start our cleanup work
							workItemController.PauseAllExcept(this);

							// Other work items are paused first so none of them keeps writing
							// suspended-instance data while it is being cleared; the finally block
							// resumes them even if Cleanup throws.
							suspendedInstanceEventsDataAccess.Cleanup();
						}
						catch (Exception ex)
						{
							LogError("There is a problem to Cleanup the database", ex);
						}
						finally
						{
							// Resume all background work
							workItemController.ResumeAllExcept(this);

							// Schedule the next run in tomorrow's time window
							UpdateInterval(TimeSpan.FromHours(24).Add(startSchedulingTime).Subtract(now).TotalMilliseconds);
						}
				}
			}
			else
			{
				// Calculate the next interval time (based on this worker items interval)
				var loopTime = Interval;

				TimeHelper.SecondsToMilliseconds(20);
			}

			return;
		}
	}
}
