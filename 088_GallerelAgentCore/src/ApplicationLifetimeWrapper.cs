/*
 * Holds the host's IHostApplicationLifetime in a static field so code without dependency injection
 * can stop the app; StopApplication does nothing until SetApplicationLifetime has been called.
 */
using Microsoft.Extensions.Hosting;

namespace Gallerel.Agent.Core;

public static class ApplicationLifetimeWrapper
{
    private static IHostApplicationLifetime _applicationLifetime;

    internal static void SetApplicationLifetime(IHostApplicationLifetime applicationLifetime)
    {
        _applicationLifetime = applicationLifetime;
    }

    public static void StopApplication()
    {
        _applicationLifetime?.StopApplication();
    }
}
