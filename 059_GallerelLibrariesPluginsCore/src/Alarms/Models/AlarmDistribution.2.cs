using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.Alarms.Models;

/// <summary>
/// Contains the base alarm distribution history
/// </summary>
public class AlarmDistribution
{
    /// <summary>
    /// A list of distribution history
    /// </summary>
    public List<AlarmHistory> History { get; set; }

    /// <summary>
    /// Exception from executed alarm
    /// </summary>
    public Exception Exception { get; set; }
}
