using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Hosting.WindowsServices;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Gallerel.Libraries.Agent.Extensions;
public static class WebApplicationBuilderExtensions
{
	public static string GetAssemblyPathBase()
	{
		// For an entry assembly named "A.B.C" this returns "/A/B/C"; if there is no entry assembly
		// it returns "/".
		return "/" + Assembly.GetEntryAssembly()?.FullName?.Split(',')[0].Replace(".", "/");
	}
	/// <summary>
	/// Returns the path base when HTTP.sys was configured, or null on non-Windows hosts and when
	/// not running as a service.
	/// </summary>
	public static string? ConfigureHttpSysWhenRunningAsWindowsService(this WebApplicationBuilder builder)
	{
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			// Check if running as a Windows service
			bool isService = WindowsServiceHelpers.IsWindowsService();

			var hostname = Environment.MachineName;

			// Configure HTTP.sys webserver if running as a Windows service
			if (isService)
			{
				// The port is fixed; changing it requires matching URL reservations for HTTP.sys.
				const int port = 8000;
				var pathBase = "/" + Assembly.GetEntryAssembly().FullName?.Split(',')[0].Replace(".", "/");

				builder.WebHost.UseHttpSys(options =>
				{
					// Register a prefix to accept requests on http://localhost:{port}, http://machine-name:{port}/PathBase.
					options.UrlPrefixes.Add($"http://localhost:{port}{pathBase}");
					// Both localhost and the machine name are registered so that local and remote
					// requests match a prefix.
					options.UrlPrefixes.Add($"http://{hostname}:{port}{pathBase}");
				});

				return pathBase;
			}
		}

		return null;
	}
}
