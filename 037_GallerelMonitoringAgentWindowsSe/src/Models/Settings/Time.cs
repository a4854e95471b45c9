/*
 * Implements ITime with plain error and warning TimeSpan properties, which stay TimeSpan.Zero
 * until they are set.
 */
using Gallerel.MonitoringAgent.WindowsServer.Models.Settings.Interfaces;
using Newtonsoft.Json;
using System;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Settings;

public class Time : ITime
{
    #region ITime Members

    public TimeSpan ErrorTimeSpan { get; set; }
    public TimeSpan WarningTimeSpan { get; set; }

    #endregion
}
