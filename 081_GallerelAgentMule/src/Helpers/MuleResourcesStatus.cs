using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Mule.Helpers;

/// <summary>
/// Rates the states Anypoint and the runtimes report (MuleApplicationStatus, MuleServerStatus).
/// </summary>
public static class MuleResourcesStatus
{
    /// <summary>
    /// Stopped, destroyed, failed or undeployed applications are errors (a stop after a failed
    /// deployment says so); starting, stopping and deploying ones are not known yet; started,
    /// running, updated and applied ones are OK. Another state is OK while the application is
    /// started, else a warning.
    /// </summary>
    public static (ResourceStatusCodeDto StatusCode, string LogText) GetMuleApplicationStatus(string? status, bool started, string? lastReportedStatus)
    {
        var state = Parse<MuleApplicationStatus>(status);
        if (state == MuleApplicationStatus.STOPPED && Parse<MuleApplicationStatus>(lastReportedStatus) == MuleApplicationStatus.DEPLOYMENT_FAILED)
        {
            return (ResourceStatusCodeDto.ERROR, "Deployment failed");
        }

        return state switch
        {
            MuleApplicationStatus.STOPPED or MuleApplicationStatus.DESTROYED or MuleApplicationStatus.DEPLOYMENT_FAILURE or MuleApplicationStatus.DEPLOYMENT_FAILED
                or MuleApplicationStatus.NOT_RUNNING or MuleApplicationStatus.UNDEPLOYED => (ResourceStatusCodeDto.ERROR, status!),
            MuleApplicationStatus.STARTING or MuleApplicationStatus.STOPPING or MuleApplicationStatus.DEPLOYING => (ResourceStatusCodeDto.UNAVAILABLE, status!),
            MuleApplicationStatus.STARTED or MuleApplicationStatus.RUNNING or MuleApplicationStatus.UPDATED or MuleApplicationStatus.APPLIED => (ResourceStatusCodeDto.OK, string.Empty),
            _ => (started ? ResourceStatusCodeDto.OK : ResourceStatusCodeDto.WARNING, status ?? string.Empty)
        };
    }

    /// <summary>
    /// Disconnected servers are errors, created or connected ones not known yet, running ones OK.
    /// </summary>
    public static (ResourceStatusCodeDto StatusCode, string LogText) GetMuleServerStatus(string? status)
    {
        return Parse<MuleServerStatus>(status) switch
        {
            MuleServerStatus.DISCONNECTED => (ResourceStatusCodeDto.ERROR, status!),
            MuleServerStatus.CREATED or MuleServerStatus.CONNECTED => (ResourceStatusCodeDto.UNAVAILABLE, status!),
            _ => (ResourceStatusCodeDto.OK, string.Empty)
        };
    }

    private static T? Parse<T>(string? value) where T : struct, Enum =>
        Enum.TryParse<T>(value?.Trim().Replace(' ', '_'), true, out var parsed) ? parsed : null;
}
