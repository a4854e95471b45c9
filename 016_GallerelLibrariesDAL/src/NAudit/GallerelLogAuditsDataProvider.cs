/*
 * Adapts the Audit.NET pipeline to the log-audit table: each event given to InsertEvent becomes
 * one LogAudit row, written through LogAudits. CorrelatedAuditEvent lets callers attach a
 * correlation id and a payload item; plain AuditEvents get an empty correlation id. The level
 * starts at Debug and becomes Error when the event carries an exception. A LogAuditLevel custom
 * field overrides both. The event's comments and the JSON form of the item are joined into the
 * Operation text.
 */
using System.Diagnostics;
using System.Text;
using Audit.Core;
using Newtonsoft.Json;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Log;
using Gallerel.Libraries.Model.Transfigures;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.DAL.Log;

namespace Gallerel.Libraries.DAL.NAudit;

public class CorrelatedAuditEvent : AuditEvent
{
    /// <summary>
    /// Use CorrelationId to correlate log entries in Monitor.
    /// </summary>
    public Guid CorrelationId { get; set; } = SequentialGuid.NewSequentialGuid();

    public CorrelatedAuditEvent()
    {
    }

    /// <summary>
    /// Chaining to this() lets the initializer create a new id first; the caller's id then replaces
    /// it.
    /// </summary>
    public CorrelatedAuditEvent(Guid correlationId) : this()
    {
        this.CorrelationId = correlationId;
    }

    public CorrelatedAuditEvent(Guid correlationId, AuditingItem item) : this(correlationId)
    {
        this.Item = item;
    }

    public AuditingItem Item { get; set; }
}

public class GallerelLogAuditsDataProvider : AuditDataProvider
{
    private Gallerel.Libraries.DAL.Log.LogAudits _logAudits;
    private string _currentUser;

    public GallerelLogAuditsDataProvider(string connectionString, string currentUser)
    {
        _currentUser = currentUser;
        _logAudits = new Gallerel.Libraries.DAL.Log.LogAudits(connectionString, currentUser);
    }

    /// <summary>
    /// Nulls are left out of the JSON. Reference loops are skipped instead of throwing, so a cyclic
    /// item graph still serializes.
    /// </summary>
    static JsonSerializerSettings JsonSettings = new JsonSerializerSettings()
    {
        NullValueHandling = NullValueHandling.Ignore,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };

    public override object InsertEvent(AuditEvent auditEvent)
    {
        // Events that are not CorrelatedAuditEvent are stored with Guid.Empty and no item.
        var correlationId = Guid.Empty;
        AuditingItem item = null;

        if (auditEvent is CorrelatedAuditEvent auditEventCorrelationId)
        {
            correlationId = auditEventCorrelationId.CorrelationId;
            item = auditEventCorrelationId.Item;
        }

        string source = null;
        LogAuditLevel loglevel = LogAuditLevel.Debug;

        if (auditEvent.Environment.Exception != null)
        {
            loglevel = LogAuditLevel.Error;
        }

        if (auditEvent.CustomFields != null)
        {
            if (auditEvent.CustomFields.TryGetValue("Source", out var sourceValue))
            {
                // This is a hard cast: a non-string Source throws, while a null one leaves source
                // null.
                source = (string)sourceValue;
            }

            // Only a real LogAuditLevel value counts; an int or string under that key is ignored.
            // A match wins even over the exception rule, so an event with an exception and
            // LogAuditLevel.Debug is stored as Debug.
            if (auditEvent.CustomFields.TryGetValue("LogAuditLevel", out var logAuditLevelValue) &&
                (logAuditLevelValue is LogAuditLevel))
            {
                var requestedValue = (LogAuditLevel)logAuditLevelValue;

                loglevel = requestedValue;
            }
        }

        var operation = new StringBuilder();

        // Loop through all Comments
        if (auditEvent.Comments != null)
        {
            foreach (var comment in auditEvent.Comments)
            {
                operation.AppendLine(comment);
            }
        }

        // Add all items.
        if (item != null)
        {
            // The item goes on its own line after all comments.
            operation.AppendLine(JsonConvert.SerializeObject(item, JsonSettings));
        }

        // Insert audit Log Item record
        _logAudits.Insert(new Libraries.Model.Log.LogAudit()
        {
            CorrelationId = correlationId,
            CreatedBy = _currentUser,
            Created = auditEvent.StartDate,
            Duration = (double)auditEvent.Duration,
            Function = auditEvent.EventType,
            LogAuditLevel = loglevel,
            Source = source,
            Operation = operation.ToString().TrimEnd(),
        });

        // The event object itself is returned as the id that Audit.NET keeps for this insert.
        return auditEvent;
    }
}
