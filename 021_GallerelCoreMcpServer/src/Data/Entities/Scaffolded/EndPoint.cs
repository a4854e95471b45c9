/*
 * Describes one endpoint: a required Name and URI, an optional DynamicURI, integer Direction and
 * BizTalkTrackingFlags values, and an optional MessageEncodingType from the shared config model.
 * EndPointTypeId is required and backs a required EndPointType navigation, while LogAgentSourceId
 * and DefaultMessageTypeId are nullable and back optional navigations. Join collections link the
 * endpoint to custom fields, message views and transport contracts, and LogPoints gathers the log
 * points recorded against it.
 */
using System;
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Core.McpServer.Data.Entities.Scaffolded;

public partial class EndPoint
{
    public int EndPointId { get; set; }

    public int EndPointTypeId { get; set; }

    public int? LogAgentSourceId { get; set; }

    public string Name { get; set; } = null!;

    public string? Description { get; set; }

    public string URI { get; set; } = null!;

    public string? DynamicURI { get; set; }

    /// <summary>
    /// Stored as a plain int; no flag values are defined in this class.
    /// </summary>
    public int BizTalkTrackingFlags { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    public string? WebSite { get; set; }

    public string? LogText { get; set; }

    public int Direction { get; set; }

    public int? DefaultMessageTypeId { get; set; }

    public MessageEncodingType? MessageEncodingType { get; set; }

    public string CreatedBy { get; set; } = null!;

    public DateTime Created { get; set; }

    public string ChangedBy { get; set; } = null!;

    public DateTime Changed { get; set; }

    public byte[] Timestamp { get; set; } = null!;

    public virtual MessageType? DefaultMessageType { get; set; }

    public virtual EndPointType EndPointType { get; set; } = null!;

    public virtual ICollection<CustomFieldsInEndPoint> CustomFieldsInEndPoints { get; set; } = new List<CustomFieldsInEndPoint>();

    public virtual ICollection<EndPointsInMessageView> EndPointsInMessageViews { get; set; } = new List<EndPointsInMessageView>();

    public virtual ICollection<EndPointsInTransportContract> EndPointsInTransportContracts { get; set; } = new List<EndPointsInTransportContract>();

    public virtual LogAgentSource? LogAgentSource { get; set; }

    public virtual ICollection<LogPoint> LogPoints { get; set; } = new List<LogPoint>();
}
