/*
 * Pairs a CloudHub application with its list of log events for display.
 */
using Gallerel.Agent.Mule.Models.CloudHubs;

namespace Gallerel.Agent.Mule.ViewModels;
public class MuleCloudHubApplicationDetailsViewModel
{
    public MuleCloudHubApplicationDetailsViewModel(CloudHubsApplication application, List<Event> logs)
    {
        Application = application;
        Logs = logs;
    }
    public CloudHubsApplication Application { get; set; }
    public List<Event> Logs { get; set; }

    /// <summary>
    /// Cloud Hub Application
    /// </summary>
    public int? WorkersAmount => Application?.Workers?.Amount;
}
