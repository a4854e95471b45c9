/*
 * Plain data models for a monitored BizTalk group: the group itself, its applications with their
 * counts and artifact lists, orchestrations, ports and hosts, and assemblies with the server file
 * copies they are compared across. Static classes of integer codes and one string constant give
 * fixed identifiers. Only a few members compute anything: BizTalkGroup resolves local aliases in
 * its management server name and builds FullName from it, Server maps its status to icon classes,
 * and BizTalkArtifactWithLastModified formats its timestamp two ways. Lists are not initialised
 * and stay null until assigned; BizTalkAssembly is the one exception, creating its lists in both
 * constructors.
 */
using System;
using System.Collections.Generic;
using Gallerel.MonitoringAgent.BizTalk.ViewModels;

namespace Gallerel.MonitoringAgent.BizTalk.Models
{
      /// <summary>
      /// Three negative index values. They are static properties rather than const fields, so each
      /// read returns the same number, but they are not compile-time constants and cannot be used
      /// as switch case labels or attribute arguments.
      /// </summary>
      public static class ApplicationIndexes
      {
            public static int Configuration => -1;
            public static int PipelineComponentFolder => -2;
            public static int InstallationFolderFiles => -3;
      }

      /// <summary>
      /// Holds a single assembly type name; like the indexes above, it is a property, not a const.
      /// </summary>
      public static class AssemblyType
      {
            public static string PipelineComponent => "PipelineComponent";
      }

      public class BizTalkAdapter
      {
            public int AdapterId { get; set; }

            public string Description { get; set; }

            public int Direction { get; set; }

            public int HostId { get; set; }

            public string Name { get; set; }
      }

      /// <summary>
      /// Carries both a Number… counter and a list for most artifact kinds, and nothing here keeps
      /// a counter in step with its list, so each count is only what the caller assigned.
      /// </summary>
      public class BizTalkApplication
      {
            public int ApplicationId { get; set; }

            public List<object> BackReferences { get; set; }

            public List<BizTalkOverviewItem> BizTalkOverview { get; set; }

            public List<BizTalk.AssemblyDetail> BizTalkResources { get; set; }

            public string Description { get; set; }
            public bool IsDefault { get; set; }
            public string Name { get; set; }

            public int NumberOfOrchestrations { get; set; }

            public int NumberOfOverviewItems { get; set; }

            public int NumberOfPipelines { get; set; }

            public int NumberOfPolicies { get; set; }

            public int NumberOfReceiveLocations { get; set; }

            public int NumberOfReceivePorts { get; set; }
            public int NumberOfResources { get; set; }

            public int NumberOfRoleLinks { get; set; }

            public int NumberOfSchemas { get; set; }

            public int NumberOfSendPortGroups { get; set; }

            public int NumberOfSendPorts { get; set; }
            /// <summary>
            /// Nullable, unlike the other counters, so an unset count stays distinguishable from
            /// zero.
            /// </summary>
            public int? NumberOfSuspendedResumable { get; set; }

            public int NumberOfTransforms { get; set; }

            public bool OptionDeployPolicies { get; set; }

            public bool OptionResumeSuspended { get; set; }

            public bool OptionStartOrchestrations { get; set; }

            public bool OptionStartReceiveLocations { get; set; }
            public bool OptionStartSendPortGroups { get; set; }

            public bool OptionStartSendPorts { get; set; }

            // ReSharper disable once InconsistentNaming
            public List<BizTalkOrchestration> Orchestrations { get; set; }

            public List<BizTalkPipeline> Pipelines { get; set; }

            public List<BizTalkPolicy> Policies { get; set; }

            public List<BizTalkReceiveLocation> ReceiveLocations { get; set; }

            public List<BizTalkReceivePort> ReceivePorts { get; set; }

            public List<object> References { get; set; }

            public List<BizTalkRole> RoleLinks { get; set; }

            public List<BizTalkSchema> Schemas { get; set; }

            public List<BizTalkSendPortGroup> SendPortGroups { get; set; }

