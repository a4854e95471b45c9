/*
 * Describes one file at one location: its server, path, version, size as a double and folder
 * state, with local and UTC modification times kept side by side.
 */
using System;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class Location
{
	public string FileName { get; set; }
	public Server Server { get; set; }
	public string ServerName { get; set; }
	public string Path { get; set; }
	public string Version { get; set; }
	public double Size { get; set; }
	public string VersionType { get; set; }
	public string LogText { get; set; }
	public AssemblyFolderLocationType AssemblyState { get; set; }
	public DateTime DateModified { get; set; }
	public DateTime DateModifiedUTC { get; set; }
	public bool IsNewer { get; set; }
}
