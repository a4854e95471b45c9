/*
 * Tracks one alarm against one message view: when it last went out and with which status code.
 */
using System;

namespace Gallerel.Libraries.Model.Config;

/// <summary>
/// State tracker for alarms following the monitor views.
/// </summary>
[Serializable]
public class AlarmInMessageView
{
    public int MessageViewId { get; set; }
    public int AlarmId { get; set; }
    public DateTime? LastSent { get; set; }
    public MonitorStatusCode LastSentStatusCode { get; set; }
}
