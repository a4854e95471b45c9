/*
 * Holds one named statistic's minimum, maximum and average, all preformatted as strings.
 */
namespace Gallerel.WebClientCore.Models
{
    public class FlowSearchStatisticViewModel
    {
        public string Name { get; set; }

        public string Min { get; set; }
        public string Max { get; set; }
        public string Avg { get; set; }
    }
}
