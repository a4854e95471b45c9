using System.Collections.Immutable;
using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.PickupService.Extensions;

public static class GlobalExtensions
{
    /// <summary>
    /// Rewrites the event in place and returns the same instance. Rules run in list order, and each
    /// rule sees the names the earlier rules produced. A null list leaves the event unchanged, and
    /// null entries are skipped. A rule that throws, such as on a bad pattern or a regex timeout,
    /// is logged and skipped, and the later rules still run.
    /// </summary>
    internal static LogEvent ApplyReplaceRules(this LogEvent logEvent,
        IReadOnlyList<ReplaceRule>? replaceRules, ILogger logger)
    {
        if (replaceRules == null)
            return logEvent;

        foreach (var replaceRule in replaceRules.Where(replaceRule => replaceRule != null))
            try
            {
                // The values are copied to locals and written back only after both replacements
                // succeed. If the URI step throws, this rule's name change is dropped as well.
                var endPointName = logEvent.EndPointName;
                var endPointUri = logEvent.EndPointUri;


                if (TryReplaceRealIdWithIdBrackets(replaceRule.ReplaceName, replaceRule, "End Point Name",
                        endPointName, logger, out var newEndPointName))
                    endPointName = newEndPointName;

                if (TryReplaceRealIdWithIdBrackets(replaceRule.ReplaceUri, replaceRule, "End Point Uri",
                        endPointUri, logger, out var newEndPointUri))
                    endPointUri = newEndPointUri;

                logEvent.EndPointName = endPointName;
                logEvent.EndPointUri = endPointUri;
            }
            catch (Exception e)
            {
                logger.LogWarning(e, "Could not apply replace rule {RuleName} on event, the rule was skipped",
                    replaceRule.Name);
            }

        return logEvent;
    }

    /// <summary>
    /// Returns false with newValue empty whenever nothing changed, so callers must test the result
    /// before using newValue. When Group1Value is set, it replaces one group of the first match
    /// only. Otherwise every named group in every match becomes "{name}".
    /// </summary>
    internal static bool TryReplaceRealIdWithIdBrackets(bool enabled, ReplaceRule replaceRule, string type, string value,
        ILogger logger, out string newValue)
    {
        newValue = string.Empty;

        // A disabled flag, a blank value or a blank pattern short-circuits before any regex runs.
        if (!enabled || string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(replaceRule.Pattern))
            return false;

        if (!string.IsNullOrWhiteSpace(replaceRule.Group1Value))
        {
            var match = System.Text.RegularExpressions.Regex.Match(
                value,
                replaceRule.Pattern,
                System.Text.RegularExpressions.RegexOptions.IgnoreCase,
                ReplaceRuleMatchTimeout);

            if (match.Success)
            {
                // A single group means the pattern has no captures, so the whole match is
                // replaced. Otherwise only group 1 is. Example: with pattern id=(\d+), value
                // "a/id=42/b" and Group1Value "X", the result is "a/id=X/b".
                var matchedGroupIndex = match.Groups.Count == 1 ? 0 : 1;

                // An empty or unmatched group 1 counts as no replacement, and later matches are
                // not tried.
                if (match.Groups[matchedGroupIndex].Length > 0)
                {
                    var matchedGroup = match.Groups[matchedGroupIndex];
                    // Splices at the group's index. Group1Value is inserted literally, so "$"
                    // sequences are not expanded as they would be by Regex.Replace.
                    newValue = value.Remove(matchedGroup.Index, matchedGroup.Length);
                    newValue = newValue.Insert(matchedGroup.Index, replaceRule.Group1Value);

                    logger.LogDebug(
                        "Found {Type} to replace, rule: {RuleName}, '{Value}' replaced with '{NewValue}'",
                        type, replaceRule.Name, value, newValue);

                    return true;
                }
            }
        }
        else
        {
            // Replace every named-group match in a single pass via match-evaluator callback.
            newValue = System.Text.RegularExpressions.Regex.Replace(
                value,
                replaceRule.Pattern,
                ReplaceNamedGroups,
                System.Text.RegularExpressions.RegexOptions.ExplicitCapture,
                ReplaceRuleMatchTimeout);

            // Change is detected by text comparison, so a rule whose output equals its input
            // reports false.
            if (newValue != value)
            {
                logger.LogDebug(
                    "Found {Type} to replace, rule: {RuleName}, '{Value}' replaced with '{NewValue}'",
                    type, replaceRule.Name, value, newValue);
                return true;
            }
        }

        return false;
    }

    // Backstop ReDoS defence: timeout applied to every Regex.Replace / Match invocation
    // driven by a user-authored replace rule.
    private static readonly TimeSpan ReplaceRuleMatchTimeout = TimeSpan.FromSeconds(1);

