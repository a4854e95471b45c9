namespace Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    public interface IYAxesScale
    {
    }

    /// <summary>
    /// A labelled, stacked line y axis whose ticks start at zero.
    /// </summary>
    public class LineYAxesStackedLableTicksBeginAtZeroScale : IYAxesScale
    {
        public LineYAxesStackedLableTicksBeginAtZeroScale(string labelString)
        {
            scaleLabel = new { display = true, labelString };
        }

        public bool stacked { get; set; }
        public object scaleLabel { get; }
        public object ticks { get; } = new { beginAtZero = true };
    }

    /// <summary>
    /// A y axis with a shown label.
    /// </summary>
    public class LineYAxesLable : IYAxesScale
    {
        public LineYAxesLable(string labelString)
        {
            scaleLabel = new { display = true, labelString };
        }

        public object scaleLabel { get; }
    }

    /// <summary>
    /// A y axis with a shown label that starts at zero.
    /// </summary>
    public class LineYAxesLableTicksBeginAtZeroScale : LineYAxesLable
    {
        public LineYAxesLableTicksBeginAtZeroScale(string labelString) : base(labelString)
        {
        }

        public object ticks { get; } = new { beginAtZero = true };
    }
}

namespace Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale
{
    /// <summary>
    /// A bar y axis, stacked or side by side.
    /// </summary>
    public class BarYAxesStackedScale : IYAxesScale
    {
        public bool stacked { get; set; }
    }
}
