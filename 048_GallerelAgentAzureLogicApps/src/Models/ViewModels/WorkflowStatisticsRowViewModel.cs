/*
 * One row of workflow statistics for display, extending the inherited threshold settings with
 * measured counts, run times and durations. Flag properties set by the caller switch on small HTML
 * badge icons, such as the highest execution count or the slowest run. Icon compares the measured
 * values with the inherited error and warning thresholds and returns a CSS class string. As a side
 * effect it writes the matching explanation into LogText, so LogText is only current after Icon
 * has been read.
 */
using Gallerel.Agent.AzureLogicApps.Extensions;
using Gallerel.Agent.AzureLogicApps.Models.Settings.Workflow;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

public class WorkflowStatisticsRowViewModel : ExecutionAndDurationSettings
{
    public string MaxInvocationCountIcon
    {
        get
        {
            if (this.IsMaxInvocationCount)
                return "<i class=\"far fa-fw fa-bring-forward text-info\"></i> ";

            return string.Empty;
        }
    }
    /// <summary>
    /// The Is* flags are only stored here; the caller decides which row is highest, slowest, oldest
    /// or newest and sets them.
    /// </summary>
    public bool IsMaxInvocationCount { get; set; } = false;
    public int MaxInvocationCount { get; set; }

    public string TotalInvocationCountIcon
    {
        get
        {
            if (this.IsMaxTotalInvocationCount)
                return "<i class=\"far fa-fw fa-comments-alt-dollar text-info\"></i> ";

            return string.Empty;
        }
    }
    public bool IsMaxTotalInvocationCount { get; set; } = false;
    public int TotalInvocationCount { get; set; }

    /// <summary>
    /// ExecutionCount plus FailedExecutionCount; for example, 40 and 2 give 42, the value the min
    /// and max execution count thresholds in Icon compare against.
    /// </summary>
    public double TotalExecutionCount => (this.ExecutionCount + this.FailedExecutionCount);

    public bool IsOldestFirstRun { get; set; }

    public bool IsNewestLastRun { get; set; }

    public string OldestFirstRunIcon
    {
        get
        {
            if (this.IsOldestFirstRun)
                return "<i class=\"far fa-fw fa-temperature-frigid text-info\"></i> ";

            return string.Empty;
        }
    }

    public string NewestLastRunIcon
    {
        get
        {
            if (this.IsNewestLastRun)
                return "<i class=\"far fa-fw fa-heat text-warning\"></i> ";

            return string.Empty;
        }
    }

    public bool IsSlowest { get; set; }
    public bool IsFastest { get; set; }

    public string SlowestIcon
    {
        get
        {
            if (this.IsSlowest)
                return "<i class=\"far fa-fw fa-turtle text-info\"></i> ";

            return string.Empty;
        }
    }

    public string FastestIcon
    {
        get
        {
            if (this.IsFastest)
                return "<i class=\"far fa-fw fa-rabbit-fast text-warning\"></i> ";

            return string.Empty;
        }
    }

    public double FailedExecutionCount { get; set; }
    public bool IsHighestFailedExecutionCount { get; set; }

    public string HighestFailedExecutionCountIcon
    {
        get
        {
            // The badge needs both the flag and a failed count above zero, so a row flagged as
            // highest with 0 failures shows nothing.
            if (this.IsHighestFailedExecutionCount && this.FailedExecutionCount > 0)
                return "<i class=\"far fa-fw fa-fire-alt fa-bug text-danger\"></i> ";

            return string.Empty;
        }
    }

    public double ExecutionCount { get; set; }

    public string HighestExecutionCountIcon
    {
        get
        {
            if (this.IsHighestExecutionCount)
                return "<i class=\"far fa-fw fa-fire-alt fa-burn text-warning\"></i> ";

            return string.Empty;
        }
    }
    public string AzureId { get; set; }

    public bool IsHighestExecutionCount { get; set; }

    /// <summary>
    /// AzureId is appended directly after "#resource" with no separator added here.
    /// </summary>
    public string LinkToAzurePortal
    {
        get { return "https://portal.azure.com/#resource" + this.AzureId; }
    }

    public string Name { get; set; }
    
    public string LastRun { get; set; }
    
    public DateTime LastRunDateTime { get; set; }

    public string FirstRun { get; set; }
    
