/*
 * Base for models tied to one server; it adds only the Server name.
 */
namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class ServerScoped
{
    public string Server { get; set; }
}
