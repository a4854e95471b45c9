/*
 * Represents one queued alarm entry with its retry count, the time and exception text of the last
 * attempt, a string payload, and a denormalized alarm name, deleted flag and monitor-view statuses
 * for display. It plugs into the shared config-item base by reporting the QueuedAlarm item type
 * and using AlarmQueueId as its item id, which is null until one is assigned.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class QueuedAlarm : ConfigCreatedChangedItem
{
    public QueuedAlarm()
    {
    }

    public int? AlarmQueueId
    {
        get;
        set;
    }

    public int AlarmId
    {
        get;
        set;
    }

    public int Retries
    {
        get;
        set;
    }

    public DateTime? LastRetry
    {
        get;
        set;
    }

    public string LastException
    {
        get;
        set;
    }

    public string Data
    {
        get;
        set;
    }

    /// <summary>
    /// Denormalized Name of Alarm
    /// </summary>
    public string AlarmName
    {
        get;
        set;
    }

    /// <summary>
    /// Denormalized Deleted Status of a Alarm
    /// </summary>
    public bool? AlarmIsDeleted
    {
        get;
        set;
    }

    public List<QueuedAlarmMonitorView> MonitorViews
    {
        get;
        set;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.QueuedAlarm;
    }


    public override int? GetItemId()
    {
        return AlarmQueueId;
    }
}