            /// <summary>
            /// Holds SendPortViewModel objects, while BizTalkGroup.SendPorts holds BizTalkSendPort.
            /// </summary>
            public List<ViewModels.SendPortViewModel> SendPorts { get; set; }

            public List<BizTalkTransform> Transforms { get; set; }
      }

      /// <summary>
      /// Adds port, host and tracking fields to the core identity fields; every member is virtual
      /// so derived types can override it.
      /// </summary>
      public class BizTalkArtifact : BizTalkArtifactCore
      {
            public virtual int AdapterId { get; set; }

            /// <summary>
            /// Nullable, so an artifact without a host can be told apart from host id zero.
            /// </summary>
            public virtual int? HostId { get; set; }

            public virtual string InboundTransportURL { get; set; }

            public virtual bool IsTwoWay { get; set; }

            public virtual int PortStatus { get; set; }

            public virtual int TrackingValue { get; set; }
      }

      public class BizTalkArtifactCore
      {
            public virtual int ApplicationId { get; set; }

            public virtual string Description { get; set; }

            public virtual Guid Id { get; set; }

            public virtual string Name { get; set; }
      }

      public class BizTalkArtifactWithLastModified : BizTalkArtifact
      {
            public DateTime LastModifiedDateTime { get; set; }
            /// <summary>
            /// The "u" format writes the universal sortable pattern ending in Z but applies no time
            /// zone conversion, so the stored value is printed as is.
            /// </summary>
            public string DateModified => LastModifiedDateTime.ToString("u");
            /// <summary>
            /// Uses the current culture's default date and time format, with no conversion to UTC.
            /// </summary>
            public string DateModifiedUTC => LastModifiedDateTime.ToString();
      }

      public class BizTalkAssembly
      {
            /// <summary>
            /// Starts with empty Servers and LocationList so callers can add to them without null
            /// checks.
            /// </summary>
            public BizTalkAssembly()
            {
                  Servers = new List<Server>();
                  LocationList = new List<AssemblyLocations>();
            }

            public BizTalkAssembly(List<Server> servers)
            {
                  // A null argument becomes an empty list; a non-null list is kept by reference,
                  // so later changes to the caller's list show up here.
                  Servers = servers ?? new List<Server>();
                  LocationList = new List<AssemblyLocations>();
            }

            public int ApplicationId { get; set; }

            public AssemblyLocationTypes AssemblyLocations { get; set; }

            public string AssemblyQualifiedName { get; set; }

            public AssemblyLocationTypes AssemblyState { get; set; }

            public string Culture { get; set; }

            public DateTime DateModified { get; set; }

            public DateTime DateModifiedUTC { get; set; }

            public string Description { get; set; }

            public string FullName { get; set; }

            public int GroupId { get; set; }

            public bool HigherVersionFound { get; set; }

            public int Id { get; set; }

            public string Identity { get; set; }

            public int Index { get; set; }

            public List<AssemblyLocations> LocationList { get; set; }

            public string LogText { get; set; }

            public string ModifiedBy { get; set; }

            public string Name { get; set; }

            public string PublicKeyToken { get; set; }

            public List<Server> Servers { get; set; }

            public double Size { get; set; }

            public AssemblyStatus Status { get; set; }

            public int StrongName { get; set; }

            public int SystemAssembly { get; set; }

            public string Type { get; set; }

            public string Version { get; set; }

            public int VersionBuild { get; set; }

            public int VersionMajor { get; set; }

            public int VersionMinor { get; set; }

            public int VersionRevision { get; set; }
      }

      /// <summary>
      /// One copy of an assembly file on one server; Server and ServerName are separate fields and
      /// nothing keeps them matching.
      /// </summary>
      public class AssemblyLocations
      {
            public AssemblyLocationTypes AssemblyState { get; set; }

            public DateTime DateModified { get; set; }

            public DateTime DateModifiedUTC { get; set; }

            public string FileName { get; set; }

            public bool IsNewer { get; set; }

            public string LogText { get; set; }

            public string Path { get; set; }

            public Server Server { get; set; }
            public string ServerName { get; set; }

