/*
 * Gathers one logged event for processing: its identifiers, log time, endpoint, message type and
 * direction, content-type hints, and the context and bodies from the sibling processing classes.
 * Only EventId gets a value in the constructor, so the nested context and body list stay null
 * until a caller fills them.
 */
using Gallerel.Libraries.Model.Config;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log.MessageProcessing;

public class EventToProcess
{
	public EventToProcess()
	{
		// Guid.Empty is already the default for a Guid, so this only makes the starting value
		// explicit.
		EventId = Guid.Empty;
	}

	public Guid EventId { get; set; }
	public DateTimeOffset LogDateTime { get; set; }
	public Guid? MessageGUID { get; set; }
	public Guid? LocalInterchangeId { get; set; }
	public string ApplicationInterchangeId { get; set; }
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
	public List<BodyToProcess> BodiesToProcess { get; set; }
}
