/*
 * Holds a TimeInterval per monitor status, a switch to pause recurrence, and the time and status
 * of the last send; LastSent here cannot be null.
 */
using System;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class AlarmRecurrence
{
    public bool TemporarilyDisableRecurrence { get; set; }
    public TimeInterval OkTimeInterval { get; set; }
    public TimeInterval WarningTimeInterval { get; set; }
    public TimeInterval ErrorTimeInterval { get; set; }
    public TimeInterval UnavailableTimeInterval { get; set; }
    public TimeInterval ConnectionErrorTimeInterval { get; set; }
    public DateTime LastSent { get; set; }
    public MonitorStatusCode LastSentStatusCode { get; set; }
}
