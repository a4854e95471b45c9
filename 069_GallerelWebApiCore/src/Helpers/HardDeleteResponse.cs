/*
 * Runs a synchronous purge on the thread pool and races it against a delay. If the purge finishes
 * first, its refusals are returned as a completed outcome and a failure is rethrown to the caller.
 * If the delay wins, the outcome is marked not completed, the purge keeps running, and a later
 * failure is only logged.
 */
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebAPICore.Helpers
{
    /// <summary>
    /// Runs a hard delete so the caller waits roughly one timeout, at most.
    /// </summary>
    public static class HardDeleteResponse
    {
        /// <summary>
        /// What a caller is allowed to wait.
        /// </summary>
        public static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Starts <paramref name="purge"/> and waits at most a timeout for it.
        /// </summary>
        /// <param name="purge">The work. Its result is written to the Log Audits.</param>
        /// <param name="logger">The logger of the calling controller.</param>
        /// <param name="description">Goes into the log, so a result that lands later, and an error,
        /// can still be traced to the delete that started it.</param>
        /// <param name="wait">Optional. Defaults to <see cref="Wait"/>.</param>
        /// <exception cref="Exception">When the work fails inside the timeout, the controller maps it
        /// to 500 like the other APIs.</exception>
        public static async Task<HardDeleteOutcome> RunAsync(
            Func<List<HardDeleteRefusal>> purge,
            ILogger logger,
            string description,
            TimeSpan? wait = null)
        {
            // Task.Run moves the synchronous purge off the request thread so it can be raced
            // against the delay.
            Task<List<HardDeleteRefusal>> work = Task.Run(purge);

            var waiting = wait ?? Wait;
            // WhenAny returns whichever task finishes first. The delay is not cancelled when the
            // work wins.
            if (await Task.WhenAny(work, Task.Delay(waiting)) == work)
            {
                // Awaiting the finished task unwraps its result, and rethrows its exception when
                // it faulted within the wait.
                return new HardDeleteOutcome { Completed = true, Refusals = await work };
            }

            // The timeout ran out. The purge carries on on its own rather than being cut off half way,
            // and the answer reports that it did.
            work.ContinueWith(
                faulted => logger.LogError(faulted.Exception, "{HardDelete_Description} failed after it went on in the background", description),
                TaskContinuationOptions.OnlyOnFaulted);

            // With the default wait, the logged seconds value is 30.
            logger.LogInformation("{HardDelete_Description} took longer than {HardDelete_WaitSeconds} seconds and goes on in the background; its result is written to the Log Audits", description, waiting.TotalSeconds);

            return new HardDeleteOutcome { Completed = false };
        }
    }
}
