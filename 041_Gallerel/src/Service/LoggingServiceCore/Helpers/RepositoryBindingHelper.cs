using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Model.Log.MessageProcessing;

namespace Gallerel.Service.LoggingServiceCore.Helpers;

/// <summary>
/// Binds the Message Type and End Point of an event to the transport contract of the service its
/// RepositoryBinding context property names.
/// </summary>
public class RepositoryBindingHelper(string connectionString, string domainUser)
{
    private readonly SystemParameterManager _systemParameterManager = new(connectionString, domainUser);
    private readonly ServiceManager _serviceManager = new(connectionString, domainUser);
    private readonly TransportContractManager _transportContractManager = new(connectionString, domainUser);

    /// <summary>
    /// The AllowRepositoryAutomapping System Parameter ("true" or "false").
    /// </summary>
    public bool AllowRepositoryBinding =>
        bool.TryParse(_systemParameterManager.GetByKey(SystemParameterKeys.AllowRepositoryAutomapping)?.Value, out var allow) && allow;

    /// <summary>
    /// Completes (or creates) the named transport contract of the named service with the event's
    /// Message Type and End Point. Events without a binding, an End Point or a known service are left alone.
    /// </summary>
    public void RepositoryBinding(LogAuditHelper logAuditHelper, IDictionary<string, string> contextProperties, ref EventToProcess eventToProcess, int messageTypeId)
    {
        if (!contextProperties.TryGetValue(DefaultContextProperties.RepositoryBinding, out var json) || string.IsNullOrWhiteSpace(json) || eventToProcess.EndPointId == null)
        {
            return;
        }

        var binding = JsonConvert.DeserializeObject<Libraries.Contracts.LogRestApi.Context.RepositoryBinding.RepositoryBinding>(json);

        if (string.IsNullOrWhiteSpace(binding?.Name) || string.IsNullOrWhiteSpace(binding.Service?.Name))
        {
            return;
        }

        var service = _serviceManager.GetByName(binding.Service.Name);

        if (service?.ServiceId == null)
        {
            return;
        }

        _transportContractManager.CompleteInService(service.ServiceId.Value, binding.Name, null, messageTypeId, eventToProcess.EndPointId.Value, logAuditHelper.CorrelationId);
    }
}
