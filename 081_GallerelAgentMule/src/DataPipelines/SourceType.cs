/*
 * Lists four data source kinds, fixed explicitly at values 0 to 3.
 */
namespace Gallerel.Agent.Mule.DataPipelines
{
    public enum SourceType
    {
        AIDiagnostics = 0,
        MonitoringMule = 1,
        MonitoringCloudHub = 2,
        MonitoringHybrids = 3
    }
}
