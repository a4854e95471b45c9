/*
 * Carries one statistic's name with min, max and average as preformatted strings.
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
