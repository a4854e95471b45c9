using Gallerel.Agent.PickupService.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Logging;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.LogRestApi;

namespace Gallerel.Agent.PickupService;

/// <summary>
/// Writes a batch of log events straight into the log database of the configuration database that a
/// source names (UseConfigurationDatabase), through the ExternalLogManager of that connection.
/// </summary>
public class LogDatabaseService(ILogger<LogDatabaseService> logger, IExternalLogManagerFactory externalLogManagerFactory) : ILogDatabaseService
{
    /// <summary>
    /// One receipt per event: Success with the stored message id, or Error for every event of the
    /// batch when the write fails.
    /// </summary>
    public Task<List<LogReceiptDto>> SendBatchAsync(List<LogEvent> logEvents, string connectionString, CancellationToken token)
    {
        logger.LogDebug("Writing {Count} log events to the log database", logEvents.Count);
        List<LogReceiptDto> receipts = [];
        try
        {
            var manager = externalLogManagerFactory.Get(connectionString, Environment.UserName);
            var stored = manager.Log(logEvents, SequentialGuid.NewSequentialGuid());

            // The manager returns the stored events in the order it was given them.
            for (var i = 0; i < logEvents.Count; i++)
            {
                receipts.Add(new LogReceiptDto
                {
                    EventId = i < stored.Count ? stored[i].MessageId : Guid.Empty,
                    EventNumber = logEvents[i].EventNumber,
                    Status = i < stored.Count ? LogReceiptStatusDto.Ok : LogReceiptStatusDto.Error,
                    ErrorMessage = i < stored.Count ? null : "The log database stored no event for it"
                });
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Writing {Count} log events to the log database failed", logEvents.Count);
            receipts = logEvents.Select(e => new LogReceiptDto { EventNumber = e.EventNumber, Status = LogReceiptStatusDto.Error, ErrorMessage = ex.Message }).ToList();
        }

        return Task.FromResult(receipts);
    }
}
