/*
 * Abstract base holding a lookback window plus warning and error limits for run duration,
 * execution counts and invocation counts. Derived settings classes inherit both the properties and
 * their starting values.
 */
using Gallerel.Agent.AzureLogicApps.Models.Settings.Enum;

namespace Gallerel.Agent.AzureLogicApps.Models.Settings.Abstract
{
    public abstract class ExecutionAndDurationSettings
    {
        public ExecutionAndDurationSettings()
        {
            // Every limit starts at -1 and the lookback window at P15M, so a derived instance
            // keeps these values until something assigns them. Description is left null.
            this.LookbackTimeSpan = LookbackTimeSpanEnum.P15M;
            this.DurationError = -1;
            this.DurationWarning = -1;
            this.MaxExecutionCountError = -1;
            this.MaxExecutionCountWarning = -1;
            this.MinExecutionCountError = -1;
            this.MinExecutionCountWarning = -1;
            this.MaxInvocationCountError = -1;
            this.MaxInvocationCountWarning = -1;
        }

        public string Description { get; set; }

        public LookbackTimeSpanEnum LookbackTimeSpan { get; set; }

        public int DurationWarning { get; set; }

        public int DurationError { get; set; }

        public int MinExecutionCountWarning { get; set; }

        public int MinExecutionCountError { get; set; }

        public int MaxExecutionCountWarning { get; set; }

        public int MaxExecutionCountError { get; set; }

        public int MaxInvocationCountWarning { get; set; }

        public int MaxInvocationCountError { get; set; }
    }
}
