using Newtonsoft.Json;
using System.Text.Json.Nodes;

namespace Gallerel.Libraries.Azure.Managers;

/// <summary>
///
/// </summary>
public class AzureEventHubApi
{
    /// <summary>
    ///
    /// </summary>
    public AzureEventHubApi()
    {
    }
}
