using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Api.v4.Status;

/// <summary>
/// A status indicator for a specific module in Gallerel such as: dashboard, shuttle.
/// </summary>
public class ModuleStatus
{
	/// <summary>
	/// The module name.
	/// </summary>
	public string Name { get; set; }

	/// <summary>
	/// Worst status code for parts.
	/// </summary>
	public PartStatusCode Status
	{
		get
		{
			// If no parts are registered
			if (Parts == null)
			{ return PartStatusCode.OK; }

			var worstStatus = PartStatusCode.OK;

			foreach (var part in Parts)
			{
				// This relies on the enum's numeric order, where a greater value is a worse
				// status. An empty list also stays OK.
				if (worstStatus < part.Status)
				{ worstStatus = part.Status; }
			}

			return worstStatus;
		}
	}

	/// <summary>
	/// A list of parts in this module to keep track of.
	/// </summary>
	public List<PartStatus> Parts { get; set; }
}
