namespace Gallerel.MonitoringAgent.WindowsServer.IIS
{
	using System;

	using log4net;

	using Microsoft.Web.Administration;

	using Gallerel.Libraries.Common.Generic;

	public class FTPSiteManager
	{
		private const int MaintenanceState = 5;

		private static readonly ILog log = LogManager.GetLogger("FTPSiteManager");

		#region FTP Site management

		/// <summary>
		/// Gets the IIS FTP site state.
		/// </summary>
		/// <param name="address"> The address. </param>
		/// <param name="ftpSiteName"> Name of the FTP site. </param>
		/// <returns> State as Integer. </returns>
		public static int GetFtpSiteState(string address, string ftpSiteName)
		{
			// GetServerManager runs outside the try, so a failure to open a remote server
			// propagates to the caller instead of returning MaintenanceState.
			using (ServerManager serverManager = GetServerManager(address))
			{
				try
				{
					Site site = serverManager.Sites[ftpSiteName];

					if (site == null)
					{
						log.Error("Unable to match the IIS FTP site name with existing sites on the server: '" + address + "'");
						return MaintenanceState;
					}

					// The FTP state lives on the site's ftpServer child element, not on
					// Site.State, which reflects the web bindings only.
					return (int)site.GetChildElement("ftpServer")["state"];
				}
				catch (Exception ex)
				{
					log.Error("Unable to get the IIS FTP site name/state on the server: '" + address + "'", ex);
					return MaintenanceState;
				}
			}
		}

		/// <summary>
		/// Actions the IIS FTP Site
		/// </summary>
		/// <param name="address"> The address. </param>
		/// <param name="ftpSiteName"> Name of the FTP site. </param>
		/// <param name="action"> The action. </param>
		/// <returns>
		/// Boolean value whether it succeded or not.
		/// </returns>
		public static bool IISFtpSiteAction(string address, string ftpSiteName, string action)
		{
			try
			{
				using (ServerManager serverManager = GetServerManager(address))
				{
					Site site = serverManager.Sites[ftpSiteName];

					// An unknown site name is reported as failure: nothing is executed and the
					// method returns false.
					if (site != null)
					{
						// An action other than start, stop or restart is likewise not executed and
						// reported as failure.
						if (Strings.Compare(action, "start"))
						{
							site.GetChildElement("ftpServer").Methods["Start"].CreateInstance().Execute();
						}
						else if (Strings.Compare(action, "stop"))
						{
							site.GetChildElement("ftpServer").Methods["stop"].CreateInstance().Execute();
						}
						else if (Strings.Compare(action, "restart"))
						{
							site.GetChildElement("ftpServer").Methods["stop"].CreateInstance().Execute();
							// Waits three seconds between stop and start so the site has time to
							// stop before the start call is made.
							System.Threading.Thread.Sleep(3000);
							site.GetChildElement("ftpServer").Methods["Start"].CreateInstance().Execute();
						}
						else
						{
							return false;
						}
					}
					else
					{
						return false;
					}

					return true;
				}
			}
			catch (Exception ex)
			{
				log.Error(@"Failed to perform Remote Action: '" + action + "' on FTP site: '" + ftpSiteName + "' on server: '" + address + "'", ex);
				return false;
			}
		}

		#endregion

		/// <summary>
		/// Gets the server manager.
		/// </summary>
		/// <param name="server"> The server. </param>
		/// <returns> ServerManager </returns>
		public static ServerManager GetServerManager(string server = "")
		{
			// Local names, blank input and the machine's own name open the local configuration
			// directly rather than going through OpenRemote.
			if (string.IsNullOrWhiteSpace(server) ||
				Strings.Compare(server, "localhost") ||
				Strings.Compare(server, ".") ||
				Strings.Compare(server, Environment.MachineName) ||
				Strings.Compare(server, "127.0.0.1"))
			{
				return new ServerManager();
			}

			return ServerManager.OpenRemote(server);
		}
	}
}
