using Gallerel.Agent.NonEvents.Settings;

namespace Gallerel.Agent.NonEvents.DataPipelines.Abstractions;

/// <summary>
/// A setting that bounds how many views of one collector are evaluated at once: its name as shown
/// in the log, and how it is read from the monitoring settings.
/// </summary>
public sealed record ViewParallelismSetting(string Name, Func<Monitoring, int> Reader)
{
    public int Read(Monitoring monitoring) => Reader(monitoring);
}

/// <summary>
/// The parallelism settings of the Non-Event and ACK/NAK collectors.
/// </summary>
public static class ViewParallelism
{
    public static ViewParallelismSetting NonEvent { get; } = new(
        "Settings.Monitoring.MonitorPipelinesConfiguration.NonEventViewsMaxParallelism",
        monitoring => monitoring.MonitorPipelinesConfiguration.NonEventViewsMaxParallelism);

    public static ViewParallelismSetting AckNak { get; } = new(
        "Settings.Monitoring.MonitorPipelinesConfiguration.AckNakViewsMaxParallelism",
        monitoring => monitoring.MonitorPipelinesConfiguration.AckNakViewsMaxParallelism);
}
