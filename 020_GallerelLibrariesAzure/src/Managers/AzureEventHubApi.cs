using Newtonsoft.Json;
using System.Text.Json.Nodes;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class AzureEventHubApi : Connections.Abstracts.Azure_Api
{
    /// <summary>
    ///
    /// </summary>
    public AzureEventHubApi(Connections.AzureApiConnection azureApiConnection)
        : base(azureApiConnection, string.Empty, Models.AzureApiType.EventHubs)
    {
    }
}
