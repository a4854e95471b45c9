/*
 * Settings for one customer environment: alive flag, last known version and license, the database
 * installation and optional per-component installations. GetVersion parses LastVersion and gives
 * null when it cannot be parsed. For example, "1.2.3" gives a Version, while an empty string gives
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.UpdateClient.Models.Settings
{
	public class Installation
	{
		public bool IsAlive { get; set; }

		public string Environment { get; set; }

		public string LastVersion { get; set; }

		public LicenseInformation LastLicense { get; set; }

		public DatabaseInstallation DatabaseInstallation { get; set; }

		public WindowsServiceInstallation LoggingServiceInstallation { get; set; }

		public WindowsServiceInstallation MonitoringServiceInstallation { get; set; }

		public WebApplicationInstallation WebApiInstallation { get; set; }

		public WebApplicationInstallation WebClientInstallation { get; set; }

		public WebApplicationInstallation LogApiInstallation { get; set; }

		public Version GetVersion()
		{
			if (Version.TryParse(LastVersion, out Version v))
			{
				return v;
			}
			return null;
		}

		/// <summary>
		/// Each non-null component among logging, monitoring, Web API and Log API adds its account
		/// name. WebClient adds none, and the HashSet keeps an account shared by two components
		/// only once.
		/// </summary>
		internal List<string> GetRunningAccountNames()
		{
			HashSet<string> retVal = new HashSet<string>();

			if (LoggingServiceInstallation != null && LoggingServiceInstallation.WindowsService.Account != null)
			{
				retVal.Add(LoggingServiceInstallation.WindowsService.Account.Name);
			}

			if (MonitoringServiceInstallation != null && MonitoringServiceInstallation.WindowsService.Account != null)
			{
				retVal.Add(MonitoringServiceInstallation.WindowsService.Account.Name);
			}

			if (WebApiInstallation != null && WebApiInstallation.WebApplication.ImpersonationAccount != null)
			{
				retVal.Add(WebApiInstallation.WebApplication.ImpersonationAccount.Name);
			}

			if (LogApiInstallation != null && LogApiInstallation.WebApplication.ApplicationPool.Account != null)
			{
				retVal.Add(LogApiInstallation.WebApplication.ApplicationPool.Account.Name);
			}

			return retVal.ToList();
		}
	}
}
