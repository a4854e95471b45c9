/*
 * A settings model that extends Time with a Name string; all other members come from Time.
 */
namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

using Newtonsoft.Json;

using Gallerel.MonitoringAgent.WindowsServer.Models.RemoteConfig;

using System.Xml.Serialization;

public class SpecificTime : Time
{
	public string Name { get; set; }
}
