namespace Gallerel.Agent.MessageQueue.Settings;

/// <summary>
/// Percent and ComesFirst need a known capacity to compare against. MsmqEvaluationType repeats this
/// list as a separate type.
/// </summary>
public enum EvaluationType
{
    None,
    Fixed,
    Percent,
    ComesFirst,
    // The settings form's name for ComesFirst (count and quota fields both shown).
    AgentDowntime = ComesFirst
}