            public double Size { get; set; }

            public string Version { get; set; }
            public string VersionType { get; set; }
      }

      public class Server
      {
            public string BTInstPath { get; set; }

            public string BTPipelineComponentsPath { get; set; }

            public string Name { get; set; }

            public Libraries.Contracts.DataContracts.ResourceStatusCode Status { get; set; }
            public string StatusMessage { get; set; }

            public string WinDir { get; set; }

            /// <summary>
            /// Maps Status to Font Awesome icon and Bootstrap colour classes: Error, Warning and
            /// Unavailable each get their own icon, and any other status value falls to the green
            /// check default.
            /// </summary>
            public string StatusIcon
            {
                  get
                  {
                        string statusIcon = "fa-check-square text-success";

                        switch (Status)
                        {
                              case Libraries.Contracts.DataContracts.ResourceStatusCode.Error:
                                    statusIcon = "fa-times-circle text-danger";
                                    break;
                              case Libraries.Contracts.DataContracts.ResourceStatusCode.Warning:
                                    statusIcon = "fa-triangle-exclamation text-warning";
                                    break;
                              case Libraries.Contracts.DataContracts.ResourceStatusCode.Unavailable:
                                    statusIcon = "fa-times-hexagon text-dark";
                                    break;

                              default:
                                    break;
                        }


                        return statusIcon;
                  }
            }
      }

      /// <summary>
      /// Codes are grouped by range: general kinds and instance states at 1–14, receive port states
      /// in the 20s, send port states in the 30s, orchestration states in the 40s, then 50–52 and
      /// 84.
      /// </summary>
      public static class BizTalkCategories
      {
            public static int SendPort => 1;

            public static int SendPortGroup => 2;

            public static int ReceiveLocation => 3;

            public static int Orchestration => 4;

            public static int HostInstance => 5;
            /// <summary>
            /// The general instance states 6–12 use an order different from the port blocks, so a
            /// port code cannot be derived from these by a fixed offset.
            /// </summary>
            public static int SuspendedInstanceResumable => 6;
            public static int SuspendedInstanceNotResumable => 7;
            public static int Scheduled => 8;
            public static int Dehydrated => 9;
            public static int Retrying => 10;
            public static int Active => 11;
            public static int ReadyToRun => 12;
            public static int Pipeline => 13;
            public static int Application => 14;

            /// <summary>
            /// Receive port codes 21–27 and send port codes 31–37 list the states in the same
            /// order, so a send port state is the receive port one plus 10, e.g.
            /// ReceivePort_Retrying 25 and SendPort_Retrying 35.
            /// </summary>
            public static int ReceivePort => 20;
            public static int ReceivePort_SuspendedInstanceResumable => 21;
            public static int ReceivePort_SuspendedInstanceNotResumable => 22;
            public static int ReceivePort_Active => 23;
            public static int ReceivePort_Dehydrated => 24;
            public static int ReceivePort_Retrying => 25;
            public static int ReceivePort_Scheduled => 26;
            public static int ReceivePort_ReadyToRun => 27;

            public static int SendPort_SuspendedInstanceResumable => 31;
            public static int SendPort_SuspendedInstanceNotResumable => 32;
            public static int SendPort_Active => 33;
            public static int SendPort_Dehydrated => 34;
            public static int SendPort_Retrying => 35;
            public static int SendPort_Scheduled => 36;
            public static int SendPort_ReadyToRun => 37;

            /// <summary>
            /// This block goes from 41 straight to 43 and puts Scheduled, ReadyToRun and Retrying
            /// in another order than the send and receive blocks, so a code here cannot be derived
            /// from the send port code by adding 10.
            /// </summary>
            public static int Orchestration_SuspendedInstanceResumable => 41;
            public static int Orchestration_Active => 43;
            public static int Orchestration_Dehydrated => 44;
            public static int Orchestration_Scheduled => 45;
            public static int Orchestration_ReadyToRun => 46;
            public static int Orchestration_Retrying => 47;

            public static int HealthCheck => 50;

            public static int Tracking => 51;

