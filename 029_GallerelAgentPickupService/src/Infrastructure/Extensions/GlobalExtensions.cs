using System.Collections.Immutable;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Gallerel.Agent.PickupService.Core.Interfaces;
using Gallerel.Agent.PickupService.Core.Models;
using Gallerel.Contracts.Logging;

namespace Gallerel.Agent.PickupService.Infrastructure.Extensions;

/// <summary>
/// Extenion methods.
/// </summary>
public static class GlobalExtensions
{
    /// <summary>
    /// Applies the replace rules.
    /// </summary>
    /// <param name="logEvent">The log event.</param>
    /// <param name="replaceRules">The replace rules.</param>
    /// <param name="logger">The logger.</param>
    /// <returns>LogEvent.</returns>
    internal static Gallerel.Libraries.Contracts.LogRestApi.LogEvent ApplyReplaceRules(
        this Gallerel.Libraries.Contracts.LogRestApi.LogEvent logEvent, List<ReplaceRule> replaceRules,
        Microsoft.Extensions.Logging.ILogger logger)
    {
        // Any exception from a rule, such as an invalid pattern, is logged as a warning. The event
        // is still returned, keeping the changes already made by earlier rules.
        try
        {
            // Rules apply in list order, and each one works on the output of the previous rules.
            // Null entries are skipped.
            foreach (var replaceRule in replaceRules)
            {
                if (replaceRule != null)
                {
                    // The name and the URI are handled independently, using the ReplaceName and
                    // ReplaceUri flags.
                    if (
                        TryReplaceRealIdWithIdBrackets(replaceRule.ReplaceName, replaceRule, "End Point Name",
                            logEvent.EndPointName,
                            logger, out var newEndPointName))
                    {
                        logEvent.EndPointName = newEndPointName!;
                    }

                    if (
                        TryReplaceRealIdWithIdBrackets(replaceRule.ReplaceUri, replaceRule, "End Point Uri",
                            logEvent.EndPointUri,
                            logger, out var newEndPointUri))
                    {
                        logEvent.EndPointUri = newEndPointUri!;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            logger.LogWarning("Could not apply replacement rules on event. Exception:{ex}", ex);
        }

        return logEvent;
    }

    /// <summary>
    /// Tries the replace real identifier with identifier brackets.
    /// Method to replace real endpoint name or uri with placeholders like {orderId}
    /// ordernumber to {orderId}
    /// ordernumber=1002934.xml to {orderId}.xml
    /// </summary>
    /// <param name="enabled">if set to <c>true</c> [enabled].</param>
    /// <param name="replaceRule">The replace rule.</param>
    /// <param name="type">The type.</param>
    /// <param name="value">The value.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="newValue">The new value.</param>
    /// <returns><c>true</c> if a replacement was made, <c>false</c> otherwise.</returns>
    internal static bool TryReplaceRealIdWithIdBrackets(bool enabled, ReplaceRule replaceRule, string type,
        string value,
        Microsoft.Extensions.Logging.ILogger logger, out string? newValue)
    {
        // On every false return newValue is empty, so callers use it only when the result is true.
        newValue = string.Empty;

        if (!enabled || string.IsNullOrWhiteSpace(value) || string.IsNullOrWhiteSpace(replaceRule.Pattern))
        {
            return false;
        }

        // With Group1Value set, only the first match changes, and only its first capture group is
        // replaced. Pattern "order=(\d+)" on "order=1002934.xml" with "{orderId}" gives
        // "order={orderId}.xml".
        if (!string.IsNullOrWhiteSpace(replaceRule.Group1Value))
        {
            var regEx = new Regex(replaceRule.Pattern, RegexOptions.IgnoreCase);
            var match = regEx.Match(value);
            if (match.Success)
            {
                // Groups.Count is 1 when the pattern has no capturing group, so the whole match
                // (group 0) is replaced instead.
                var firstGroup = match.Groups.Count == 1 ? 0 : 1;
                // An empty first group leaves the value unchanged and returns false.
                if (match.Groups[firstGroup].Length > 0)
                {
                    var grp = match.Groups[firstGroup];
                    newValue = value.Remove(grp.Index, grp.Length);
                    newValue = newValue.Insert(grp.Index, replaceRule.Group1Value);
                    logger.LogDebug($"Found {type} to replace, rule: {replaceRule.Name}, '{value}' replaced with '{newValue}'");
                    return true;
                }
            }
        }
        else
        {
            // Without Group1Value, every match has each named group replaced by "{name}".
            // ExplicitCapture makes unnamed parentheses non-capturing. Pattern
            // "order=(?<orderId>\d+)" on "order=1002934.xml" gives "order={orderId}.xml".
            newValue = Regex.Replace(value, replaceRule.Pattern, match =>
            {
                var mvalue = match.Value;
                // Groups are replaced from last to first, so the offsets of earlier groups stay
                // valid when the lengths change. Subtracting match.Index makes each offset
                // relative to the match.
                for (var i = match.Groups.Count - 1; i > 0; i--)
                {
                    var grp = match.Groups[i];
                    if (!grp.Success)
                    {
                        continue;
                    }

                    mvalue = mvalue.Remove(grp.Index - match.Index, grp.Length);
                    mvalue = mvalue.Insert(grp.Index - match.Index, "{" + grp.Name + "}");
                }
                return mvalue;
            }, RegexOptions.ExplicitCapture);
            logger.LogDebug($"Found {type} to replace, rule: {replaceRule.Name}, '{value}' replaced with '{newValue}'");
            // Returns true even when nothing matched, in which case newValue equals value.
            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the HTTP.SYS if configured.
    /// </summary>
    /// <param name="builder">The builder.</param>
    /// <returns>PathBase.</returns>
    public static string UseHttpSysIfConfigured(this WebApplicationBuilder builder)
    {
        // HTTP.sys is used only on Windows and only when UseHttpSys is true. A missing key reads
        // as false.
        var useHttpSys = builder.Configuration.GetValue<bool>("UseHttpSys") && System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
        var pathBase = builder.Configuration.GetValue<string>("PathBase")!; ;
        // PathBase is required in both hosting modes, so a missing key throws at startup.
        ArgumentNullException.ThrowIfNull(pathBase, nameof(pathBase));

        if (useHttpSys)
        {
            WebHostBuilderHttpSysExtensions.UseHttpSys(builder.WebHost, options =>
            {
                options.UrlPrefixes.Add($"http://localhost:8000{pathBase}");
                options.UrlPrefixes.Add($"http://{System.Environment.MachineName}:8000{pathBase}");
            });
        }

        return pathBase;
    }

    /// <summary>
    /// Filters to only healthy LogAPI configurations.
    /// </summary>
    /// <typeparam name="T">Type that inherits LogSourceConfig.</typeparam>
    /// <param name="configs">Configurations to check for healthy LogAPI.</param>
    /// <param name="apiClient">The API client.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="sourceName">The source name.</param>
    /// <param name="ct">The cancellation token.</param>
    /// <returns>List of configurations with healthy LogAPI.</returns>
    public static async Task<System.Collections.Immutable.ImmutableList<T>> GetHealthyConfigurationAsync<T>(this IEnumerable<T> configs, ILogApiService apiClient, Microsoft.Extensions.Logging.ILogger logger, string sourceName, CancellationToken ct = default) where T : LogSourceConfig
    {
        var validConfigs = new List<T>();

        foreach (var config in configs)
        {
            ct.ThrowIfCancellationRequested();
            // Configurations that use the configuration database are kept without calling LogAPI.
            if (config.UseConfigurationDatabase)
            {
                // Configuration database is available, skip LogAPI validation
                logger.LogDebug("{SourceName} configuration {ConfigId} uses configuration database - no LogAPI validation required", sourceName, config.SourceConfigId);
                validConfigs.Add(config);
                continue;
            }

            // Legacy LogAPI configuration
            if (string.IsNullOrWhiteSpace(config.LogAPI?.LogApiBaseUrl))
            {
                // A missing LogAPI section or a blank base URL drops the configuration instead of
                // failing the whole call.
                logger.LogError("{SourceName} configuration {ConfigId} has invalid LogAPI configuration", sourceName, config.SourceConfigId);
                continue;
            }

            // Each base URL is checked in turn, one awaited call per configuration. An unreachable
            // API drops only that configuration.
            if (await apiClient.IsLogApiAliveAsync(config.LogAPI.LogApiBaseUrl))
            {
                logger.LogDebug("{SourceName} configuration {ConfigId} LogAPI at {LogApiUrl} is reachable", sourceName, config.SourceConfigId, config.LogAPI.LogApiBaseUrl);
                validConfigs.Add(config);
            }
            else
            {
                logger.LogError("{SourceName} configuration {ConfigId} LogAPI at {LogApiUrl} is not reachable", sourceName, config.SourceConfigId, config.LogAPI.LogApiBaseUrl);
            }
        }

        // The summary is logged only when some configurations were dropped.
        if (validConfigs.Count != configs.Count())
        {
            logger.LogInformation("{SourceName} processing {ValidCount} out of {TotalCount} configurations after validation", sourceName, validConfigs.Count, configs.Count());
        }

        // Kept configurations stay in their input order. Empty input gives an empty list.
        return validConfigs.ToImmutableList();
    }

    /// <summary>
    /// Maps a list of log events to failed receipts with the same error message.
    /// </summary>
    /// <param name="logEvents">The log events to convert to failed receipts.</param>
    /// <param name="errorMessage">The error message to apply to all receipts.</param>
    /// <returns>List of LogReceiptDto with Status=Failed.</returns>
    public static List<LogReceiptDto> ToFailedReceipts(this List<Gallerel.Libraries.Contracts.LogRestApi.LogEvent> logEvents, string errorMessage)
    {
        // Builds one Failed receipt per event, in input order, all with the same message. Empty
        // input gives an empty list.
        var receipts = new List<LogReceiptDto>(logEvents.Count);
        foreach (var logEvent in logEvents)
        {
            receipts.Add(new LogReceiptDto
            {
                EventNumber = logEvent.EventNumber,
                Status = LogReceiptStatusDto.Failed,
                ErrorMessage = errorMessage
            });
        }
        return receipts;
    }
}
