/*
 * Turns an AI diagnostics result and its settings into the details view model shown to users.
 * BuildDetails splits the free-text analysis into three sections with ParseAIAnalysis, maps the
 * status code to a label, CSS class and Font Awesome icon, and formats the timestamp as relative
 * time. BuildErrorDetails logs the exception and returns a fixed error model instead. The static
 * helpers keep no state; the logger is the only instance state.
 */
using Gallerel.Agent.NonEvents.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.NonEvents.Services;

public class AiDiagnosticsViewModelService : IAiDiagnosticsViewModelService
{
   /// <summary>
   /// BuildErrorDetails uses this in place of a settings interval, since it has no settings to read
   /// one from; 300 seconds is five minutes.
   /// </summary>
   private const int DefaultScanIntervalSeconds = 300;
   private readonly ILogger<AiDiagnosticsViewModelService> _logger;

   public AiDiagnosticsViewModelService(ILogger<AiDiagnosticsViewModelService> logger)
   {
      _logger = logger;
   }

   /// <summary>
   /// Builds view model from AI Diagnostics result
   /// </summary>
   public AiDiagnosticsDetailsViewModel BuildDetails(AIDiagnosticsResult result, AiDiagnosticsSettingsModel settings)
   {
      // The analysis is parsed once, up front. A null or empty analysis yields three empty
      // sections, and HasAnalysis and RawAnalysis below carry that empty case instead.
      var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(result.Analysis);

      // A default(DateTime) timestamp means no analysis has run, so LastAnalyzed shows Never
      // rather than a relative time measured from year one.
      return new AiDiagnosticsDetailsViewModel
      {
         StatusCode = result.StatusCode,
         StatusText = GetStatusText(result.StatusCode),
         StatusClass = GetStatusClass(result.StatusCode),
         StatusIcon = GetStatusIcon(result.StatusCode),
         Timestamp = result.Timestamp,
         LastAnalyzed = result.Timestamp == default ? "Never" : GetRelativeTime(result.Timestamp),
         ScanInterval = settings.GetIntervalInSeconds(),
         IsConfigured = ValidateAIDiagnosticsConfiguration(settings),
         HasAnalysis = !string.IsNullOrEmpty(result.Analysis),
         WhatWentWrong = whatWentWrong,
         WhyItMatters = whyItMatters,
         NextSteps = nextSteps,
         RawAnalysis = string.IsNullOrEmpty(result.Analysis)
            ? "No analysis available"
            : result.Analysis
      };
   }

   /// <summary>
   /// Builds error view model when AI Diagnostics details cannot be retrieved
   /// </summary>
   public AiDiagnosticsDetailsViewModel BuildErrorDetails(Exception ex)
   {
      _logger.LogError(ex, "Error getting AI Diagnostics details");

      return new AiDiagnosticsDetailsViewModel
      {
         StatusCode = ResourceStatusCodeDto.Error,
         StatusText = "Error",
         StatusClass = "error",
         StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
         Timestamp = DateTime.UtcNow,
         LastAnalyzed = "Error",
         ScanInterval = DefaultScanIntervalSeconds,
         IsConfigured = false,
         HasAnalysis = false,
         WhatWentWrong = "Failed to load AI diagnostics details",
         WhyItMatters = string.Empty,
         NextSteps = string.Empty,
         RawAnalysis = $"Error: {ex.Message}"
      };
   }

    /// <summary>
    /// Checks that diagnostics are enabled, a deployment or model name is set, and the fields the
    /// chosen provider needs are present; it does not test that they work.
    /// </summary>
    public static bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
    {
        if (!settings.Enabled)
        {
            return false;
        }

        if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
        {
            return false;
        }

        // A missing provider counts as Azure. Lower-casing makes the match case-insensitive, so
        // AzureOpenAI hits the first arm.
        var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

        // Azure needs both an endpoint and a key, OpenAI only a key, and Ollama only an endpoint;
        // any other provider name counts as not configured.
        return provider switch
        {
            "azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
            "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
            "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
            _ => false
        };
    }

