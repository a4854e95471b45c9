/*
 * Carries the log4net NDC value, which log4net keeps per thread, from a calling thread into work
 * run elsewhere. Capture reads the current top entry on the caller. Run, RunAsync or WrapAction
 * then push that value around the work and pop it when the work returns. A null or empty value
 * skips the push.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Helpers
{
	using System;
	using System.Threading.Tasks;
	using log4net;

	/// <summary>
	/// Provides helpers for Log4Net Nested Diagnostic Context (NDC) propagation across async boundaries.
	/// Allows setting an NDC context in the calling thread and capturing it so it can be re-established in worker threads / tasks.
	/// </summary>
	internal static class NdcScope
	{
		/// <summary>
		/// Captures the current top of the NDC stack (non-destructive) so it can be replicated later in another thread.
		/// </summary>
		/// <returns>The captured NDC string or null if none.</returns>
		public static string Capture()
		{
			try
			{
				// The top is read by popping it and pushing it back. The push's disposable is not
				// disposed, so the entry stays on the stack. Any exception gives null.
				var top = NDC.Pop();

				if (!string.IsNullOrEmpty(top))
				{
					// Push back to preserve the current layering.
					NDC.Push(top);

					return top;
				}
			}
			catch
			{
				// Swallow – logging infrastructure must not break functional flow.
			}

			return null;
		}

		/// <summary>
		/// Executes the supplied action with the NDC context pushed, popping automatically afterwards.
		/// </summary>
		/// <param name="ndcContext">The NDC context to apply (can be null).</param>
		/// <param name="action">The work to execute.</param>
		public static void Run(string ndcContext, Action action)
		{
			if (string.IsNullOrEmpty(ndcContext))
			{
				action();

				return;
			}

			// Disposing the push pops the context even when action throws.
			using (NDC.Push(ndcContext))
			{
				action();
			}
		}

		/// <summary>
		/// Spawns the asynchronous work on a background task while ensuring the NDC context is present inside the task.
		/// </summary>
		/// <param name="ndcContext">The context to re-apply inside the task.</param>
		/// <param name="function">Function producing the work.</param>
		public static Task RunAsync(string ndcContext, Func<Task> function)
		{
			if (string.IsNullOrEmpty(ndcContext))
			{
				// Without a context the function starts on the calling thread instead of the
				// thread pool.
				return function();
			}

			// The context is pushed on the pool thread and popped as soon as function returns its
			// task, so it covers only the code that runs before the first await.
			return Task.Run(() =>
			{
				using (NDC.Push(ndcContext))
				{
					return function();
				}
			});
		}

		/// <summary>
		/// Spawns the asynchronous work on a background task while ensuring the NDC context is present inside the task.
		/// </summary>
		/// <typeparam name="T">Return type.</typeparam>
		/// <param name="ndcContext">The context to re-apply inside the task.</param>
		/// <param name="function">The function returning a value.</param>
		public static Task<T> RunAsync<T>(string ndcContext, Func<T> function)
		{
			if (string.IsNullOrEmpty(ndcContext))
			{
				return Task.Run(function);
			}

			// Both branches run function on the pool, and the context is pushed only around the
			// call.
			return Task.Run(() =>
			{
				using (NDC.Push(ndcContext))
				{
					return function();
				}
			});
		}

		/// <summary>
		/// Wraps an action so the embedded NDC context is the captured one when executed.
		/// </summary>
		/// <param name="ndcContext">The context to apply when the wrapped action runs.</param>
		/// <param name="action">The action to wrap.</param>
		/// <returns>A new action delegate.</returns>
		public static Action WrapAction(string ndcContext, Action action)
		{
			if (string.IsNullOrEmpty(ndcContext))
			{
				return action;
			}

			// The push happens each time the returned delegate is invoked, on whichever thread
			// runs it.
			return () =>
			{
				using (NDC.Push(ndcContext))
				{
					action();
				}
			};
		}
	}
}
