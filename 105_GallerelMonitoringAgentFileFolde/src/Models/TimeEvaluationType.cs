namespace Gallerel.MonitoringAgent.FileFolder.Models;

/// <remarks />
public enum TimeEvaluationType
{
    /// <remarks />
    Created = 1,

    /// <remarks />
    Modified = 2
}