    // Single-pass replacement of named capture groups. Each successful group in the
    // match is replaced by `{name}`, written via StringBuilder.
    private static string ReplaceNamedGroups(System.Text.RegularExpressions.Match match)
    {
        // Works on the matched text only, so group positions are made relative to match.Index.
        // Example: "/orders/123/" matched by /(?<id>\d+)/ becomes "/orders/{id}/".
        var subject = match.Value;
        var result  = new System.Text.StringBuilder(subject.Length);
        var scanned = 0;
        // Order by position; at the same position empty groups come first,
        // then longer groups before shorter ones. Groups nested inside an
        // already substituted group are skipped.
        var ordered = match.Groups
            .Cast<System.Text.RegularExpressions.Group>()
            .Skip(1)                                                 // skip g0 (whole match)
            .Where(g => g.Success)
            .OrderBy(g => g.Index)
            .ThenBy(g => g.Length != 0 ? 1 : 0)                      // empty before non-empty
            .ThenByDescending(g => g.Length);                        // longer first

        foreach (var group in ordered)
        {
            var relIdx = group.Index - match.Index;
            // Any group starting inside text already substituted is dropped whole, even if it
            // extends past it.
            if (relIdx < scanned)
                continue;   // nested group inside the previous substitution

            result.Append(subject, scanned, relIdx - scanned);
            result.Append('{').Append(group.Name).Append('}');
            // An empty group leaves scanned unchanged, so a longer group at the same position is
            // still substituted after it.
            scanned = relIdx + group.Length;
        }
        // Append the tail of the matched text after the trailing substitution.
        result.Append(subject, scanned, subject.Length - scanned);
        return result.ToString();
    }

    /// <summary>
    ///     Filters a collection of <see cref="LogSourceConfig" /> objects to retain only those configurations
    ///     with healthy (reachable) LogAPI integration. Each configuration's LogAPI URL is tested for connectivity,
    ///     and only configurations with working LogAPI endpoints are returned.  Invalid configurations are logged as errors
    ///     with detailed diagnostics, while valid ones proceed to the monitoring system.
    /// </summary>
    /// <param name="configs">The collection of log source configurations to validate and filter.</param>
    /// <param name="apiClient">The log API client service used to test LogAPI connectivity and health status.</param>
    /// <param name="logger">The logger instance for recording validation results and diagnostic information.</param>
    /// <param name="sourceName">
    ///     A descriptive name for the type of configurations being validated,
    ///     used in logging messages (for example, "database" or "folder").
    /// </param>
    /// <param name="ct">Cancellation token to observe while waiting for the operation to complete.</param>
    /// <returns>An immutable list of configurations that have reachable LogAPI endpoints and are ready for processing.</returns>
    public static async Task<ImmutableList<T>> GetHealthyConfigurationAsync<T>(
        this IEnumerable<T> configs,
        ILogApiService apiClient,
        ILogger logger,
        string sourceName,
        CancellationToken ct = default)
        where T : LogSourceConfig
    {
        // Keeps the input order. The probes run one at a time.
        var validConfigs = new List<T>();

        foreach (var config in configs)
        {
            ct.ThrowIfCancellationRequested();
            if (config.UseConfigurationDatabase)
            {
                logger.LogDebug(
                    "{SourceName} configuration {ConfigId} uses configuration database - no LogAPI validation required",
                    sourceName,
                    config.ConfigurationId);

                // The connection string is checked before the config is added, so a blank string is
                // logged as an error and the config is dropped.
                if (string.IsNullOrWhiteSpace(config.ConfigurationDatabaseConnectionString))
                {
                    logger.LogError(
                        "{SourceName} configuration {ConfigId} has an empty ConnectionString",
                        sourceName, config.ConfigurationId);
                    continue;
                }

                validConfigs.Add(config);

                continue;
            }

            // A missing LogAPI section or a blank base URL drops the config without a probe.
            if (string.IsNullOrWhiteSpace(config.LogAPI?.LogApiBaseUrl))
            {
                logger.LogError(
                    "{SourceName} configuration {ConfigId} has invalid LogAPI configuration",
                    sourceName, config.ConfigurationId);
                continue;
            }

            var isApi = await apiClient.IsLogApiAliveAsync(config.LogAPI.LogApiBaseUrl);

            if (isApi)
            {
                logger.LogDebug(
                    "{SourceName} configuration {ConfigId} LogAPI at {LogApiUrl} is reachable",
                    sourceName, config.ConfigurationId, config.LogAPI.LogApiBaseUrl);
                validConfigs.Add(config);
            }
            else
            {
                logger.LogError(
                    "{SourceName} configuration {ConfigId} LogAPI at {LogApiUrl} is not reachable",
                    sourceName, config.ConfigurationId, config.LogAPI.LogApiBaseUrl);
            }
        }

        // The summary is logged only when at least one config was dropped.
        if (validConfigs.Count != configs.Count())
            logger.LogInformation("{SourceName} processing {ValidCount} out of {TotalCount} configurations after validation",
                sourceName, validConfigs.Count, configs.Count());

        return validConfigs.ToImmutableList();
    }

    /// <summary>
    ///     Creates failed log receipt DTOs for all log events in the collection.
    /// </summary>
    /// <param name="logEvents">The log events that failed to be sent.</param>
    /// <param name="errorMessage">The error message describing the failure.</param>
    /// <returns>A list of log receipt DTOs with Failed status for all events.</returns>
    public static List<LogReceiptDto> ToFailedReceipts(
        this List<LogEvent> logEvents,
        string errorMessage)
    {
        // Builds one Failed receipt per event, in input order, all with the same message. An empty
        // list gives an empty list.
        var receipts = new List<LogReceiptDto>(logEvents.Count);

        foreach (var logEvent in logEvents)
        {
            receipts.Add(new LogReceiptDto
            {
                EventNumber = logEvent.EventNumber,
                Status = LogReceiptStatusDto.Error,
                ErrorMessage = errorMessage
            });
        }

        return receipts;
    }
}
