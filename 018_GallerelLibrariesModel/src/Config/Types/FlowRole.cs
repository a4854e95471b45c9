namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Describes the operational role of an artifact in a configured data flow.
/// </summary>
public enum FlowRole
{
    /// <summary>Unspecified flow role.</summary>
    Unknown = 0,

    /// <summary>Inbound artifact, such as a receive location.</summary>
    Ingress = 1,

    /// <summary>Processing artifact, such as a pipeline or orchestration.</summary>
    Processing = 2,

    /// <summary>Transformation artifact, such as a map.</summary>
    Transformation = 3,

    /// <summary>Outbound artifact, such as a send port.</summary>
    Egress = 4,
    Validation = 5
}
