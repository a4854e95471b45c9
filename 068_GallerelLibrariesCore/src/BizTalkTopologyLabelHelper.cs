using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Gallerel.Libraries.Core
{
    /// <summary>
    /// Parses BizTalk runtime and topology label values shared between collectors and services.
    /// </summary>
    public static class BizTalkTopologyLabelHelper
    {
        private const char LabelSegmentSeparator = '|';
        /// <summary>
        /// Trimming and dropping empty entries means "a||b " splits into "a" and "b".
        /// </summary>
        private const StringSplitOptions LabelSplitOptions = StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries;

        /// <summary>
        /// Reads a long metric from collector properties, falling back to a legacy encoded label when needed.
        /// </summary>
        /// <param name="label">The monitor status label.</param>
        /// <param name="properties">The monitor status properties.</param>
        /// <param name="propertyKey">The property key.</param>
        /// <param name="labelSuffix">The legacy label suffix.</param>
        /// <returns>The parsed metric value, or zero when no value can be resolved.</returns>
        public static long ReadLongMetric(string label, IReadOnlyDictionary<string, string> properties, string propertyKey, string labelSuffix)
        {
            // A property value of zero or less counts as missing, so the label fallback is used
            // even when the property explicitly says 0.
            long value = GetLongProperty(properties, propertyKey);

            if (value > 0)
                return value;

            return TryExtractLabelCount(label, labelSuffix);
        }

        /// <summary>
        /// Reads a long metric from collector properties.
        /// </summary>
        /// <param name="properties">The monitor status properties.</param>
        /// <param name="propertyKey">The property key.</param>
        /// <returns>The parsed metric value, or zero when no value can be resolved.</returns>
        public static long GetLongProperty(IReadOnlyDictionary<string, string> properties, string propertyKey)
        {
            // A missing dictionary, a missing key and an unparsable value all give 0, so a caller
            // cannot tell them apart from a real zero.
            if (properties is null ||
                !properties.TryGetValue(propertyKey, out string rawValue) ||
                !long.TryParse(rawValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value))
                return 0;

            return value;
        }

        /// <summary>
        /// Reads an offset timestamp from collector properties in ISO format.
        /// </summary>
        /// <param name="properties">The monitor status properties.</param>
        /// <param name="propertyKey">The property key.</param>
        /// <returns>The parsed timestamp, or null when unavailable.</returns>
        public static DateTimeOffset? TryParseDateTimeOffset(IReadOnlyDictionary<string, string> properties, string propertyKey)
        {
            if (properties is null ||
                !properties.TryGetValue(propertyKey, out string rawValue) ||
                !DateTimeOffset.TryParse(rawValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTimeOffset timestamp))
                return null;

            return timestamp;
        }

        /// <summary>
        /// Gets the first non-empty label segment.
        /// </summary>
        /// <param name="label">The status label.</param>
        /// <returns>The first non-empty segment, or null.</returns>
        public static string GetFirstLabelSegment(string label)
        {
            if (string.IsNullOrWhiteSpace(label))
                return null;

            string[] segments = label.Split(LabelSegmentSeparator, LabelSplitOptions);
            // When every segment is empty, for example "|", the fallback returns the trimmed label
            // itself.
            return segments.Length > 0 ? segments[0] : label.Trim();
        }

        /// <summary>
        /// Tries to extract a value from an encoded label segment.
        /// </summary>
        /// <param name="label">The status label.</param>
        /// <param name="prefix">The segment prefix.</param>
        /// <returns>The segment value without the prefix, or null.</returns>
        public static string TryExtractLabelValue(string label, string prefix)
        {
            if (string.IsNullOrWhiteSpace(label))
                return null;

            string[] segments = label.Split(LabelSegmentSeparator, LabelSplitOptions);

            foreach (string segment in segments)
            {
                // Only the first segment that has the prefix is used, matched case-insensitively,
                // and its remainder is trimmed.
                if (segment.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
                    return segment[prefix.Length..].Trim();
            }

            return null;
        }

        /// <summary>
        /// Tries to extract a numeric count from a legacy label segment suffix.
        /// </summary>
        /// <param name="label">The status label.</param>
        /// <param name="suffix">The segment suffix.</param>
        /// <returns>The parsed count, or zero.</returns>
        public static long TryExtractLabelCount(string label, string suffix)
        {
            if (string.IsNullOrWhiteSpace(label))
                return 0;

            string[] segments = label.Split(LabelSegmentSeparator, LabelSplitOptions);

            foreach (string segment in segments)
            {
                if (segment.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: with suffix "msgs", the segment "12 suspended msgs" gives "12
                    // suspended", and the cut at the first space gives 12.
                    string countText = segment[..^suffix.Length].Trim();
                    if (countText.Contains(' '))
                        countText = countText[..countText.IndexOf(' ')];

                    // A segment that ends with the suffix but does not parse is skipped and the
                    // search moves on to later segments.
                    if (long.TryParse(countText, NumberStyles.Integer, CultureInfo.InvariantCulture, out long count))
                        return count;
                }
            }

            return 0;
        }

        /// <summary>
        /// Extracts a trailing count from a value such as "OrderSchema (157)".
        /// </summary>
        /// <param name="value">The value to inspect.</param>
        /// <returns>The parsed count, or zero.</returns>
        public static long TryExtractTrailingCount(string value)
        {
            // The last parentheses are used: "A (1) (157)" gives 157. A value with no parentheses
            // or a ')' before '(' gives 0. A null value throws.
            int openIndex = value.LastIndexOf('(');
            int closeIndex = value.LastIndexOf(')');

            if (openIndex < 0 || closeIndex <= openIndex)
                return 0;

            return long.TryParse(value[(openIndex + 1)..closeIndex], NumberStyles.Integer, CultureInfo.InvariantCulture, out long count)
                ? count
                : 0;
        }

        /// <summary>
        /// Normalizes a message type key by stripping a trailing occurrence count.
        /// </summary>
        /// <param name="value">The raw message type.</param>
        /// <returns>The normalized message type key.</returns>
        public static string NormalizeMessageTypeKey(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return string.Empty;

            string normalized = value.Trim();
            int openIndex = normalized.LastIndexOf('(');
            int closeIndex = normalized.LastIndexOf(')');

            // openIndex > 0 keeps a value that starts with '(' unchanged. "OrderSchema (157)"
            // becomes "OrderSchema".
            if (openIndex > 0 && closeIndex > openIndex)
                normalized = normalized[..openIndex].TrimEnd();

            return normalized;
        }

        /// <summary>
        /// Formats a display name for a message type with an optional aggregated count.
        /// </summary>
        /// <param name="messageTypeDisplay">The raw message type or display name.</param>
        /// <param name="count">The aggregated count.</param>
        /// <returns>The formatted display value.</returns>
        public static string FormatMessageType(string messageTypeDisplay, long count)
        {
            // The count is not appended twice: "X (5)" with count 5 stays as it is. A count of
            // zero or less leaves the name bare.
            if (count <= 0 || messageTypeDisplay.EndsWith($"({count})", StringComparison.Ordinal))
                return messageTypeDisplay;

            return string.Create(CultureInfo.InvariantCulture, $"{messageTypeDisplay} ({count})");
        }

        /// <summary>
        /// Formats a compact human-readable runtime duration.
        /// </summary>
        /// <param name="duration">The duration to format.</param>
        /// <returns>A compact duration string such as <c>1d 11h</c> or <c>13m 4s</c>.</returns>
        public static string FormatRuntimeDuration(TimeSpan duration)
        {
            // Negative durations are shown as zero.
            TimeSpan normalized = duration < TimeSpan.Zero ? TimeSpan.Zero : duration;

            // Each branch shows only the two largest units and truncates the rest: 35h 30m shows
            // as "1d 11h".
            if (normalized.TotalDays is >= 1)
            {
                return string.Create(CultureInfo.InvariantCulture, $"{(int)normalized.TotalDays}d {normalized.Hours}h");
            }

            if (normalized.TotalHours is >= 1)
            {
                return string.Create(CultureInfo.InvariantCulture, $"{(int)normalized.TotalHours}h {normalized.Minutes}m");
            }

            if (normalized.TotalMinutes is >= 1)
            {
                return string.Create(CultureInfo.InvariantCulture, $"{(int)normalized.TotalMinutes}m {normalized.Seconds}s");
            }

            // Durations under a second but above zero show as milliseconds, at least "1ms", so a
            // tiny positive value never shows as "0s".
            if (normalized > TimeSpan.Zero && normalized.TotalSeconds < 1)
            {
                return string.Create(CultureInfo.InvariantCulture, $"{Math.Max(1, (int)Math.Round(normalized.TotalMilliseconds))}ms");
            }

            // Only an exact zero, or a clamped negative, reaches this line with less than a
            // second, giving "0s".
            return string.Create(CultureInfo.InvariantCulture, $"{Math.Max(0, (int)normalized.TotalSeconds)}s");
        }

        /// <summary>
        /// Returns the first non-blank value from an ordered list of candidates.
        /// </summary>
        /// <param name="values">The candidate values in priority order.</param>
        /// <returns>The first non-blank value trimmed, or null.</returns>
        public static string FirstNonBlank(params string[] values)
            => values.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value.Trim()).FirstOrDefault();

        /// <summary>
        /// Returns the earliest non-null timestamp when both values are present; otherwise the first non-null value.
        /// </summary>
        /// <param name="left">The left timestamp.</param>
        /// <param name="right">The right timestamp.</param>
        /// <returns>The earliest or first non-null timestamp, or null when both are null.</returns>
        public static DateTimeOffset? Min(DateTimeOffset? left, DateTimeOffset? right)
        {
            if (left is null)
                return right;
            if (right is null)
                return left;

            // On a tie the left value is returned.
            return left.Value <= right.Value ? left : right;
        }

        /// <summary>
        /// Returns the latest non-null timestamp when both values are present; otherwise the first non-null value.
        /// </summary>
        /// <param name="left">The left timestamp.</param>
        /// <param name="right">The right timestamp.</param>
        /// <returns>The latest or first non-null timestamp, or null when both are null.</returns>
        public static DateTimeOffset? Max(DateTimeOffset? left, DateTimeOffset? right)
        {
            if (left is null)
                return right;
            if (right is null)
                return left;

            return left.Value >= right.Value ? left : right;
        }

        /// <summary>
        /// Adds a non-null timestamp to the collection.
        /// </summary>
        /// <param name="values">The collection to mutate.</param>
        /// <param name="value">The timestamp to add when present.</param>
        public static void AddIfHasValue(List<DateTimeOffset> values, DateTimeOffset? value)
        {
            if (value.HasValue)
                values.Add(value.Value);
        }
    }
}
