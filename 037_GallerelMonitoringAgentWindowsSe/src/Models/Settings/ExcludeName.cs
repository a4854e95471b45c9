/*
 * A settings model carrying a single Name string and nothing else.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using Newtonsoft.Json;

using Gallerel.MonitoringAgent.WindowsServer.Models.RemoteConfig;

using System.Xml.Serialization;

public class ExcludeName
{
	public string Name { get; set; }
}
