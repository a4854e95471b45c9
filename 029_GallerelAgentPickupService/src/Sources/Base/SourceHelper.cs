/*
 * Shared source helpers: a retry pipeline and a timeout derived from a row limit.
 */
using Polly;

namespace Gallerel.Agent.PickupService.Sources.Base;

public static class SourceHelper
{
	/// <summary>
	/// Retries on any exception twice after a constant 250 ms wait, so an action runs at most three
	/// times.
	/// </summary>
	internal static readonly ResiliencePipeline Pipeline =
		new ResiliencePipelineBuilder()
			.AddRetry(new Polly.Retry.RetryStrategyOptions
			{
				MaxRetryAttempts = 2,
				Delay = TimeSpan.FromMilliseconds(250),
				BackoffType = DelayBackoffType.Constant,
				ShouldHandle = new PredicateBuilder().Handle<Exception>()
			})
			.Build();

	/// <summary>
	/// 1000 = 60 seconds, 2000 = 120 seconds...
	/// </summary>
	/// <param name="cfgSqlLimit"></param>
	/// <returns></returns>
	internal static int CalculateTimeoutBasedOnRowNumbersToFetch(int cfgSqlLimit)
	{
		// Integer division floors the value, so 2500 gives 2 and then 120 seconds, while anything
		// below 2000 gives the 60-second minimum.
		var rows = cfgSqlLimit / 1000;
		var cfgSqlTimeout = Math.Max(60, rows * 60);

		return cfgSqlTimeout;
	}
}
