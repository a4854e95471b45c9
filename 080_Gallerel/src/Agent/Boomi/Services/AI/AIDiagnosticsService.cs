/*
 * Fills one ProcessFailedExecutionDiagnostics per call. It checks the account first, then fetches
 * ERROR and INPROCESS records, keeps those of the named process with the newest first, splits them
 * into failures and running executions, and sets status, timing and error text from them. When
 * there are failures, it fetches the SEVERE log of the newest failure and takes the stack-trace
 * lines from it. If AI diagnostics is enabled and a model is set, AskModelAsync lays the model's
 * labelled answer over the plain defaults. Any exception is logged and recorded in the result
 * instead of being thrown on.
 */
using System.Text;

using Microsoft.Extensions.AI;

using Gallerel.Agent.Boomi.Extensions;
using Gallerel.Agent.Boomi.Models.Boomi;
using Gallerel.Agent.Boomi.Services;
using Gallerel.Agent.Boomi.Settings;
using Gallerel.Agent.Boomi.Settings.Models;

namespace Gallerel.Libraries.Agent.Services.AI;

/// <summary>
/// What went wrong with a process's executions: its running and failed executions of the account's
/// lookback window, the error part of the newest failure's log and, when AI diagnostics is
/// configured, the chat model's reading of them.
/// </summary>
public static class AIDiagnosticsService
{
    public static async Task<ProcessFailedExecutionDiagnostics> GetProcessFailedExecutionDiagnosticsAsync(
        ChatOptions? options,
        string resourceName,
        string accountName,
        BoomiAccount? boomiAccountModel,
        BoomiApiService boomiApiService,
        AiDiagnosticsSettingsModel settings,
        ILogger logger)
    {
        var diagnostics = new ProcessFailedExecutionDiagnostics();
        // A null or disabled account returns UNAVAILABLE before any API call is made.
        if (boomiAccountModel == null || !boomiAccountModel.Enabled)
        {
            diagnostics.StatusCode = "UNAVAILABLE";
            diagnostics.Message = $"Account '{accountName}' not found or disabled";
            return diagnostics;
        }

        try
        {
            // The process name is compared ignoring case, and the list is sorted newest first, so
            // index 0 is the newest record and ^1 the oldest.
            var executions = (await boomiApiService.GetExecutionRecordsAsync(boomiAccountModel,
                    [ExecutionRecordStatus.ERROR, ExecutionRecordStatus.INPROCESS], boomiAccountModel.MaxLookbackTime))
                .Where(e => string.Equals(e.ProcessName, resourceName, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(e => e.ExecutionTime)
                .ToList();
            // Status is compared case-sensitively with the enum names, so a record whose status
            // differs in case goes into neither list.
            var failures = executions.Where(e => e.Status == nameof(ExecutionRecordStatus.ERROR)).ToList();
            var running = executions.Where(e => e.Status == nameof(ExecutionRecordStatus.INPROCESS)).ToList();

            if (running.Count > 0)
            {
                // Because the list is sorted newest first, running[^1] is the execution that has
                // been running longest.
                var oldest = running[^1];
                var elapsed = DateTimeOffset.UtcNow - oldest.ExecutionTime;
                diagnostics.IsExecuting = "true";
                diagnostics.StartedAt = oldest.ExecutionTime.ToString("yyyy-MM-dd HH:mm:ss zzz");
                // An elapsed time of 1 day, 2 h, 3 min and 4 s is shown as "1.02:03:04".
                diagnostics.ExecutionTime = elapsed.ToString(@"d\.hh\:mm\:ss");
                // The start time plus the account's WarningTimeSpan, for example a 10:00 start
                // with 30 minutes giving 10:30, is taken as the estimate.
                diagnostics.EstimatedCompletion = oldest.ExecutionTime.Add(boomiAccountModel.WarningTimeSpan).ToString("yyyy-MM-dd HH:mm:ss zzz");
                diagnostics.CanForceStop = true;
            }

            // Any failure gives ERROR even while executions are running. Otherwise WARNING is set
            // when any running execution is older than WarningTimeSpan, so with no failures and
            // one run at 45 min against a 30 min threshold the result is WARNING. Everything else
            // is OK.
            diagnostics.StatusCode = failures.Count > 0 ? "ERROR"
                : running.Any(r => DateTimeOffset.UtcNow - r.ExecutionTime > boomiAccountModel.WarningTimeSpan) ? "WARNING"
                : "OK";
            diagnostics.CanDisableSchedule = failures.Count > 0;
            diagnostics.Message = $"{failures.Count} failed and {running.Count} running executions of '{resourceName}' in the last {boomiAccountModel.MaxLookbackTime} days";
            diagnostics.ErrorMessages = string.Join('\n', failures.Select(f => $"{f.ExecutionTime:yyyy-MM-dd HH:mm:ss} {f.ExecutionId}: {f.Message}"));
            // failures[0] is the newest failure, and a null message becomes an empty string.
            diagnostics.ErrorSummary = failures.Count > 0 ? failures[0].Message ?? string.Empty : string.Empty;

            if (failures.Count > 0)
            {
                diagnostics.LogFile = await boomiApiService.GetProcessLogAsync(boomiAccountModel, failures[0].ExecutionId, "SEVERE");
                // Splits on '\n' only, so a '\r' stays at the end of each kept line; a kept line
                // is one that starts with "at " once its leading whitespace is trimmed.
                diagnostics.StackTrace = string.Join('\n', diagnostics.LogFile.Split('\n').Where(l => l.TrimStart().StartsWith("at ", StringComparison.Ordinal)));
            }

            // These are the defaults that stand when the model is not asked or its answer lacks
            // the matching label.
            diagnostics.WhatWentWrong = diagnostics.ErrorSummary;
            diagnostics.WhyItMatters = failures.Count > 0 ? $"{failures.Count} executions of the process failed." : string.Empty;

            // The model is asked only for failures, so a process that only has running executions
            // never reaches the chat client.
            if (failures.Count > 0 && settings.Enabled && !string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
            {
                await AskModelAsync(diagnostics, resourceName, options, settings);
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "AI diagnostics of process '{ResourceName}' failed", resourceName);
            // ??= keeps a status that was already set. An exception from the log fetch or the
            // model call leaves ERROR, and only an exception thrown before the status is set gives
            // UNAVAILABLE.
            diagnostics.StatusCode ??= "UNAVAILABLE";
            diagnostics.Try_Catch_ErrorMessages = ex.Message;
            diagnostics.InnerMostException = ex.GetBaseException().Message;
        }

        return diagnostics;
    }

    private static async Task AskModelAsync(ProcessFailedExecutionDiagnostics diagnostics, string resourceName, ChatOptions? options, AiDiagnosticsSettingsModel settings)
    {
        var prompt = new StringBuilder()
            .AppendLine($"These are the failed executions of the Boomi process '{resourceName}' and the error part of the newest one's log.")
            .AppendLine("Answer in three lines starting with 'What went wrong:', 'Why it matters:' and 'Next steps:'.")
            .AppendLine(diagnostics.ErrorMessages)
            .AppendLine(diagnostics.LogFile)
            .ToString();

        // A new client is built on every call; Create throws for a missing endpoint or key or an
        // unknown provider, and the caller's catch handles that. Options passed in win over the
        // settings, and a MaxTokens of 0 or less sends no token limit.
        var response = await ChatClientFactory.Create(settings).GetResponseAsync(prompt,
            options ?? new ChatOptions { MaxOutputTokens = settings.MaxTokens > 0 ? settings.MaxTokens : null, Temperature = settings.Temperature });
        diagnostics.RawResponse = response.Text;

        // Each line is trimmed and its label matched ignoring case. A later line with the same
        // label overwrites an earlier one, a label with other characters in front of it does not
        // match, and a missing label keeps its default.
        foreach (var line in response.Text.Split('\n').Select(l => l.Trim()))
        {
            if (line.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase))
            {
                diagnostics.WhatWentWrong = line["What went wrong:".Length..].Trim();
            }
            else if (line.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase))
            {
                diagnostics.WhyItMatters = line["Why it matters:".Length..].Trim();
            }
            else if (line.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase))
            {
                diagnostics.NextSteps = line["Next steps:".Length..].Trim();
            }
        }
    }
}

