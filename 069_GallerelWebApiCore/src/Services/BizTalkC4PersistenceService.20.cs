/*
 * Holds the shared constants and injected dependencies of BizTalkC4PersistenceService: string
 * constants named as property keys, tag and metadata names, three integer direction codes, a set
 * of repositories and managers, a logger, and six nullable component type ids. No methods appear
 * here, so the constants are plain values and the readonly dependencies are fixed once the object
 * is constructed. Each constant is compile-time text or a number, so changing one changes the
 * value seen by every piece of code that refers to it.
 */
using System;
using System.Net.Http;
using Dapper;
using LazyCache;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.Common;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Core.Interfaces;
using Gallerel.Libraries.DAL;
using Gallerel.Libraries.Model;
using Gallerel.WebAPICore.Contracts.Requests;
using Gallerel.WebAPICore.Contracts.Results;
using Gallerel.WebAPICore.Utils;

namespace Gallerel.WebAPICore.Services;

public partial class BizTalkC4PersistenceService : IBizTalkC4PersistenceService
{
	/// <summary>
	/// The key is a bare name with no dotted prefix, unlike most keys below, so it must keep
	/// exactly this spelling to match any text already stored under it.
	/// </summary>
	private const string MessageTypeNodeEdgePropertyKey = "MessageTypeNodeId";

	private const string ConnectorDirectionPropertyKey = "ConnectorDirection";

	/// <summary>
	/// The three direction codes are 1, 2 and 3, distinct values that can be told apart when
	/// compared; reusing a number would merge two directions.
	/// </summary>
	private const int ComponentConnectorDefaultDirection = 1;
	private const int ComponentInboundFlowDirection = 2;
	private const int ComponentOutboundFlowDirection = 3;
	/// <summary>
	/// These are internal, so code anywhere in this assembly can read them, while the private
	/// constants are visible only inside this class.
	/// </summary>
	internal const string SourceBizTalkTagName = "Source: BizTalk";
	internal const string GenerationSourceBizTalk = "BizTalk";
	/// <summary>
	/// This is the only public constant here, so code outside the assembly can use this name
	/// directly.
	/// </summary>
	public const string SnapshotProvenanceCustomMetaDataName = "BizTalk Snapshot Provenance";
	/// <summary>
	/// Runtime evidence keys share the "BizTalk.RuntimeEvidence." prefix, which keeps them apart
	/// from the runtime flow keys under "BizTalk.RuntimeFlow." even where the last segment repeats,
	/// as SkipReason does.
	/// </summary>
	internal const string RuntimeEvidenceAvailablePropertyKey = "BizTalk.RuntimeEvidence.Available";
	internal const string RuntimeEvidenceStatusPropertyKey = "BizTalk.RuntimeEvidence.Status";
	internal const string RuntimeEvidenceFromDatePropertyKey = "BizTalk.RuntimeEvidence.FromDateUtc";
	internal const string RuntimeEvidenceToDatePropertyKey = "BizTalk.RuntimeEvidence.ToDateUtc";
	internal const string RuntimeEvidenceMaxEntriesPropertyKey = "BizTalk.RuntimeEvidence.MaxEntries";
	internal const string RuntimeEvidenceSampledEntryCountPropertyKey = "BizTalk.RuntimeEvidence.SampledEntryCount";
	internal const string RuntimeEvidenceHitEntryLimitPropertyKey = "BizTalk.RuntimeEvidence.HitEntryLimit";
	internal const string RuntimeEvidenceSkipReasonPropertyKey = "BizTalk.RuntimeEvidence.SkipReason";
	internal const string RuntimeFlowActionPropertyKey = "BizTalk.RuntimeFlow.Action";
	internal const string RuntimeFlowSegmentPropertyKey = "BizTalk.RuntimeFlow.Segment";
	internal const string RuntimeFlowTechnologyPropertyKey = "BizTalk.RuntimeFlow.Technology";
	internal const string RuntimeFlowInstanceCountPropertyKey = "BizTalk.RuntimeFlow.InstanceCount";
	internal const string RuntimeFlowCompletedCountPropertyKey = "BizTalk.RuntimeFlow.CompletedCount";
	internal const string RuntimeFlowFailedCountPropertyKey = "BizTalk.RuntimeFlow.FailedCount";
	internal const string RuntimeFlowObservedCountPropertyKey = "BizTalk.RuntimeFlow.ObservedCount";
	internal const string RuntimeFlowMessageTypePropertyKey = "BizTalk.RuntimeFlow.MessageType";
	internal const string RuntimeFlowMessageTypeDisplayPropertyKey = "BizTalk.RuntimeFlow.MessageTypeDisplay";
	internal const string RuntimeFlowMessageTypeCountPropertyKey = "BizTalk.RuntimeFlow.MessageTypeCount";
	internal const string RuntimeFlowFirstSeenPropertyKey = "BizTalk.RuntimeFlow.FirstSeenUtc";
	internal const string RuntimeFlowLastSeenPropertyKey = "BizTalk.RuntimeFlow.LastSeenUtc";
	internal const string RuntimeFlowDurationSecondsPropertyKey = "BizTalk.RuntimeFlow.DurationSeconds";
	internal const string RuntimeFlowDurationSummaryPropertyKey = "BizTalk.RuntimeFlow.DurationSummary";
	internal const string RuntimeFlowSkipReasonPropertyKey = "BizTalk.RuntimeFlow.SkipReason";
	/// <summary>
	/// Like the two direction keys above, this key has no "BizTalk." prefix.
	/// </summary>
	internal const string FilterExpressionPropertyKey = "FilterExpression";
	internal const string MonitoringEnabledPropertyKey = "BizTalk.Monitoring.Enabled";
	internal const string MonitoringAgentIdPropertyKey = "BizTalk.Monitoring.MonitorAgentId";
	internal const string RepositoryArtifactsEnabledPropertyKey = "BizTalk.RepositoryArtifacts.Enabled";
	internal const string EnvironmentDisplayNamePropertyKey = "BizTalk.Environment.DisplayName";
	internal const string EnvironmentLogAgentValueIdPropertyKey = "BizTalk.Environment.LogAgentValueId";
	internal const string EnvironmentLogAgentSourceIdPropertyKey = "BizTalk.Environment.LogAgentSourceId";
	internal const string GroundingScopeEntityTypePropertyKey = "BizTalk.Grounding.ScopeEntityType";
	internal const string GroundingScopeEntityIdPropertyKey = "BizTalk.Grounding.ScopeEntityId";
	internal const string GroundingScopeEntityNamePropertyKey = "BizTalk.Grounding.ScopeEntityName";
	internal const string GroundingCreateIfMissingPropertyKey = "BizTalk.Grounding.CreateIfMissing";
	/// <summary>
	/// These two keys are private, so only members of this class can refer to them.
	/// </summary>
	private const string ProvenanceEnvironmentIdentifierPropertyKey = "BizTalk.Provenance.EnvironmentIdentifier";
	private const string SnapshotProvenanceCustomMetadataEnabledPropertyKey = "BizTalk.Provenance.CustomMetadata.Enabled";
	/// <summary>
	/// The edge type text is lowercase and hyphenated, while the label next to it is spaced display
	/// text; they are separate constants and can change independently.
	/// </summary>
	private const string FilterConnectorEdgeType = "filter-match";
	private const string FilterConnectorLabel = "Filter match";

