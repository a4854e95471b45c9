/*
 * Carries one logged event through message processing: the ids that tie it to a message, an
 * interchange and a log agent, its status, the log database it belongs to, format hints, size,
 * endpoint and direction, a processing context and the bodies whose content will be parsed. The
 * constructor sets only EventId, so BodiesToProcess and every other reference stays null until a
 * caller fills it.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Model.Log.MessageProcessing;

/// <summary>
/// Messages to process.
/// </summary>
public class EventToProcess
{
    public EventToProcess()
    {
        // Guid.Empty is also what a Guid property holds by default, so the caller must assign a
        // real identifier.
        EventId = Guid.Empty;
    }

    /// <summary>
    /// Gets or sets the event identifier.
    /// </summary>
    /// <value>
    /// The event identifier.
    /// </value>
    public Guid EventId { get; set; }
    public DateTimeOffset LogDateTime { get; set; }
    public Guid? MessageGUID { get; set; }
    public Guid? LocalInterchangeId { get; set; }
    public string ApplicationInterchangeId { get; set; }

    /// <summary>
    /// Gets or sets the log agent value identifier.
    /// </summary>
    /// <value>
    /// The log agent value identifier.
    /// </value>
    public long LogAgentValueId { get; set; }

    public long LogStatusId { get; set; }
    public string OriginalMessageTypeName { get; set; }
    public ProcessingState ProcessingState { get; set; }
    public LogDatabase LogDatabase { get; set; }

    public bool IsProbablyXML { get; set; }

    public bool IsProbablyJSON { get; set; }
    public long? TotalSize { get; set; }
    public int? EndPointId { get; set; }

    public int? MessageTypeId { get; set; }

    public Direction EndPointDirection { get; set; }

    public EventDirection? EventDirection { get; set; }
    public ContextToProcess ContextToProcess { get; set; }

    /// <summary>
    /// Gets or sets the bodies to process.
    /// All bodies that have content to parse.
    /// </summary>
    /// <value>
    /// The bodies to process.
    /// </value>
    public List<BodyToProcess> BodiesToProcess { get; set; }
}
