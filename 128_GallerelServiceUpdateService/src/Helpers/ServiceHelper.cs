/*
 * Works on the Windows service a WindowsService describes, on this machine or on a remote one.
 * IsServerLocalhost decides whether Server means this machine, and MachineName turns that decision
 * into "." or the server name for WindowsServiceAdministration. Start and Stop wrap both the
 * outcome and any exception into an ExecutedActionMessage, while Exists and Status let exceptions
 * through. IsOldPath looks only at the file system under service.Path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using Gallerel.Libraries.Models.Update.Types;
using Gallerel.Libraries.Service.Models;
using Gallerel.Libraries.Utils;

namespace Gallerel.Service.UpdateService.Helpers
{
    /// <summary>
    /// Windows services on this or another server, through the service control manager (Windows only).
    /// </summary>
    public static class ServiceHelper
    {
        public static bool IsServerLocalhost(string server)
        {
            // Empty, ".", localhost and this machine's name count as local without a DNS lookup.
            if (string.IsNullOrWhiteSpace(server) || server == "." || string.Equals(server, "localhost", StringComparison.OrdinalIgnoreCase)
                || string.Equals(server, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                return true;
            try
            {
                // Otherwise the server is resolved, and it counts as local when any of its
                // addresses is a loopback or one of this host's own; a name that fails to resolve
                // gives false.
                var local = Dns.GetHostAddresses(Dns.GetHostName()).Concat(new[] { IPAddress.Loopback, IPAddress.IPv6Loopback });
                return Dns.GetHostAddresses(server).Any(a => IPAddress.IsLoopback(a) || local.Contains(a));
            }
            catch
            {
                return false;
            }
        }

        public static bool ServerConnection(WindowsService service)
        {
            if (IsServerLocalhost(service.Server))
                return true;
            // A remote server must answer a ping within 3000 ms; a local one is never pinged.
            using (var ping = new Ping())
                return ping.Send(service.Server, 3000)?.Status == IPStatus.Success;
        }

        public static bool Exists(WindowsService service)
        {
            return WindowsServiceAdministration.ServiceExists(service.ServiceName, MachineName(service));
        }

        public static ServiceControllerStatus Status(WindowsService service)
        {
            return WindowsServiceAdministration.GetServiceStatus(service.ServiceName, MachineName(service));
        }

        public static ExecutedActionMessage Start(WindowsService service)
        {
            try
            {
                // A false from StartService and an exception both give StatusOk false; only the
                // message differs.
                var ok = WindowsServiceAdministration.StartService(service.ServiceName, MachineName(service));
                return new ExecutedActionMessage { StatusOk = ok, Message = ok ? $"The service '{service.ServiceName}' started" : $"The service '{service.ServiceName}' did not start" };
            }
            catch (Exception ex)
            {
                return new ExecutedActionMessage { StatusOk = false, Message = ex.Message };
            }
        }

        public static ExecutedActionMessage Stop(WindowsService service)
        {
            try
            {
                var ok = WindowsServiceAdministration.StopService(service.ServiceName, MachineName(service));
                return new ExecutedActionMessage { StatusOk = ok, Message = ok ? $"The service '{service.ServiceName}' stopped" : $"The service '{service.ServiceName}' did not stop" };
            }
            catch (Exception ex)
            {
                return new ExecutedActionMessage { StatusOk = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// True when the service is still installed the older way: its folder named "IM {Folder}" (existsFolder)
        /// or its executable straight in the install path (isExe, exePath) instead of in its own folder.
        /// </summary>
        public static bool IsOldPath(WindowsService service, out bool existsFolder, out bool isExe, out string exePath)
        {
            // Looks for a folder named IM followed by Folder directly in Path: Path C:\Services
            // with Folder Agent gives C:\Services\IM Agent.
            existsFolder = Directory.Exists(Path.Combine(service.Path, "IM " + service.Folder));
            // With no Executable, exePath is Path itself and isExe is false.
            exePath = Path.Combine(service.Path, service.Executable ?? string.Empty);
            isExe = !string.IsNullOrEmpty(service.Executable) && File.Exists(exePath);
            return existsFolder || isExe;
        }

        private static string MachineName(WindowsService service)
        {
            // "." addresses the local service control manager, so a local server given by name or
            // address is reached as this machine.
            return IsServerLocalhost(service.Server) ? "." : service.Server;
        }
    }
}
