/*
 * Per-application status that the CloudHub collector fills in and the processor turns into
 * resources.
 */
namespace Gallerel.Agent.Mule.DataPipelines.CloudHubs.Monitoring.Models;

public class CloudHubApplicationData
{
    public string ApplicationDomain { get; set; }

    public bool Started { get; set; }

    public string? LogText { get; set; }

    public string? Status { get; set; }
}
