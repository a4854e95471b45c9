/*
 * Turns an AI diagnostics result and its settings into the details model for a status tooltip, and
 * builds a fallback model when loading fails. BuildDetails drives the static helpers.
 * ParseAIAnalysis splits the free-text analysis into three sections, the status helpers map the
 * status code to text, a CSS class and an icon, and GetRelativeTime formats when the analysis ran.
 * ValidateAIDiagnosticsConfiguration decides whether the provider settings are complete. The
 * helpers are static and keep no state; the only instance state is the logger, which
 * BuildErrorDetails uses.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.NonEvents.Models.ViewModels;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using System;
using System.Text;

namespace Gallerel.Agent.NonEvents.Services
{
    /// <summary>
    /// Service for building AI Diagnostics view models and parsing AI-generated analysis.
    /// </summary>
    public class AiDiagnosticsViewModelService : IAiDiagnosticsViewModelService
    {
        /// <summary>
        /// Used as the scan interval only by BuildErrorDetails, where no settings are available to
        /// ask.
        /// </summary>
        private const int DefaultScanIntervalSeconds = 300; // 5 minutes

        private readonly ILogger<AiDiagnosticsViewModelService> _logger;

        public AiDiagnosticsViewModelService(ILogger<AiDiagnosticsViewModelService> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Builds the view model for the details tooltip from AI diagnostics result and settings.
        /// </summary>
        public AiDiagnosticsDetailsViewModel BuildDetails(DataPipelines.AiDiagnostics.Monitoring.Models.AIDiagnosticsResult result, AiDiagnosticsSettingsModel settings)
        {
            // Parsing runs first so the three section strings are ready for the initializer; a
            // null or empty analysis yields three empty strings instead of failing.
            var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(result.Analysis);

            // A default Timestamp is shown as "Never" and is not passed to GetRelativeTime, which
            // would print it as an absolute date because it is more than seven days old.
            // HasAnalysis and RawAnalysis test the raw text, not the parsed sections, so an
            // analysis made only of whitespace counts as present while all three sections stay
            // empty.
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
                RawAnalysis = string.IsNullOrEmpty(result.Analysis) ? "No analysis available" : result.Analysis
            };
        }

        /// <summary>
        /// Builds the view model for an error scenario.
        /// </summary>
        public AiDiagnosticsDetailsViewModel BuildErrorDetails(Exception ex)
        {
            // The full exception goes to the log, while the page only receives its message through
            // RawAnalysis.
            _logger.LogError(ex, "Error getting AI Diagnostics details");

            // Fixed error model: it uses the warning-triangle icon rather than the one
            // GetStatusIcon gives for Error, reports IsConfigured as false whatever the real
            // settings are, and stamps the current UTC time.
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
        /// Validates whether AI Diagnostics configuration is complete.
        /// </summary>
        public static bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
        {
            // A disabled feature counts as unconfigured, whatever the other settings hold.
            if (!settings.Enabled)
            {
                return false;
            }

            // Every provider needs a deployment or model name, so a blank one fails before the
            // provider is looked at.
            if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
            {
                return false;
            }

            // A null provider is treated as Azure, and the value is lower-cased, so "OpenAI" and
            // "openai" match the same arm.
            var provider = settings.Provider?.ToLowerInvariant() ?? "azure";
            // Each provider needs only its own fields: Azure needs both endpoint and key, OpenAI a
            // key, Ollama an endpoint. Any other provider name returns false even when every field
            // is filled.
            return provider switch
            {
                "azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
                "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
                "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
                _ => false
            };
        }

        /// <summary>
        /// Parses AI-generated analysis text to extract structured components.
        /// </summary>
        public static (string WhatWentWrong, string WhyItMatters, string NextSteps) ParseAIAnalysis(string analysis)
        {
            // Null or empty text returns three empty sections, which BuildDetails passes through
            // unchanged.
            if (string.IsNullOrEmpty(analysis))
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            // RemoveEmptyEntries drops only truly empty lines. Lines holding only whitespace
            // survive the split, and once a section is open they add a blank line to it. A
            // trailing carriage return from Windows line endings is removed by the Trim below.
            var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
            string whatWentWrong = string.Empty;
            string whyItMatters = string.Empty;
            string nextSteps = string.Empty;
            // Holds the open section, "what", "why" or "next". Empty means no header or text has
            // started a section yet.
            string currentSection = string.Empty;
            // Collects the lines of the open section. It is flushed through SetSection whenever a
            // new header starts and once more after the loop.
            var sectionContent = new StringBuilder();

            foreach (var line in lines)
            {
                var trimmedLine = line.Trim();

                // Detect section headers
                if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                    trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
                {
                    // Stores the section that was open before this header. Header prefixes match
                    // case-insensitively, so "PROBLEM:" also starts this section.
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "what";
                    sectionContent.Clear();
                    // Keeps the text after the first colon as the section's first line. For
                    // example, "Issue: Queue stalled" starts the section with "Queue stalled". A
                    // header with nothing after it starts with a blank line, which the final Trim
                    // removes.
                    sectionContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    // Same flush-then-start steps as above. A second header of the same kind later
                    // in the text replaces the earlier section, because SetSection assigns rather
                    // than appends.
                    currentSection = "why";
                    sectionContent.Clear();
                    sectionContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (trimmedLine.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                         trimmedLine.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
                {
                    if (!string.IsNullOrEmpty(currentSection))
                    {
                        SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
                    }
                    currentSection = "next";
                    sectionContent.Clear();
                    sectionContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
                }
                else if (!string.IsNullOrEmpty(currentSection))
                {
                    // Lines after a header belong to it until the next header, so a section
                    // spanning several lines keeps its line breaks.
                    sectionContent.AppendLine(trimmedLine);
                }
                else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
                {
                    // Text before any header becomes the "what" section. For example, "Queue
                    // stalled\nImpact: delays" gives WhatWentWrong "Queue stalled" and
                    // WhyItMatters "delays". Setting currentSection here sends later lines through
                    // the branch above.
                    currentSection = "what";
                    sectionContent.AppendLine(trimmedLine);
                }
            }

            // Add final section
            if (!string.IsNullOrEmpty(currentSection))
            {
                // Without this flush the last section would be lost, because a section is only
                // stored when another header follows it.
                SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
            }

            return (whatWentWrong, whyItMatters, nextSteps);
        }

        private static void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
        {
            // An unrecognised section name leaves all three outputs unchanged.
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

        /// <summary>
        /// Gets a human-readable status text from the resource status code.
        /// </summary>
        public static string GetStatusText(ResourceStatusCodeDto statusCode)
        {
            // Any status outside the four named values falls back to "Unknown".
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "Healthy",
                ResourceStatusCodeDto.Warning => "Warning",
                ResourceStatusCodeDto.Error => "Error",
                ResourceStatusCodeDto.Unavailable => "Unavailable",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Gets a CSS class based on the resource status code.
        /// </summary>
        public static string GetStatusClass(ResourceStatusCodeDto statusCode)
        {
            // Only Healthy and Warning get their own class; Error, Unavailable and any other value
            // all share the "error" class.
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "healthy",
                ResourceStatusCodeDto.Warning => "warning",
                _ => "error"
            };
        }

        /// <summary>
        /// Gets an icon based on the resource status code.
        /// </summary>
        public static string GetStatusIcon(ResourceStatusCodeDto statusCode)
        {
            // Unavailable and unrecognised codes share the question-circle icon.
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "<i class=\"fas fa-fw fa-check-circle\"></i>",
                ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
                ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
                _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
            };
        }

        /// <summary>
        /// Gets relative time string (e.g., "2 minutes ago", "1 hour ago").
        /// </summary>
        public static string GetRelativeTime(DateTime timestamp)
        {
            // The timestamp is subtracted from the current UTC time, so it is read as UTC. A
            // future timestamp gives a negative span and falls into "Just now".
            var timeSpan = DateTime.UtcNow - timestamp;

            if (timeSpan.TotalMinutes < 1)
            {
                return "Just now";
            }
            else if (timeSpan.TotalMinutes < 60)
            {
                // Whole units are truncated, not rounded. For example, 59.9 minutes gives "59
                // minutes ago", while 90 minutes fails this test and reaches the hour branch,
                // giving "1 hour ago".
                return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";
            }
            else if (timeSpan.TotalHours < 24)
            {
                return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";
            }
            else if (timeSpan.TotalDays < 7)
            {
                return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";
            }
            else
            {
                // From seven days on, an absolute date in invariant culture replaces the relative
                // text: abbreviated month, two-digit day, year and 24-hour time.
                return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
