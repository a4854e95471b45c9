using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Azure.DataPipelines.AppServices.Monitoring.Processors;

/// <summary>
/// Shared hosted-app availability evaluation for continuous and triggered web job processors.
/// </summary>
internal static class WebJobHostingAppState
{
    /// <summary>
    /// Applies hosted-app availability state to an already evaluated web job resource.
    /// Explicit web job errors and web job-specific unavailable states remain authoritative.
    /// </summary>
    internal static bool Apply(Resource resource, string appServiceState)
    {
        // Only an OK job is downgraded; a null, empty or "Running" app state, in any letter case,
        // leaves the resource unchanged. For example, an OK job in a "Stopped" app becomes a
        // warning, while an errored job stays an error.
        if (resource.StatusCode != Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.OK ||
            string.IsNullOrEmpty(appServiceState) ||
            string.Equals(appServiceState, "Running", StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        resource.StatusCode = Libraries.Agent.Dtos.Monitoring.ResourceStatusCodeDto.Warning;
        resource.LogText = $"This Web Job cannot run because the Web App hosting it is not operational. Current state is: {appServiceState}";

        // True tells the caller the status was downgraded so it can log why.
        return true;
    }
}
