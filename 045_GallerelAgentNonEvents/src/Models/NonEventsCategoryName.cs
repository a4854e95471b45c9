/*
 * Holds the category labels for Non-Events monitors; the Partial Interval variants extend the base
 * label with " - " qualifiers, up to "Partial Interval - Sliding Window - Multiple Days".
 */
namespace Gallerel.Agent.NonEvents.Models;

public static class NonEventsCategoryName
{
    public const string NonEvents = "Non-Events";

    public const string FullInterval = "Full Interval";

    public const string PartialInterval = "Partial Interval";

    public const string PartialIntervalMultipleDays = "Partial Interval - Multiple Days";

    public const string PartialIntervalSlidingWindow = "Partial Interval - Sliding Window";

    public const string PartialIntervalSlidingWindowMultipleDays = "Partial Interval - Sliding Window - Multiple Days";

    public const string MonthlyInterval = "Monthly Interval";

    public const string AckNak = "ACK/NAK";
}