/// <summary>
/// The diagnostics of one process; StatusCode is a ResourceStatusCodeDto name.
/// </summary>
public class ProcessFailedExecutionDiagnostics
{
    /// <summary>
    /// Null until it is set; the service writes "ERROR", "WARNING", "OK" or "UNAVAILABLE".
    /// </summary>
    public string? StatusCode { get; set; }
    /// <summary>
    /// Held as the text "true" or "false", not as a bool, unlike CanForceStop and
    /// CanDisableSchedule.
    /// </summary>
    public string IsExecuting { get; set; } = "false";
    public string ExecutionTime { get; set; } = string.Empty;
    public string StartedAt { get; set; } = string.Empty;
    public string EstimatedCompletion { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
    public string ErrorSummary { get; set; } = string.Empty;
    public string ErrorMessages { get; set; } = string.Empty;
    public string StackTrace { get; set; } = string.Empty;
    public string RawResponse { get; set; } = string.Empty;
    public string Try_Catch_ErrorMessages { get; set; } = string.Empty;
    public string InnerMostException { get; set; } = string.Empty;
    public string LogFile { get; set; } = string.Empty;
    public string WhatWentWrong { get; set; } = string.Empty;
    public string WhyItMatters { get; set; } = string.Empty;
    public string NextSteps { get; set; } = string.Empty;
    public bool CanForceStop { get; set; }
    public bool CanDisableSchedule { get; set; }
}
