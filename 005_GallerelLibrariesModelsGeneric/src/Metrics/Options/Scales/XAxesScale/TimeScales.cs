using Gallerel.Libraries.Models.Generic.Metrics.Options.DisplayFormat;

namespace Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    public interface IXAxesScale
    {
    }

    /// <summary>
    /// A stacked bar x axis over time.
    /// </summary>
    public class BarXAxesStackedTimeScale : IXAxesScale
    {
        public string type { get; } = "time";
        public bool stacked { get; set; }
        public TimeScale time { get; set; }
    }

    public class TimeScale
    {
        public string unit { get; set; }
        public int unitStepSize { get; set; }
        public IDisplayFormat displayFormats { get; set; }
        public string tooltipFormat { get; set; }
    }
}

namespace Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale
{
    /// <summary>
    /// A bar x axis over categories, stacked or side by side.
    /// </summary>
    public class BarXAxesStackedScale : IXAxesScale
    {
        public bool stacked { get; set; }
    }
}
