namespace Gallerel.Agent.IBM.Services.LogDatabase;

/// <summary>
/// Implements ILogDatabaseService: uses ExternalLogManager to persist log events into SQL database.
/// </summary>
public class LogDatabaseService : Gallerel.Agent.IBM.Abstractions.ILogDatabaseService
{
    private readonly Microsoft.Extensions.Logging.ILogger<LogDatabaseService> _logger;
    private readonly Gallerel.Agent.IBM.Abstractions.IExternalLogManagerFactory _mgrFactory;

    public LogDatabaseService(
        Microsoft.Extensions.Logging.ILogger<LogDatabaseService> logger,
        Gallerel.Agent.IBM.Abstractions.IExternalLogManagerFactory mgrFactory)
    {
        _logger = logger;
        _mgrFactory = mgrFactory;
    }

    /// <summary>
    /// Persists the provided batch of log events to the configured database and returns
    /// a list of receipts indicating success or failure for each event.
    /// </summary>
    /// <param name="logEvents">Events to persist.</param>
    /// <param name="connectionString">Database connection string (e.g. from IOptionsMonitor).</param>
    /// <param name="token">Cancellation token.</param>
    /// <returns>List of LogReceiptDto in the same order as inserted events.</returns>
    public System.Threading.Tasks.Task<System.Collections.Generic.List<Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptDto>> SendBatchAsync(
        System.Collections.Generic.List<Gallerel.Libraries.Agent.Dtos.Logging.LogEventDto> logEvents,
        string connectionString,
        System.Threading.CancellationToken token)
    {
        // logEvents must not be null; a null list throws here, before any receipt is built.
        _logger.LogDebug("SendBatchAsync called with {EventCount} log events to database", logEvents.Count);

        // Use current domain username for ExternalLogManager
        var domainUser = Environment.UserName;
        _logger.LogDebug("Using domain user: {DomainUser} for database connection", domainUser);

        // Create ExternalLogManager via factory
        Gallerel.Libraries.Core.ExternalLogManager mgr = _mgrFactory.Get(connectionString, domainUser);

        // The factory is expected to return a manager; a null result throws before the try, so the
        // caller gets an exception instead of an error receipt.
        System.ArgumentNullException.ThrowIfNull(mgr, nameof(mgr));

        var receipts = new System.Collections.Generic.List<Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptDto>();

        try
        {
            // Mapping happens inside the try, so a bad DTO produces the single error receipt
            // rather than an exception.
            var toInsert = logEvents.Select(ToLogEvent).ToList();
            _logger.LogDebug("Logging {EventCount} events to database", toInsert.Count);

            // Insert using ExternalLogManager (SQLDatabase mode)
            var results = mgr.Log(toInsert, Gallerel.Libraries.Common.Generic.SequentialGuid.NewSequentialGuid());

            // A null result from Log becomes an ArgumentNullException that the catch turns into an
            // error receipt.
            System.ArgumentNullException.ThrowIfNull(results, "pairs");

            // Map results (EventId + EventNumber) to receipts
            foreach (var (eventId, eventNumber) in results)
            {
                // Receipts follow the order of the pairs returned by Log, not necessarily one per
                // input event.
                receipts.Add(new Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptDto
                {
                    EventId = eventId,
                    EventNumber = eventNumber,
                    Status = Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptStatusDto.Ok
                });
            }

            _logger.LogDebug("Successfully logged {ReceiptCount} events to database", receipts.Count);
        }
        catch (Exception ex)
        {
            // Any failure gives exactly one error receipt with EventNumber -1 and an empty
            // EventId, not one receipt per event; callers must treat the whole batch as failed.
            _logger.LogError(ex, "Database log failure");

            // Add error receipt
            receipts.Add(new Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptDto
            {
                EventId = Guid.Empty,
                EventNumber = -1,
                Status = Gallerel.Libraries.Agent.Dtos.Logging.LogReceiptStatusDto.Error,
                ErrorMessage = ex.ToString()
            });
        }

        // The work runs synchronously; the task is already complete when returned, and the token
        // is never checked.
        return System.Threading.Tasks.Task.FromResult(receipts);
    }

    /// <summary>
    /// Converts LogEventDto to LogEvent (Contracts.LogRestApi format). Minimal mapping for MVP.
    /// </summary>
    private static Gallerel.Libraries.Contracts.LogRestApi.LogEvent ToLogEvent(Gallerel.Libraries.Agent.Dtos.Logging.LogEventDto dto)
    {
        // Null endpoint name and URI become empty strings; other fields, Body included, are copied
        // as they are.
        var evt = new Gallerel.Libraries.Contracts.LogRestApi.LogEvent
        {
            EventNumber = dto.EventNumber,
            LogAgentValueId = dto.LogAgentValueId,
            EndPointName = dto.EndPointName ?? string.Empty,
            EndPointUri = dto.EndPointUri ?? string.Empty,
            EndPointDirection = (Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointDirection)dto.EndPointDirection,
            EndPointTypeId = (Gallerel.Libraries.Contracts.LogRestApi.LogEventEndPointType)dto.EndPointTypeId,
            LogDateTime = (System.DateTimeOffset)dto.LogDateTime,
            LogStatus = dto.LogStatus,
            LogText = dto.LogText,
            SequenceNo = dto.SequenceNo,
            ProcessName = dto.ProcessName,
            ProcessingMachineName = dto.ProcessingMachineName,
            ProcessingModuleName = dto.ProcessingModuleName,
            ProcessingModuleType = dto.ProcessingModuleType,
            ProcessingTime = dto.ProcessingTime,
            ProcessingUser = dto.ProcessingUser,
            OriginalMessageTypeName = dto.OriginalMessageTypeName,
            ApplicationInterchangeId = dto.ApplicationInterchangeId,
            LocalInterchangeId = dto.LocalInterchangeId,
            ServiceInstanceActivityId = dto.ServiceInstanceActivityId,
            Body = dto.Body
        };

        // Map EventDirection if present in DTO
        if (dto.EventDirection.HasValue)
            evt.EventDirection = (Gallerel.Libraries.Contracts.LogRestApi.LogEventEventDirection)dto.EventDirection.Value;

        // Map Context if present
        if (dto.Context != null && dto.Context.Count > 0)
            evt.Context = new System.Collections.Generic.Dictionary<string, string>(dto.Context);

        // Context is copied into a new dictionary only when it has entries, so an empty source
        // leaves the target's default value untouched.
        return evt;
    }
}
