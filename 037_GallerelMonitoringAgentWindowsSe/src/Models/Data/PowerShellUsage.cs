using System;
using System.Collections.Generic;

using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WindowsServer.Models.Data;

public class PowerShellUsage : NamedUsage
{
    public PowerShellUsage()
    {
        // LogTexts starts empty, so pairs can be appended without a null check. ExecutionDateTime
        // holds the UTC construction time until it is overwritten.
        LogTexts = new List<(ResourceStatusCode ResourceStatusCode, string LogText)>();
        ExecutionDateTime = System.DateTime.UtcNow;
    }

    public string Description { get; set; }
    public ResourceStatusCode Status { get; set; }
    public string LogText { get; set; }

    /// <summary>
    /// Use this to provide multiple LogTexts and StatusCodes from PowerShell Scripts.
    /// </summary>
    public List<(ResourceStatusCode ResourceStatusCode, string LogText)> LogTexts { get; set; }

    /// <summary>
    /// Current Execution time in seconds.
    /// </summary>
    public long ExecutionTime { get; set; }

    /// <summary>
    /// Time when the PowerShell script was executed.
    /// Set to current DateTime.UtcNow when initializing.
    /// </summary>
    public DateTime ExecutionDateTime { get; set; }
}
