/*
 * Axis sets for chart options. XAxesScales holds only x axes, and XYAxesScales inherits them and
 * adds y axes. Both are typed as IScales, so options can carry either.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.XAxesScale;
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales.YAxesScale;

namespace Gallerel.Libraries.Models.Generic.Metrics.Options.Scales
{
    public interface IScales
    {
    }

    public class XAxesScales : IScales
    {
        public List<IXAxesScale> XAxes { get; set; }
    }

    public class XYAxesScales : XAxesScales
    {
        public List<IYAxesScale> YAxes { get; set; }
    }
}
