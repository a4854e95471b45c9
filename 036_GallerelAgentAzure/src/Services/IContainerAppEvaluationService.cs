namespace Gallerel.Agent.Azure.Services;

/// <summary>
/// Service for evaluating Container App monitoring data.
/// </summary>
public interface IContainerAppEvaluationService
{
    /// <summary>
    /// Evaluates a container app running status and replica health.
    /// </summary>
    /// <param name="containerAppName">The container app name.</param>
    /// <param name="runningStatus">The running status as a string (e.g., "Running").</param>
    /// <param name="clearDateTime">The optional date/time until which evaluation should be skipped.</param>
    /// <returns>A ContainerAppEvaluationResult with the evaluation status and reason.</returns>
    ContainerAppEvaluationResult EvaluateContainerApp(
        string containerAppName,
        string runningStatus,
        DateTimeOffset? clearDateTime = null);

    /// <summary>
    /// Evaluates a container app environment health.
    /// </summary>
    /// <param name="environmentName">The container app environment name.</param>
    /// <param name="containerAppCount">The count of container apps in the environment.</param>
    /// <param name="clearDateTime">The optional date/time until which evaluation should be skipped.</param>
    /// <returns>A ContainerAppEnvironmentEvaluationResult with the evaluation status and reason.</returns>
    ContainerAppEnvironmentEvaluationResult EvaluateContainerAppEnvironment(
        string environmentName,
        int containerAppCount,
        DateTimeOffset? clearDateTime = null);
}
