using Gallerel.Libraries.Models.Generic.Metrics.Options.Scales;

namespace Gallerel.Libraries.Models.Generic.Metrics.Options
{
    /// <summary>
    /// Chart options that carry only the axes.
    /// </summary>
    public class ScalesOptions
    {
        public IScales scales { get; set; }
    }
}
