/*
 * Holds BoomiService instances keyed by string, plus a FirstRun flag that starts true and only
 * this assembly can change.
 */
using Gallerel.MonitoringAgent.DellBoomi.App.Models;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.DellBoomi.App.Services;

public class BoomiStateHolder
{
    public BoomiStateHolder()
    {
        Boomies = [];
        FirstRun = true;
    }

    public Dictionary<string, BoomiService> Boomies { get; set; }

    public bool FirstRun { get; internal set; }
}
