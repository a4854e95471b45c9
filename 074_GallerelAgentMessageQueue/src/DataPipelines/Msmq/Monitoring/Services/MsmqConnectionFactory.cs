/*
 * Creates connection services that share the data service and logger passed to the constructor;
 * each Create call returns a new MsmqConnectionService.
 */
using Gallerel.Agent.MessageQueue.Abstractions.Msmq;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Services;

/// <summary>
/// Implements IMsmqConnectionFactory for creating IMsmqConnectionService instances.
/// </summary>
public class MsmqConnectionFactory : IMsmqConnectionFactory
{
    private IMsmqDataService _dataService;
    private readonly ILogger<MsmqConnectionService> _logger;

    /// <summary>
    /// The logger is typed for MsmqConnectionService because it is passed straight into each
    /// connection service.
    /// </summary>
    public MsmqConnectionFactory(IMsmqDataService _dataService, ILogger<MsmqConnectionService> logger)
    {
        this._dataService = _dataService;
        _logger = logger;
    }

    public IMsmqConnectionService Create(string hostname)
    {
        return new MsmqConnectionService(this._dataService, _logger);
    }
}
