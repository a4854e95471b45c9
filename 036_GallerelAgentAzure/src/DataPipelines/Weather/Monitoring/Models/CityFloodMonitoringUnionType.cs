/*
 * Flood payload passed from collector to processor; Delete and InitialCollectionComplete mark
 * control messages rather than readings.
 */
namespace Gallerel.Agent.Azure.DataPipelines.Weather.Monitoring.Models
{
    public class CityFloodMonitoringUnionType
    {
        public required string Name { get; set; }
        public bool Delete { get; set; }
        public bool InitialCollectionComplete { get; set; }
        public string? FloodStatus { get; set; }
        public int IntervalInSeconds { get; set; }
    }
}
