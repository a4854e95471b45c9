/*
 * SignalR hub that runs a full update and pushes its progress to every connected client. Tasks
 * live in a static dictionary keyed by a generated id, shared by all hub instances. UpdateAll
 * registers a task with its own cancellation source, runs UpdateHelper.UpdateAll, and on each
 * progress report copies percent and part into the entry before calling ReportProgress.
 * ReportProgress broadcasts every task and then drops those at 100 percent or more. Failures are
 * marked at 100 percent so they are broadcast once more and then removed. CancelTask cancels a
 * task by id.
 */
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Update;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.Libraries.Service.Models;
using Microsoft.AspNet.SignalR;
using Newtonsoft.Json;
using Gallerel.UpdateClient.Exceptions;
using Gallerel.UpdateClient.Helpers;
using Gallerel.UpdateClient.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Gallerel.UpdateClient.Hubs
{
	public class UpdateManagerHub : Hub
	{
		/// <summary>
		/// Static so that entries survive between hub instances, letting CancelTask and
		/// ReportProgress see tasks started by another call.
		/// </summary>
		private static ConcurrentDictionary<string, TaskDetails> _CurrentTasks;
		private ConcurrentDictionary<string, TaskDetails> CurrentTasks
		{
			get
			{
				// Lazy creation; only the first dictionary stored is kept when two first calls
				// happen at the same time.
				if (_CurrentTasks == null)
				{
					Interlocked.CompareExchange(ref _CurrentTasks, new ConcurrentDictionary<string, TaskDetails>(), null);
				}

				return _CurrentTasks;
			}
		}

		/// <summary>
		/// With no tasks, DefaultIfEmpty yields a single null, so clients receive
		/// progressChanged(null). A finished task is broadcast at least once before it is removed.
		/// </summary>
		private void ReportProgress()
		{
			// Every running task is broadcast to all clients.
			foreach (var taskDetails in CurrentTasks.Values.DefaultIfEmpty())
			{
				Clients.All.progressChanged(taskDetails);
			}

			// Clean up
			foreach (var task in CurrentTasks)
			{
				// The Task is in 100%
				if (task.Value.Percent >= 100)
				{
					// Removing during the loop is allowed by ConcurrentDictionary; the recursive
					// call then broadcasts the remaining tasks.
					CurrentTasks.TryRemove(task.Key, out TaskDetails td);

					// Report it again...
					ReportProgress();
				}
			}
		}

		/// <summary>
		/// An unknown or already removed id is ignored.
		/// </summary>
		public void CancelTask(string taskId)
		{
			if (CurrentTasks.TryGetValue(taskId, out TaskDetails details))
			{
				details.CancelToken.Cancel();
			}
		}

		/// <summary>
		/// Always returns "Task result", whether the update succeeded or failed; failures are
		/// reported only through the task entry and progressChanged. The name uses the count before
		/// the add, so with two tasks present the new one is "Empty task #2".
		/// </summary>
		public async Task<string> UpdateAll(List<Account> data, string customerName, string environmentName, string version, Database database)
		{
			var tokenSource = new CancellationTokenSource();
			string taskId = $"progress{Guid.NewGuid()}";

			// Configure Progress
			CurrentTasks.TryAdd(taskId, new TaskDetails
			{
				Percent = 0,
				CancelToken = tokenSource,
				Id = taskId,
				Name = $"Empty task #{CurrentTasks.Count}",
				CurrentPart = "Database"
			});

			IServiceSettings _settings = new ServiceSettings { ServiceName = "Test", EnableDebugOutput = true };
			var uh = new UpdateHelper(ref _settings);

			try
			{
				// The callback looks the task up again because ReportProgress may already have
				// removed it.
				var task = uh.UpdateAll(data, customerName, environmentName, database, version, tokenSource.Token, new Progress<ProgressData>(pd =>
				{
					if (CurrentTasks.TryGetValue(taskId, out TaskDetails details))
					{
						details.Percent = pd.Percent;
						details.CurrentPart = pd.CurrentPart;
					}

					// Report it...
					ReportProgress();
				}));

				await task;
			}
			catch (UpdateException ex)
			{
				// Setting Percent to 100 makes the following ReportProgress broadcast the failure
				// and then remove the task.
				if (CurrentTasks.TryGetValue(taskId, out TaskDetails details))
				{
					details.Percent = 100;
					details.CurrentPart = "";
					details.Status = "Failed";
					details.Message = new Error()
					{
						Code = "",
						Title = "Update failed",
						Message = "There is a problem updating one or more parts; see the list below:"
					};

					// Clients always get at least one item to list, built from the exception
					// message when the exception carried none.
					if (ex.Items == null || ex.Items.Count == 0)
					{
						ex.Items = new List<Item>()
							{
								new Item
								{
									Data = new Error()
									{
										Title = "General error",
										Message = ex.Message
									}
								}
							};
					}

					details.Items = ex.Items;
				}

				// Report it again...
				ReportProgress();
			}

			catch (Exception ex)
			{
				if (CurrentTasks.TryGetValue(taskId, out TaskDetails details))
				{
					details.Percent = 100;
					details.CurrentPart = "";
					details.Status = "Failed";
					details.Message = new Error()
					{
						Code = "",
						Title = "Failed to update",
						Message = ex.Message
					};
				}

				// Report it again...
				ReportProgress();
			}

			return "Task result";
		}
	}
}
