/*
 * Serves the agent's action endpoints. One route resets the shared AI diagnostics result and
 * writes a clear time into the saved AI settings. The other methods override generated base hooks
 * that build view models for AI diagnostics, RabbitMQ queues, disks and memory, and that save
 * per-resource thresholds. The view model builders find a broker in the agent settings snapshot by
 * application name. They prefer a per-resource entry over the broker's default limits and add live
 * figures from the broker's management API. The save hooks unescape names, deserialize the JSON
 * payload, find or create the matching entry in the in-memory settings, and then persist the whole
 * settings object through the protected settings save service resolved from the request.
 */
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.RabbitMQ.Models;
using Gallerel.Agent.RabbitMQ.Services;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.RabbitMQ.Utils;
using Gallerel.Libraries.RabbitMQ.Utils.Managers;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.RabbitMQ.Controllers;

/// <summary>
/// The view model and save methods below override hooks of the generated base class. The
/// constructor hands the sanitized logger to that base, and the _logger used throughout comes from
/// there.
/// </summary>
[ApiController]
public class ActionsController : ActionsControllerGenerated
{
    /// <summary>
    /// Supplies the category names that the edit view models return and that the AI diagnostics
    /// details lookup validates.
    /// </summary>
    readonly CategoryTypeService _categoryTypes;
    /// <summary>
    /// Injected diagnostics result that the details view reads. The clear action instead writes to
    /// the instance it receives through [FromServices].
    /// </summary>
    private readonly DataPipelines.AiDiagnostics.Monitoring.Models.AIDiagnosticsResult _aIDiagnosticsResult;
    /// <summary>
    /// Holds the settings object read once from the options snapshot in the constructor. The clear
    /// action and SaveAIDiagnosticsAsync both mutate this same instance before persisting it.
    /// </summary>
    private readonly Settings.AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
    /// <summary>
    /// Kept as the snapshot rather than its Value. Each broker method reads Value and edits the
    /// broker lists it returns, and the save methods then persist that same object.
    /// </summary>
    private readonly IOptionsSnapshot<Settings.AgentSettingsModel> _agentSettings;
    /// <summary>
    /// Fetches live monitoring data for a broker. Only the disk and memory metric helpers use it.
    /// </summary>
    private readonly Gallerel.Agent.RabbitMQ.Abstractions.IWebRequesterService _webRequesterService;

    public ActionsController(Abstractions.Logging.ISanitizedLogger<ActionsController> logger,
        CategoryTypeService categoryTypes,
        IOptionsSnapshot<Settings.AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
        DataPipelines.AiDiagnostics.Monitoring.Models.AIDiagnosticsResult aIDiagnosticsResult,
        IOptionsSnapshot<Settings.AgentSettingsModel> agentSettings,
        Gallerel.Agent.RabbitMQ.Abstractions.IWebRequesterService webRequesterService) : base(logger)
    {
        _categoryTypes = categoryTypes;
        _aIDiagnosticsResult = aIDiagnosticsResult;
        // Value is taken once here, so later edits in this request all land on one object, and
        // SaveAsync writes that object.
        _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
        _agentSettings = agentSettings;
        _webRequesterService = webRequesterService;
    }

    #region Custom Actions

    /// <summary>
    /// POST action that marks the AI diagnostics result as manually cleared, stamps the clear time
    /// into settings, persists the settings and returns a collection with one empty item. Any
    /// failure is logged and answered with a plain 500 text body rather than the error collection
    /// used by the save hooks.
    /// </summary>
    [HttpPost]
    [Route("clearaidiagnostics")] 
    public async Task<IActionResult> ClearAiDiagnostics([FromServices] DataPipelines.AiDiagnostics.Monitoring.Models.AIDiagnosticsResult aIDiagnosticsResult,[FromServices] Libraries.SettingsProtection.ISaveProtectedSettingsService saveProtectedSettingsService)
    {
        try
        {
            _logger.LogInformation("Clearing AI Diagnostics error state");

            // These four assignments change the in-memory result before the save. If SaveAsync
            // throws, they stay applied even though the caller receives the 500 response.
            aIDiagnosticsResult.IsManuallyCleared = true;
            aIDiagnosticsResult.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK;
            aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
            aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;
            // The round-trip "O" format keeps the local UTC offset in the stored string. The scan
            // timestamp above is set from UtcNow instead.
            _aiDiagnosticsSettingsModel.ClearTime = DateTimeOffset.Now.ToString("O");

            // Persists only the AI diagnostics settings object, whose ClearTime was just set.
            // SaveAIDiagnosticsAsync does not copy ClearTime, so a later settings save keeps this
            // value.
            await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

            var response = new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
            {
                Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
                {
                    Items =
                    [
                        new ItemDto
                        {
                            // An empty payload object marks success. The caller gets no data back
                            // beyond the collection's URL and version.
                            Data = new { }
                        }
                    ],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Version = GetFileVersion()
                }
            };

            return Ok(response);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error clearing AI Diagnostics state");
            // Returns a bare status with a text message, not an ApiCollectionDto, unlike
            // CreateErrorResponse.
            return StatusCode(500, "Failed to clear AI diagnostics state");
        }
    }

    #endregion
    /// <summary>
    /// Gets the AI Diagnostics details view model data.
    /// </summary>
    protected async override Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Any exception in this block is turned into the fallback object in the catch. This view
        // therefore never throws to the base class.
        try
        {
            // Unescapes the three names and checks them. Only the resource name is used
            // afterwards, and only for logging.
            var categoryName = _categoryTypes.AiDiagnostics.Name;
            (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

            // The resource name is sanitized before logging because it comes from the request.
            _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}",
                Logging.LogSanitizer.SanitizeForLogging(resourceName));

