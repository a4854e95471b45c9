namespace Gallerel.Agent.MessageQueue.Settings;

/// <summary>
/// Kept apart from EvaluationType; the members match by name and order, so a cast between them
/// depends on both lists staying in step.
/// </summary>
public enum MsmqEvaluationType
{
    None,
    Fixed,
    Percent,
    ComesFirst,
    // Count and age only, no quota: the metrics of remote private queues are then not read.
    Standard = Fixed
}
