/*
 * Turns a stored workflow record, its run statistics for the lookback period and its thresholds
 * into one status code and reason. A missing workflow or a non-enabled state decides the result at
 * once. Otherwise the run count, duration and action invocation thresholds are checked in a fixed
 * order, and only the first breach counts. The separate retention rule is then merged in through
 * Worst, which keeps the higher-ranked result and joins the reasons when both have the same rank
 * above Ok. A threshold of -1 turns its check off throughout.
 */
using System;
using Gallerel.Agent.AzureLogicApps.DataAccess.TableTypes;
using Gallerel.Agent.AzureLogicApps.Models.Database;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;
using Gallerel.Contracts.Agent.Source;

namespace Gallerel.Agent.AzureLogicApps.Services;

/// <summary>
/// Derives a workflow's Source status, separately replaceable from the data gathering: editing a
/// threshold or adding a rule does not need an Azure round trip.
/// </summary>
public static class WorkflowStatusEvaluator
{
    private const string RetentionAboveMaximum = "Run history retention is longer than the configured maximum";

    private const string RetentionBelowMinimum = "Run history retention is shorter than the configured minimum";

    /// <summary>The workflow's status and the reason for it.</summary>
    public static (ResourceStatusCodeDto StatusCode, string Reason) Evaluate(
        DbWorkflow dbWorkflow,
        WorkflowRunsStatisticsTableType? workflowHistoryMetric,
        ExecutionAndDurationSettings workflowSetting)
    {
        ResourceStatusCodeDto statusCode;

        var reason = string.Empty;

        // A workflow still marked ActiveInConfig gives Unavailable, with guidance to inactivate
        // it, whatever its State holds.
        if (dbWorkflow.InternalStatus == InternalStatus.ActiveInConfig)
        {
            statusCode = ResourceStatusCodeDto.UNAVAILABLE;

            reason = "The Logic App does not exist anymore or is no longer accessible; click 'Actions -> Inactivate' to have the Resource removed from the Monitoring if it is no longer in use";
        }
        else
        {
            // Any State other than Enabled, as judged by Strings.Compare, gives Error.
            if (Gallerel.Agent.AzureLogicApps.Extensions.Strings.Compare(dbWorkflow.State, "Enabled", true))
            {
                statusCode = ResourceStatusCodeDto.OK;
            }
            else
            {
                statusCode = ResourceStatusCodeDto.ERROR;

                reason = $"State is \"{dbWorkflow.State}\" ";

                // For a workflow with a website name, the State text is replaced by a reason that
                // covers both a disabled workflow and a site that is down.
                if (!string.IsNullOrWhiteSpace(dbWorkflow.WebSiteName))
                {
                    reason = "The workflow is not operational; it is either disabled or the website is down";
                }
            }
        }

        // An error state stays where it is; a threshold rule does not weaken it. Everything else goes
        // through the rules.
        if (statusCode >= ResourceStatusCodeDto.ERROR)
        {
            return (statusCode, reason);
        }

        // The retention rule applies whether or not the clear time holds back the checks below.
        var retention = EvaluateRetention(dbWorkflow, workflowSetting);

        if (dbWorkflow.ClearTime != null)
        {
            // Until the clear time plus the lookback minutes has passed, the run statistics are
            // not judged and only the retention rule can change the result. For example, a clear
            // at 10:00 with a 60-minute lookback holds back the run checks until 11:00. ClearTime
            // is compared with UtcNow, so it has to be stored in UTC.
            var clearTimeAfterLookback = dbWorkflow.ClearTime.Value + TimeSpan.FromMinutes((int)workflowSetting.LookbackTimeSpan);

            if (DateTime.UtcNow <= clearTimeAfterLookback)
            {
                return Worst((statusCode, reason), retention);
            }
        }

        // Without statistics there is nothing to compare, so only retention counts.
        if (workflowHistoryMetric == null)
        {
            return Worst((statusCode, reason), retention);
        }

        // The chain stops at the first breach, so its order sets priority: execution count before
        // duration before invocations, and within each pair Error before Warning. For example, 12
        // executions against a warning maximum of 10 give Warning, even if MaxDuration also
        // exceeds DurationError. Comparisons are strict, so a value equal to a threshold passes.
        if (workflowSetting.MaxExecutionCountError > -1 && workflowHistoryMetric.ExecutionCount > workflowSetting.MaxExecutionCountError)
        {
            statusCode = ResourceStatusCodeDto.ERROR;

            reason = "Too many executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.MaxExecutionCountWarning > -1 && workflowHistoryMetric.ExecutionCount > workflowSetting.MaxExecutionCountWarning)
        {
            statusCode = ResourceStatusCodeDto.WARNING;

            reason = "Too many executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.MinExecutionCountError > -1 && workflowHistoryMetric.ExecutionCount < workflowSetting.MinExecutionCountError)
        {
            statusCode = ResourceStatusCodeDto.ERROR;

            reason = "Too few executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.MinExecutionCountWarning > -1 && workflowHistoryMetric.ExecutionCount < workflowSetting.MinExecutionCountWarning)
        {
            statusCode = ResourceStatusCodeDto.WARNING;

            reason = "Too few executions exists within the monitoring lookback period";
        }
        else if (workflowSetting.DurationError > -1 && workflowHistoryMetric.MaxDuration > workflowSetting.DurationError)
        {
            statusCode = ResourceStatusCodeDto.ERROR;

            reason = "One or more executions took a too long time to execute within the monitoring lookback period";
        }
        else if (workflowSetting.DurationWarning > -1 && workflowHistoryMetric.MaxDuration > workflowSetting.DurationWarning)
        {
            statusCode = ResourceStatusCodeDto.WARNING;

            reason = "One or more executions took a too long time to execute within the monitoring lookback period";
        }
        else if (workflowSetting.MaxInvocationCountError > -1 && workflowHistoryMetric.MaxInvocationCount > workflowSetting.MaxInvocationCountError)
        {
            statusCode = ResourceStatusCodeDto.ERROR;

            reason = "Too many Action invocations exists within the monitoring lookback period";
        }
        else if (workflowSetting.MaxInvocationCountWarning > -1 && workflowHistoryMetric.MaxInvocationCount > workflowSetting.MaxInvocationCountWarning)
        {
            statusCode = ResourceStatusCodeDto.WARNING;

            reason = "Too many Action invocations exists within the monitoring lookback period";
        }

        // Even with no run breach, a retention breach can raise Ok to Warning or Error here.
        return Worst((statusCode, reason), retention);
    }

    /// <summary>
    /// The run history retention rule. A rule left at -1 is off, so a Min-only threshold never warns on
    /// a Max that was never set. Stateless workflows keep no run history and are not judged. A retention
    /// that could not be read warns. Null with no rule to evaluate.
    /// </summary>
    private static (ResourceStatusCodeDto StatusCode, string Reason)? EvaluateRetention(
        DbWorkflow dbWorkflow,
        ExecutionAndDurationSettings workflowSetting)
    {
        // The checks run Error before Warning and maximum before minimum. So 120 days against an
        // error maximum of 100 and a warning maximum of 90 gives Error with the above-maximum
        // reason.
        if (!workflowSetting.HasRunHistoryRetentionThreshold())
        {
            return null;
        }

        if (string.Equals(dbWorkflow.Kind, "Stateless", System.StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A null day count from the retention readers means an unreadable or unsupported setting,
        // and it becomes a warning rather than a pass.
        if (dbWorkflow.RunHistoryRetentionDays is not int days)
        {
            return (ResourceStatusCodeDto.WARNING, "Run history retention could not be read");
        }

        if (workflowSetting.MaxRetentionDaysError > -1 && days > workflowSetting.MaxRetentionDaysError)
        {
            return (ResourceStatusCodeDto.ERROR, RetentionAboveMaximum);
        }

        if (workflowSetting.MinRetentionDaysError > -1 && days < workflowSetting.MinRetentionDaysError)
        {
            return (ResourceStatusCodeDto.ERROR, RetentionBelowMinimum);
        }

        if (workflowSetting.MaxRetentionDaysWarning > -1 && days > workflowSetting.MaxRetentionDaysWarning)
        {
            return (ResourceStatusCodeDto.WARNING, RetentionAboveMaximum);
        }

        if (workflowSetting.MinRetentionDaysWarning > -1 && days < workflowSetting.MinRetentionDaysWarning)
        {
            return (ResourceStatusCodeDto.WARNING, RetentionBelowMinimum);
        }

        return null;
    }

    private static (ResourceStatusCodeDto StatusCode, string Reason) Worst(
        (ResourceStatusCodeDto StatusCode, string Reason) status,
        (ResourceStatusCodeDto StatusCode, string Reason)? other)
    {
        // With no retention result, the status passes through unchanged.
        if (other == null)
        {
            return status;
        }

        var statusRank = Rank(status.StatusCode);

        var otherRank = Rank(other.Value.StatusCode);

        if (otherRank > statusRank)
        {
            return other.Value;
        }

        // Equal ranks above Ok keep the first code and join both reasons. For example, two
        // warnings give "Too few executions exists within the monitoring lookback period; Run
        // history retention is shorter than the configured minimum".
        if (statusRank == otherRank && statusRank > Rank(ResourceStatusCodeDto.OK))
        {
            return (status.StatusCode, $"{status.Reason}; {other.Value.Reason}");
        }

        // On a tie at Ok, or when the status ranks higher, the status wins.
        return status;
    }

    /// <summary>
    /// Any code other than Ok, Warning or Error ranks 3, above Error, so such a status is never
    /// replaced by a retention result.
    /// </summary>
    private static int Rank(ResourceStatusCodeDto statusCode) => statusCode switch
    {
        ResourceStatusCodeDto.OK => 0,
        ResourceStatusCodeDto.WARNING => 1,
        ResourceStatusCodeDto.ERROR => 2,
        _ => 3
    };
}
