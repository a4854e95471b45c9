/*
 * Turns MSMQ computer monitoring messages into one "MSMQ Service" resource per computer, held in
 * Resources. ProcessAsync routes each message in one of three ways. A collection-complete marker
 * only sets InitialProsessingComplete. A Delete message removes the matching resource. Any other
 * message builds a fresh Resource in GetComputerResource and stores it through AddOrUpdate.
 * Deletion and replacement both identify a resource by the same three fields: computer name
 * (Application), resource name and the MSMQ computer category id. No asynchronous work is done, so
 * a completed task is returned.
 */
using System.Threading;
using System.Threading.Tasks;
using Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring.Models;
using Gallerel.Agent.MessageQueue.Services;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.MessageQueue.DataPipelines.Msmq.Monitoring;

/// <summary>
///     Handles processing of received MSMQ server data and synchronizes with monitor state.
/// </summary>
public class MsmqComputerProcessor(
    CategoryTypeService categoryTypes,
    ILogger<MsmqComputerProcessor> logger)
    : IMonitorProcessor<MonitorUnionType, SourceType>
{
    /// <summary>
    /// Used both when building the resource and when matching it for deletion, so entries stored
    /// under a different name would no longer be found by deletes.
    /// </summary>
    private const string MsmqServiceResourceName = "MSMQ Service";
    private readonly CategoryTypeService _categoryTypes = categoryTypes;
    private readonly ILogger<MsmqComputerProcessor> _logger = logger;

    public ResourceCollection Resources { get; } = [];

    /// <inheritdoc />
    public SourceType HandledType => SourceType.MonitoringMsmqComputer;

    /// <inheritdoc />
    public bool InitialProsessingComplete { get; set; }

    /// <inheritdoc />
    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // A message without the computer payload only produces a warning; Resources and the
        // completion flag are left untouched.
        if (message.MonitoringMsmqComputerType is { } data)
        {
            // When the collection-complete marker arrives, the message's Delete flag and computer
            // data are not looked at.
            if (!data.InitialCollectionComplete)
            {
                if (data.Delete)
                {
                    HandleResourceDeletion(message.MonitoringMsmqComputerType);
                }
                else
                {
                    var computerResource = GetComputerResource(message.MonitoringMsmqComputerType);
                    AddOrUpdate(computerResource);
                    _logger.LogDebug("MSMQ Server: Processed '{ComputerName}' with status {StatusCode}: '{LogText}'",
                        message.MonitoringMsmqComputerType.ComputerName,
                        computerResource.StatusCode,
                        computerResource.LogText);
                }
            }
            else
            {
                InitialProsessingComplete = true;
                _logger.LogInformation("Initial collection complete for MSMQ");
            }
        }
        else
        {
            _logger.LogWarning("Received MSMQ server message with null MonitoringMsmqComputerType");
        }

        return Task.CompletedTask;
    }

    private Resource GetComputerResource(MsmqComputerMonitoringUnionType data)
    {
        ResourceStatusCodeDto status;
        string logText;

        // The status is chosen in priority order. A stopped service gives Error with ErrorMessage,
        // even if an enumeration error is also present. Otherwise a non-empty
        // PublicQueueEnumerationError gives an error status carrying that text. Otherwise the
        // status is Ok with empty text. For example, a running service with enumeration error "x"
        // yields an error status and log text "x".
        if (!data.MsmqServiceRunning)
        {
            status = ResourceStatusCodeDto.Error;
            logText = data.ErrorMessage;
        }
        else if (!string.IsNullOrEmpty(data.PublicQueueEnumerationError))
        {
            status = ResourceStatusCodeDto.ERROR;
            logText = data.PublicQueueEnumerationError;
        }
        else
        {
            status = ResourceStatusCodeDto.Ok;
            logText = string.Empty;
        }

        return new Resource
        {
            Name = MsmqServiceResourceName,
            Description = string.Empty,
            CategoryId = _categoryTypes.MsmqComputer.CategoryId,
            Application = data.ComputerName,
            ApplicationDescription = data.ComputerName,
            StatusCode = status,
            LogText = logText,
            ErrorCode = 0
        };
    }

    private void HandleResourceDeletion(MsmqComputerMonitoringUnionType data)
    {
        // Matches on the same three fields that AddOrUpdate uses, so a delete finds exactly the
        // entry that earlier updates created.
        var removed = Resources.RemoveAll(r =>
            r.Application == data.ComputerName &&
            r.Name == MsmqServiceResourceName &&
            r.CategoryId == _categoryTypes.MsmqComputer.CategoryId);

        // A delete for an unknown computer is not treated as a failure; it is only logged.
        if (removed == 0)
        {
            _logger.LogWarning("MSMQ Server: Deletion requested for '{ComputerName}', but resource was not found",
                data.ComputerName);
        }
        else
        {
            _logger.LogDebug("MSMQ Server: Removed '{ComputerName}' (resource no longer exists)",
                data.ComputerName);
        }
    }

    private void AddOrUpdate(Resource resource)
    {
        // Any existing entry with the same computer, name and category is replaced rather than
        // duplicated, so repeated updates keep a single resource per computer.
        Resources.AddOrReplace(resource,
            r => r.Application == resource.Application &&
                 r.Name == resource.Name &&
                 r.CategoryId == resource.CategoryId);
    }
}