    /// <summary>
    /// Parses AI analysis text into structured sections
    /// </summary>
    public static (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
    {
        if (string.IsNullOrEmpty(analysis))
        {
            return (string.Empty, string.Empty, string.Empty);
        }

        // RemoveEmptyEntries drops only truly empty lines. A line of spaces or a lone carriage
        // return survives, trims to empty, and becomes a blank line inside the current section.
        var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
        var whatWentWrong = string.Empty;
        var whyItMatters = string.Empty;
        var nextSteps = string.Empty;
        var currentSection = string.Empty;
        var currentContent = new System.Text.StringBuilder();

        foreach (var line in lines)
        {
            var trimmedLine = line.Trim();

            // Check for section headers
            if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
            {
                // Reaching a new header stores the content gathered so far under the section being
                // left. A later header for the same section overwrites the earlier content.
                if (!string.IsNullOrEmpty(currentSection))
                {
                    SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                }
                currentSection = "what";
                currentContent.Clear();
                // The text after the first colon becomes the section's first line, so 'Impact:
                // jobs stall' contributes 'jobs stall'. A bare 'Impact:' contributes an empty line
                // that the final Trim removes.
                currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                {
                    SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                }
                currentSection = "why";
                currentContent.Clear();
                currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                     trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
            {
                if (!string.IsNullOrEmpty(currentSection))
                {
                    SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                }
                currentSection = "next";
                currentContent.Clear();
                currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
            }
            else if (!string.IsNullOrEmpty(currentSection))
            {
                // Continue building current section content
                currentContent.AppendLine(trimmedLine);
            }
            else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
            {
                // If no clear structure, treat the whole thing as "what went wrong"
                currentSection = "what";
                // Text before any header opens an implicit what section, and later plain lines
                // join it through the branch above. A following what header replaces this
                // preamble, so 'Hello\nProblem: disk full' yields whatWentWrong 'disk full'.
                currentContent.AppendLine(trimmedLine);
            }
        }

        // Set the final section
        if (!string.IsNullOrEmpty(currentSection))
        {
            // The last section is stored only here, because no later header flushes it. For
            // example, 'Issue: disk full\nImpact: jobs stall\nNext steps: free space' gives ('disk
            // full', 'jobs stall', 'free space').
            SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
        }

        return (whatWentWrong, whyItMatters, nextSteps);
    }

    private static void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
    {
        switch (section)
        {
            case "what":
                whatWentWrong = content;
                break;
            case "why":
                whyItMatters = content;
                break;
            case "next":
                nextSteps = content;
                break;
        }
    }

    public static string GetStatusText(ResourceStatusCodeDto statusCode) =>
        statusCode switch
        {
            ResourceStatusCodeDto.OK => "Healthy",
            ResourceStatusCodeDto.Warning => "Warning",
            ResourceStatusCodeDto.Error => "Error",
            ResourceStatusCodeDto.Unavailable => "Unavailable",
            _ => "Unknown"
        };

    /// <summary>
    /// Unavailable and unlisted codes fall into the error class, while GetStatusText labels them
    /// Unavailable or Unknown.
    /// </summary>
    public static string GetStatusClass(ResourceStatusCodeDto statusCode) =>
        statusCode switch
        {
            ResourceStatusCodeDto.OK => "healthy",
            ResourceStatusCodeDto.Warning => "warning",
            _ => "error"
        };

    public static string GetStatusIcon(ResourceStatusCodeDto statusCode) =>
        statusCode switch
        {
            ResourceStatusCodeDto.OK => "<i class=\"fas fa-fw fa-check-circle\"></i>",
            ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
            ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
            ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
            _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
        };

    /// <summary>
    /// The timestamp is compared with the UTC clock, so it is expected in UTC; a local time would
    /// be off by the zone offset.
    /// </summary>
    public static string GetRelativeTime(DateTime timestamp)
    {
        var timeDiff = DateTime.UtcNow - timestamp;

        // A future timestamp gives a negative difference and also lands here as Just now.
        if (timeDiff.TotalMinutes < 1)
        {
            return "Just now";
        }

        if (timeDiff.TotalMinutes < 60)
        {
            return $"{(int)timeDiff.TotalMinutes} minute{((int)timeDiff.TotalMinutes == 1 ? "" : "s")} ago";
        }

        // Each unit is truncated, not rounded, so 90 minutes reads '1 hour ago' and 47 hours reads
        // '1 day ago'.
        if (timeDiff.TotalHours < 24)
        {
            return $"{(int)timeDiff.TotalHours} hour{((int)timeDiff.TotalHours == 1 ? "" : "s")} ago";
        }

        if (timeDiff.TotalDays < 7)
        {
            return $"{(int)timeDiff.TotalDays} day{((int)timeDiff.TotalDays == 1 ? "" : "s")} ago";
        }

        // From seven days on, the date and time are shown in invariant culture, so month names
        // stay English whatever the server culture.
        return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
    }
}
