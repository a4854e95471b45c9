using System.Globalization;

namespace Gallerel.WebAPICore.Services;

/// <summary>
/// Resolves a validated inclusive UTC evidence window for BizTalk runtime-evidence.
/// </summary>
public static class BizTalkRuntimeEvidenceBoundsResolver
{
    /// <summary>Default maximum number of evidence entries when <c>maxEntries</c> is omitted.</summary>
    public const int DefaultMaxEntries = 500;

    /// <summary>
    /// Upper bound for the effective maximum-entry count.
    /// </summary>
    internal const int MaximumMaxEntries = 5000;

    /// <summary>
    /// Default window applied when only <c>toDate</c> or neither date is provided: seven days ending at <paramref name="utcNow"/>.
    /// </summary>
    internal static readonly TimeSpan DefaultWindow = TimeSpan.FromDays(7);

    /// <summary>
    /// Maximum allowed inclusive window span: thirty-one days.
    /// </summary>
    internal static readonly TimeSpan MaximumWindow = TimeSpan.FromDays(31);

    /// <summary>
    /// Validates request date/entry-count inputs into a concrete <see cref="BizTalkRuntimeEvidenceBounds"/>.
    /// </summary>
    /// <param name="fromDate">Inclusive start filter as a timezone-aware timestamp, or <see langword="null"/> when only <paramref name="toDate"/> is provided.</param>
    /// <param name="toDate">Inclusive end filter as a timezone-aware timestamp, or <see langword="null"/> to default to <paramref name="utcNow"/>.</param>
    /// <param name="maxEntries">Requested maximum number of evidence entries, or <see langword="null"/> to use <see cref="DefaultMaxEntries"/>.</param>
    /// <param name="bounds">The validated window when the method returns <see langword="true"/>.</param>
    /// <param name="validationError">The contract-safe validation message when the method returns <see langword="false"/>.</param>
    /// <param name="utcNow">Optional clock override retained for unit tests.</param>
    /// <returns><see langword="true"/> when the inputs resolve to a non-empty bounded window; otherwise <see langword="false"/>.</returns>
    public static bool TryResolve(
        DateTimeOffset? fromDate,
        DateTimeOffset? toDate,
        int? maxEntries,
        out BizTalkRuntimeEvidenceBounds? bounds,
        out string? validationError,
        DateTimeOffset? utcNow = null)
    {
        var clock = utcNow ?? DateTimeOffset.UtcNow;

        // Count checks run before any date handling, so an invalid count is reported even when the
        // dates are also invalid.
        if (maxEntries.HasValue && maxEntries.Value <= 0)
        {
            bounds = null;
            validationError = "maxEntries must be greater than zero.";
            return false;
        }

        if (maxEntries.HasValue && maxEntries.Value > MaximumMaxEntries)
        {
            bounds = null;
            validationError = string.Create(
                CultureInfo.InvariantCulture,
                $"maxEntries must be less than or equal to {MaximumMaxEntries}.");
            return false;
        }

        // A supplied value is already known to be between 1 and MaximumMaxEntries here.
        var effectiveMaxEntries = maxEntries ?? DefaultMaxEntries;

        // toDate is converted to UTC so later comparisons against the UTC clock and end of today
        // use one offset; an absent toDate means "now".
        var effectiveTo = toDate is { } to ? to.ToUniversalTime() : clock;

        // Missing fromDate defaults to seven days before the effective end, e.g. toDate 2024-03-10
        // gives fromDate 2024-03-03; with neither date given the window is the last seven days.
        var effectiveFrom = fromDate is { } from
            ? from.ToUniversalTime()
            : toDate is not null
                ? effectiveTo - DefaultWindow
                : clock - DefaultWindow;

        // Equal bounds are rejected too, so a resolved window is never empty.
        if (effectiveFrom >= effectiveTo)
        {
            bounds = null;
            validationError = "fromDate must be earlier than toDate.";
            return false;
        }

        // "Not after today" is evaluated against the end of the current UTC calendar day, so a
        // toDate supplied as today's date still resolves even during the day (its UTC midnight).
        var endOfToday = new DateTimeOffset(clock.UtcDateTime.Date.AddDays(1).AddTicks(-1), TimeSpan.Zero);
        // Compared against 23:59:59.9999999 UTC of the clock's date, so any instant later today
        // passes and anything from tomorrow fails.
        if (effectiveTo > endOfToday)
        {
            bounds = null;
            validationError = "toDate must not be after today.";
            return false;
        }

        // Checked after the ordering test, so the difference is positive here; exactly 31 days is
        // allowed, 31 days plus one tick is not.
        if (effectiveTo - effectiveFrom > MaximumWindow)
        {
            bounds = null;
            validationError = string.Create(
                CultureInfo.InvariantCulture,
                $"The runtime evidence window must not exceed {MaximumWindow.TotalDays:0} days.");
            return false;
        }

        bounds = new BizTalkRuntimeEvidenceBounds(effectiveFrom, effectiveTo, effectiveMaxEntries);
        validationError = null;
        return true;
    }
}
