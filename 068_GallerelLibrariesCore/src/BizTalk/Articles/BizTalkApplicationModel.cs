/*
 * Plain data classes that hold a resolved, flat description of a message-integration server's
 * artifacts for the article generators. An orchestration owns lists of its ports, invocations,
 * activating and correlated receives, and publishes; a receive port owns its locations and its
 * inbound and outbound map references; a send port owns a primary and a backup transport leg plus
 * its pipeline configurations. Every collection is a get-only property set up at construction, so
 * it is never null and is filled in place rather than replaced. The only computed members are
 * IsActivating, InvokeKind and OtherInitializers, and no state is shared between instances.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Core.BizTalk.Articles;

/// <summary>
/// A BizTalk Orchestration (BPEL). Resolved, flat: maps are full names, ports are bindings, artifacts are full names.
/// </summary>
public sealed class BizTalkOrchestrationModel
{
    public string Name { get; set; }
    public string FullName { get; set; }
    public string ApplicationName { get; set; }
    public string AssemblyName { get; set; }
    public string Description { get; set; }
    public BizTalkOrchestrationStatus Status { get; set; }
    /// <summary>The Host running the orchestration (from the host instances, by assembly).</summary>
    public string HostName { get; set; }
    /// <summary>Whether the subscription rules of this orchestration could be read.</summary>
    public BizTalkSubscriptionsState SubscriptionsState { get; set; }
    /// <summary>Why the subscription rules could not be read, when they could not be.</summary>
    public string SubscriptionsNotReadReason { get; set; }
    /// <summary>The orchestration, described by the designer: its message flow and the nested shapes of its service links. Null when the orchestration has not been modelled.</summary>
    public string DesignerModel { get; set; }
    /// <summary>
    /// There is no setter, so a builder adds ports to this instance, and every reader can enumerate
    /// the list without a null check.
    /// </summary>
    public List<BizTalkOrchestrationPortModel> Ports { get; } = new();
    /// <summary>
    /// A List does not reject repeats, so each invocation appears only once only if whoever fills
    /// the list adds it once.
    /// </summary>
    public List<BizTalkOrchestrationInvocationModel> Invocations { get; } = new();
    /// <summary>
    /// This list is independent of BizTalkOrchestrationPortModel.Activations, and nothing in this
    /// file keeps the two in step.
    /// </summary>
    public List<BizTalkOrchestrationActivatingReceiveModel> ActivatingReceives { get; } = new();
    public List<BizTalkOrchestrationCorrelatedReceiveModel> CorrelatedReceives { get; } = new();
    public List<BizTalkOrchestrationPublishModel> Publishes { get; } = new();
}

/// <summary>
/// A receive shape that activates an orchestration instance — opens one when a message arrives.
/// </summary>
public sealed class BizTalkOrchestrationActivatingReceiveModel
{
    /// <summary>
    /// PortName is a plain string, and nothing in this class checks that it names an entry of the
    /// orchestration's Ports list.
    /// </summary>
    public string ShapeName { get; set; }
    public string PortName { get; set; }
    public string OperationName { get; set; }
    public string MessageTypeFullName { get; set; }
    /// <summary>The subscription filter of the activating receive.</summary>
    public BizTalkFilterModel Filter { get; set; } = new BizTalkFilterModel();
}

/// <summary>
/// A receive shape that waits for a message on an instance already open — the second and onwards exchange of a
/// conversation. Which instance it waits for is decided by a correlation set: a set of message properties that
/// have to carry the same values in the arriving message as in the ones sent out or earlier received.
/// </summary>
public sealed class BizTalkOrchestrationCorrelatedReceiveModel
{
    /// <summary>
    /// ShapeName also drives OtherInitializers, which compares it ordinally, so case-sensitively,
    /// against InitializedBy. Example: with ShapeName "Rcv2" and InitializedBy ["Snd1", "Rcv2",
    /// "rcv2"], OtherInitializers yields "Snd1" and "rcv2".
    /// </summary>
    public string ShapeName { get; set; }
    public string PortName { get; set; }
    public string OperationName { get; set; }
    public string MessageTypeFullName { get; set; }
    /// <summary>The correlation set that picks out the instance.</summary>
    public string CorrelationSetName { get; set; }
    /// <summary>The correlation type the set is built on — the message properties it has to match.</summary>
    public string CorrelationTypeName { get; set; }
    /// <summary>What the set was requested from: a port operation, or the receive shape itself.</summary>
    public BizTalkCorrelationKind Kind { get; set; }
    /// <summary>The properties the set is built on — the values that have to agree between the messages.</summary>
    public List<string> Properties { get; } = new();
    /// <summary>The shapes that initialize the correlation set.</summary>
    public List<string> InitializedBy { get; } = new();
    /// <summary>The initializers of the correlation set, other than this shape itself.</summary>
    public IEnumerable<string> OtherInitializers() => InitializedBy.Where(name => !string.Equals(name, ShapeName, System.StringComparison.Ordinal));
}

/// <summary>
/// A Send/Construct Message/Transform shape that publishes a message.
/// </summary>
public sealed class BizTalkOrchestrationPublishModel
{
    /// <summary>
    /// Unlike the receive models, a publish keeps no operation name; only the shape, the port and
    /// the message types identify it.
    /// </summary>
    public string ShapeName { get; set; }
    public string PortName { get; set; }
    /// <summary>
    /// MessageTypeFullName and BizTalkMessageType are kept apart, and the latter can be empty, so
    /// readers test it before use.
    /// </summary>
    public string MessageTypeFullName { get; set; }
    /// <summary>The System.Xml.XmlDocument/XLANGMessage message-type surrogate (matches the port binding), empty when not applicable.</summary>
    public string BizTalkMessageType { get; set; }
    /// <summary>Message properties set on the message right before it is sent.</summary>
    public List<string> Properties { get; } = new();
}

/// <summary>
/// A port (service link) the orchestration uses.
/// </summary>
public sealed class BizTalkOrchestrationPortModel
{
    public string Name { get; set; }
    public BizTalkPortPolarity Polarity { get; set; }
    public BizTalkPortBindingKind BindingKind { get; set; }
    /// <summary>When bound directly: the actual Receive/Send Port name; null/empty otherwise.</summary>
    public string BoundReceivePortName { get; set; }
    /// <summary>Receive-direct ports only (BindingKind=Direct, Receive): the send port that actually sends this response, null when not wired.</summary>
    public string BoundSendPortName { get; set; }
    /// <summary>When bound to an explicit Send Port Group (Constant Send / xs:string "//name"): the group name; null otherwise.</summary>
    public string BoundSendPortGroupName { get; set; }
    /// <summary>
    /// Holds one entry per activating operation on this port, and its count alone decides
    /// IsActivating below.
    /// </summary>
    public List<BizTalkOrchestrationActivationModel> Activations { get; } = new();
    /// <summary>
    /// This value is computed, not stored. Two activations give true and an empty list gives false,
    /// and adding to Activations changes the result at once.
    /// </summary>
    public bool IsActivating => Activations.Count > 0;
}

/// <summary>
/// Pairs one operation of a port with the message type that activates the orchestration through it;
/// BizTalkOrchestrationPortModel.Activations owns these.
/// </summary>
public sealed class BizTalkOrchestrationActivationModel
{
    public string OperationName { get; set; }
    public string MessageTypeFullName { get; set; }
}

/// <summary>
/// A distinct static orchestration invocation — call, or start — of another orchestration.
/// </summary>
public sealed class BizTalkOrchestrationInvocationModel
{
    /// <summary>
    /// Holds the full name of the called or started orchestration as text, not a reference to its
    /// BizTalkOrchestrationModel.
    /// </summary>
    public string InvokedOrchestrationFullName { get; set; }
    /// <summary>Invoke type: 1 = call, 2 = start, anything else = unknown.</summary>
    public int InvokeType { get; set; }
    /// <summary>
    /// Maps the stored number to a display word: 1 gives "Call" and 2 gives "Start". Any other
    /// value, such as 0 on a fresh instance or 3, falls back to "Invoke".
    /// </summary>
    public string InvokeKind =>
        InvokeType == 1 ? "Call" : InvokeType == 2 ? "Start" : "Invoke";
}

/// <summary>
/// A BizTalk Pipeline (design-time artifact).
/// </summary>
public sealed class BizTalkPipelineModel
{
    public string Name { get; set; }
    public string FullName { get; set; }
    public string ApplicationName { get; set; }
    public BizTalkPipelineKind Kind { get; set; }
    public string Description { get; set; }
    public bool IsSystem { get; set; }
    /// <summary>
    /// Stages are kept in insertion order. Nothing here sorts them by
    /// BizTalkPipelineStageModel.Sequence, so a reader that needs stage order sorts on it.
    /// </summary>
    public List<BizTalkPipelineStageModel> Stages { get; } = new();
}

public sealed class BizTalkPipelineStageModel
{
    public string Name { get; set; }
    /// <summary>
    /// This position number is independent of the stage's index in Stages, so the two can differ.
    /// </summary>
    public int Sequence { get; set; }
    public List<BizTalkPipelineComponentModel> Components { get; } = new();
}

public sealed class BizTalkPipelineComponentModel
{
    public string Name { get; set; }
    public string TypeName { get; set; }
    /// <summary>
    /// The component's order inside its stage is kept apart from its index in Components, so the
    /// two can differ if the list is filled out of order.
    /// </summary>
    public int Sequence { get; set; }
}

/// <summary>
/// One pipeline component instance as configured on a Receive Location or Send Port — the design-time
/// configuration that travels with message processing (which pipeline stage it runs in,
/// plus the component's configured property overrides).
/// </summary>
public sealed class BizTalkPipelineInstanceComponentModel
{
    /// <summary>
    /// The stage is identified by name only, not by a BizTalkPipelineStageModel, so matching it to
    /// a pipeline's stages is a string comparison.
    /// </summary>
    public string StageName { get; set; }
    public string ComponentTypeName { get; set; }
    /// <summary>
    /// These are the property overrides of this component instance, and their values can be
    /// credentials, as the owning location and send port note.
    /// </summary>
    public List<BizTalkConfigurationPropertyModel> Properties { get; } = new();
}

/// <summary>
/// A transform map.
/// </summary>
public sealed class BizTalkMapModel
{
    /// <summary>
    /// BizTalkMapReferenceModel.MapFullName points at a map by this string.
    /// </summary>
    public string FullName { get; set; }
    public string ApplicationName { get; set; }
    public string SourceSchema { get; set; }
    public string TargetSchema { get; set; }
    public string Description { get; set; }
}

/// <summary>
/// A BizTalk Receive Port (design-time artifact).
/// </summary>
public sealed class BizTalkReceivePortModel
{
    public string Name { get; set; }
    public string ApplicationName { get; set; }
    public string Description { get; set; }
    public bool IsTwoWay { get; set; }
    public bool IsTrackingEnabled { get; set; }
    /// <summary>Whether failed messages are routed out.</summary>
    public bool RoutesFailedMessages { get; set; }
    /// <summary>
    /// BizTalkSensitiveScope.AddFacts walks this list to mark every location of a printed receive
    /// port as not shown.
    /// </summary>
    public List<BizTalkReceiveLocationModel> Locations { get; } = new();
    /// <summary>
    /// The inbound and outbound references are separate lists in the order they were added; nothing
    /// here sorts them by Sequence.
    /// </summary>
    public List<BizTalkMapReferenceModel> InboundMaps { get; } = new();
    public List<BizTalkMapReferenceModel> OutboundMaps { get; } = new();
}

public sealed class BizTalkReceiveLocationModel
{
    public string Name { get; set; }
    public string Address { get; set; }
    /// <summary>Adapter name (e.g. "FILE", "FTP", "WCF-NetNamedPipe").</summary>
    public string AdapterName { get; set; }
    public bool IsEnabled { get; set; }
    /// <summary>
    /// IsPrimary is a per-location flag, and nothing here keeps exactly one primary location per
    /// port.
    /// </summary>
    public bool IsPrimary { get; set; }
    /// <summary>The receive host (the host instance polling the location). Null when not determinable.</summary>
    public string HostName { get; set; }
    public string Description { get; set; }
    /// <summary>Receive pipeline name (e.g. "PassThruReceive").</summary>
    public string ReceivePipelineName { get; set; }
    /// <summary>Send pipeline name (e.g. "PassThruTransmit").</summary>
    public string SendPipelineName { get; set; }
    /// <summary>Adapter transport properties, values as configured (SENSITIVE: may hold host/user/password). Empty when none are configured.</summary>
    public List<BizTalkConfigurationPropertyModel> AdapterConfiguration { get; } = new();
    /// <summary>Receive-pipeline component instances configured on this location, per pipeline stage (SENSITIVE: component property overrides may hold credentials). Empty when none are configured.</summary>
    public List<BizTalkPipelineInstanceComponentModel> ReceivePipelineConfiguration { get; } = new();
    /// <summary>Send-pipeline component instances configured on this location, per pipeline stage. Empty when none are configured.</summary>
    public List<BizTalkPipelineInstanceComponentModel> SendPipelineConfiguration { get; } = new();
}

/// <summary>
/// A BizTalk Send Port (design-time artifact) — outbound application boundary.
/// </summary>
public sealed class BizTalkSendPortModel
{
    public string Name { get; set; }
    public string ApplicationName { get; set; }
    public string Description { get; set; }
    public bool IsDynamic { get; set; }
    public bool IsTwoWay { get; set; }
    public BizTalkPortStatus Status { get; set; }
    /// <summary>
    /// The filter starts as a new BizTalkFilterModel, so it stays non-null until a caller assigns
    /// null through the public setter.
    /// </summary>
    public BizTalkFilterModel Filter { get; set; } = new BizTalkFilterModel();
    public bool IsTrackingEnabled { get; set; }
    public bool RoutesFailedMessages { get; set; }
    public bool StopsSendingOnFailure { get; set; }
    /// <summary>Numeric scheduling priority (1=highest .. 10=lowest).</summary>
    public int Priority { get; set; }
    /// <summary>Send pipeline name (e.g. XmlTransmit); null when unset.</summary>
    public string SendPipelineName { get; set; }
    /// <summary>Receive pipeline name when the send port has a receive leg (e.g. solicit-response ports); null on pure one-way send ports.</summary>
    public string ReceivePipelineName { get; set; }
    /// <summary>
    /// Both transports are references with no initialiser, so readers check each one for null.
    /// </summary>
    public BizTalkSendTransportModel PrimaryTransport { get; set; }
    public BizTalkSendTransportModel BackupTransport { get; set; }
    /// <summary>
    /// Outbound maps come first here, the reverse of BizTalkReceivePortModel's order, and both
    /// lists keep the order they were filled in.
    /// </summary>
    public List<BizTalkMapReferenceModel> OutboundMaps { get; } = new();
    public List<BizTalkMapReferenceModel> InboundMaps { get; } = new();
    /// <summary>Send pipeline component instances configured on this send port, per pipeline stage (SENSITIVE as above).</summary>
    public List<BizTalkPipelineInstanceComponentModel> SendPipelineConfiguration { get; } = new();
    /// <summary>Receive pipeline component instances configured on this send port, per pipeline stage — present only for ports with a receive leg (solicit-response); SENSITIVE as above.</summary>
    public List<BizTalkPipelineInstanceComponentModel> ReceivePipelineConfiguration { get; } = new();
    /// <summary>Names of send port groups this port belongs to (only populated when the port is in any group).</summary>
    public List<string> SendPortGroupNames { get; } = new();
}

/// <summary>
/// One transport leg of a send port (primary or fault/backup).
/// </summary>
public sealed class BizTalkSendTransportModel
{
    /// <summary>Destination address.</summary>
    public string Address { get; set; }
    /// <summary>Adapter name (e.g. FILE, FTP, SQL).</summary>
    public string AdapterName { get; set; }
    /// <summary>Host processing this transport; null when not resolvable.</summary>
    public string HostName { get; set; }
    /// <summary>Retry count.</summary>
    public int RetryCount { get; set; }
    /// <summary>Retry interval in minutes.</summary>
    public int RetryIntervalMinutes { get; set; }
    /// <summary>
    /// Ordered delivery is set per transport leg, so the primary and backup legs can differ.
    /// </summary>
    public bool IsOrderedDelivery { get; set; }
    /// <summary>When false the transport is always-on regardless of From/ToTime.</summary>
    public bool HasServiceWindow { get; set; }
    /// <summary>Service-window start. Null/empty when no window is declared.</summary>
    public string ServiceWindowFrom { get; set; }
    /// <summary>Service-window end. Null/empty when no window is declared.</summary>
    public string ServiceWindowTo { get; set; }
    /// <summary>Parsed adapter transport properties — values as configured, never redacted (SENSITIVE: senders embed credentials/keys). Empty when the blob holds no property pairs.</summary>
    public List<BizTalkConfigurationPropertyModel> AdapterConfiguration { get; } = new();
}

/// <summary>
/// A Send Port Group — logical outbound aggregation of multiple Send Ports.
/// </summary>
public sealed class BizTalkSendPortGroupModel
{
    public string Name { get; set; }
    public string ApplicationName { get; set; }
    public string Description { get; set; }
    /// <summary>
    /// The filter starts as a new instance, so it is non-null unless a caller assigns null.
    /// </summary>
    public BizTalkFilterModel Filter { get; set; } = new BizTalkFilterModel();
    public BizTalkPortStatus Status { get; set; }
    /// <summary>
    /// Member ports are held by name only. The reverse link is
    /// BizTalkSendPortModel.SendPortGroupNames, and nothing keeps the two lists consistent.
    /// </summary>
    public List<string> SendPortNames { get; } = new();
}

/// <summary>
/// A reference from a port to a transform map.
/// </summary>
public sealed class BizTalkMapReferenceModel
{
    /// <summary>
    /// Refers to BizTalkMapModel.FullName by string, and the Sequence below gives the map's order
    /// on the port, independent of its list position.
    /// </summary>
    public string MapFullName { get; set; }
    /// <summary>Order of the map on the port.</summary>
    public int Sequence { get; set; }
}
