/*
 * Accepts LogEvents posted one at a time or in batches, checks each against its own validation,
 * and answers with one receipt per event in posted order. The Validate routes run the same checks
 * without storing. Every posting route goes through Receive, which reports an unreadable body as a
 * 400 with a single Error receipt. Storage failures instead turn the affected receipts to Error
 * inside a normal answer. Three GET routes list the names and numbers of the LogEvent end-point
 * and direction enums.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.LogApiCore.v1.Exceptions;
using Gallerel.LogApiCore.v1.Filters;
using Gallerel.LogApiCore.v1.ResponseTypes;

namespace Gallerel.LogApiCore.v1.Controllers;

/// <summary>
/// Receives LogEvents from the agents: each event is checked against the LogEvent contract and the
/// valid ones are stored through the ExternalLogManager. Every event gets a receipt, in posted order.
/// </summary>
[Route("api/[controller]")]
[Authorize(Policy = "Authenticated")]
[SuppressDefaultModelStateValidation]
public class LogEventController(ExternalLogManager externalLogManager, ILogger<LogEventController> logger) : ControllerBase
{
    /// <summary>
    /// A single event is wrapped in a one-item list so it shares the batch path; r =&gt; r[0]
    /// returns its only receipt, and also the single error receipt of a bad body.
    /// </summary>
    [HttpPost]
    public ActionResult<LogReceipt> Post([FromBody] LogEvent logEvent) => Receive(logEvent is null ? null : [logEvent], true, r => r[0]);

    [HttpPost("Validate")]
    public ActionResult<LogReceipt> Validate([FromBody] LogEvent logEvent) => Receive(logEvent is null ? null : [logEvent], false, r => r[0]);

    [HttpPost("Batch")]
    public ActionResult<List<LogReceipt>> PostBatch([FromBody] List<LogEvent> logEvents) => Receive(logEvents, true, r => r);

    [HttpPost("Batch/Validate")]
    public ActionResult<List<LogReceipt>> ValidateBatch([FromBody] List<LogEvent> logEvents) => Receive(logEvents, false, r => r);

    [HttpGet("EndPointTypes")]
    public List<LogEventEndPointTypeEnumName> GetEndPointTypes() =>
        Names<LogEventEndPointType, LogEventEndPointTypeEnumName>((id, name) => new() { EndPointTypeId = id, EnumName = name });

    [HttpGet("EndPointDirections")]
    public List<LogEventEndPointDirectionEnumName> GetEndPointDirections() =>
        Names<LogEventEndPointDirection, LogEventEndPointDirectionEnumName>((id, name) => new() { EndPointDirection = id, EnumName = name });

    [HttpGet("EventDirections")]
    public List<LogEventEventDirectionEnumName> GetEventDirections() =>
        Names<LogEventEventDirection, LogEventEventDirectionEnumName>((id, name) => new() { EventDirection = id, EnumName = name });

    private ActionResult<T> Receive<T>(List<LogEvent>? logEvents, bool store, Func<List<LogReceipt>, T> answer)
    {
        try
        {
            // A body that could not be read arrives as null; its binding errors were kept by the filter.
            var events = logEvents ?? throw new LogEventJsonException(BindingErrors());

            // One receipt per event, in the same order, which Store relies on to pair them by
            // index.
            var receipts = events.Select(Check).ToList();

            if (store)
            {
                Store(events, receipts);
            }

            return answer(receipts);
        }
        catch (LogEventJsonException ex)
        {
            // Only LogEventJsonException is caught here; any other exception leaves the method.
            return BadRequest(answer([new LogReceipt { Status = LogReceiptStatus.Error, ErrorMessage = ex.Message }]));
        }
    }

    private static LogReceipt Check(LogEvent logEvent) => new()
    {
        EventNumber = logEvent.EventNumber,
        Status = logEvent.IsValid(out var errors) ? LogReceiptStatus.Ok : LogReceiptStatus.Error,
        ErrorMessage = errors.Count > 0 ? string.Join("; ", errors.Select(e => $"{e.Title}: {e.Message}")) : null,
    };

    /// <summary>
    /// Stores the events whose receipt is still Ok in one call; a failure turns all their receipts to Error.
    /// </summary>
    private void Store(List<LogEvent> logEvents, List<LogReceipt> receipts)
    {
        var accepted = receipts.Select((receipt, i) => (Receipt: receipt, LogEvent: logEvents[i])).Where(a => a.Receipt.Status == LogReceiptStatus.Ok).ToList();

        if (accepted.Count == 0)
        {
            return;
        }

        try
        {
            // All accepted events go to storage in one call under one new correlation Guid.
            var stored = externalLogManager.Log(accepted.Select(a => a.LogEvent).ToList(), Guid.NewGuid());

            // Ids are matched by position; if fewer results come back, the later receipts keep no
            // EventId.
            for (var i = 0; i < stored.Count && i < accepted.Count; i++)
            {
                accepted[i].Receipt.EventId = stored[i].MessageId;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unable to store {Count} log events", accepted.Count);

            // Invalid events keep their own messages; only the accepted ones take the storage
            // error, and the response is still a normal answer.
            foreach (var (receipt, _) in accepted)
            {
                receipt.Status = LogReceiptStatus.Error;
                receipt.ErrorMessage = ex.Message;
            }
        }
    }

    /// <summary>
    /// The filter stores the binding errors in HttpContext.Items; when there are none, a fixed
    /// message is used.
    /// </summary>
    private string BindingErrors() =>
        HttpContext.Items[SuppressDefaultModelStateValidation.BindingErrorsKey] is List<Error> { Count: > 0 } errors
            ? string.Join("; ", errors.Select(e => $"{e.Title}: {e.Message}"))
            : "body: The posted LogEvent is missing or badly formatted.";

    /// <summary>
    /// An enum member declared as X = 3 gives the item (3, "X"); the items follow Enum.GetNames
    /// order.
    /// </summary>
    private static List<T> Names<TEnum, T>(Func<int, string, T> item) where TEnum : struct, Enum =>
        Enum.GetNames<TEnum>().Select(name => item(Convert.ToInt32(Enum.Parse<TEnum>(name)), name)).ToList();
}
