/*
 * Serves agent action endpoints: a POST that manually clears the AI diagnostics result and
 * persists a clear time, plus two base-class overrides that build view models for the AI
 * diagnostics details and agent configuration pages. Both overrides first URL-decode and
 * null-check their arguments through ValidateArgsAndConnection. The diagnostics view model reads
 * status, timestamp and analysis text from the injected AIDiagnosticsResult, splits the analysis
 * into three sections by header prefixes, and maps the status code to display text, CSS class and
 * icon HTML. Settings come from IOptionsSnapshot values captured once in the constructor.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Flurl;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.PickupService.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.PickupService.Services;
using Gallerel.Agent.PickupService.Settings;
using Gallerel.Agent.PickupService.ViewModels;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Agent.PickupService.Controllers;

[ApiController]
public class ActionsController : ActionsControllerGenerated
{
	private readonly CategoryTypeService _categoryTypes;
	/// <summary>
	/// Read by the details view model; the clear endpoint changes the instance it receives through
	/// [FromServices], so a clear shows up here only when both resolve to the same object.
	/// </summary>
	private readonly AIDiagnosticsResult _aIDiagnosticsResult;
	/// <summary>
	/// Captured snapshot value; ClearAiDiagnostics writes ClearTime onto this same object before
	/// saving it.
	/// </summary>
	private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
	private readonly AgentSettingsModel _agentSettingsModel;

	public ActionsController(
		ILogger<ActionsController> logger,
		CategoryTypeService categoryTypes,
		IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
		IOptionsSnapshot<AgentSettingsModel> agentSettingsModelOption,
		AIDiagnosticsResult aIDiagnosticsResult) : base(logger)
	{
		this._categoryTypes = categoryTypes;
		_aIDiagnosticsResult = aIDiagnosticsResult;
		// IOptionsSnapshot values are computed per request scope, so this controller instance
		// keeps one fixed view of the settings for its lifetime.
		_aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
		_agentSettingsModel = agentSettingsModelOption.Value;
	}

	/// <summary>
	/// Clears the AI diagnostics result error state and saves the settings model to persistent storage.
	/// Resets status to Healthy and updates the scan timestamp.
	/// </summary>
	[HttpPost]
	[Route("clearaidiagnostics")]
	public async Task<IActionResult> ClearAiDiagnostics(
		[FromServices] AIDiagnosticsResult aIDiagnosticsResult,
		[FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
	{
		_logger.LogDebug("ClearAiDiagnostics endpoint called");

		try
		{
			_logger.LogInformation("Clearing AI Diagnostics error state");

			// Clear error state and reset to healthy
			aIDiagnosticsResult.IsManuallyCleared = true;
			// These in-memory changes are made before the save, so they remain in place even if
			// SaveAsync later throws and the endpoint returns 500.
			aIDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Healthy;
			aIDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
			aIDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

			// Save ClearTime to settings model for persistence
			var clearTime = DateTimeOffset.Now;
			// The "O" round-trip format keeps the local offset from DateTimeOffset.Now, unlike
			// LastScanTimestamp above, which is plain UTC.
			_aiDiagnosticsSettingsModel.ClearTime = clearTime.ToString("O");

			// Save the settings model back to persistent storage
			await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel)
				.ConfigureAwait(false);

			_logger.LogDebug("AI Diagnostics state cleared and saved successfully");

			// The response wraps a single item whose data is value = true; Href is the full
			// request URL and Version is the file version of the assembly containing this
			// controller type.
			return Ok(new ApiCollectionDto
			{
				Collection = new CollectionDto
				{
					Items = new List<ItemDto>
					{
						new ItemDto
						{
							Data = new
							{
								value = true,
							},
						},
					},
					Href = new Uri(this.HttpContext.Request.GetDisplayUrl()),
					Version = FileVersionInfo
						.GetVersionInfo(Assembly.GetAssembly(this.GetType()).Location)
						.FileVersion,
				},
			});
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error clearing AI Diagnostics state");
			// Any exception, including one from SaveAsync, yields a 500 with a plain string body
			// instead of the collection envelope.
			return StatusCode(500, "Failed to clear AI diagnostics state");
		}
	}

	/// <summary>
	/// Marked async only for the try/catch shape; no real asynchronous work happens and the result
	/// is built synchronously.
	/// </summary>
	protected override async Task<object> GetAIDiagnosticsDetailsViewModelAsync(
		string resourceName,
		string applicationName)
	{
		try
		{
			var categoryName = _categoryTypes.AiDiagnostics.Name;

			// STANDARD: Validate and URL-decode all parameters
			(resourceName, categoryName, applicationName) =
				ValidateArgsAndConnection(resourceName, categoryName, applicationName);

			_logger.LogDebug(
				"Getting AI Diagnostics details for resource {ResourceName}",
				resourceName);

			// Validate configuration
			var isValid = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

			// Parse analysis into sections
			var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(_aIDiagnosticsResult.Analysis);

			// STANDARD: Create ViewModel object with all status and analysis fields
			var viewModel = new
			{
				// Status fields
				StatusCode = _aIDiagnosticsResult.StatusCode,
				StatusText = GetStatusText(_aIDiagnosticsResult.StatusCode),
				StatusClass = GetStatusClass(_aIDiagnosticsResult.StatusCode),
				StatusIcon = GetStatusIcon(_aIDiagnosticsResult.StatusCode),

				// Timing fields
				Timestamp = _aIDiagnosticsResult.Timestamp,
				TimestampDisplay = _aIDiagnosticsResult.Timestamp == default
					? "Never"
					: GetRelativeTime(_aIDiagnosticsResult.Timestamp),
				IntervalInSeconds = _aiDiagnosticsSettingsModel.IntervalInSeconds,

				// Configuration fields
				IsConfigurationValid = isValid,
				AnalysisPerformed = !string.IsNullOrEmpty(_aIDiagnosticsResult.Analysis),

				// Structured sections and analysis message
				WhatWentWrong = whatWentWrong,
				WhyItMatters = whyItMatters,
				NextSteps = nextSteps,
				Message = _aIDiagnosticsResult.Analysis ?? "No analysis available",
			};

			return await Task.FromResult<object>(viewModel);
		}
		catch (Exception ex)
		{
			// The fallback object keeps the same property names as the normal view model so the
			// page can still render, with the exception message exposed in Message.
			_logger.LogError(ex, "Error getting AI Diagnostics details");

			// STANDARD: Return ViewModel object with minimal data to prevent "Something went wrong" popup
			return new
			{
				StatusCode = ResourceStatusCodeDto.Error,
				StatusText = "Error",
				StatusClass = "error",
				StatusIcon = "<i class=\"far fa-fw fa-exclamation-triangle\"></i>",
				Timestamp = DateTime.UtcNow,
				TimestampDisplay = "Error",
				IntervalInSeconds = 300,
				IsConfigurationValid = false,
				AnalysisPerformed = false,
				WhatWentWrong = "Failed to load AI diagnostics details",
				WhyItMatters = string.Empty,
				NextSteps = string.Empty,
				Message = "Error: " + ex.Message,
			};
		}
	}

	/// <summary>
	/// Validate all arguments and connection. Throws ArgumentNullException if invalid.
	/// </summary>
	private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(
		string resourceName,
		string categoryName,
		string applicationName)
	{
		(resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

		ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
		ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
		ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");
		return (resourceName, categoryName, applicationName);
	}

	private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(
		string resourceName,
		string categoryName,
		string applicationName)
	{
		resourceName = UrlEncodedToString(resourceName);
		categoryName = UrlEncodedToString(categoryName);
		applicationName = UrlEncodedToString(applicationName);
		return (resourceName, categoryName, applicationName);
	}

	/// <summary>
	/// Null and empty input both become string.Empty; passing false tells Flurl not to turn '+'
	/// into a space, so only percent-escapes are decoded.
	/// </summary>
	private static string UrlEncodedToString(string encodedString) =>
		string.IsNullOrEmpty(encodedString) ? string.Empty : Flurl.Url.Decode(encodedString, false);

	/// <summary>
	/// Validate Ai Diagnostics configuration
	/// </summary>
	private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings) =>
		settings.Enabled &&
		!string.IsNullOrWhiteSpace(settings.DeploymentOrModel) &&
		// Must have either:
		// - Endpoint (for Azure/Ollama)
		// - ApiKey (for OpenAI or Azure)
		(settings.Provider?.ToLowerInvariant() ?? "azure") switch
		{
			"azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
			"openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
			"ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
			_ => false,
		};

	/// <summary>
	/// Parse AI analysis text into three structured sections
	/// </summary>
	private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
	{
		if (string.IsNullOrEmpty(analysis))
		{
			return (string.Empty, string.Empty, string.Empty);
		}

		// Splitting only on '\n' leaves any '\r' at line ends; the Trim on each line removes it,
		// and whitespace-only lines become empty strings that add blank lines inside a section.
		string[] lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
		string whatWentWrong = string.Empty;
		string whyItMatters = string.Empty;
		string nextSteps = string.Empty;

		string currentSection = string.Empty;
		StringBuilder currentContent = new StringBuilder();

		foreach (string line in lines)
		{
			string trimmedLine = line.Trim();

			// Detect section headers
			if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
				trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
				trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
			{
				// Save previous section
				if (!string.IsNullOrEmpty(currentSection))
				{
					// Each header first flushes the section being collected; if the same section
					// header appears twice, SetSection overwrites it, so the later block wins.
					SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
				}

				currentSection = "what";
				currentContent.Clear();

				// Start with content after the colon
				currentContent.AppendLine(trimmedLine.Substring(trimmedLine.IndexOf(':') + 1).Trim());
			}
			else if (trimmedLine.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
					 trimmedLine.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
			{
				// Save previous section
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
				// Save previous section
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
				// Accumulate content for current section
				currentContent.AppendLine(trimmedLine);
			}
			else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
			{
				// No section detected yet - start with "what" section
				currentSection = "what";
				currentContent.AppendLine(trimmedLine);
			}
		}

		// Save final section
		if (!string.IsNullOrEmpty(currentSection))
		{
			// The last section has no following header to flush it, so it is saved here; Trim
			// strips the trailing newline added by AppendLine.
			SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
		}

		return (whatWentWrong, whyItMatters, nextSteps);
	}

	/// <summary>
	/// Get status text for ResourceStatusCodeDto
	/// </summary>
	private string GetStatusText(ResourceStatusCodeDto statusCode) =>
		statusCode switch
		{
			ResourceStatusCodeDto.Healthy => "Healthy",
			ResourceStatusCodeDto.Warning => "Warning",
			ResourceStatusCodeDto.Error => "Error",
			ResourceStatusCodeDto.Unavailable => "Unavailable",
			_ => "Unknown",
		};

	/// <summary>
	/// Set section content
	/// </summary>
	private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
	{
		// Any other section name is ignored, leaving all three outputs unchanged.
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
	/// Get status CSS class for ResourceStatusCodeDto
	/// </summary>
	private string GetStatusClass(ResourceStatusCodeDto statusCode) =>
		statusCode switch
		{
			ResourceStatusCodeDto.Healthy => "healthy",
			ResourceStatusCodeDto.Warning => "warning",
			_ => "error",
		};

	/// <summary>
	/// Get status icon HTML for ResourceStatusCodeDto
	/// </summary>
	private string GetStatusIcon(ResourceStatusCodeDto statusCode) =>
		statusCode switch
		{
			ResourceStatusCodeDto.Healthy => "<i class=\"far fa-fw fa-check-circle\"></i>",
			ResourceStatusCodeDto.Warning => "<i class=\"far fa-fw fa-exclamation-triangle\"></i>",
			ResourceStatusCodeDto.Error => "<i class=\"far fa-fw fa-times-circle\"></i>",
			ResourceStatusCodeDto.Unavailable => "<i class=\"far fa-fw fa-question-circle\"></i>",
			_ => "<i class=\"far fa-fw fa-question-circle\"></i>",
		};

	/// <summary>
	/// Get relative time display (e.g., "5 minutes ago")
	/// </summary>
	private string GetRelativeTime(DateTime timestamp)
	{
		// DateTime subtraction ignores Kind, so the timestamp is treated as UTC; a future
		// timestamp gives a negative span and falls into "Just now".
		var timeSpan = DateTime.UtcNow - timestamp;

		if (timeSpan.TotalMinutes < 1)
		{
			return "Just now";
		}

		if (timeSpan.TotalMinutes < 60)
		{
			// Casting truncates rather than rounds, so 119 seconds shows as "1 minute ago" with
			// the singular form.
			return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? string.Empty : "s")} ago";
		}

		if (timeSpan.TotalHours < 24)
		{
			// For example, a span of 150 minutes gives TotalHours 2.5, which shows as "2 hours
			// ago".
			return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? string.Empty : "s")} ago";
		}

		if (timeSpan.TotalDays < 7)
		{
			return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? string.Empty : "s")} ago";
		}

		// Spans of seven days or more show an absolute date built from the timestamp as stored,
		// without any conversion to local time, formatted with the invariant culture.
		return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Gets the Agent Host configuration details for the Agent Configuration page.
	/// </summary>
	protected override Task<object> GetAgentConfigurationDetailsViewModelAsync(
		string resourceName,
		string applicationName)
	{
		// AgentConfiguration is read from CategoryTypeService itself, while the diagnostics view
		// uses the AiDiagnostics member on the injected instance.
		var categoryName = CategoryTypeService.AgentConfiguration.Name;

		// STANDARD: Validate and URL-decode all parameters
		(resourceName, categoryName, applicationName) =
			ValidateArgsAndConnection(resourceName, categoryName, applicationName);

		// The view model gets the full category list and both captured settings models, so its
		// contents reflect the settings as they were when this controller was constructed.
		var viewModel = new ConfigurationsDetails(
			resourceName,
			categoryName,
			applicationName,
			_categoryTypes.GetCategories(),
			_agentSettingsModel,
			_aiDiagnosticsSettingsModel);

		// Each count is copied from its matching collection; ConfigurationsDetails must leave all
		// nine collections non-null, or these lines throw NullReferenceException, and there is no
		// try/catch here as in the diagnostics view.
		viewModel.AmqpCount = viewModel.Amqps.Count;
		viewModel.ServiceBusCount = viewModel.ServiceBusQueues.Count;
		viewModel.BlobCount = viewModel.BlobStorage.Count;
		viewModel.EventHubCount = viewModel.Eventhubs.Count;
		viewModel.FilesCount = viewModel.FilesSource.Count;
		viewModel.ActiveMqCount = viewModel.ActiveMqSource.Count;
		viewModel.AnyPointMqCount = viewModel.AnyPointMq.Count;
		viewModel.PostgreCount = viewModel.Postgre.Count;
		viewModel.SqlCount = viewModel.SqlServer.Count;

		// Returned as an already completed task, since building the view model is synchronous.
		return Task.FromResult<object>(viewModel);
	}
}
