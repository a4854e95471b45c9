/*
 * Holds display data for an assembly row and its per-location entries in LocationsList. Sizes and
 * modification times are strings, so any formatting is done before they are assigned.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class AssembliesViewModel
{
	public string Name { get; set; }
	public string FullName { get; set; }

	public int Index { get; set; }
	public string ExtensionIcon { get; internal set; }
	public AssemblyStatus Status { get; set; }
	public string StatusIcon { get; set; }

	public IEnumerable<SpecificLocationViewModel> LocationsList { get; set; }

	public string Modified { get; set; }
	public string ModifiedUTC { get; set; }
}

public class SpecificLocationViewModel
{
	public string Name { get; set; }
	public string Icon { get; set; }
	public string LocationsTitleText { get; set; }

	public string Version { get; set; }
	/// <summary>
	/// Only code in the same assembly can set this; other callers can only read it.
	/// </summary>
	public bool IsNewer { get; internal set; }
	public string Size { get; set; }
	public string Modified { get; set; }
	public string ModifiedUTC { get; set; }
}
