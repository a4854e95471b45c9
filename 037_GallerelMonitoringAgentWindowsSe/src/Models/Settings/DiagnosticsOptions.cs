/*
 * Diagnostics on/off switch, plus an optional clear time that is null when unset.
 */
using System;
using Newtonsoft.Json;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class DiagnosticsOptions
{
    public bool Enabled { get; set; }

    public DateTimeOffset? ClearDateTime { get; set; }
}
