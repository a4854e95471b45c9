/*
 * Pairs the error and warning threshold time spans.
 */
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces
{
    public interface ITime
    {
        TimeSpan ErrorTimeSpan { get; set; }
        TimeSpan WarningTimeSpan { get; set; }
    }
}
