/*
 * Parses the setting as a BigInteger and clamps it, so oversized input never overflows.
 */
using System.Globalization;
using System.Numerics;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

public static class BizTalkTrackedDataCommandTimeout
{
	/// <summary>
	/// Largest value passed to SqlCommand.CommandTimeout (seconds).
	/// </summary>
	public const int MaxSeconds = 18_000;

	public static int GetSeconds(string? value)
	{
		// Invariant culture makes parsing locale-independent.
		if (!BigInteger.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsed) || parsed < 1)
		{
			return 600;
		}

		// Clamping precedes the cast: 99999999999 becomes 18000.
		return (int)BigInteger.Min(parsed, MaxSeconds);
	}
}
