/*
 * Describes one message type: its name, active and deleted flags, optional retention periods in
 * days, an encoding setting and audit fields. Its collections link it to end points, log points,
 * message views, search field expressions, transport contracts, style sheets, custom fields and
 * log databases listed for reindexing.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public class MessageType
{
    public int MessageTypeId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string? WebSite { get; set; }

    /// <summary>
    /// The three DaysToKeep values are nullable ints, so a null means no period is stored for this
    /// type; the class applies none of them itself.
    /// </summary>
    public int? DaysToKeepEvents { get; set; }

    public int? DaysToKeepMessages { get; set; }

    public int? DaysToKeepContext { get; set; }

    /// <summary>
    /// The enum comes from the shared Config model library and holds its zero value until set.
    /// </summary>
    public MessageEncodingType MessageEncodingType { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string? ChangedBy { get; set; }

    public DateTime Changed { get; set; }

    public byte[]? Timestamp { get; set; }

    /// <summary>
    /// Each collection starts as an empty List, so code can add to a new instance without a null
    /// check.
    /// </summary>
    public virtual ICollection<CustomFieldsInMessageType> CustomFieldsInMessageTypes { get; set; } = new List<CustomFieldsInMessageType>();

    public virtual ICollection<EndPoint> EndPoints { get; set; } = new List<EndPoint>();

    public virtual ICollection<LogPoint> LogPoints { get; set; } = new List<LogPoint>();

    public virtual ICollection<MessageTypesInLogDatabasesToReindex> MessageTypesInLogDatabasesToReindices { get; set; } = new List<MessageTypesInLogDatabasesToReindex>();

    public virtual ICollection<MessageTypesInMessageView> MessageTypesInMessageViews { get; set; } = new List<MessageTypesInMessageView>();

    public virtual ICollection<MessageTypesInSearchFieldExpression> MessageTypesInSearchFieldExpressions { get; set; } = new List<MessageTypesInSearchFieldExpression>();

    public virtual ICollection<MessageTypesInTransportContract> MessageTypesInTransportContracts { get; set; } = new List<MessageTypesInTransportContract>();

    public virtual ICollection<SearchFieldExpression> SearchFieldExpressions { get; set; } = new List<SearchFieldExpression>();

    public virtual ICollection<StyleSheetsInMessageType> StyleSheetsInMessageTypes { get; set; } = new List<StyleSheetsInMessageType>();
}
