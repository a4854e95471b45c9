namespace Gallerel.Agent.RabbitMQ.Settings;

/// <summary>
/// Enumerates evaluation types used when derived values are compared.
/// </summary>
public enum EvaluationType
{
    /// <summary>
    /// No evaluation rule is configured.
    /// </summary>
    None = 0,

    /// <summary>
    /// Uses a fixed threshold value.
    /// </summary>
    Fixed = 1,

    /// <summary>
    /// Uses a percentage threshold value.
    /// </summary>
    Percent = 2,

    /// <summary>
    /// Marks which threshold comes first.
    /// </summary>
    ComesFirst = 3,

    /// <summary>
    /// The processors' names for None.
    /// </summary>
    Off = None,
    NotDefined = None
}