	/// <summary>
	/// All dependencies are readonly, so they can only be assigned in a constructor or initializer
	/// and stay the same for the life of the instance.
	/// </summary>
	private readonly IC4DiagramService _diagramService;
	private readonly C4DiagramSetRepository _setRepository;
	private readonly C4DiagramNodeRepository _nodeRepository;
	private readonly C4DiagramBoundaryRepository _boundaryRepository;
	private readonly ArticleTagManager _articleTagManager;
	private readonly CustomMetaDataManager _customMetaDataManager;
	private readonly ServiceManager _serviceManager;
	private readonly MessageTypeManager _messageTypeManager;
	private readonly EndPointManager _endPointManager;
	private readonly TransportContractManager _transportContractManager;
	private readonly IC4LayoutService _layoutService;
	private readonly C4ComponentTypeRepository _componentTypeRepository;
	private readonly ResourceManager _resourceManager;
	private readonly SystemManager _systemManager;
	private readonly IntegrationManager _integrationManager;
	private readonly IC4DiagramSetSecurityService _c4DiagramSetSecurityService;
	/// <summary>
	/// These six ids are neither readonly nor initialized, so each starts as null and can be
	/// reassigned later; null and a set value stay distinguishable because the type is int?.
	/// </summary>
	private int? _fileStorageComponentTypeId;
	private int? _ftpComponentTypeId;
	private int? _sftpComponentTypeId;
	private int? _ftpsComponentTypeId;
	private int? _databaseComponentTypeId;
	private int? _systemsIntegrationPlatformComponentTypeId;
	/// <summary>
	/// The logger's category is this class, so its entries are tagged with
	/// BizTalkC4PersistenceService.
	/// </summary>
	private readonly ILogger<BizTalkC4PersistenceService> _logger;
}