            public static int Group => 52;

            public static int GallerelAgent => 84;
      }

      public class BizTalkGroup
      {
            /// <summary>
            /// Holds the value exactly as assigned; only the getter below rewrites it.
            /// </summary>
            private string _bizTalkMgmtDBServerName;

            public List<BizTalkApplication> Applications { get; set; }

            public string BamDBName { get; set; }

            public string BamDBServerName { get; set; }

            public string BizTalkAdminGroup { get; set; }

            public string BizTalkB2BOperatorGroup { get; set; }

            /// <summary>
            /// Only code in this assembly can set it, unlike most properties here.
            /// </summary>
            public string BizTalkMgmtDBName { get; internal set; }

            public string BizTalkOperatorGroup { get; set; }

            public int ConfigurationCacheRefreshInterval { get; set; }

            public DateTime DateModified { get; set; }

            public string DefaultHostName { get; set; }

            public bool GlobalTrackingOption { get; set; }

            public int LMSFragmentSize { get; set; }

            public int LMSThreshold { get; set; }

            public string Name { get; set; }

            // ReSharper disable once InconsistentNaming
            public List<BizTalkOrchestration> Orchestrations { get; set; }
            public List<BizTalkReceiveLocation> ReceiveLocations { get; set; }

            public string RuleEngineDBName { get; set; }

            public string RuleEngineDBServerName { get; set; }
            public List<BizTalkSendPort> SendPorts { get; set; }

            /// <summary>
            /// Typed as a generic Resource list, unlike the other artifact lists in this class.
            /// </summary>
            public List<Libraries.Contracts.DataContracts.Resource> SendPortGroups { get; set; }

            public List<BizTalkServiceHost> ServiceHosts { get; set; }

            public string SSOServerName { get; set; }

            public string SubscriptionDBName { get; set; }

            public string SubscriptionDBServerName { get; set; }

            public string TrackAnalysisDBName { get; set; }
            public string TrackAnalysisServerName { get; set; }
            public string TrackingDBName { get; set; }

            public string TrackingDBServerName { get; set; }

            public string BizTalkMgmtDBServerName
            {
                get
                {
                        // A stored "." becomes Environment.MachineName; the next line tests the
                        // raw field, not this result, against "localhost" through Strings.Compare
                        // and, on a match, also returns the machine name, otherwise the value from
                        // this step stands.
                        var trimmedServerName = (_bizTalkMgmtDBServerName == ".") ? Environment.MachineName : _bizTalkMgmtDBServerName;

                        trimmedServerName = (Gallerel.Libraries.Common.Generic.Strings.Compare(_bizTalkMgmtDBServerName, "localhost", true)) ? Environment.MachineName : trimmedServerName;

                        return trimmedServerName;
                }
                set => _bizTalkMgmtDBServerName = value;
            }

            /// <summary>
            /// Built from the resolved server name, so a group G stored with server "." and
            /// database D reads "G [&lt;machine name&gt;:D]"; null parts become empty text in the
            /// concatenation.
            /// </summary>
            public string FullName => Name + " [" + BizTalkMgmtDBServerName + ":" + BizTalkMgmtDBName + "]";
      }

      public class BizTalkHost : ServerScoped
      {
            public bool IsClustered { get; set; }

            /// <summary>
            /// A separate string that nothing here derives from IsClustered.
            /// </summary>
            public string IsClusteredYesNo { get; set; }

            public string Name { get; set; }

            public string Status { get; set; }

            public string Tracking { get; set; }

            public string Type { get; set; }

            public string WindowsGroup { get; set; }
      }

      public class BizTalkOrchestration : BizTalkArtifact
      {
            public string AssemblyQualifiedName { get; set; }

            /// <summary>
            /// An orchestration status of its own, separate from the inherited PortStatus.
            /// </summary>
            public int Status { get; set; }

            public Tracking Tracking { get; set; }

            public string Version { get; set; }

            public string HostName { get; set; }

            public int HostInstanceCount { get; set; }

            public string UnboundPorts { get; set; }
      }
}
