/*
 * Shared helpers for the message-queue views: case-insensitive comparison, icon and title strings
 * chosen by status or flag, URL decoding of route values, regex exclude filtering and making queue
 * names unique regardless of casing. GetNameReplacements builds an original-to-unique name mapping
 * with GetUniqueNameAndCount, and EnsureUniqueName later looks a name up in that mapping. The only
 * held state is the logger, which EnsureUniqueName uses.
 */
using System.Text.RegularExpressions;

using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.MessageQueue.Helpers;

public class MessageQueueHelper
{
    private ILogger<MessageQueueHelper> _logger;
    public MessageQueueHelper(ILogger<MessageQueueHelper> _logger)
    {
        this._logger = _logger;
    }

    public bool Compare(string firstString, string secondString)
    {
        // Uses current-culture rules ignoring case, so "enabled" equals "Enabled".
        return string.Compare(firstString, secondString, ignoreCase: true, System.Globalization.CultureInfo.CurrentCulture) == 0;
    }

    public string GetEnabledDisabledIcon(string status)
    {
        if (Compare(status, "Disabled"))
        {
            return "far fa-fw fa-times-circle text-danger";
        }
        if (Compare(status, "Enabled"))
        {
            return "far fa-fw fa-check-circle text-success";
        }

        // Any status other than Disabled or Enabled, including null, gets the question icon.
        return "far fa-check-question text-warning";
    }

    public string? GetEvaluationTypeText(Settings.EvaluationType evaluationType)
    {
        switch (evaluationType)
        {
            case Settings.EvaluationType.None:
                return "None";
            case Settings.EvaluationType.Percent:
                return "Percentage";
            case Settings.EvaluationType.Fixed:
                return "Fixed";
            case Settings.EvaluationType.ComesFirst:
                return "Comes first";
            default:
                // Values outside the four handled cases give an empty string, not null.
                return string.Empty;
        }
    }

