/*
 * Sorts outcomes of log status-code sync work into a decision, which pairs an action with a warn
 * flag. ClassifyPersistedTask reads a task's status, and ClassifyFreshResult weighs transmission
 * results against a message-box fallback. IsTransient decides whether an exception is worth
 * retrying. All members are static and share no state.
 */
using System.Data.Common;
using System.Net;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

public static class LogStatusCodeAutoSync
{
	public static LogStatusCodeAutoSyncDecision ClassifyPersistedTask(Task task)
	{
		if (task.IsCanceled)
			return new(LogStatusCodeAutoSyncAction.Failed, true);

		if (task.IsFaulted)
		{
			// Only a transient DbException yields None with no warning; every other fault becomes
			// Failed with a warning.
			Exception taskException = task.Exception!.GetBaseException();
			if (taskException is DbException dbException && dbException.IsTransient)
				return new(LogStatusCodeAutoSyncAction.None, false);

			return new(LogStatusCodeAutoSyncAction.Failed, true);
		}

		// Reached both for tasks that ran to completion and for tasks not yet finished.
		return new(LogStatusCodeAutoSyncAction.Codeless, false);
	}

	public static bool IsTransient(Exception exception)
	{
		ArgumentNullException.ThrowIfNull(exception);

		// Unwraps nested aggregates only while each holds exactly one inner exception; zero or
		// several inners give false.
		while (exception is AggregateException aggregateException)
		{
			if (aggregateException.InnerExceptions.Count != 1)
				return false;

			exception = aggregateException.InnerExceptions[0];
		}

		if (exception is HttpRequestException httpRequestException)
			return IsTransientHttpStatusCode(httpRequestException.StatusCode);

		// Counts as transient only when its own token was not cancelled.
		if (exception is TaskCanceledException taskCanceledException)
			return taskCanceledException.CancellationToken.IsCancellationRequested == false;

		if (exception is TimeoutException)
			return true;

		if (exception is System.Net.Sockets.SocketException)
			return true;

		if (exception is HttpIOException)
			return true;

		// Matches on the type-name text, so any type whose full name contains this substring
		// counts.
		return exception.GetType().FullName?.Contains("SshConnectionException", StringComparison.Ordinal) == true;
	}

	public static bool IsTransientHttpStatusCode(HttpStatusCode? statusCode)
	{
		// A null status counts as transient; for example, 503 is at least 500 and is transient,
		// while 404 is not.
		return statusCode is null or HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests
			or >= HttpStatusCode.InternalServerError;
	}

	public static LogStatusCodeAutoSyncDecision ClassifyFreshResult(
		bool hasTransmissionOutcome,
		int failureCount,
		bool attemptedMessageBoxFallback,
		bool messageBoxFallbackSucceeded)
	{
		if (attemptedMessageBoxFallback == false)
		{
			return hasTransmissionOutcome && failureCount == 0
				? new(LogStatusCodeAutoSyncAction.Succeeded, false)
				: new(LogStatusCodeAutoSyncAction.Failed, true);
		}

		if (messageBoxFallbackSucceeded)
		{
			// A successful fallback still warns after earlier failures: 2 failures give Succeeded
			// with a warning.
			return failureCount > 0
				? new(LogStatusCodeAutoSyncAction.Succeeded, true)
				: new(LogStatusCodeAutoSyncAction.Succeeded, false);
		}

		return new(LogStatusCodeAutoSyncAction.Failed, true);
	}
}

public enum LogStatusCodeAutoSyncAction
{
	Codeless,
	Succeeded,
	Failed,
	None
}

public record LogStatusCodeAutoSyncDecision(LogStatusCodeAutoSyncAction Action, bool ShouldWarn);
