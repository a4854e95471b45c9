using System;
using System.ServiceProcess;

namespace Gallerel.Libraries.Common.Windows.Services;

public static class WindowsServices
{
    /// <summary>
    /// Starts the specified Windows service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="timeout">Timeout, default 2 minutes.</param>
    /// <param name="machineName">The remote machine name (if empty it will assume the current machine)</param>
    public static bool Start(string serviceName, string machineName = "", TimeSpan? timeout = null)
    {
        // A null timeout means two minutes.
        timeout ??= TimeSpan.FromMinutes(2);

        // A blank or whitespace machine name targets the local machine.
        using var service = string.IsNullOrWhiteSpace(machineName) ? new ServiceController(serviceName) : new ServiceController(serviceName, machineName);

        // Only a fully stopped service is started; any other state, including already running,
        // returns false.
        if (service.Status == ServiceControllerStatus.Stopped)
        {
            service.Start();
            // WaitForStatus throws System.ServiceProcess.TimeoutException if the service is not
            // running within the timeout, so the false return below is only reached if the status
            // changes again afterwards.
            service.WaitForStatus(ServiceControllerStatus.Running, timeout.Value);

            if (service.Status == ServiceControllerStatus.Running)
                return true;

            return false;
        }

        return false;
    }

    /// <summary>
    /// Stops the specified Windows service.
    /// </summary>
    /// <param name="serviceName">Name of the service.</param>
    /// <param name="timeout">Timeout, default 2 minutes.</param>
    /// <param name="machineName">The remote machine name (if empty it will assume the current machine)</param>
    public static bool Stop(string serviceName, string machineName = "", TimeSpan? timeout = null)
    {
        timeout ??= TimeSpan.FromMinutes(2);

        using var service = string.IsNullOrWhiteSpace(machineName) ? new ServiceController(serviceName) : new ServiceController(serviceName, machineName);

        // Returns false without acting when the service cannot accept a stop request, for example
        // when it is already stopped.
        if (service.CanStop)
        {
            service.Stop();
            service.WaitForStatus(ServiceControllerStatus.Stopped, timeout.Value);
            // Check status
            if (service.Status == ServiceControllerStatus.Stopped)
                return true;

            return false;
        }

        return false;
    }

    /// <summary>
    /// Retreives the status of the service.
    /// </summary>
    public static ServiceControllerStatus GetServiceStatus(string serviceName, string machine)
    {
        // Unlike Start and Stop, the machine name is passed directly, so an empty string is not
        // mapped to the local machine here.
        using (var ServicesController = new ServiceController(serviceName, machine))
            return ServicesController.Status;
    }
}
