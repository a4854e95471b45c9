using System;
using Gallerel.MonitoringAgent.BizTalk.Models.Settings.Interfaces;

namespace Gallerel.MonitoringAgent.BizTalk.Models.Settings.Base
{
    /// <summary>
    /// A warning and an error count.
    /// </summary>
    public class CountThreshold : ICountThreshold
    {
        public int WarningThreshold { get; set; }

        public int ErrorThreshold { get; set; }
    }

    /// <summary>
    /// A count that must last a time span before it warns or errs.
    /// </summary>
    public class CountAndTimeSpanThreshold : CountThreshold, ICountAndTimeSpanThreshold
    {
        public TimeSpan WarningTimeSpan { get; set; }

        public TimeSpan ErrorTimeSpan { get; set; }
    }

    /// <summary>
    /// A count that must stay above its limit for a grace time before it warns or errs.
    /// </summary>
    public class CountWithGraceTimeThreshold : CountThreshold
    {
        public TimeSpan? WarningGraceTime { get; set; }

        public TimeSpan? ErrorGraceTime { get; set; }
    }
}
