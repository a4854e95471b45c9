/*
 * Runs an async operation again after a fixed delay whenever it throws, and rethrows the last
 * exception once the attempt limit is reached.
 */
using System;
using System.Threading.Tasks;

namespace Gallerel.Agent.AzureLogicApps.Utility
{
    public static class Retry
    {
        public static async Task DoAsync(
            Func<Task> func,
            TimeSpan retryInterval,
            int maxAttemptCount = 3)
        {
            var attempt = 0;

            while (true)
            {
                try
                {
                    await func();
                    break;
                }
                catch (Exception)
                {
                    attempt++;

                    // With the default of 3, the first two failures wait retryInterval and retry,
                    // and the third rethrows, so func runs at most three times; a limit of 1 or
                    // less allows one attempt.
                    if (attempt >= maxAttemptCount)
                    {
                        // A bare throw keeps the original exception and its stack trace.
                        throw;
                    }

                    await Task.Delay(retryInterval);
                }
            }
        }
    }

}
