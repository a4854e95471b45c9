// Stand-in for the artifact types of Microsoft.BizTalk.ExplorerOM (BizTalk Server, not served): plain holders of the
// members 044 reads and writes; BtsCatalogExplorer fills none of them, as it never reaches a management database here.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.BizTalk.ExplorerOM
{
    public class NamedCollection<T> : List<T> where T : class
    {
        public T this[string name] => this.FirstOrDefault(i => string.Equals(NameOf(i), name, System.StringComparison.OrdinalIgnoreCase));

        private static string NameOf(T item) => (string)item.GetType().GetProperty("Name")?.GetValue(item) ?? (string)item.GetType().GetProperty("FullName")?.GetValue(item);
    }

    public class ApplicationCollection : NamedCollection<Application> { }
    public class SendPortCollection : NamedCollection<SendPort> { }
    public class SendPortGroupCollection : NamedCollection<SendPortGroup> { }
    public class ReceivePortCollection : NamedCollection<ReceivePort> { }
    public class ReceiveLocationCollection : NamedCollection<ReceiveLocation> { }
    public class PipelineCollection : NamedCollection<Pipeline> { }
    public class AssemblyCollection : NamedCollection<BtsAssembly> { }
    public class BtsOrchestrationCollection : NamedCollection<BtsOrchestration> { }
    public class SchemaCollection : NamedCollection<Schema> { }
    public class TransformCollection : NamedCollection<Transform> { }

    /// <summary>
    /// This stub's Application has no AddNew methods such as AddNewSendPort or AddNewReceivePort,
    /// which ExplorerOM's Application has.
    /// </summary>
    public class Application
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public ReceivePortCollection ReceivePorts { get; } = new ReceivePortCollection();
        public SendPortCollection SendPorts { get; } = new SendPortCollection();
        public SendPortGroupCollection SendPortGroups { get; } = new SendPortGroupCollection();
        public BtsOrchestrationCollection Orchestrations { get; } = new BtsOrchestrationCollection();
        public PipelineCollection Pipelines { get; } = new PipelineCollection();
        public SchemaCollection Schemas { get; } = new SchemaCollection();
        public TransformCollection Transforms { get; } = new TransformCollection();
        public AssemblyCollection Assemblies { get; } = new AssemblyCollection();
        public bool IsSystem { get; set; }
        /// <summary>
        /// Start and Stop always throw in this stub, whereas ExplorerOM's Application starts or
        /// stops its artifacts as the option flags say.
        /// </summary>
        public void Start(ApplicationStartOption option) => throw new NotSupportedException("Starting an application needs the BizTalk management database, which this stand-in does not reach.");
        public void Stop(ApplicationStopOption option) => throw new NotSupportedException("Stopping an application needs the BizTalk management database, which this stand-in does not reach.");
    }

    /// <summary>
    /// SendPort here lacks ExplorerOM's IsTwoWay, IsDynamic and IsStatic.
    /// </summary>
    public class SendPort
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public PortStatus Status { get; set; }
        public TrackingTypes Tracking { get; set; }
        public Application Application { get; set; }
        public TransportInfo PrimaryTransport { get; set; }
        public TransportInfo SecondaryTransport { get; set; }
        public string Filter { get; set; }
        public string CustomData { get; set; }
        public CertificateInfo EncryptionCert { get; set; }
        public TransformCollection InboundTransforms { get; } = new TransformCollection();
        public TransformCollection OutboundTransforms { get; } = new TransformCollection();
        public int Priority { get; set; }
        public bool RouteFailedMessage { get; set; }
        public bool StopSendingOnFailure { get; set; }
    }

    public class SendPortGroup
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public PortStatus Status { get; set; }
        public Application Application { get; set; }
        public SendPortCollection SendPorts { get; } = new SendPortCollection();
        public string Filter { get; set; }
    }

    /// <summary>
    /// ReceivePort here has no IsTwoWay or AddNewReceiveLocation, both of which ExplorerOM's
    /// ReceivePort has.
    /// </summary>
    public class ReceivePort
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public TrackingTypes Tracking { get; set; }
        public Application Application { get; set; }
        public ReceiveLocationCollection ReceiveLocations { get; } = new ReceiveLocationCollection();
        public bool RouteFailedMessage { get; set; }
    }

    public class ReceiveLocation
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Enable { get; set; }
        public string Address { get; set; }
        public ReceivePort ReceivePort { get; set; }
        public string CustomData { get; set; }
        public CertificateInfo EncryptionCert { get; set; }
        public Fragmentation FragmentMessages { get; set; }
        public bool IsPrimary { get; set; }
        public string PublicAddress { get; set; }
        public bool StartDateEnabled { get; set; }
        public DateTime StartDate { get; set; }
        public bool EndDateEnabled { get; set; }
        public DateTime EndDate { get; set; }
        public bool ServiceWindowEnabled { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public ReceiveHandler ReceiveHandler { get; set; }
    }

    public class TransportInfo
    {
        public string Address { get; set; }
        public NotificationTypes DeliveryNotification { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
        public bool OrderedDelivery { get; set; }
        public bool Primary { get; set; }
        public int RetryCount { get; set; }
        public int RetryInterval { get; set; }
        public SendHandler SendHandler { get; set; }
        public bool ServiceWindowEnabled { get; set; }
        public ProtocolType TransportType { get; set; }
        public string TransportTypeData { get; set; }
    }

    public class BtsAssembly
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Version { get; set; }
    }

    public class BtsOrchestration
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public string AssemblyQualifiedName { get; set; }
        public OrchestrationStatus Status { get; set; }
        public OrchestrationTrackingTypes Tracking { get; set; }
        public BtsAssembly BtsAssembly { get; set; }
        public Application Application { get; set; }
        public Host Host { get; set; }
    }

    public class Host
    {
        public string Name { get; set; }
    }

    public class Pipeline
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public PipelineTrackingTypes Tracking { get; set; }
        public BtsAssembly BtsAssembly { get; set; }
        public Application Application { get; set; }
        public string AssemblyQualifiedName { get; set; }
        public PipelineType Type { get; set; }
    }

    public class Schema
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public string XmlContent { get; set; }
        public BtsAssembly BtsAssembly { get; set; }
        public string TargetNameSpace { get; set; }
        public string RootName { get; set; }
        public SchemaType Type { get; set; }
    }

    public class Transform
    {
        public string FullName { get; set; }
        public string Description { get; set; }
        public BtsAssembly BtsAssembly { get; set; }
        public Schema SourceSchema { get; set; }
        public Schema TargetSchema { get; set; }
    }

    public class CertificateInfo
    {
        public string ShortName { get; set; }
        public string LongName { get; set; }
        public string ThumbPrint { get; set; }
        public CertUsageType UsageType { get; set; }
    }

    public class SendHandler
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public Host Host { get; set; }
    }

    public class ReceiveHandler
    {
        public string Name { get; set; }
        public Host Host { get; set; }
    }

    public class ProtocolType
    {
        public string Name { get; set; }
    }

    [Flags]
    public enum ApplicationStartOption
    {
        EnableAllReceiveLocations = 1,
        StartAllOrchestrations = 2,
        StartAllSendPorts = 4,
        StartAllSendPortGroups = 8,
        DeployAllPolicies = 16
    }

    /// <summary>
    /// Only StopAll is defined here; ExplorerOM's ApplicationStopOption also has flags such as
    /// DisableAllReceiveLocations and UnenlistAllOrchestrations.
    /// </summary>
    public enum ApplicationStopOption { StopAll }

    public enum Fragmentation { Default }

    public enum PipelineType { Receive, Send }

    public enum CertUsageType { None }

    public enum SchemaType { Document, Property }

    public enum NotificationTypes { None, Transmitted }

    public enum PortStatus { Bound, Stopped, Started }

    public enum OrchestrationStatus { Unenlisted, Enlisted, Started }

    [Flags]
    public enum TrackingTypes
    {
        None = 0,
        BeforeReceivePipeline = 1,
        AfterReceivePipeline = 2,
        BeforeSendPipeline = 4,
        AfterSendPipeline = 8,
        TrackPropertiesBeforeReceivePipeline = 16,
        TrackPropertiesAfterReceivePipeline = 32,
        TrackPropertiesBeforeSendPipeline = 64,
        TrackPropertiesAfterSendPipeline = 128
    }

    [Flags]
    public enum OrchestrationTrackingTypes
    {
        None = 0,
        ServiceStartEnd = 1,
        MessageSendReceive = 2,
        OrchestrationEvents = 4,
        InboundMessageBody = 8,
        OutboundMessageBody = 16,
        TrackPropertiesForIncomingMessages = 32,
        TrackPropertiesForOutgoingMessages = 64
    }

    [Flags]
    public enum PipelineTrackingTypes
    {
        None = 0,
        ServiceStartEnd = 1,
        MessageSendReceive = 2,
        InboundMessageBody = 4,
        OutboundMessageBody = 8,
        BeforePipelineExecution = 16,
        AfterPipelineExecution = 32,
        BeforeSendPortSend = 64,
        AfterReceivePortReceive = 128,
        BeforeAndAfter = BeforePipelineExecution | AfterPipelineExecution
    }
}
