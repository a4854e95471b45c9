using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using Gallerel.Agent.Mule.Models;
using Gallerel.Agent.Mule.Models.Settings;

namespace Gallerel.Agent.Mule.Services;

/// <summary>
/// Defines operations for managing MuleSoft applications, connectors, and endpoints.
/// </summary>
public interface ISshManagementService
{
    /// <summary>
    /// Initializes connection to the MuleSoft management API.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object containing connection information.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>True if initialization is successful, false otherwise.</returns>
    Task<bool> InitAsync(MuleObject mule, CancellationToken cancellationToken = default);

    /// <summary>
    /// Disposes connection to the MuleSoft management API.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <returns>Task representing the asynchronous operation.</returns>
    Task DisposeAsync(MuleObject mule);

    /// <summary>
    /// Gets a comprehensive list containing all deployed MuleSoft applications and their status.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Dictionary with application name as key and deployment status as value.</returns>
    Task<Dictionary<string, bool>> GetApplicationsAsync(MuleObject mule, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets all inbound and outbound MuleSoft endpoints.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of MuleSoft endpoints.</returns>
    Task<List<MuleEndPoint>> GetEndPointsAsync(MuleObject mule, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets MuleSoft connectors by executing the API call.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of MuleSoft connectors.</returns>
    Task<List<MuleConnector>> GetConnectorsAsync(MuleObject mule, CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a CLI command against the MuleSoft management service.
    /// </summary>
    /// <param name="command">The CLI command to execute.</param>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>The output from the CLI command execution.</returns>
    Task<string> ExecuteCommandAsync(string command, MuleObject mule, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a comprehensive list containing all inbound and outbound Mule endpoints for the specified application.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="applicationName">The name of the application to retrieve endpoints for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of endpoints for the specified application.</returns>
    Task<List<MuleEndPoint>> GetEndPointsAsync(MuleObject mule, string applicationName, CancellationToken cancellationToken = default);

    /// <summary>
    /// Gets a comprehensive list containing all Mule connectors for the specified application.
    /// </summary>
    /// <param name="mule">The MuleSoft endpoint object.</param>
    /// <param name="applicationName">The name of the application to retrieve connectors for.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>List of connectors for the specified application.</returns>
    Task<List<MuleConnector>> GetConnectorsAsync(MuleObject mule, string applicationName, CancellationToken cancellationToken = default);
}
