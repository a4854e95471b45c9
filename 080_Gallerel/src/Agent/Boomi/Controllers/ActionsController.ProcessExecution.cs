/*
 * Backs three POST actions that run a Boomi process, resume a process schedule or stop one, and
 * builds the view model for failed-execution details. Each action splits the application name on
 * '/', takes the first segment as the account and the third as the atom, finds the enabled account
 * in the current settings, and fetches the account's atoms. It then requires that atom to be
 * online and resolves the process through schedule status and component metadata before calling
 * the Boomi API service. Any exception is caught and returned as an HTTP 200 with an error
 * response body. Private helpers check AI diagnostics settings, split AI analysis text into three
 * sections, and turn status codes and timestamps into display text, CSS classes and icon markup.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Services.AI;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.SourceGenerators.ActionControllerBase;

using System.Diagnostics.CodeAnalysis;

namespace Gallerel.Agent.Boomi.Controllers;

public partial class ActionsController : ActionsControllerGenerated
{
	/// <summary>
	/// Returns true only when diagnostics are enabled, a deployment or model is named, and the
	/// provider's required fields are set. A null provider counts as azure. For example, provider
	/// "Ollama" with an Endpoint and no ApiKey passes, while the same settings under "openai" fail.
	/// </summary>
	private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
	{
		if (!settings.Enabled)
			return false;

		if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
			return false;

		// Provider-specific validation
		var provider = settings.Provider?.ToLowerInvariant() ?? "azure";
		// The provider was lowercased above, so "AzureOpenAI" matches here. Azure needs both an
		// endpoint and a key, openai only a key, and ollama only an endpoint. Any other name is
		// rejected.
		return provider switch
		{
			"azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) && !string.IsNullOrWhiteSpace(settings.ApiKey),
			"openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
			"ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
			_ => false
		};
	}

	/// <summary>
	/// Parses AI analysis text into structured diagnostics
	/// </summary>
	private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string analysis)
	{
		// Null or empty input yields three empty sections without scanning.
		if (string.IsNullOrEmpty(analysis))
			return (string.Empty, string.Empty, string.Empty);

		// RemoveEmptyEntries drops blank lines. A trailing '\r' from CRLF text survives the split,
		// but the Trim below removes it.
		var lines = analysis.Split('\n', StringSplitOptions.RemoveEmptyEntries);
		var whatWentWrong = string.Empty;
		var whyItMatters = string.Empty;
		var nextSteps = string.Empty;
		// currentSection holds "what", "why", "next" or empty, naming the section that later lines
		// are collected into. currentContent gathers that section's text until the next header
		// flushes it.
		var currentSection = string.Empty;
		var currentContent = new System.Text.StringBuilder();

		foreach (var line in lines)
		{
			var trimmedLine = line.Trim();

			// Headers are matched case-insensitively at the start of a trimmed line. Before a new
			// section starts, any open section is flushed into its output through SetSection.
			if (trimmedLine.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
				trimmedLine.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
				trimmedLine.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
			{
				if (!string.IsNullOrEmpty(currentSection))
				{
					SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
				}
				currentSection = "what";
				currentContent.Clear();
				// Only the text after the first colon is kept as the section's first line, so
				// "Issue: timeout in connector" contributes "timeout in connector".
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
				// Any line that is not a header continues the open section. A whitespace-only line
				// trims to empty and is added as a blank line.
				currentContent.AppendLine(trimmedLine);
			}
			else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmedLine))
			{
				// Text that comes before any header is treated as the start of the "what" section.
				// Once any section is open, the branch above takes every non-header line.
				currentSection = "what";
				currentContent.AppendLine(trimmedLine);
			}
		}

		// Flushes the last open section, which no following header would otherwise store. If a
		// header kind appears twice, SetSection overwrites the earlier text, so the last
		// occurrence wins.
		if (!string.IsNullOrEmpty(currentSection))
		{
			SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);
		}

		return (whatWentWrong, whyItMatters, nextSteps);
	}

	/// <summary>
	/// Maps status codes to display labels. Any value not listed gives "Unknown".
	/// </summary>
	private string GetStatusText(ResourceStatusCodeDto statusCode) => statusCode switch
	{
		ResourceStatusCodeDto.Success => "Healthy",
		ResourceStatusCodeDto.Warning => "Warning",
		ResourceStatusCodeDto.ERROR => "Error",
		ResourceStatusCodeDto.UNAVAILABLE => "Unavailable",
		_ => "Unknown"
	};

	/// <summary>
	/// Writes content into the output chosen by section through ref parameters, so ParseAIAnalysis
	/// can update its own locals. A section name other than the three known ones is ignored.
	/// </summary>
	private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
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

	/// <summary>
	/// Only Success and Warning get their own classes. Every other code, Unavailable included,
	/// renders as "error".
	/// </summary>
	private string GetStatusClass(ResourceStatusCodeDto statusCode) => statusCode switch
	{
		ResourceStatusCodeDto.Success => "healthy",
		ResourceStatusCodeDto.Warning => "warning",
		_ => "error"
	};

	/// <summary>
	/// Returns Font Awesome icon markup. Unavailable and unmapped codes share the question-circle
	/// icon.
	/// </summary>
	private string GetStatusIcon(ResourceStatusCodeDto statusCode) => statusCode switch
	{
		ResourceStatusCodeDto.Success => "<i class=\"fas fa-fw fa-check-circle\"></i>",
		ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
		ResourceStatusCodeDto.ERROR => "<i class=\"fas fa-fw fa-times-circle\"></i>",
		ResourceStatusCodeDto.UNAVAILABLE => "<i class=\"fas fa-fw fa-question-circle\"></i>",
		_ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
	};

	/// <summary>
	/// Measures age against DateTime.UtcNow, so the timestamp is expected in UTC. A future
	/// timestamp gives a negative span and reads "Just now".
	/// </summary>
	private string GetRelativeTime(DateTime timestamp)
	{
		var timeSpan = DateTime.UtcNow - timestamp;

		if (timeSpan.TotalMinutes < 1)
			return "Just now";
		// Counts are truncated, not rounded. For example, 90 minutes fails the minutes test, and
		// TotalHours 1.5 becomes "1 hour ago" with the singular form.
		if (timeSpan.TotalMinutes < 60)
			return $"{(int)timeSpan.TotalMinutes} minute{((int)timeSpan.TotalMinutes == 1 ? "" : "s")} ago";
		if (timeSpan.TotalHours < 24)
			return $"{(int)timeSpan.TotalHours} hour{((int)timeSpan.TotalHours == 1 ? "" : "s")} ago";
		if (timeSpan.TotalDays < 7)
			return $"{(int)timeSpan.TotalDays} day{((int)timeSpan.TotalDays == 1 ? "" : "s")} ago";

		// Spans of 7 days or more show the absolute time in invariant culture, for example "Mar
		// 05, 2024 14:30".
		return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Executes Boomi process.
	/// </summary>
	/// <param name="request">The request</param>
	[Route("executeprocess")]
	[HttpPost]
	public async Task<IActionResult> ExecuteProcess([FromBody] ActionPostRequestDto request)
	{
		_logger.LogDebug("ExecuteProcess started for {ResourceName}", request.ResourceName);

		try
		{
			// Validate input arguments
			var (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
				request.ResourceName,
				request.CategoryName,
				request.ApplicationName);

			// For "acct/env/atomA", accountName is "acct" and atomName is "atomA"; the middle
			// segment is not used here. A path with fewer than three segments leaves the atom name
			// empty, and the atom lookup below then throws unless some atom has an empty name.
			var pathParts = applicationName.Split('/');
			var accountName = pathParts[0];
			var atomName = (pathParts.Length > 2) ? pathParts[2] : string.Empty;

			// Get account settings
			var settings = _agentSettingsMonitor.CurrentValue;
			// Account names match case-insensitively. A disabled account is handled the same as a
			// missing one.
			var account = settings.Monitoring.Accounts
				.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

			if (account == null || !account.Enabled)
				throw new Exception($"Account '{accountName}' not found or disabled");

			// Get atoms to find process
			var atoms = await _boomiApiService.GetAtomsAsync(account);
			var atom = atoms.FirstOrDefault(a => a.Name.Equals(atomName, StringComparison.OrdinalIgnoreCase));
			if (atom == null)
				throw new Exception($"Atom '{atomName}' not found");

			// An atom that is not online is reported as a failure without throwing, so the catch
			// block's error log is not written.
			if (!string.Equals(atom.Status, "online", StringComparison.OrdinalIgnoreCase))
			{
				var message = $"Failed to Execute Boomi process '{resourceName}'. The Atom is {atom.Status}";
				return Ok(CreateErrorResponse(message));
			}

			// To be able execute th process, we need the atomId and the ProcessID 
			var schedules = await _boomiApiService.GetProcessScheduleStatusAsync(account);
			var allProcessIds = schedules.Select(s => s.ProcessId.ToString()).Distinct().ToList();

			var componentMetaData = await _boomiApiService.GetComponentMetadataAsync(account, allProcessIds);

			var componentMetadataDict = componentMetaData.ToDictionary(c => c.ComponentId, c => c);

			// Selects the first component whose name matches case-insensitively and whose
			// FolderType is "process". Which atom schedules it is not checked here; the run
			// targets the atom taken from the path.
			var process = componentMetaData.FirstOrDefault(c =>
				c.Name?.Equals(resourceName, StringComparison.OrdinalIgnoreCase) == true &&
				string.Equals(c.FolderType, "process", StringComparison.OrdinalIgnoreCase));

			if (process == null)
				throw new Exception("The selected process did not match any existing process");

			// The process is run by component ID on the resolved atom's ID. Reaching the next line
			// without an exception is treated as success.
			var executeScheduleResult = await _boomiApiService.ExecuteProcessAsync(account, process.ComponentId, atom.Id);

			_logger.LogDebug("ExecuteProcess Succeeded for {ResourceName}", resourceName);
			return Ok(CreateSuccessResponse($"Boomi process '{resourceName}' Executed successfully"));
		}
		catch (Exception ex)
		{
			// Failures are still returned as 200 OK, so callers must check the response body
			// rather than the status code.
			_logger.LogError(ex, "ExecuteProcess error for '{ResourceName}'", request.ResourceName);
			return Ok(CreateErrorResponse($"Failed to execute the Boomi Process. Exception:{ex.Message}"));
		}
	}

	/// <summary>
	/// Starts process schedule.
	/// </summary>
	/// <param name="request">The request</param>
	[Route("startprocessschedule")]
	[HttpPost]
	public async Task<IActionResult> StartProcessSchedule([FromBody] ActionPostRequestDto request)
	{
		// Follows the same account, atom and online checks as ExecuteProcess, then resumes a
		// schedule rather than starting a run.
		_logger.LogDebug("Start Process Schedule {ResourceName}", request.ResourceName);

		try
		{
			// Validate input arguments
			var (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
				request.ResourceName,
				request.CategoryName,
				request.ApplicationName);

			var pathParts = applicationName.Split('/');
			var accountName = pathParts[0];
			var atomName = (pathParts.Length > 2) ? pathParts[2] : string.Empty;

			// Get account settings
			var settings = _agentSettingsMonitor.CurrentValue;
			var account = settings.Monitoring.Accounts
				.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

			if (account == null || !account.Enabled)
				throw new Exception($"Account '{accountName}' not found or disabled");

			// Get atoms to find process
			var atoms = await _boomiApiService.GetAtomsAsync(account);
			var atom = atoms.FirstOrDefault(a => a.Name.Equals(atomName, StringComparison.OrdinalIgnoreCase));
			if (atom == null)
				throw new Exception($"Atom '{atomName}' not found");

			if (!string.Equals(atom.Status, "online", StringComparison.OrdinalIgnoreCase))
			{
				var message = $"Failed to Resume Boomi process schedule '{resourceName}'. The Atom is {atom.Status}";
				return Ok(CreateErrorResponse(message));
			}

			// To be able to resume the schedule, we need the atomId and the ProcessID 
			var schedules = await _boomiApiService.GetProcessScheduleStatusAsync(account);
			var allProcessIds = schedules.Select(s => s.ProcessId.ToString()).Distinct().ToList();

			var componentMetaData = await _boomiApiService.GetComponentMetadataAsync(account, allProcessIds);

			// ToDictionary throws if the metadata holds duplicate component IDs. That exception is
			// caught below and returned as an error response.
			var componentDict = componentMetaData.ToDictionary(c => c.ComponentId, c => c);

			// Find the process by ResourceName
			var processSchedule = schedules.FirstOrDefault(pss =>
				pss.AtomId == atom.Id &&
				componentDict.TryGetValue(pss.ProcessId, out var component) &&
				component.Name?.Equals(resourceName, StringComparison.OrdinalIgnoreCase) == true);

			if (processSchedule == null)
				throw new Exception($"Process schedule for '{resourceName}' on atom '{atomName}' not found");

			// A schedule that is already enabled returns success without calling the API, so
			// repeating the request is harmless.
			if (processSchedule.Enabled)
			{
				_logger.LogDebug("StartProcessSchedule. Boomi process schedule {ResourceName} is already Resumed", resourceName);
				return Ok(CreateSuccessResponse("Boomi process schedule is already Resumed"));
			}

			// A null schedule Id is sent as an empty string.
			var result = await _boomiApiService.StartProcessScheduleAsync(account, processSchedule.ProcessId, atom.Id, processSchedule.Id ?? string.Empty);

			return Ok(CreateSuccessResponse($"Boomi Process Schedule '{resourceName}' Resumed successfully"));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "StartProcessSchedule error for '{ResourceName}'", request.ResourceName);
			return Ok(CreateErrorResponse($"Failed to Resume Boomi Process Schedule '{request.ResourceName}'. (Exception: {ex.Message})"));
		}
	}

	/// <summary>
	/// Stops process schedule.
	/// </summary>
	/// <param name="request">The request</param>
	[Route("stopprocessschedule")]
	[HttpPost]
	public async Task<IActionResult> StopProcessSchedule([FromBody] ActionPostRequestDto request)
	{
		// Mirrors StartProcessSchedule, except that it stops an enabled schedule.
		_logger.LogDebug("Stop Process Schedule {ResourceName}", request.ResourceName);

		try
		{
			// Validate input arguments
			var (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(
				request.ResourceName,
				request.CategoryName,
				request.ApplicationName);

			var pathParts = applicationName.Split('/');
			var accountName = pathParts[0];
			var atomName = (pathParts.Length > 2) ? pathParts[2] : string.Empty;

			// Get account settings
			var settings = _agentSettingsMonitor.CurrentValue;
			var account = settings.Monitoring.Accounts
				.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

			if (account == null || !account.Enabled)
				throw new Exception($"Account '{accountName}' not found or disabled");

			// Get atoms to find process
			var atoms = await _boomiApiService.GetAtomsAsync(account);
			var atom = atoms.FirstOrDefault(a => a.Name.Equals(atomName, StringComparison.OrdinalIgnoreCase));
			if (atom == null)
				throw new Exception($"Atom '{atomName}' not found");

			if (!string.Equals(atom.Status, "online", StringComparison.OrdinalIgnoreCase))
			{
				var message = $"Failed to Stop Boomi process schedule '{resourceName}'. The Atom is {atom.Status}";
				return Ok(CreateErrorResponse(message));
			}

			// To be able to stop/resume the schedule, we need the atomId and the ProcessID 
			var schedules = await _boomiApiService.GetProcessScheduleStatusAsync(account);
			var allProcessIds = schedules.Select(s => s.ProcessId.ToString()).Distinct().ToList();

			var componentMetaData = await _boomiApiService.GetComponentMetadataAsync(account, allProcessIds);

			var componentDict = componentMetaData.ToDictionary(c => c.ComponentId, c => c);

			// Find the process by ResourceName
			var processSchedule = schedules.FirstOrDefault(pss =>
				pss.AtomId == atom.Id &&
				componentDict.TryGetValue(pss.ProcessId, out var component) &&
				component.Name?.Equals(resourceName, StringComparison.OrdinalIgnoreCase) == true);

			if (processSchedule == null)
				throw new Exception($"Process schedule for '{resourceName}' on atom '{atomName}' not found");

			// A schedule that is already disabled returns success without calling the API.
			if (!processSchedule.Enabled)
			{
				_logger.LogDebug("StopProcessSchedule. Boomi process schedule {ResourceName} is already Stopped", resourceName);
				return Ok(CreateSuccessResponse("Boomi process schedule is already Stopped"));
			}

			// The stop call uses the same process, atom and schedule identifiers as the resume
			// call.
			var result = await _boomiApiService.StopProcessScheduleAsync(account, processSchedule.ProcessId, atom.Id, processSchedule.Id ?? string.Empty);

			return Ok(CreateSuccessResponse($"Boomi process schedule '{resourceName}' Stopped successfully"));
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "StopProcessSchedule error for '{ResourceName}'", request.ResourceName);
			return Ok(CreateErrorResponse($"Failed to Stop Boomi process schedule '{request.ResourceName}'. (Exception: {ex.Message})"));
		}
	}

	/// <summary>
	/// Gets process failed execution details view model asynchronously.
	/// </summary>
	/// <param name="resourceName">The resource name.</param>
	/// <param name="applicationName">The application name.</param>
	protected override async Task<object> GetProcessFailedExecutionDetailsViewModelAsync(string resourceName, string applicationName)
	{
		// Get account settings
		var pathParts = applicationName.Split('/');
		// Only the account segment of the path is used; no atom is resolved here.
		var accountName = pathParts[0];
		
		var settings = _agentSettingsMonitor.CurrentValue;
		// No null or Enabled check is made, so account may be null and is passed to the
		// diagnostics service as is.
		var account = settings.Monitoring.Accounts
			.FirstOrDefault(a => a.Name.Equals(accountName, StringComparison.OrdinalIgnoreCase));

		// Build the AI diagnostics settings model
		var aiDiagnosticsModel = new AiDiagnosticsSettingsModel
		{
			Enabled = false,
			Provider = "azure",
			Endpoint = string.Empty,
			ApiKey = string.Empty,
			DeploymentOrModel = string.Empty
		};

		// Copies the injected settings, replacing null strings with defaults, so the service
		// always receives non-null fields. Without injected settings, diagnostics stay disabled
		// with the azure provider.
		if (_aiDiagnosticsSettingsModel != null)
		{
			aiDiagnosticsModel.Enabled = _aiDiagnosticsSettingsModel.Enabled;
			aiDiagnosticsModel.Provider = _aiDiagnosticsSettingsModel.Provider ?? "azure";
			aiDiagnosticsModel.Endpoint = _aiDiagnosticsSettingsModel.Endpoint ?? string.Empty;
			aiDiagnosticsModel.ApiKey = _aiDiagnosticsSettingsModel.ApiKey ?? string.Empty;
			aiDiagnosticsModel.DeploymentOrModel = _aiDiagnosticsSettingsModel.DeploymentOrModel ?? string.Empty;
		}

		// Get diagnostics using the reusable service
		var aiDiagnostics = await AIDiagnosticsService.GetProcessFailedExecutionDiagnosticsAsync(
			options: null, // Use default options
			resourceName: resourceName,
			accountName: accountName,
			boomiAccountModel: account,
			boomiApiService: _boomiApiService,
			settings: aiDiagnosticsModel,
			logger: _logger);

		// Extract status code from diagnostics
		var statusCode = ResourceStatusCodeDto.ERROR;
		// The status stays ERROR unless the text parses. Enum.TryParse without ignoreCase is
		// case-sensitive, so "error" stays at the default while "ERROR" parses.
		if (!string.IsNullOrEmpty(aiDiagnostics.StatusCode))
		{
			if (Enum.TryParse<ResourceStatusCodeDto>(aiDiagnostics.StatusCode, out var parsedStatus))
			{
				statusCode = parsedStatus;
			}
		}
		
		// Only "true" and "True" count as executing; "TRUE" or "1" give false.
		var isExecuting = (aiDiagnostics.IsExecuting == "true" || aiDiagnostics.IsExecuting == "True");

		// Returns an anonymous object whose property names the view binds to. StatusCode is sent
		// as its integer value next to its label, and both timestamps are taken when the model is
		// built.
		return new
		{
			TimeStampLocal = DateTime.Now,
			TimeStampUtc = DateTime.UtcNow,
			ResourceName = resourceName,
			ApplicationName = applicationName,
			StatusCode = (int)statusCode,
			StatusText = GetStatusText(statusCode),
			IsExecuting = isExecuting,
			ExecutionTime = aiDiagnostics.ExecutionTime,
			StartedAt = aiDiagnostics.StartedAt,
			EstimatedCompletion = aiDiagnostics.EstimatedCompletion,
			Message = aiDiagnostics.Message,
			ErrorSummary = aiDiagnostics.ErrorSummary,
			ErrorMessages = aiDiagnostics.ErrorMessages,
			StackTrace = aiDiagnostics.StackTrace,
			RawResponse = aiDiagnostics.RawResponse,
			Try_Catch_ErrorMessages = aiDiagnostics.Try_Catch_ErrorMessages,
			InnerMostException = aiDiagnostics.InnerMostException,
			LogFile = aiDiagnostics.LogFile,
			// AI Diagnostics - Structured sections
			WhatWentWrong = aiDiagnostics.WhatWentWrong,
			WhyItMatters = aiDiagnostics.WhyItMatters,
			NextSteps = aiDiagnostics.NextSteps,
			// One-click actions
			CanForceStop = aiDiagnostics.CanForceStop,
			CanDisableSchedule = aiDiagnostics.CanDisableSchedule
		};
	}
}
