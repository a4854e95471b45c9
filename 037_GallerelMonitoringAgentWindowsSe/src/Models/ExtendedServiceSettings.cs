using System.Collections.Generic;
using Gallerel.Libraries.Service.Models;

namespace Gallerel.MonitoringAgent.WindowsServer.Models;

public class ExtendedServiceSettings : ServiceSettings
{
	/// <summary>
	///     Initializes a new instance of the <see cref="ExtendedServiceSettings"/> class.
	/// </summary>
	public ExtendedServiceSettings()
	{
		// Starts empty so a settings file without groups still yields a usable, non-null list.
		Groups = new List<GroupConfiguration>();
	}

	/// <summary>
	///     Gets or sets collection of groups with Windows Servers to monitor.
	/// </summary>
	public List<GroupConfiguration> Groups { get; set; }
}