    public void StandardUrlEncoded(ref string resourceName, ref string categoryName, ref string applicationName)
    {

        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);
    }

    public string UrlEncodedToString(string encodedString)
    {
        // Null becomes an empty string instead of reaching UnescapeDataString.
        if (encodedString == null)
        {
            return string.Empty;
        }

        return System.Uri.UnescapeDataString(encodedString);
    }

    public string? DeadLetteringOnMessageExpirationIcon(bool value)
    {
        if (value)
        {
            return "fa-check-circle text-success";
        }

        return "fa-bell-exclamation text-warning";
    }

    public string DeadLetteringOnMessageExpirationStatusTitle(bool value)
    {
        if (value)
        {
            return @"DeadLetteringOnMessageExpiration is true";
        }

        return @"Possible data loss";
    }

    public string? DeadLetteringOnMessageExpirationTitle(bool value)
    {
        if (value)
        {
            return @"Undeliverable and expired messages will arrive to the dead letter sub queue";
        }

        return @"Undeliverable and expired messages will NOT arrive to the dead letter sub queue";
    }

    /// <summary>
    /// Evaluate exclude filters applying .NET Regex matching. Filters prefixed with '!' are treated as include-exceptions: if any include-exception matches, result is false.
    /// Invalid regular expressions are treated as non-matching and do not cause a false exception.
    /// </summary>
    /// <param name="name">Resource name</param>
    /// <param name="filters">ExcludeFilter list</param>
    /// <returns>FALSE if programmatically defined Exclude Filters (using RegEx) are NOT met; otherwise TRUE</returns>
    public bool EvaluateExcludeFilters(string name, List<Settings.ExcludeFilter> filters)
    {
        // A null or empty list, or one with no enabled filters, means the name is not excluded.
        if (filters == null || !filters.Any()) return false;

        var enabled = filters.Where(f => f.Enabled).ToList();
        if (!enabled.Any()) return false;

        // Filters without a leading "!" exclude on any match; filters with "!" form a required
        // set, and if there is at least one but none matches, the name is excluded. For "^temp"
        // and "!^orders": "temp1" gives true, "orders-a" gives false, "billing" gives true.
        var negativePatterns = enabled.Where(f => !f.Filter.StartsWith("!")).ToList();
        var positivePatterns = enabled.Where(f => f.Filter.StartsWith("!")).ToList();

        // If any exclude pattern matches, exclude
        if (negativePatterns.Any(f =>
        {
            // An invalid pattern counts as no match; matching ignores case.
            try { return Regex.IsMatch(name, f.Filter, RegexOptions.IgnoreCase); }
            catch { return false; }
        }))
        {
            return true;
        }

        // If there are exception patterns and none of them matched → ignore
        if (positivePatterns.Any())
        {
            var positiveMatchExists = positivePatterns.Any(f =>
            {
                // Substring(1) drops the "!"; if every "!" pattern is invalid, nothing matches and
                // any name reaching this point is excluded.
                try { return Regex.IsMatch(name, f.Filter.Substring(1), RegexOptions.IgnoreCase); }
                catch { return false; }
            });

            if (!positiveMatchExists) return true;
        }

        return false;
    }

    /// <summary>
    /// Look up the unique name (case-insensitive) assigned to a queue name, with a warning when a counter " [n]" was appended.
    /// </summary>
    public (string uniqueName, string? warning) EnsureUniqueName(List<NameReplacementModel> nameReplacements, string queueName)
    {
        // OriginalName is compared case-sensitively, and when queueName appears more than once the
        // first mapping is returned.
        var replacementModel = nameReplacements.FirstOrDefault(replacementModel => replacementModel.OriginalName == queueName);

        if (replacementModel == default)
        {
            // A missing mapping is only logged; the original name is returned with no warning.
            _logger.LogWarning("No replacement found for queue name: {QueueName}", queueName);
            return (queueName, null);
        }

        var resourceName = replacementModel.NewName;

        // A warning is built only when a suffix was added, for example "orders" mapped to "orders
        // [1]".
        var result = resourceName != queueName ?
            $"Original name is: {queueName}. The suffix [{replacementModel.Count}] provide uniqueness. " +
            $"Resources must be unique, regardless of the casing."
            : null;

        return (resourceName, result);
    }

    /// <summary>
    /// Names are processed in input order and each unique name is added to result, so later names
    /// are checked against earlier ones. ["Orders","orders","ORDERS"] gives "Orders", "orders [1]"
    /// and "ORDERS [2]": the third collides with "Orders" at 0 and "orders [1]" at 1, then stops at
    /// 2.
    /// </summary>
    public List<NameReplacementModel> GetNameReplacements(List<string> queues)
    {
        var result = new List<string>();
        var nameReplacements = new List<NameReplacementModel>();

        foreach (var resourceName in queues)
        {
            var uniqueNameAndCount = GetUniqueNameAndCount(result, resourceName, out int nameCount);

            nameReplacements.Add(new NameReplacementModel(resourceName, uniqueNameAndCount ?? resourceName, nameCount));
            result.Add(uniqueNameAndCount ?? resourceName);
        }

        return nameReplacements;
    }

    public string? GetUniqueNameAndCount(IEnumerable<string> result, string resourceName, out int nameCount)
    {
        var count = 0;

        // Increments the counter until the candidate matches no accepted name under a
        // current-culture, case-insensitive comparison.
        while (result.Any(r => string.Compare(r, resourceName + AppendCount(count), ignoreCase: true) == 0 ))
        {
            count++;
        }

        nameCount = count;

        // Null means no suffix was needed; the caller then uses the original name.
        if (nameCount <= 0) return null;

        return $"{resourceName} [{nameCount}]";
    }

    // Append " [n]" based on the counter
    private static string AppendCount(int count)
    {
        // Count 0 yields no suffix, so the first candidate tried is the bare name.
        return (count > 0) ? $" [{count}]" : string.Empty;
    }

    public record NameReplacementModel(string OriginalName, string NewName, int Count);
}
