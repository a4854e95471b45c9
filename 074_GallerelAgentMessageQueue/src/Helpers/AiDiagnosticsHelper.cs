/*
 * Turns an AI diagnostics result and its settings into an anonymous display object for a details
 * view. The object holds status text, a CSS class, icon markup, a relative last-run time, whether
 * the configuration is usable, and the analysis text split into "what went wrong", "why it
 * matters" and "next steps" sections. If anything throws while the object is built, the error is
 * logged and a fixed error object with the same property names is returned. The method is async
 * only in its signature; all of its work is synchronous.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.MessageQueue.Settings;
using Gallerel.Agent.MessageQueue.DataPipelines.AiDiagnostics.Monitoring.Models;

using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using System;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

namespace Gallerel.Agent.MessageQueue.Helpers
{
	/// <summary>
	/// Helper for AI Diagnostics view models
	/// </summary>
	public class AiDiagnosticsHelper
	{
		private readonly ILogger<AiDiagnosticsHelper> _logger;

		public AiDiagnosticsHelper(ILogger<AiDiagnosticsHelper> logger)
		{
			_logger = logger;
		}

		/// <summary>
		/// Get AI Diagnostics details view model
		/// </summary>
		public async Task<object> GetAiDiagnosticsDetailsViewModelAsync(AIDiagnosticsResult aIDiagnosticsResult, AiDiagnosticsSettingsModel aiDiagnosticsSettingsModel)
		{
			try
			{
				// Validate configuration
				var configurationValid = ValidateAIDiagnosticsConfiguration(aiDiagnosticsSettingsModel);

				// Parse AI analysis into sections
				var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(aIDiagnosticsResult.Analysis);

				// The return type is object, so views bind by property name, and this shape must
				// match the error fallback below. LastRunRelative shows "Never" for a default
				// timestamp, and HasPreviousRun only reflects whether analysis text exists.
				var result = new
				{
					StatusCode = aIDiagnosticsResult.StatusCode,
					StatusText = GetStatusText(aIDiagnosticsResult.StatusCode),
					StatusClass = GetStatusClass(aIDiagnosticsResult.StatusCode),
					StatusIcon = GetStatusIcon(aIDiagnosticsResult.StatusCode),
					LastRun = aIDiagnosticsResult.Timestamp,
					LastRunRelative = aIDiagnosticsResult.Timestamp == default ? "Never" : GetRelativeTime(aIDiagnosticsResult.Timestamp),
					IntervalInSeconds = aiDiagnosticsSettingsModel.IntervalInSeconds,
					Enabled = configurationValid,
					HasPreviousRun = !string.IsNullOrEmpty(aIDiagnosticsResult.Analysis),
					WhatWentWrong = whatWentWrong,
					WhyItMatters = whyItMatters,
					NextSteps = nextSteps,
					FullAnalysis = aIDiagnosticsResult.Analysis ?? "No analysis available"
				};

				// Task.FromResult wraps a value in an already-completed task, so the await does
				// not yield.
				return await Task.FromResult(result);
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Error getting AI Diagnostics details");

				// The fallback uses a fixed 300-second interval and the current time instead of
				// values from the settings, and it reports the configuration as disabled.
				return new
				{
					StatusCode = ResourceStatusCodeDto.Error,
					StatusText = "Error",
					StatusClass = "error",
					StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
					LastRun = DateTime.UtcNow,
					LastRunRelative = "Error",
					IntervalInSeconds = 300,
					Enabled = false,
					HasPreviousRun = false,
					WhatWentWrong = "Failed to load AI diagnostics details",
					WhyItMatters = string.Empty,
					NextSteps = string.Empty,
					FullAnalysis = $"Error: {ex.Message}"
				};
			}
		}


		/// <summary>
		/// Validate AI Diagnostics configuration
		/// </summary>
		private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
		{
			// The configuration is usable only when it is enabled, names a deployment or model,
			// and meets the provider's own requirements.
			if (!settings.Enabled)
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
			{
				return false;
			}

			// Provider names are compared in lower case, and a missing provider counts as azure.
			// For example, "Ollama" with an Endpoint set and no ApiKey is valid, while an unknown
			// provider is always invalid.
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
		/// Parse AI analysis into structured sections
		/// </summary>
		private (string WhatWentWrong, string WhyItMatters, string NextSteps) ParseAIAnalysis(string analysis)
		{
			// Null or empty analysis yields three empty sections.
			if (string.IsNullOrEmpty(analysis))
			{
				return (string.Empty, string.Empty, string.Empty);
			}

			// Simple parsing - look for keywords or sections
			var lines = analysis.Split(['\n'], StringSplitOptions.RemoveEmptyEntries);
			// The split uses '\n' only, so a trailing '\r' stays on a line until Trim removes it.
			// Lines holding only whitespace survive the split and become empty after trimming.
			var whatWentWrong = string.Empty;
			var whyItMatters = string.Empty;
			var nextSteps = string.Empty;
			var currentSection = string.Empty;
			var sectionContent = new StringBuilder();

			// This works as a small state machine. A header is recognised by a case-insensitive
			// prefix, the text after its first colon starts the new section, and the section in
			// progress is saved first.
			foreach (var line in lines)
			{
				var trimmed = line.Trim();

				// Check for section headers
				if (trimmed.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
				    trimmed.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
				    trimmed.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
				{
					if (!string.IsNullOrEmpty(currentSection))
					{
						// A repeated header kind overwrites the earlier section, because
						// SetSection assigns rather than appends.
						SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
					}
					currentSection = "what";
					sectionContent.Clear();
					// The first colon is always the header's own, since no header prefix contains
					// an earlier colon.
					sectionContent.AppendLine(trimmed[(trimmed.IndexOf(':') + 1)..].Trim());
				}
				else if (trimmed.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
				         trimmed.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
				{
					if (!string.IsNullOrEmpty(currentSection))
					{
						SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
					}
					currentSection = "why";
					sectionContent.Clear();
					sectionContent.AppendLine(trimmed[(trimmed.IndexOf(':') + 1)..].Trim());
				}
				else if (trimmed.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
				         trimmed.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
				         trimmed.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
				{
					if (!string.IsNullOrEmpty(currentSection))
					{
						SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
					}
					currentSection = "next";
					sectionContent.Clear();
					sectionContent.AppendLine(trimmed[(trimmed.IndexOf(':') + 1)..].Trim());
				}
				else if (!string.IsNullOrEmpty(currentSection))
				{
					// Continuation lines belong to the open section; blank lines are kept as empty
					// lines inside it.
					sectionContent.AppendLine(trimmed);
				}
				else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmed))
				{
					// Nothing has been captured yet - treat the entire response as the "what" section until more structure appears.
					currentSection = "what";
					// Text before any header starts the "what" section. For "Disk full.\nNext
					// steps: free space", whatWentWrong becomes "Disk full." and nextSteps becomes
					// "free space".
					sectionContent.AppendLine(trimmed);
				}
			}

			// Save last section
			if (!string.IsNullOrEmpty(currentSection))
			{
				// Without this final flush, the last section would be lost, because sections are
				// otherwise saved only when the next header appears.
				SetSection(currentSection, sectionContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
			}

			return (whatWentWrong, whyItMatters, nextSteps);
		}

		/// <summary>
		/// Get status text for display
		/// </summary>
		private static string GetStatusText(ResourceStatusCodeDto statusCode) => statusCode switch
		{
			ResourceStatusCodeDto.Healthy => "Healthy",
			ResourceStatusCodeDto.Warning => "Warning",
			ResourceStatusCodeDto.Error => "Error",
			ResourceStatusCodeDto.Unavailable => "Unavailable",
			_ => "Unknown"
		};

		/// <summary>
		/// Helper to set section content
		/// </summary>
		private static void SetSection(string? section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
		{
			// An unrecognised section name is ignored, leaving all three outputs unchanged.
			switch (section)
			{
				case "what": whatWentWrong = content; break;
				case "why": whyItMatters = content; break;
				case "next": nextSteps = content; break;
			}
		}

		/// <summary>
		/// Get CSS class for status
		/// </summary>
		private static string GetStatusClass(ResourceStatusCodeDto statusCode) => statusCode switch
		{
			ResourceStatusCodeDto.Healthy => "healthy",
			ResourceStatusCodeDto.Warning => "warning",
			ResourceStatusCodeDto.Error => "error",
			_ => "error"
		};

		/// <summary>
		/// Get icon for status
		/// </summary>
		private static string GetStatusIcon(ResourceStatusCodeDto statusCode) => statusCode switch
		{
			ResourceStatusCodeDto.Healthy => "<i class=\"fas fa-fw fa-check-circle\"></i>",
			ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
			ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
			ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
			_ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
		};

		/// <summary>
		/// Get relative time string
		/// </summary>
		private static string GetRelativeTime(DateTime timestamp)
		{
			// The timestamp is treated as UTC; DateTime subtraction ignores Kind. A future
			// timestamp gives a negative span and shows "Just now".
			var timeSpan = DateTime.UtcNow - timestamp;

			// Treat anything under a minute as "just now"
			if (timeSpan.TotalMinutes < 1)
			{
				return "Just now";
			}

			if (timeSpan.TotalMinutes < 60)
			{
				// The cast truncates, so 59.9 minutes shows "59 minutes ago", and 90 minutes falls
				// through to "1 hour ago".
				return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";
			}

			if (timeSpan.TotalHours < 24)
			{
				return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";
			}

			if (timeSpan.TotalDays < 7)
			{
				return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";
			}

			// Spans of seven days or more show an absolute month abbreviation, day, year and
			// 24-hour time, formatted with the invariant culture so the output does not depend on
			// the server locale.
			return timestamp.ToString("MMM dd, yyyy HH:mm", CultureInfo.InvariantCulture);
		}
	}
}