            // Defensive validation
            bool isConfigurationValid = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);
            (string whatWentWrong, string whyItMatters, string nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

            // Determine state
            var viewModel = new
            {
                // Status
                StatusCode = _aIDiagnosticsResult.StatusCode,
                StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
                StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
                StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),

                // Last Run
                LastRunTimestamp = _aIDiagnosticsResult.Timestamp,
                LastRunRelative = _aIDiagnosticsResult.Timestamp == default
                    ? "Never"
                    : GetRelativeTime(_aIDiagnosticsResult.Timestamp),

                // Configuration
                IntervalMinutes = _aiDiagnosticsSettingsModel.IntervalInSeconds,
                IsConfigurationValid = isConfigurationValid,

                // Analysis
                AnalysisComplete = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),
                AnalysisWhatWentWrong = whatWentWrong,
                AnalysisWhyItMatters = whyItMatters,
                AnalysisNextSteps = nextSteps,
                AnalysisRawText = _aIDiagnosticsResult.Analysis ?? "No analysis available"
            };

            // No awaited work happens here. Task.FromResult only wraps the already-built object to
            // satisfy the async signature.
            return await Task.FromResult(viewModel).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting AI Diagnostics details");
            // This fallback keeps the same property names as the normal view model, so the view
            // can still render. The status is forced to Error, the icon is the warning markup, and
            // the exception message appears in the raw text.
            return new
            {
                StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error,
                StatusText = "Error",
                StatusClass = "error",
                StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                LastRunTimestamp = DateTime.UtcNow,
                LastRunRelative = "Error",
                IntervalMinutes = 300,
                IsConfigurationValid = false,
                AnalysisComplete = false,
                AnalysisWhatWentWrong = "Failed to load AI diagnostics details",
                AnalysisWhyItMatters = string.Empty,
                AnalysisNextSteps = string.Empty,
                AnalysisRawText = $"Error: {ex.Message}"
            };
        }
    }

    /// <summary>
    /// Unescapes first, then null-checks. UrlEncodedToString turns null or empty input into an
    /// empty string, so the returned values are non-null strings.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
    {
        (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

        ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
        ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
        ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");
        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Applies UrlEncodedToString to each of the three names independently and returns them in the
    /// same order.
    /// </summary>
    private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
    {
        resourceName = UrlEncodedToString(resourceName);
        categoryName = UrlEncodedToString(categoryName);
        applicationName = UrlEncodedToString(applicationName);

        return (resourceName, categoryName, applicationName);
    }

    /// <summary>
    /// Percent-decodes one value; for example "my%20queue" becomes "my queue". Null or empty input
    /// gives an empty string. If unescaping throws UriFormatException, the input is returned
    /// unchanged.
    /// </summary>
    private static string UrlEncodedToString(string encodedString)
    {
        if (string.IsNullOrEmpty(encodedString))
            return string.Empty;

        try
        {
            return Uri.UnescapeDataString(encodedString);
        }
        catch (UriFormatException)
        {
            return encodedString;
        }
    }

    /// <summary>
    /// Decides whether the AI settings are usable. Disabled settings or a blank model or deployment
    /// fail at once. Otherwise the lowercased provider picks the required fields. For example,
    /// "OpenAI" with an API key and no endpoint passes, and "ollama" needs only an endpoint. Any
    /// unknown provider fails.
    /// </summary>
    private bool ValidateAIDiagnosticsConfiguration(Settings.AiDiagnosticsSettingsModel settings)
    {
        if (!settings.Enabled)
            return false;

        // Check required fields based on provider
        if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
            return false;

        // Only a null provider defaults to "azure". An empty string is not null, so it reaches the
        // default arm and yields false. SaveAIDiagnosticsAsync stores a missing provider as an
        // empty string.
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

        return provider switch
        {
            "azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
            "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
            "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
            _ => false
        };
    }

    /// <summary>
    /// Splits free-form analysis text into three parts by recognising header lines. Example:
    /// "Problem: disk full\nmore detail\nImpact: queue stalls\nNext steps: add space" gives what =
    /// "disk full" plus a newline plus "more detail", why = "queue stalls" and next = "add space".
    /// Null or empty input gives three empty strings. A repeated header replaces the earlier text
    /// for its part.
    /// </summary>
    private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
    {
        if (string.IsNullOrEmpty(analysis))
            return (string.Empty, string.Empty, string.Empty);

        // Splits only on '\n'. A trailing '\r' from CRLF text is removed later by Trim on each
        // line. A line of spaces survives the split, then trims to empty and is appended as a
        // blank line inside an open section.
        var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var whatWentWrong = string.Empty;
        var whyItMatters = string.Empty;
        var nextSteps = string.Empty;

        // An empty value means no header or opening line has been seen yet. The final branch below
        // relies on this state.
        var currentSection = string.Empty;

        // Collects the lines of the current section. It is flushed through SetSection whenever a
        // new header starts and once after the loop.
        var builder = new StringBuilder();

        foreach (var line in lines)
        {
            var trimmedLine = line.Trim();

            if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
            {
                // Flushes the previous section before the builder is cleared. Without this step,
                // text gathered before a new header would be lost.
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, builder.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                currentSection = "what";
                builder.Clear();
                // Keeps only the text after the first colon, which is the header's own colon. For
                // example "Issue: broker down" keeps "broker down". A header with nothing after it
                // adds an empty line, and Trim removes it on flush.
                builder.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
            {
                // Same flush-and-restart step as for the first header group, but it opens the
                // "why" section.
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, builder.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                currentSection = "why";
                builder.Clear();
                builder.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
            {
                // Same flush-and-restart step, opening the "next" section for the "Next steps",
                // "Recommendations" and "Actions" headers.
                if (!string.IsNullOrEmpty(currentSection))
                    SetSection(currentSection, builder.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                currentSection = "next";
                builder.Clear();
                builder.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (!string.IsNullOrEmpty(currentSection))
            {
                // A line without a header continues whichever section is open, keeping the
                // original line breaks between lines.
                builder.AppendLine(trimmedLine);
            }
            else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
            {
                // Text that appears before any header opens an implicit "what" section. Once
                // currentSection is set, the branch above collects the lines that follow, so the
                // whole preamble becomes whatWentWrong.
                currentSection = "what";
                builder.AppendLine(trimmedLine);
            }
        }

        // The last open section is only stored here, because no later header triggers its flush.
        if (!string.IsNullOrEmpty(currentSection))
            SetSection(currentSection, builder.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

        return (whatWentWrong, whyItMatters, nextSteps);
    }

    /// <summary>
    /// Maps the status to display text. OK shows as "Healthy", and any value not listed shows as
    /// "Unknown".
    /// </summary>
    private string GetStatusText(Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK => "Healthy",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => "Warning",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error => "Error",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable => "Unavailable",
            _ => "Unknown"
        };
    }

    /// <summary>
    /// Stores the content in the field named by the section key. Only the keys "what", "why" and
    /// "next" are written, and any other key changes nothing.
    /// </summary>
    private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
    {
        switch (section)
        {
            case "what": whatWentWrong = content; break;
            case "why": whyItMatters = content; break;
            case "next": nextSteps = content; break;
        }
    }

    /// <summary>
    /// CSS class for the status. Only OK and Warning have their own classes; Error, Unavailable and
    /// any other value share "error".
    /// </summary>
    private string GetStatusClass(Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK => "healthy",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => "warning",
            _ => "error"
        };
    }

    /// <summary>
    /// Returns an HTML icon fragment that the view inserts as is. Unavailable and any unlisted
    /// value use the same question-circle markup.
    /// </summary>
    private string GetStatusIcon(Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto statusCode)
    {
        return statusCode switch
        {
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK => "<i class=\"fas fa-fw fa-check-circle\"></i>",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
            Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
            _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
        };
    }

    /// <summary>
    /// Measures age against DateTime.UtcNow, so the timestamp is expected to be in UTC. For
    /// example, 90 minutes gives TotalHours 1.5, shown as "1 hour ago". Seven days or more shows
    /// the absolute invariant format, and a future timestamp has a negative span and shows "Just
    /// now".
    /// </summary>
    private string GetRelativeTime(DateTime timestamp)
    {
        var timeSince = DateTime.UtcNow - timestamp;

        if (timeSince.TotalMinutes < 1)
            return "Just now";
        if (timeSince.TotalMinutes < 60)
            return $"{(int)timeSince.TotalMinutes} minute{((int)timeSince.TotalMinutes == 1 ? "" : "s")} ago";
        if (timeSince.TotalHours < 24)
            return $"{(int)timeSince.TotalHours} hour{((int)timeSince.TotalHours == 1 ? "" : "s")} ago";
        if (timeSince.TotalDays < 7)
            return $"{(int)timeSince.TotalDays} day{((int)timeSince.TotalDays == 1 ? "" : "s")} ago";

        return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Produces "d.hh:mm:ss" when there is at least one full day, for example "1.02:03:04", and
    /// "hh:mm:ss" otherwise, for example "00:45:00". TimeSpan.Parse in SaveQueueAsync accepts both
    /// forms, so edited values round-trip. Any formatting failure yields an empty string.
    /// </summary>
    private string FormatTimeSpan(TimeSpan timeSpan)
    {
        try
        {
            if (timeSpan.Days > 0)
                return $"{timeSpan.Days}.{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";

            return $"{timeSpan.Hours:D2}:{timeSpan.Minutes:D2}:{timeSpan.Seconds:D2}";
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Reads the file version of this controller's assembly for response metadata. An empty
    /// assembly Location, a missing version or any exception all give an empty string, so building
    /// a response never fails here.
    /// </summary>
    private string GetFileVersion()
    {
        try
        {
            // GetType() returns the runtime type, so the version comes from the assembly that
            // defines that type. The executing assembly is only a fallback.
            var assembly = System.Reflection.Assembly.GetAssembly(this.GetType()) ?? System.Reflection.Assembly.GetExecutingAssembly();
            if (string.IsNullOrEmpty(assembly.Location))
                return string.Empty;

            var fileVersionInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(assembly.Location);
            return fileVersionInfo?.FileVersion ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Gets the queue details view model data from the RabbitMQ broker.
    /// </summary>
    protected async override Task<object> GetQueueDetailsViewModelAsync(string resourceName, string applicationName)
    {
        // Errors in this method are logged once more in the catch and then rethrown. Callers such
        // as the queue edit view model see the original exception.
        try
        {
            // Strips any " [n]" suffix and splits the name into virtual host and queue before the
            // broker is contacted.
            var (vHostName, queueName) = DecodeQueueResourceName(resourceName);

            // Get queue data from the broker
            var agentSettings = _agentSettings.Value;
            // The broker is matched by application name, ignoring case. A missing Monitoring
            // section also yields null here and leads to the not-found exception.
            var brokerConfig = agentSettings.Monitoring?.Brokers.FirstOrDefault(b =>
                string.Equals(b.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (brokerConfig == null)
            {
                _logger.LogWarning("Broker configuration '{ApplicationName}' not found",
                    Logging.LogSanitizer.SanitizeForLogging(applicationName));
                // This exception is caught by the catch below, logged a second time with context,
                // and rethrown.
                throw new ArgumentException($"Broker '{applicationName}' not found");
            }

            // Returns null when the broker reports no such queue, or when the list fallback finds
            // no match.
            var queue = await GetQueueAsync(brokerConfig, vHostName, queueName).ConfigureAwait(false);
            if (queue == null)
            {
                _logger.LogWarning("Queue '{QueueName}' in vHost '{VHost}' not found on broker '{Broker}'",
                    Logging.LogSanitizer.SanitizeForLogging(queueName),
                    Logging.LogSanitizer.SanitizeForLogging(vHostName),
                    Logging.LogSanitizer.SanitizeForLogging(applicationName));
                // A missing queue surfaces as ArgumentException, the same kind used for a missing
                // broker.
                throw new ArgumentException($"Queue '{queueName}' not found in virtual host '{vHostName}'");
            }

            // Counts and flags are returned as strings for display. A missing max length shows
            // "Unlimited", and the TTL is formatted by FormatMessageTTL. OldestMessageTime stays
            // null when the broker reports no oldest message.
            return new
            {
                QueueName = queueName,
                VirtualHost = vHostName,
                Broker = brokerConfig.Name,
                State = queue.State ?? "unknown",
                ApiUri = brokerConfig.ApiUri,

                // Message Statistics
                TotalMessages = queue.Messages.ToString(),
                MaxLength = queue.MaxLength?.ToString() ?? "Unlimited",
                MessageTTL = FormatMessageTTL(queue.MessageTTL),

                // Queue Features
                Durable = queue.Durable.ToString(),
                AutoDelete = queue.AutoDelete.ToString(),
                OldestMessageTime = queue.OldestMessageDateTime?.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"),
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting queue details for {ResourceName} in application {ApplicationName}",
                Logging.LogSanitizer.SanitizeForLogging(resourceName),
                Logging.LogSanitizer.SanitizeForLogging(applicationName));
            // Rethrows with the original stack after logging, so the base class decides how the
            // failure is reported.
            throw;
        }
    }

    /// <summary>
    /// Strips rename suffixes from resource names.
    /// </summary>
    private static string StripRenameSuffix(string resourceName)
    {
        // Removes a trailing whitespace-plus-bracketed-number suffix; for example "orders [2]"
        // becomes "orders". "orders[2]" has no whitespace and "orders [x]" has no digits, so both
        // stay unchanged. The lazy group with the end anchor keeps the earlier brackets in "a [1]
        // [2]", giving "a [1]".
        var match = System.Text.RegularExpressions.Regex.Match(resourceName, @"^(.+?)\s+\[(\d+)\]$");
        return match.Success ? match.Groups[1].Value : resourceName;
    }

    /// <summary>
    /// Decodes a resource name into its vHost name and queue name components.
    /// </summary>
    private static (string vHostName, string queueName) DecodeQueueResourceName(string resourceName)
    {
        // Examples: "orders" gives ("/", "orders"), "/orders" gives ("/", "orders"), "prod/orders
        // [3]" gives ("prod", "orders"), and "a/b/orders" gives ("a/b", "orders"). The queue name
        // is always the text after the last slash.
        resourceName = StripRenameSuffix(resourceName);
        // The default virtual host "/" is used whenever the name holds no slash.
        var vHostName = "/";
        string queueName;

        if (resourceName.Contains('/'))
        {
            var parts = resourceName.Split('/');
            queueName = parts.Last();
            // A leading slash alone ("/orders") splits into an empty first part, which maps back
            // to "/". With "//orders", joining the two empty parts also yields "/".
            vHostName = parts.Length == 2 && parts[0].Length == 0
                ? "/"
                : string.Join("/", parts.Take(parts.Length - 1));
        }
        else
        {
            queueName = resourceName;
        }

        return (vHostName, queueName);
    }

    /// <summary>
    /// Gets queue information from the RabbitMQ broker.
    /// </summary>
    private async Task<Gallerel.Libraries.RabbitMQ.Utils.Model.Queue> GetQueueAsync(Settings.RabbitMqBrokerSettings brokerConfig, string vHostName, string queueName)
    {
        // Builds a new connection manager and RabbitMQ manager on every call from the broker's
        // credentials and API URI. A null password is passed as an empty string.
        try
        {
            var connectionManager = new RabbitMQConnectionManager(
                brokerConfig.Username,
                brokerConfig.Password ?? string.Empty,
                brokerConfig.ApiUri);

            // The RabbitMQ manager is handed the connection manager by reference.
            var manager = new RabbitMQManager(ref connectionManager);

            // The manager's methods are synchronous and report errors through an out parameter.
            // Task.Run moves that blocking call onto the thread pool.
            var queue =  await Task.Run(() =>
            {
                // A call can return a queue and an error at the same time, so both are checked
                // below.
                var q = manager.GetQueue(vHostName, queueName, out var errorResponse);

                // An error with a non-null queue is only logged, and that queue is still returned.
                // Only a null queue triggers the list-based retry.
                if (errorResponse?.Exception != null)
                {
                    if(q!=null)
                    {
                        _logger.LogError(errorResponse.Exception,
                            "Error from RabbitMQ API when getting queue '{Queue}' in vHost '{VHost}' (but returned queue not null)",
                            Logging.LogSanitizer.SanitizeForLogging(queueName),
                            Logging.LogSanitizer.SanitizeForLogging(vHostName));
                        return q;
                    }
                    else
                    {
                        // Logged at information level first. The full error is logged only if the
                        // retry also fails.
                        _logger.LogInformation(
                                       "Error from RabbitMQ API when getting queue '{Queue}' in vHost '{VHost}': {ErrorMessage}",
                                       Logging.LogSanitizer.SanitizeForLogging(queueName),
                                       Logging.LogSanitizer.SanitizeForLogging(vHostName),
                                       errorResponse.Exception.Message);

                        // Falls back to listing every queue on the broker and matching by name and
                        // virtual host.
                        var (retryResult, retrySucceeded) = RetryGetQueueAsync(vHostName, queueName, manager, brokerConfig?.Name);
                        // Log the main error only if retry did not succeed
                        if (!retrySucceeded)
                        {
                            // "Succeeded" means the queue list was fetched. Finding no match still
                            // counts as success, so the original error is not logged in that case.
                            _logger.LogError(errorResponse.Exception,
                                "Error from RabbitMQ API when getting queue '{Queue}' in vHost '{VHost}'",
                                Logging.LogSanitizer.SanitizeForLogging(queueName),
                                Logging.LogSanitizer.SanitizeForLogging(vHostName));
                        }
                        // May be null when the queue is absent from the list. The details method
                        // then turns that null into a not-found exception.
                        return retryResult;                        
                    }
                }

                // No error was reported, so the direct result is returned, even if it is null.
                return q;
            }).ConfigureAwait(false);

            return queue;           
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to get queue {Queue} in vHost {VHost} from broker {Broker}",
                Logging.LogSanitizer.SanitizeForLogging(queueName),
                Logging.LogSanitizer.SanitizeForLogging(vHostName),
                Logging.LogSanitizer.SanitizeForLogging(brokerConfig?.Name));
            // Rethrows after logging so the details method's catch logs it again with the resource
            // context.
            throw;
        }
    }


    /// <summary>
    /// Fetches all queues and finds the requested one. It returns (null, false) when the list call
    /// reports an error, returns nothing, or throws. It returns (queue or null, true) once a list
    /// is available.
    /// </summary>
    private (Gallerel.Libraries.RabbitMQ.Utils.Model.Queue? Queue, bool Succeeded) RetryGetQueueAsync(string vHostName, string queueName, RabbitMQManager manager, string brokerName)
    {
        try
        {
            var queues = manager.GetQueues(out var errorResponse);
            if (errorResponse?.Exception != null)
            {
                _logger.LogError(errorResponse.Exception,
                    "Error from RabbitMQ API when getting queues for broker {Broker}",
                    Logging.LogSanitizer.SanitizeForLogging(brokerName));
                return (null, false);
            }

            // An empty list is treated as a failed retry, so the caller then logs the original
            // error.
            if (queues == null || queues.Count == 0)
            {
                _logger.LogInformation("Retry to get queues returned empty list for broker {Broker}",
                    Logging.LogSanitizer.SanitizeForLogging(brokerName));
                return (null, false);
            }

            // Normalize vHostName
            var normalizedVHost = string.IsNullOrWhiteSpace(vHostName) ? "/" : vHostName.Trim();

            // Queue names are compared exactly and case-sensitively. Virtual hosts are trimmed,
            // and a blank one counts as "/", so " prod " matches "prod" and an empty vhost matches
            // "/".
            var q = queues.FirstOrDefault(q =>
                string.Equals(q.Name, queueName, StringComparison.Ordinal) &&
                string.Equals(string.IsNullOrWhiteSpace(q.VirtualHost) ? "/" : q.VirtualHost.Trim(), normalizedVHost, StringComparison.Ordinal));

            _logger.LogDebug("Retry to get queue {Queue} in vHost {VHost} from broker {Broker} returned {Result}",
                Logging.LogSanitizer.SanitizeForLogging(queueName),
                Logging.LogSanitizer.SanitizeForLogging(vHostName),
                Logging.LogSanitizer.SanitizeForLogging(brokerName),
                q != null ? "success" : "not found");

            // Returns true even when q is null. Here success means the lookup ran, not that the
            // queue exists.
            return (q, true);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Retry to get queue {Queue} failed in vHost {VHost} from broker {Broker}",
                Logging.LogSanitizer.SanitizeForLogging(queueName),
                Logging.LogSanitizer.SanitizeForLogging(vHostName),
                Logging.LogSanitizer.SanitizeForLogging(brokerName));
            // Exceptions never leave this method. They count as a failed retry so the caller logs
            // the original API error.
            return (null, false);
        }
    }

    /// <summary>
    /// Null, zero or negative TTL shows "None". A positive value is printed in milliseconds; for
    /// example 60000 gives "60000 ms".
    /// </summary>
    private static string FormatMessageTTL(int? messageTTL)
    {
        return messageTTL == null || messageTTL <= 0
            ? "None"
            : $"{messageTTL} ms";
    }

    /// <summary>
    /// Null gives "N/A". Any other value is converted to UTC and printed in the universal sortable
    /// "u" pattern.
    /// </summary>
    private static string FormatOldestMessageDateTime(DateTime? oldestMessageDateTime)
    {
        return oldestMessageDateTime == null
            ? "N/A"
            : oldestMessageDateTime.Value.ToUniversalTime().ToString("u");
    }

    /// <summary>
    /// Gets the queue edit view model data.
    /// </summary>
    protected async override Task<object> GetQueueEditViewModelAsync(string resourceName, string applicationName)
    {
        // Builds the edit form for one queue: threshold fields, evaluation type options, a flag
        // telling whether defaults are used, and the live queue details. A failure of any step is
        // logged and rethrown.
        try
        {
            // Decoded exactly as in SaveQueueAsync, so the entry found here is the same one a save
            // would update.
            var (vHostName, queueName) = DecodeQueueResourceName(resourceName);

            var agentSettings = _agentSettings.Value;
            // The broker name is compared ignoring case, matching the lookups in the save methods.
            var brokerConfig = agentSettings.Monitoring?.Brokers.FirstOrDefault(b =>
                string.Equals(b.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (brokerConfig == null)
            {
                _logger.LogWarning("Broker configuration '{ApplicationName}' not found",
                    Logging.LogSanitizer.SanitizeForLogging(applicationName));
                // Thrown inside the try, then logged by the catch and rethrown to the caller.
                throw new ArgumentException($"Broker '{applicationName}' not found");
            }

            // A queue override is keyed by both the exact queue name and the exact virtual host
            // name. The same queue name in another vhost is a separate entry.
            var specificQueue = brokerConfig.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, queueName, StringComparison.Ordinal) &&
                string.Equals(q.VirtualHostName, vHostName, StringComparison.Ordinal));
            // True when the form shows the broker's default queue quota rather than a saved
            // override.
            var isDefault = specificQueue == null;
            // Without an override the broker-wide QueueQuota supplies every threshold shown. Only
            // description stays empty because it is read from the override alone.
            var limit = specificQueue ?? brokerConfig.QueueQuota;

            // The time spans are formatted with FormatTimeSpan so they parse back in
            // SaveQueueAsync. currentValues reuses the details view model, which throws for a
            // missing queue, so the whole edit view fails in that case.
            return new
            {
                resourceName,
                categoryName = _categoryTypes.RabbitMqQueue.Name,
                fields = new
                {
                    description = specificQueue?.Description ?? string.Empty,
                    evaluationType = limit.EvaluationType,
                    EvaluationTypeOptions = GetQueueEvaluationTypeOptions(limit.EvaluationType),
                    WarningTimeSpanFormatted = FormatTimeSpan(limit.WarningTimeSpan),
                    ErrorTimeSpanFormatted = FormatTimeSpan(limit.ErrorTimeSpan),
                    limit.WarningLimit,
                    limit.ErrorLimit,
                    limit.WarningQuota,
                    limit.ErrorQuota
                },
                credentials = new
                {
                    username = brokerConfig.Name,
                    password = brokerConfig.ApiUri
                },
                currentValues = await GetQueueDetailsViewModelAsync(resourceName, applicationName).ConfigureAwait(false),
                isDefault
            };
        }
        catch (Exception ex)
        {
            // Logs the failure with both names, sanitized, then rethrows it unchanged.
            _logger.LogError(ex, "Error getting queue edit view model for {ResourceName} in application {ApplicationName}",
                Logging.LogSanitizer.SanitizeForLogging(resourceName),
                Logging.LogSanitizer.SanitizeForLogging(applicationName));
            throw;
        }
    }

    /// <summary>
    /// Gets the disk edit view model data.
    /// </summary>
    protected override async Task<object> GetDiskEditViewModelAsync(string resourceName, string applicationName)
    {
        // Builds the disk threshold edit form for one node. It uses the node's override or the
        // broker's FreeDisk defaults and adds live free space and limit. Live metrics never throw;
        // they fall back to "N/A".
        try
        {
            // Get current broker configuration
            var agentSettings = _agentSettings.Value;
            // Uses == here, so the broker name must match exactly, including case. The save path
            // compares ignoring case.
            var brokerConfig = agentSettings.Monitoring?.Brokers.FirstOrDefault(b => b.Name == applicationName);

            if (brokerConfig == null)
            {
                _logger.LogWarning("Broker configuration '{ApplicationName}' not found", Logging.LogSanitizer.SanitizeForLogging(applicationName));
                throw new ArgumentException($"Broker '{applicationName}' not found");
            }

            // The disk override is also matched by exact, case-sensitive name, while SaveDiskAsync
            // finds it ignoring case.
            var specificDisk = brokerConfig.SpecificFreeDisk.FirstOrDefault(d => d.Name == resourceName);
            var isDefault = specificDisk == null;
            // Without an override the broker's FreeDisk settings provide the limits, and isDefault
            // tells the form this.
            var limit = specificDisk ?? brokerConfig.FreeDisk;

            // Get live disk metrics from RabbitMQ
            var (freeSpace, diskLimit) = await GetNodeDiskMetricsAsync(brokerConfig, resourceName).ConfigureAwait(false);

            // Only the warning and error limits and the two evaluation options are exposed for
            // disks, unlike memory and queues.
            return new
            {
                resourceName,
                categoryName = _categoryTypes.RabbitMqDisk.Name,
                fields = new
                {
                    description = specificDisk?.Description ?? "",
                    limit.WarningLimit,
                    limit.ErrorLimit,
                    EvaluationTypeOptions = GetDiskEvaluationTypeOptions(limit.EvaluationType)
                },
                credentials = new
                {
                    username = brokerConfig.Name,
                    password = brokerConfig.ApiUri
                },
                currentValues = new
                {
                    freeSpace = freeSpace,
                    diskLimit = diskLimit
                },
                isDefault
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting disk edit view model for {ResourceName}",
                Logging.LogSanitizer.SanitizeForLogging(resourceName));
            throw;
        }
    }

    /// <summary>
    /// Gets live disk metrics for a node from RabbitMQ's management API.
    /// Returns formatted free space and disk limit strings.
    /// </summary>
    private async Task<(string freeSpace, string diskLimit)> GetNodeDiskMetricsAsync(Settings.RabbitMqBrokerSettings brokerConfig, string nodeName)
    {
        // Requests the broker's monitoring data, passing the request's abort token, then finds the
        // node by name ignoring case. A missing node or any failure, including cancellation,
        // yields ("N/A", "N/A") instead of an exception.
        try
        {
            // Fetches the full monitoring data each time, so opening the edit form always shows
            // current values.
            var monitoringData = await _webRequesterService.ExecuteRequestAsync(brokerConfig, HttpContext.RequestAborted).ConfigureAwait(false);

            var nodeSnapshot = monitoringData.Nodes?
                .FirstOrDefault(n => string.Equals(n.Name, nodeName, StringComparison.OrdinalIgnoreCase));

            if (nodeSnapshot == null)
            {
                return ("N/A", "N/A");
            }

            // Both values go through FormatBytes, so a negative byte count shows as "0 MB".
            var freeSpace = FormatBytes(nodeSnapshot.Disk.FreeBytes);
            var diskLimit = FormatBytes(nodeSnapshot.Disk.LimitBytes);

            return (freeSpace, diskLimit);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to retrieve live disk metrics for node {Node} from broker {Broker}",
                Logging.LogSanitizer.SanitizeForLogging(nodeName),
                Logging.LogSanitizer.SanitizeForLogging(brokerConfig?.Name));
            // The failure is logged as a warning only, because the form can still be shown without
            // live figures.
            return ("N/A", "N/A");
        }
    }

    /// <summary>
    /// Formats bytes as MB or GB for display.
    /// </summary>
    private static string FormatBytes(long bytes)
    {
        // Negative input returns "0 MB". From 1 GiB upward the value is shown in GB, otherwise in
        // MB, with one decimal and invariant grouping. Examples: 1610612736 gives "1.5 GB",
        // 524288000 gives "500.0 MB" and 0 gives "0.0 MB".
        if (bytes < 0)
            return "0 MB";

        // Binary units: 1 GB here is 1073741824 bytes and 1 MB is 1048576 bytes.
        const long GB = 1024L * 1024 * 1024;
        const long MB = 1024L * 1024;

        if (bytes >= GB)
            return (bytes / (double)GB).ToString("N1", System.Globalization.CultureInfo.InvariantCulture) + " GB";

        return (bytes / (double)MB).ToString("N1", System.Globalization.CultureInfo.InvariantCulture) + " MB";
    }

    /// <summary>
    /// Gets evaluation type options for dropdown selects with selected state for disk monitoring.
    /// </summary>
    private object[] GetDiskEvaluationTypeOptions(Settings.EvaluationType current)
    {
        // Disk offers only None and Fixed. Each option's Selected is "selected" when it equals the
        // current type, so a stored Percent or ComesFirst leaves no option marked.
        return
        [
            new { Value = (int)Settings.EvaluationType.None, Text = "None", Class = "", Selected = current == Settings.EvaluationType.None ? "selected" : "" },
            new { Value = (int)Settings.EvaluationType.Fixed, Text = "Fixed", Class = "", Selected = current == Settings.EvaluationType.Fixed ? "selected" : "" }
        ];
    }

    /// <summary>
    /// Gets the memory edit view model data.
    /// </summary>
    protected override async Task<object> GetMemoryEditViewModelAsync(string resourceName, string applicationName)
    {
        // Same flow as the disk form, but with the FreeMemory defaults and memory overrides.
        // Quotas are included and three live values are added.
        try
        {
            // Get current broker configuration
            var agentSettings = _agentSettings.Value;
            // Exact, case-sensitive broker name match, as in the disk form.
            var brokerConfig = agentSettings.Monitoring?.Brokers.FirstOrDefault(b => b.Name == applicationName);

            if (brokerConfig == null)
            {
                _logger.LogWarning("Broker configuration '{ApplicationName}' not found", Logging.LogSanitizer.SanitizeForLogging(applicationName));
                throw new ArgumentException($"Broker '{applicationName}' not found");
            }

            // Memory overrides are matched by exact name here, while SaveMemoryAsync finds them
            // ignoring case.
            var specificMemory = brokerConfig.SpecificFreeMemory.FirstOrDefault(m => m.Name == resourceName);
            var isDefault = specificMemory == null;
            // Falls back to the broker-wide FreeMemory thresholds when the node has no override.
            var limit = specificMemory ?? brokerConfig.FreeMemory;

            // Get live memory metrics from RabbitMQ
            var (freeSpace, quotaAvailable, memoryLimit) = await GetNodeMemoryMetricsAsync(brokerConfig, resourceName).ConfigureAwait(false);

            // Unlike the disk form, both warning and error quotas are exposed, and the evaluation
            // options include Percent.
            return new
            {
                resourceName,
                categoryName = _categoryTypes.RabbitMqMemory.Name,
                fields = new
                {
                    description = specificMemory?.Description ?? "",
                    limit.WarningLimit,
                    limit.ErrorLimit,
                    limit.WarningQuota,
                    limit.ErrorQuota,
                    EvaluationTypeOptions = GetMemoryEvaluationTypeOptions(limit.EvaluationType)
                },
                credentials = new
                {
                    username = brokerConfig.Name,
                    password = brokerConfig.ApiUri
                },
                currentValues = new
                {
                    freeSpace = freeSpace,
                    quotaAvailable = quotaAvailable,
                    memoryLimit = memoryLimit
                },
                isDefault
            };
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error getting memory edit view model for {ResourceName}",
                Logging.LogSanitizer.SanitizeForLogging(resourceName));
            throw;
        }
    }

    /// <summary>
    /// Gets live memory metrics for a node from RabbitMQ's management API.
    /// Returns free space, quota percentage, and memory limit formatted as strings.
    /// </summary>
    private async Task<(string freeSpace, string quotaAvailable, string memoryLimit)> GetNodeMemoryMetricsAsync(Settings.RabbitMqBrokerSettings brokerConfig, string nodeName)
    {
        // Derives free memory as limit minus used, clamped at zero, and available quota as (1 -
        // used/limit) * 100. A missing node or any exception gives three "N/A" strings.
        try
        {
            // Same monitoring request and abort token as the disk metrics, so each form load makes
            // one call to the broker.
            var monitoringData = await _webRequesterService.ExecuteRequestAsync(brokerConfig, HttpContext.RequestAborted).ConfigureAwait(false);

            // The node name is compared ignoring case, while the override lookup in the edit view
            // compares exactly.
            var nodeSnapshot = monitoringData.Nodes?
                .FirstOrDefault(n => string.Equals(n.Name, nodeName, StringComparison.OrdinalIgnoreCase));

            if (nodeSnapshot == null)
            {
                return ("N/A", "N/A", "N/A");
            }

            // Calculate free memory: limit - used (matches RabbitMQ monitoring state logic)
            var freeMemoryBytes = Math.Max(0, nodeSnapshot.Memory.LimitBytes - nodeSnapshot.Memory.UsedBytes);
            // Example: with an 8 GiB limit and 2 GiB used, free is "6.0 GB" and quota is "75%". If
            // used exceeds the limit, free clamps to 0 ("0.0 MB") while the quota goes negative,
            // for example "-25%". A zero limit gives "N/A" for the quota.
            var freeSpace = FormatBytes(freeMemoryBytes);

            // Calculate quota percentage: (1 - used/limit) * 100
            var quotaAvailable = nodeSnapshot.Memory.LimitBytes > 0
                ? ((1 - (double)nodeSnapshot.Memory.UsedBytes / nodeSnapshot.Memory.LimitBytes) * 100).ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "%"
                : "N/A";

            // Format memory limit as MB/GB
            var memoryLimit = FormatBytes(nodeSnapshot.Memory.LimitBytes);

            // All three values are strings ready for display and never null.
            return (freeSpace, quotaAvailable, memoryLimit);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Failed to retrieve live memory metrics for node {Node} from broker {Broker}",
                Logging.LogSanitizer.SanitizeForLogging(nodeName),
                Logging.LogSanitizer.SanitizeForLogging(brokerConfig?.Name));
            // Warning-level logging, as for disk metrics. The form still renders with
            // placeholders.
            return ("N/A", "N/A", "N/A");
        }
    }

    /// <summary>
    /// Gets evaluation type options for dropdown selects with selected state for memory monitoring.
    /// </summary>
    private object[] GetMemoryEvaluationTypeOptions(Settings.EvaluationType current)
    {
        // Memory adds Percent to the disk options. ComesFirst is not offered, so a stored
        // ComesFirst leaves no option marked as selected.
        return
        [
            new { Value = (int)Settings.EvaluationType.None, Text = "None", Class = "", Selected = current == Settings.EvaluationType.None ? "selected" : "" },
            new { Value = (int)Settings.EvaluationType.Fixed, Text = "Fixed", Class = "", Selected = current == Settings.EvaluationType.Fixed ? "selected" : "" },
            new { Value = (int)Settings.EvaluationType.Percent, Text = "Percent", Class = "", Selected = current == Settings.EvaluationType.Percent ? "selected" : "" }
        ];
    }

    /// <summary>
    /// Gets evaluation type options for dropdown selects with selected state.
    /// </summary>
    private object[] GetQueueEvaluationTypeOptions(Settings.EvaluationType current)
    {
        // Queues offer all four evaluation types, and the option equal to the current type is
        // marked "selected".
        return
        [
            new { Value = (int)Settings.EvaluationType.None, Text = "None", Class = "", Selected = current == Settings.EvaluationType.None ? "selected" : "" },
            new { Value = (int)Settings.EvaluationType.Fixed, Text = "Fixed", Class = "", Selected = current == Settings.EvaluationType.Fixed ? "selected" : "" },
            new { Value = (int)Settings.EvaluationType.Percent, Text = "Percent", Class = "", Selected = current == Settings.EvaluationType.Percent ? "selected" : "" },
            new { Value = (int)Settings.EvaluationType.ComesFirst, Text = "ComesFirst", Class = "", Selected = current == Settings.EvaluationType.ComesFirst ? "selected" : "" }
        ];
    }

    /// <summary>
    /// Saves disk monitoring settings.
    /// </summary>
    protected async override Task<object> SaveDiskAsync(ActionPostRequestDto data)
    {
        // Updates or creates the disk override for one node, then persists the whole agent
        // settings object. Every exception, including the argument checks, becomes a "500" error
        // collection instead of propagating.
        try
        {
            // A null request or payload throws here, and the catch below turns that into the error
            // response.
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            // Names arrive URL-encoded and are decoded once before they are matched. A missing
            // name becomes an empty string.
            var resourceName = Uri.UnescapeDataString(data.ResourceName ?? string.Empty);
            var applicationName = Uri.UnescapeDataString(data.ApplicationName ?? string.Empty);

            // Uses the default serializer options, so JSON property names must match
            // case-sensitively. A literal JSON null gives null and the 400 response below.
            // Malformed JSON throws and ends in the 500 response.
            var updateData = JsonSerializer.Deserialize<DiskThresholdsDto>(data.Data);
            if (updateData == null)
            {
                return CreateErrorResponse("400", "Invalid Data", "Could not deserialize disk thresholds data");
            }

            // Get and modify agent settings in memory
            var agentSettings = _agentSettings.Value;
            // Monitoring is dereferenced without a null check. A missing section throws here and
            // is answered by the catch.
            var brokerConfig = agentSettings.Monitoring.Brokers.FirstOrDefault(b =>
                string.Equals(b.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (brokerConfig == null)
            {
                return CreateErrorResponse("400", "Broker Not Found", $"Could not find broker named '{applicationName}'");
            }

            // Find or create specific disk configuration using sanitized name
            var targetDisk = brokerConfig.SpecificFreeDisk.FirstOrDefault(d =>
                string.Equals(d.Name, resourceName, StringComparison.OrdinalIgnoreCase));

            // With no override yet, a new one named after the decoded resource is added to the
            // broker's list, so a first save creates the override.
            if (targetDisk == null)
            {
                targetDisk = new Settings.SpecificFreeDisk { Name = resourceName };
                brokerConfig.SpecificFreeDisk.Add(targetDisk);
            }

            // Update the configuration
            targetDisk.Description = updateData.Description ?? string.Empty;
            // These assignments overwrite the limits in the in-memory settings before the save
            // service is checked.
            targetDisk.EvaluationType = updateData.EvaluationType;
            targetDisk.WarningLimit = updateData.WarningLimit;
            targetDisk.ErrorLimit = updateData.ErrorLimit;

            // Save the settings using the default protection
            var saveService = HttpContext.RequestServices.GetService(typeof(Libraries.SettingsProtection.ISaveProtectedSettingsService)) as Libraries.SettingsProtection.ISaveProtectedSettingsService;
            // If the service cannot be resolved, the edits stay only in this request's settings
            // object and an error collection is returned.
            if (saveService == null)
            {
                _logger.LogError("ISaveProtectedSettingsService not available from DI");
                return CreateErrorResponse("500", "Internal Server Error", "Save service not available");
            }

            // Saves the whole agent settings object, not only the changed disk entry.
            await saveService.SaveAsync(agentSettings).ConfigureAwait(false);

            // Returns a single item with success true.
            return CreateSuccessResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in SaveDiskAsync for resource {Resource}", Logging.LogSanitizer.SanitizeForLogging(data?.ResourceName));
            return CreateErrorResponse("500", "Exception", $"Failed to save disk thresholds: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves memory monitoring settings.
    /// </summary>
    protected async override Task<object> SaveMemoryAsync(ActionPostRequestDto data)
    {
        // Memory counterpart of SaveDiskAsync. It also copies the warning and error quotas, and
        // has the same find-or-create and error-handling rules.
        try
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            // Decoded before matching, so an encoded node name such as "rabbit%40host" is matched
            // as "rabbit@host".
            var resourceName = Uri.UnescapeDataString(data.ResourceName ?? string.Empty);
            var applicationName = Uri.UnescapeDataString(data.ApplicationName ?? string.Empty);

            // A literal JSON null gives the 400 response below; malformed JSON throws and becomes
            // a 500 response.
            var updateData = JsonSerializer.Deserialize<MemoryThresholdsDto>(data.Data);
            if (updateData == null)
            {
                return CreateErrorResponse("400", "Invalid Data", "Could not deserialize memory thresholds data");
            }

            // Get and modify agent settings in memory
            var agentSettings = _agentSettings.Value;
            // Case-insensitive broker lookup. As with disks, a null Monitoring section throws and
            // ends in the catch.
            var brokerConfig = agentSettings.Monitoring.Brokers.FirstOrDefault(b =>
                string.Equals(b.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (brokerConfig == null)
            {
                return CreateErrorResponse("400", "Broker Not Found", $"Could not find broker named '{applicationName}'");
            }

            // Find or create specific memory configuration using sanitized name
            var targetMemory = brokerConfig.SpecificFreeMemory.FirstOrDefault(m =>
                string.Equals(m.Name, resourceName, StringComparison.OrdinalIgnoreCase));

            // Adds a new override on the first save for this node.
            if (targetMemory == null)
            {
                targetMemory = new Settings.SpecificFreeMemory { Name = resourceName };
                brokerConfig.SpecificFreeMemory.Add(targetMemory);
            }

            // Update the configuration
            targetMemory.Description = updateData.Description ?? string.Empty;
            targetMemory.EvaluationType = updateData.EvaluationType;
            // Quotas and limits are copied as given, with no range check in this method.
            targetMemory.WarningQuota = updateData.WarningQuota;
            targetMemory.ErrorQuota = updateData.ErrorQuota;
            targetMemory.WarningLimit = updateData.WarningLimit;
            targetMemory.ErrorLimit = updateData.ErrorLimit;

            // Save the settings using the default protection
            var saveService = HttpContext.RequestServices.GetService(typeof(Libraries.SettingsProtection.ISaveProtectedSettingsService)) as Libraries.SettingsProtection.ISaveProtectedSettingsService;
            // Without the save service, the changes live only in memory for this request.
            if (saveService == null)
            {
                _logger.LogError("ISaveProtectedSettingsService not available from DI");
                return CreateErrorResponse("500", "Internal Server Error", "Save service not available");
            }

            // Persists the whole agent settings object, including other brokers' entries.
            await saveService.SaveAsync(agentSettings).ConfigureAwait(false);

            // Same success envelope as the other save hooks.
            return CreateSuccessResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in SaveMemoryAsync for resource {Resource}", Logging.LogSanitizer.SanitizeForLogging(data?.ResourceName));
            return CreateErrorResponse("500", "Exception", $"Failed to save memory thresholds: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves queue monitoring settings.
    /// </summary>
    protected async override Task<object> SaveQueueAsync(ActionPostRequestDto data)
    {
        // Updates or creates the queue override keyed by queue name and virtual host, parses
        // optional time spans, and persists the agent settings. Any exception, including a time
        // span parse error, returns a "500" error collection.
        try
        {
            ArgumentNullException.ThrowIfNull(data, nameof(data));
            ArgumentNullException.ThrowIfNull(data.Data, nameof(data.Data));

            // Decoded before DecodeQueueResourceName, so "prod%2Forders" becomes "prod/orders" and
            // splits into vhost "prod" and queue "orders".
            var resourceName = Uri.UnescapeDataString(data.ResourceName ?? string.Empty);
            // The category name is decoded alongside the other names.
            var categoryName = Uri.UnescapeDataString(data.CategoryName ?? string.Empty);
            var applicationName = Uri.UnescapeDataString(data.ApplicationName ?? string.Empty);

            // Default serializer options apply here too, so property names must match
            // case-sensitively.
            var updateData = JsonSerializer.Deserialize<QueueThresholdsDto>(data.Data);
            if (updateData == null)
            {
                return CreateErrorResponse("400", "Invalid Data", "Could not deserialize queue thresholds data");
            }

            // Get and modify agent settings in memory
            var agentSettings = _agentSettings.Value;
            // Broker lookup ignores case, as in the queue edit view.
            var brokerConfig = agentSettings.Monitoring.Brokers.FirstOrDefault(b =>
                string.Equals(b.Name, applicationName, StringComparison.OrdinalIgnoreCase));

            if (brokerConfig == null)
            {
                return CreateErrorResponse("400", "Broker Not Found", $"Could not find broker named '{applicationName}'");
            }

            // Uses the same decoding as the edit view, so a " [n]" suffix is stripped before the
            // override is looked up.
            var (vHostName, queueName) = DecodeQueueResourceName(resourceName);
            // Find or create specific queue configuration using both sanitized name and vhost
            var targetQueue = brokerConfig.SpecificQueues.FirstOrDefault(q =>
                string.Equals(q.Name, queueName, StringComparison.Ordinal) &&
                string.Equals(q.VirtualHostName, vHostName, StringComparison.Ordinal));

            // The new entry stores both the queue name and the vhost, so the edit view's exact
            // two-part match finds it next time.
            if (targetQueue == null)
            {
                targetQueue = new Settings.SpecificQueue { Name = queueName, VirtualHostName = vHostName };
                brokerConfig.SpecificQueues.Add(targetQueue);
            }

            // Update the configuration
            targetQueue.Description = updateData.Description ?? string.Empty;
            // Numeric thresholds are replaced whenever they are present in the payload, with no
            // validation in this method.
            targetQueue.EvaluationType = updateData.EvaluationType;
            targetQueue.WarningQuota = updateData.WarningQuota;
            targetQueue.ErrorQuota = updateData.ErrorQuota;
            targetQueue.WarningLimit = updateData.WarningLimit;
            targetQueue.ErrorLimit = updateData.ErrorLimit;

            // Parse TimeSpan values
            if (!string.IsNullOrWhiteSpace(updateData.WarningTimeSpan))
            {
                // The text is unescaped again before parsing; for example "01%3A30%3A00" becomes
                // "01:30:00", which is 1 hour 30 minutes. Invalid text throws FormatException
                // after the fields above have already changed in memory. A blank value keeps the
                // existing span.
                targetQueue.WarningTimeSpan = TimeSpan.Parse(Uri.UnescapeDataString(updateData.WarningTimeSpan));
            }
            if (!string.IsNullOrWhiteSpace(updateData.ErrorTimeSpan))
            {
                // Same parsing rule for the error span. "1.02:03:04", as produced by
                // FormatTimeSpan, parses to 1 day 2:03:04.
                targetQueue.ErrorTimeSpan = TimeSpan.Parse(Uri.UnescapeDataString(updateData.ErrorTimeSpan));
            }

            // Save the settings using the default protection
            var saveService = HttpContext.RequestServices.GetService(typeof(Libraries.SettingsProtection.ISaveProtectedSettingsService)) as Libraries.SettingsProtection.ISaveProtectedSettingsService;
            // Edits stay unsaved when the save service is missing, and an error collection is
            // returned.
            if (saveService == null)
            {
                _logger.LogError("ISaveProtectedSettingsService not available from DI");
                return CreateErrorResponse("500", "Internal Server Error", "Save service not available");
            }

            // Persists the entire agent settings object with the updated queue override.
            await saveService.SaveAsync(agentSettings).ConfigureAwait(false);

            // Success envelope with a single item whose data is success true.
            return CreateSuccessResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in SaveQueueAsync for resource {Resource}", Logging.LogSanitizer.SanitizeForLogging(data?.ResourceName));
            return CreateErrorResponse("500", "Exception", $"Failed to save queue thresholds: {ex.Message}");
        }
    }

    /// <summary>
    /// Saves AI Diagnostics monitoring settings.
    /// </summary>
    protected async override Task<object> SaveAIDiagnosticsAsync(ActionPostRequestDto data)
    {
        // Copies the posted AI diagnostics settings onto the captured settings instance and
        // persists it. ClearTime is not copied, so a previous clear stays recorded. Every failure
        // becomes a "500" error collection.
        try
        {
            // A null request throws and is caught below, which returns the 500 envelope.
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            // A null Data becomes an empty string, which the serializer rejects with an exception.
            // That also ends in the 500 response.
            var settings = JsonSerializer.Deserialize<Settings.AiDiagnosticsSettingsModel>(data.Data ?? string.Empty);

            // A literal JSON null deserializes to null and is reported as invalid data.
            if (settings == null)
                return CreateErrorResponse("400", "Invalid Data", "Could not deserialize AI Diagnostics data");

            // Update AI Diagnostics settings in memory
            _aiDiagnosticsSettingsModel.Enabled = settings.Enabled;
            // A null provider is stored as an empty string. ValidateAIDiagnosticsConfiguration
            // then treats the settings as invalid, because the "azure" default applies only to
            // null.
            _aiDiagnosticsSettingsModel.Provider = settings.Provider ?? string.Empty;
            _aiDiagnosticsSettingsModel.Endpoint = settings.Endpoint ?? string.Empty;
            // The API key is copied as given, null included, while the other text fields are
            // replaced with empty strings when null.
            _aiDiagnosticsSettingsModel.ApiKey = settings.ApiKey;
            _aiDiagnosticsSettingsModel.DeploymentOrModel = settings.DeploymentOrModel ?? string.Empty;
            // The interval, token limit, temperature and log-file flag are copied without range
            // checks.
            _aiDiagnosticsSettingsModel.IntervalInSeconds = settings.IntervalInSeconds;
            _aiDiagnosticsSettingsModel.MaxTokens = settings.MaxTokens;
            _aiDiagnosticsSettingsModel.Temperature = settings.Temperature;
            _aiDiagnosticsSettingsModel.ReadAllLogFiles = settings.ReadAllLogFiles;

            // Resolve the global protected serializer from DI and perform the save here (we know concrete types and protection)
            var saveService = HttpContext.RequestServices.GetService(typeof(Libraries.SettingsProtection.ISaveProtectedSettingsService)) as Libraries.SettingsProtection.ISaveProtectedSettingsService;
            // Unlike the clear action, the save service is resolved from the request services
            // here. A null result is handled explicitly.
            if (saveService == null)
            {
                _logger.LogError("ISaveProtectedSettingsService not available from DI");
                return CreateErrorResponse("500", "Internal Server Error", "Save service not available");
            }

            // Saves the AI diagnostics settings object only; the agent settings are not written
            // here.
            await saveService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

            return CreateSuccessResponse();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in SaveAiDiagnostics for resource {Resource}",
                Logging.LogSanitizer.SanitizeForLogging(data?.ResourceName, 200));
            return CreateErrorResponse("500", "Exception", $"Failed to save AI Diagnostics settings: {ex.Message}");
        }
    }

    /// <summary>
    /// Wraps a single item with success true, the full request URL and the assembly file version.
    /// The save hooks return this on success.
    /// </summary>
    private Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto CreateSuccessResponse()
    {
        return new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                Items =
                [
                    new ItemDto
                    {
                        // The anonymous object carries only the success flag.
                        Data = new { success = true }
                    }
                ],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = GetFileVersion()
            }
        };
    }

    /// <summary>
    /// Builds an envelope with no items and an ErrorDto. The code is a string such as "400" or
    /// "500", chosen by each caller, and URL and version are filled the same way as on success.
    /// </summary>
    private Gallerel.Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto CreateErrorResponse(string code, string title, string message)
    {
        return new Libraries.Agent.Dtos.ApiCollection.ApiCollectionDto
        {
            Collection = new Libraries.Agent.Dtos.ApiCollection.CollectionDto
            {
                Error = new Libraries.Agent.Dtos.ApiCollection.ErrorDto
                {
                    Code = code,
                    Title = title,
                    Message = message
                },
                Items = [],
                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                Version = GetFileVersion()
            }
        };
    }
}
