/*
 * Lets only one background message-type reindex run at a time. TryStart checks and claims the
 * running slot under one lock, starts the work on the thread pool and frees the slot when the work
 * ends. Running reports the current run's start time and size. As a hosted service, it is stopped
 * by the host, which cancels the token shared with the work and waits for the last started task.
 */
using System.Diagnostics.CodeAnalysis;

using Microsoft.Extensions.Hosting;

namespace Gallerel.Service.LoggingServiceCore.Services;

// Two concerns, one runner:
//   TryStart       -- the synchronous interlock + handle hand-off. Exactly one caller wins.
//                     The loser gets the winner's info back for the 409 body.
//   StopAsync      -- shutdown path. The host calls this on shutdown since this
//                     class is an IHostedService.
public sealed class MessageTypeReindexRun : IHostedService
{
	// The lock that allows "check-if-running + set-as-running" to run as a single
	// observable step. The in-flight work observes shutdown through _stopping.
	private readonly object _gate = new();

	private readonly CancellationTokenSource _stopping = new();

	/// <summary>
	/// Holds the last started wrapper task, and starts out completed so that StopAsync has
	/// something to await when no run was ever started.
	/// </summary>
	private Task _task = Task.CompletedTask;

	// Nothing is required at host start.
	public Task StartAsync(CancellationToken cancellationToken) => Task.CompletedTask;

	// `_stopping` is cancelled first so the worker wakes from a sleep instead
	// of having to reach the next check-point on its own.
	public async Task StopAsync(CancellationToken cancellationToken)
	{
		Task task;

		lock (_gate)
		{
			task = _task;
		}

		await _stopping.CancelAsync();

		// The wait is bounded by the host's token, and a timeout or an exception from the work is
		// swallowed so that shutdown carries on.
		try { await task.WaitAsync(cancellationToken); }

		// We have requested cancellation. If it didn't end, StopAsync continues.
		catch (Exception) { }
	}

	public MessageTypeReindexRunInfo? Running
	{
		get
		{
			lock (_gate) { return _running; }
		}
	}

	private MessageTypeReindexRunInfo? _running;

	// Sets _running and starts the task in one lock acquisition. Either the caller wins
	// and `work` is running, or _running already holds a different run and the caller
	// gets that info back. Never both.
	public bool TryStart(
		int numberOfMessageTypes,
		Func<CancellationToken, Task> work,
		[NotNullWhen(true)] out Task? task,
		[NotNullWhen(false)] out MessageTypeReindexRunInfo? running)
	{
		lock (_gate)
		{
			if (_running is not null)
			{
				task = null;
				running = _running;
				return false;
			}

			var info = new MessageTypeReindexRunInfo(DateTimeOffset.UtcNow, numberOfMessageTypes);
			_running = info;
			running = null;

			// _stopping is read within the same lock as StopAsync's hand-off. Even if Stop
			// arrives after Task.Run returns, _task still references the right task.
			task = Task.Run(async () =>
			{
				try { await work(_stopping.Token); }
				finally
				{
					// This lock cannot be taken until TryStart releases it, so even work that ends
					// at once clears _running only after _task is set. Being in finally, it also
					// frees the slot after a faulted or cancelled run.
					lock (_gate)
					{
						_running = null;
					}
				}
			});
			_task = task;
			return true;
		}
	}
}

public sealed record MessageTypeReindexRunInfo(
	DateTimeOffset Started,
	int NumberOfMessageTypes);
