/*
 * Describes one message for display: its identifiers, type, context properties, first body text,
 * parts and flags. Getter-only properties recompute labels and icon class strings on each read.
 * FirstBodyPartName reads the PartNames context entry through GetPartNames to name the first part,
 * and EnvelopeIcon combines HasBodyPart with IsConsumed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public class Message : PropertyObject
{
    public Message()
    {
        Context = [];
    }

    /// <summary>
    /// Measured against the local clock at every read, so the text changes between reads.
    /// </summary>
    public string Duration => $"{(DateTime.Now - CreationTimeDateTime).Floor(1).ToReadableString(1)}";
    public bool IsBlockingMessage { get; set; }

    public int MessageIndex { get; set; }

    /// <summary>
    /// Only the message with index 1 gets "show"; every other index, including 0, gets an empty
    /// string.
    /// </summary>
    public string Show =>
        MessageIndex == 1
            ? "show"
            : string.Empty;

    public string MessageType { get; set; }
    public Guid MessageId { get; set; }

    public List<ContextProperty> Context { get; set; }
    /// <summary>
    /// Throws if Context has been set to null.
    /// </summary>
    public int ContextCount => Context.Count;

    public string FirstBodyPart { get; set; }

    public string FirstBodyPartName
    {
        get
        {
            // Find first body part if exists.
            var firstBodyPart = Context.FirstOrDefault(c =>
                c.Namespace.Compare("http://schemas.microsoft.com/BizTalk/2003/messageagent-properties") &&
                c.Property.Compare("PartNames"));

            // A PartNames value of ["body","extra"] gives "Part (body)"; a null, blank or "[]"
            // value parses to an empty list and gives "Missing Body parts".
            if (firstBodyPart != null)
            {
                try
                {
                    var partNames = firstBodyPart.Value.GetPartNames();
                    if (partNames is {Count: > 0})
                    {
                        return $"Part ({partNames[0]})";
                    }

                    return "Missing Body parts";
                }
                catch
                {
                    // Ignore
                }
            }

            // Reached when no PartNames entry exists, or when parsing throws, because the catch
            // swallows the error.
            return $"Part (body)";
        }
    }

    public string GetBodyPart => FirstBodyPart is not null ? FirstBodyPart.Trim() : string.Empty;

    public List<Part> Parts { get; set; } = [];

    public bool HasParts => Parts.Any();

    public bool HasBodyPart => !string.IsNullOrEmpty(FirstBodyPart);

    /// <summary>
    /// There are three outcomes, each with its own class string: body present and consumed, body
    /// present only, and no body.
    /// </summary>
    public string EnvelopeIcon
    {
        get
        {
            if (HasBodyPart)
            {
                return IsConsumed ? "fas fa-fw fa-envelope-circle-check text-success" : "fas fa-fw fa-envelope";
            }

            return "fal fa-fw fa-envelope";
        }
    }

    public bool Partial { get; set; }
    public DateTime CreationTimeDateTime { get; set; }

    public bool IsConsumed { get; set; }
}
