/*
 * Chart options that add a responsive flag and an untyped tooltips object, able to hold any
 * anonymous shape, to the axes.
 */
using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;

namespace Gallerel.Libraries.Models.Generic.Metrics.Options
{
    public class ScalesResponsiveTooltipsOptions
    {
        public bool responsive { get; set; }
        public object tooltips { get; set; }
        public IScales scales { get; set; }
    }
}
