/*
 * Describes a connection's timeout, debug flag and proxy settings, and exposes its management and
 * Event Hub API clients.
 */
using System.Net;

using Gallerel.Libraries.Azure.Managers;

namespace Gallerel.Libraries.Azure.Connections.Interfaces;

public interface IAzureApiConnection
{
    public int? Timeout { get; set; }
    public bool Debug { get; set; }
    public IWebProxy Proxy { get; set; }

    public AzureManagmentApi Managment { get; }
    public AzureEventHubApi EventHub { get; }
}
