/*
 * Five label-format classes share the empty IDisplayFormat marker. Each holds one string named
 * after its time unit, so whichever is assigned is written as a single key, such as second or
 * month, with its format.
 */
namespace Gallerel.Libraries.Models.Generic.Metrics.Options.DisplayFormat
{
    /// <summary>
    /// The time axis label format for one unit.
    /// </summary>
    public interface IDisplayFormat
    {
    }

    public class DisplayFormatSecond : IDisplayFormat
    {
        public string second { get; set; }
    }

    public class DisplayFormatMinute : IDisplayFormat
    {
        public string minute { get; set; }
    }

    public class DisplayFormatDay : IDisplayFormat
    {
        public string day { get; set; }
    }

    public class DisplayFormatWeek : IDisplayFormat
    {
        public string week { get; set; }
    }

    public class DisplayFormatMonth : IDisplayFormat
    {
        public string month { get; set; }
    }
}
