/*
 * Basic options that also implement ITime, carrying error and warning TimeSpan thresholds that
 * default to zero.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces;
using Newtonsoft.Json;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class TimedOptions : BasicOptions, ITime
{
    #region Time Members

    public TimeSpan ErrorTimeSpan { get; set; }
    public TimeSpan WarningTimeSpan { get; set; }

    #endregion
}