    public DateTime FirstRunDateTime { get; set; }

    /// <summary>
    /// The milliseconds are truncated to int and the resulting number string goes through
    /// TryToReadableString; for example, 1534.9 becomes "1534" before formatting.
    /// </summary>
    public string MaxDuration { get => $"{(int)this.MaxDurationMilliseconds}".TryToReadableString(); }
    public double MaxDurationMilliseconds { get; set; }

    public string MinDuration { get => $"{(int)this.MinDurationMilliseconds}".TryToReadableString(); }
    public double MinDurationMilliseconds { get; set; }

    public string AvgDuration { get; set; }

    public string LogText { get; set; }

    /// <summary>
    /// Checks run in a fixed order, errors before warnings, and the first breached threshold wins:
    /// max duration, then min execution count, max execution count and max invocation count. A
    /// threshold of -1 or below is switched off. For example, DurationError 5000 with
    /// MaxDurationMilliseconds 6000 returns the red times-circle icon even if a warning is also
    /// breached.
    /// </summary>
    public string Icon
    {
        get
        {
            var icon = "far fa-fw fa-check-circle text-success";

            // LogText is reset on every read, so each call to Icon rewrites it from scratch.
            this.LogText = $"All metrics are within the defined monitoring thresholds.";

            if (this.DurationError > -1 && this.MaxDurationMilliseconds > this.DurationError)
            {
                icon = "far fa-fw fa-times-circle text-danger";
                this.LogText = $"Error threshold 'Max duration': {this.DurationError}, has been breached";

                return icon;
            }

            // This threshold is a minimum: it is breached when TotalExecutionCount falls below it,
            // for example MinExecutionCountError 10 against 8 total runs.
            if (this.MinExecutionCountError > -1 && this.MinExecutionCountError > this.TotalExecutionCount)
            {
                icon = "far fa-fw fa-times-circle text-danger";
                this.LogText = $"Error threshold 'Min execution count': {this.MinExecutionCountError}, has been breached";

                return icon;
            }

            if (this.MaxExecutionCountError > -1 && this.TotalExecutionCount > this.MaxExecutionCountError)
            {
                icon = "far fa-fw fa-times-circle text-danger";
                this.LogText = $"Error threshold 'Max execution count': {this.MaxExecutionCountError}', has been breached";

                return icon;
            }

            if (this.MaxInvocationCountError > -1 && this.MaxInvocationCount > this.MaxInvocationCountError)
            {
                icon = "far fa-fw fa-times-circle text-danger";
                // This message reports the measured MaxInvocationCount, whereas the other messages
                // report the threshold.
                this.LogText = $"Error threshold 'Max invocation count': {this.MaxInvocationCount}, has been breached";

                return icon;
            }
           
            // Warnings
            if (this.DurationWarning > -1 && this.MaxDurationMilliseconds > this.DurationWarning)
            {
                icon = "far fa-fw fa-exclamation-triangle text-warning";
                this.LogText = $"Warning threshold 'Max duration': {this.DurationWarning}, has been breached";

                return icon;
            }

            if (this.MinExecutionCountWarning > -1 && this.MinExecutionCountWarning > this.TotalExecutionCount)
            {
                icon = "far fa-fw fa-exclamation-triangle text-warning";
                this.LogText = $"Warning threshold 'Min execution count': {this.MinExecutionCountWarning}, has been breached";

                return icon;
            }
            
            if (this.MaxExecutionCountWarning > -1 && this.TotalExecutionCount > this.MaxExecutionCountWarning)
            {
                icon = "far fa-fw fa-exclamation-triangle text-warning";
                this.LogText = $"Warning threshold 'Max execution count': {this.MaxExecutionCountWarning}', has been breached";

                return icon;
            }

            if (this.MaxInvocationCountWarning > -1 && this.MaxInvocationCount > this.MaxInvocationCountWarning)
            {
                icon = "far fa-fw fa-exclamation-triangle text-warning";
                this.LogText = $"Warning threshold 'Max invocation count': {this.MaxInvocationCount}, has been breached";

                return icon;
            }

            // The lookback description is appended only when no threshold is breached, because
            // every earlier branch returns before this line.
            this.LogText += $" Lookback time span: " + LookBack.GetDescription(this.LookbackTimeSpan);

            return icon;
        }
    }
}
