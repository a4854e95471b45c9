namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Describes the role an artifact plays within a configured data flow.
/// </summary>
public enum FlowArtifactType
{
    /// <summary>Unspecified artifact type.</summary>
    Unknown = 0,

    /// <summary>External service or transport endpoint outside the local host.</summary>
    ExternalEndpoint = 1,

    /// <summary>Inbound file, FTP, or transport receive location.</summary>
    ReceiveLocation = 2,

    /// <summary>Receive pipeline executed after inbound message arrival.</summary>
    ReceivePipeline = 3,

    /// <summary>Two-way receive port.</summary>
    ReceivePort = 4,

    /// <summary>BizTalk orchestration.</summary>
    Orchestration = 5,

    /// <summary>Transformation map.</summary>
    Map = 6,

    /// <summary>Schema or generated message type.</summary>
    Schema = 7,

    /// <summary>Send pipeline executed before outbound handoff.</summary>
    SendPipeline = 8,

    /// <summary>Two-way send port.</summary>
    SendPort = 9,

    /// <summary>Send port group.</summary>
    SendPortGroup = 10
}
