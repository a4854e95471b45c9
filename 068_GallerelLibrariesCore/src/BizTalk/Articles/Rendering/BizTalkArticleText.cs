namespace Gallerel.Libraries.Core.BizTalk.Articles.Rendering;

/// <summary>
/// Heading keys and user-visible prose of the BizTalk generator, referenced as constants the way the composer factory references
/// its section texts. English only until the texts enter localised texts like the group profile sections.
/// </summary>
public static class BizTalkArticleText
{
    /// <summary>Heading key of the route summary section.</summary>
    public const string FlowSummaryKey = "biztalk-flow-summary";

    /// <summary>Heading key of the route diagram section.</summary>
    public const string FlowDiagramKey = "biztalk-flow-diagram";

    /// <summary>Heading key of the sequence diagram section.</summary>
    public const string FlowSequenceKey = "biztalk-flow-sequence";

    /// <summary>Heading key of the receive side section.</summary>
    public const string FlowReceiveKey = "biztalk-flow-receive";

    /// <summary>Heading key of the routing logic section.</summary>
    public const string FlowRoutingKey = "biztalk-flow-routing";

    /// <summary>Heading key of the processing section.</summary>
    public const string FlowProcessingKey = "biztalk-flow-processing";

    /// <summary>Heading key of the send side section.</summary>
    public const string FlowSendKey = "biztalk-flow-send";

    /// <summary>Heading key of the operations section.</summary>
    public const string FlowOperationsKey = "biztalk-flow-operations";

    /// <summary>Heading key of the neighbours section.</summary>
    public const string FlowNeighboursKey = "biztalk-flow-neighbours";

    /// <summary>Heading key of the generator findings section.</summary>
    public const string FlowFindingsKey = "biztalk-flow-findings";

    /// <summary>Heading key of the building block facts section.</summary>
    public const string BlockFactsKey = "biztalk-block-facts";

    /// <summary>Heading key of the orchestration design section of an orchestration Article.</summary>
    public const string BlockOrchestrationDesignKey = "biztalk-block-orchestration-design";

    /// <summary>Heading key of the generation information section.</summary>
    public const string GenerationInfoKey = "biztalk-generation-info";

    /// <summary>Heading key of an entry point Article's summary section.</summary>
    public const string EntrySummaryKey = "biztalk-entry-summary";

    /// <summary>Heading key of an entry point Article's routes section.</summary>
    public const string EntryRoutesKey = "biztalk-entry-routes";

    /// <summary>Heading key of an application Article's summary section.</summary>
    public const string AppSummaryKey = "biztalk-app-summary";

    /// <summary>Heading key of an application Article's dependencies section.</summary>
    public const string AppDependenciesKey = "biztalk-app-dependencies";

    /// <summary>Heading key of an application Article's flows section.</summary>
    public const string AppFlowsKey = "biztalk-app-flows";

    /// <summary>Heading key of an application Article's findings section.</summary>
    public const string AppFindingsKey = "biztalk-app-findings";

    /// <summary>
    /// The suffix the entry point Article title ends with: the title is the receive port name, as written by the person, so
    /// it cannot carry a marker without duplicating the taxonomy.
    /// </summary>
    public const string EntryPointTitleSuffix = " – Entry Point";

    /// <summary>Overview heading.</summary>
    public const string EntryReceivePort = "Receive port";

    /// <summary>Network and adapter heading of an entry point Article.</summary>
    public const string EntryReceiveLocations = "Receive locations";

    /// <summary>Routes section introduction of an entry point Article.</summary>
    public const string EntryRoutesIntro = "Every route that subscribes to this receive port: the subscriber, the filter branch or activating port, the target, its status, and the Integration Article that documents it.";

    /// <summary>Routes section text when the port carries no route.</summary>
    public const string EntryNoRoutes = "Nothing subscribes to this receive port: no send port or send port group filters on it, and no orchestration port is bound to it.";

    /// <summary>Routes table heading: who receives the messages.</summary>
    public const string SubscriberHeader = "Subscriber";

    /// <summary>Routes table heading: send port, send port group or orchestration port.</summary>
    public const string KindHeader = "Kind";

    /// <summary>Routes table heading: the subscribing filter branch.</summary>
    public const string FilterHeader = "Filter";

    /// <summary>Routes table heading: the send port or send port group the message is sent to.</summary>
    public const string TargetHeader = "Target";

    /// <summary>Routes table heading: the Article that documents the involved send port.</summary>
    public const string DocumentedInHeader = "Documented in";

    /// <summary>Kind cell of a route whose orchestration start has no activating Receive shape.</summary>
    public const string EntryOrchestrationPort = "logical port {0}";

    /// <summary>
    /// The suffix the application Article title ends with: the title is the BizTalk server's own application name, so it
    /// cannot carry a marker, as with the entry point Article title.
    /// </summary>
    public const string ApplicationTitleSuffix = " – Application Overview";

    /// <summary>Application Article text when the group holds no artifact of it.</summary>
    public const string AppNotFound = "Application **{0}** is not present in this BizTalk group.";

    /// <summary>Application Article inventory row: receive ports defined in the application.</summary>
    public const string AppReceivePorts = "Receive ports";

    /// <summary>Application Article inventory row: send ports defined in the application.</summary>
    public const string AppSendPorts = "Send ports";

    /// <summary>Application Article inventory row: send port groups defined in the application.</summary>
    public const string AppSendPortGroups = "Send port groups";

    /// <summary>Application Article inventory row: orchestrations defined in the application.</summary>
    public const string AppOrchestrations = "Orchestrations";

    /// <summary>Application Article inventory row: custom pipelines defined in the application.</summary>
    public const string AppPipelines = "Custom pipelines";

    /// <summary>Application Article inventory row: maps defined in the application.</summary>
    public const string AppMaps = "Maps";

    /// <summary>
    /// Application Article inventory row: other applications whose artifacts reference this one - the orchestration call
    /// graph found at generation time: a person reads "my application cannot be deleted while X references it".
    /// </summary>
    public const string AppReferencedBy = "Referenced by";

    /// <summary>Application Article text marking a system application (Microsoft.BizTalk.System).</summary>
    public const string AppSystemApplication = "System application";

    /// <summary>Application Article text when the application touches no route and references no application.</summary>
    public const string AppNoDependencies = "No route crosses into or out of this application, and it references no other application.";

    /// <summary>
    /// Application Article dependencies table, direction cell: how many distinct routes cross in that direction.
    /// </summary>
    public const string AppDependencyRoutes = "{0} route(s)";

    /// <summary>Application Article dependencies table, direction cell: routes crossing both ways.</summary>
    public const string AppDependencyLoopback = "transport loopback";

    /// <summary>Application Article dependencies table, direction cell: a reference of one application onto another, found at generation time.</summary>
    public const string AppDependencyReference = "assembly reference";

    /// <summary>Application Article flows table lead-in.</summary>
    public const string AppFlowsIntro = "The Integration Articles whose routes touch this application, and its entry points.";

    /// <summary>Application Article flows text when no Article documents a route of the application.</summary>
    public const string AppFlowsNone = "No Integration Article documents a route through this application yet.";

    /// <summary>Application Article flows table heading: the entry points of the application.</summary>
    public const string AppEntryPoints = "Entry points";

    /// <summary>Application Article flows table heading, the Integration Article matching the route.</summary>
    public const string AppIntegrationArticles = "Integration Articles";

    /// <summary>Application Article flows and neighbours table heading: the Article documenting a route or shared port.</summary>
    public const string ArticleHeader = "Article";

    /// <summary>
    /// Application Article flows table heading: whether the Integration Article's route starts here, ends here, or runs entirely
    /// inside this application.
    /// </summary>
    public const string DirectionHeader = "Direction";

    /// <summary>Application Article flows table, Direction cell: the route's source is a receive port of this application.</summary>
    public const string DirectionStartsHere = "starts here";

    /// <summary>Application Article flows table, Direction cell: the route's target is a send port of this application.</summary>
    public const string DirectionEndsHere = "ends here";

    /// <summary>Application Article flows table, Direction cell: both ends are artifacts of this application.</summary>
    public const string DirectionInternal = "internal";

    /// <summary>Application Article findings rule: a pipeline defined in the application that no port references.</summary>
    public const string FindingUnusedPipeline = "Pipeline **{0}** is deployed but used by no port.";

    /// <summary>Application Article findings rule: a map defined in the application that no port applies.</summary>
    public const string FindingUnusedMap = "Map **{0}** is deployed but applied on no port.";

    /// <summary>Application Article findings rule: a static send port that no filter and no orchestration port names.</summary>
    public const string FindingOrphanSendPort = "Send port **{0}** has no filter and no orchestration port bound to it: nothing routes to it.";

    /// <summary>Column heading of the property tables.</summary>
    public const string PropertyHeader = "Property";

    /// <summary>Column heading of the property tables.</summary>
    public const string ValueHeader = "Value";

    /// <summary>A yes value in the property tables.</summary>
    public const string Yes = "Yes";

    /// <summary>A no value in the property tables.</summary>
    public const string No = "No";

    /// <summary>A none value in the property tables.</summary>
    public const string None = "None";

    /// <summary>Summary row heading: the Integration Key.</summary>
    public const string IntegrationKey = "Integration Key";

    /// <summary>Summary row heading: the route count.</summary>
    public const string Routes = "Routes";

    /// <summary>Summary row heading: the entry points of the routes.</summary>
    public const string EntryPoints = "Entry points";

    /// <summary>Summary row heading: the subscribers.</summary>
    public const string Subscribers = "Subscribers";

    /// <summary>Summary row heading: the source applications.</summary>
    public const string SourceApplications = "Source applications";

    /// <summary>Summary row heading: the target applications.</summary>
    public const string TargetApplications = "Target applications";

    /// <summary>Summary row heading: the inbound adapters.</summary>
    public const string InboundAdapters = "Inbound adapters";

    /// <summary>Summary row heading: the outbound adapters.</summary>
    public const string OutboundAdapters = "Outbound adapters";

    /// <summary>Summary row heading: whether the routes' endpoints lie in different applications.</summary>
    public const string CrossesApplications = "Crosses applications";

    /// <summary>Summary row heading: the environment.</summary>
    public const string Environment = "Environment";

    /// <summary>The Monitoring Search value of an Article whose selection the run only got by staying silent (empty -BizTalkSearch).</summary>
    public const string NoIntegrationKey = "none (hand-made selection)";

    /// <summary>Token placed between source and target on a route that a message box connects.</summary>
    public const string MessageBox = "MessageBox";

    /// <summary>Diagram section text when the selection exceeds the element limit and is listed in tables only.</summary>
    public const string DiagramTooLarge = "The flow has {0} elements, above the diagram limit of {1}; the diagram shows the receive side and one node per subscriber application. The tables below list every element.";

    /// <summary>Diagram section text when no route of the selection has a resolvable source.</summary>
    public const string DiagramEmpty = "No route of this selection could be drawn: every route lacks a resolvable source.";

    /// <summary>A default subscriber node of the route diagram, naming how many subscribers its grouping node holds (all send ports, or all send port groups).</summary>
    public const string SubscribersCollapsed = "{0} subscribers in {1}";

    /// <summary>A default subscriber node of the route diagram naming the one subscriber its grouping node holds (all send ports, or all send port groups).</summary>
    public const string SubscriberCollapsed = "1 subscriber in {0}";

    /// <summary>Sender participant of the sequence diagram when no route of the selection has a direct sender.</summary>
    public const string SequenceSender = "Sender";

    /// <summary>Sender participant of the sequence diagram, named after the shared sender the selection's routes all come from.</summary>
    public const string SequenceSenderVia = "Sender ({0})";

    /// <summary>Target participant of the sequence diagram.</summary>
    public const string SequenceTarget = "Target";

    /// <summary>Label of a sender-to-port arrow: the sending node puts the message in the receive location's path.</summary>
    public const string SequenceMessageArrives = "message arrives";

    /// <summary>Label of a port-to-port arrow that runs over the message box.</summary>
    public const string SequencePublishes = "publishes to MessageBox";

    /// <summary>Label of a port-to-port arrow that runs over one send port group filter branch.</summary>
    public const string SequenceRoutedBy = "routed by filter";

    /// <summary>Label of an orchestration activation arrow: the one message the instance starts from, through its activating Receive shape.</summary>
    public const string SequenceActivates = "activates orchestration";

    /// <summary>Label of a port-to-port arrow into a send port: transmission and the adapter the person configured.</summary>
    public const string SequenceTransmits = "transmits ({0})";

    /// <summary>Label of an arrow naming where the message continues.</summary>
    public const string SequenceContinuesIn = "continues in {0}";

    /// <summary>Sequence diagram note when the selection has more routes than its participant limit and the surplus is listed in tables only.</summary>
    public const string SequenceMore = "%% {0} more routes follow the same pattern";

    /// <summary>Entry point Article heading of the port's receive locations section.</summary>
    public const string ReceiveLocationHeader = "Receive location";

    /// <summary>Receive locations table heading: the adapter type.</summary>
    public const string AdapterHeader = "Adapter";

    /// <summary>Receive locations table heading: the endpoint address.</summary>
    public const string AddressHeader = "Address";

    /// <summary>Receive locations table and cell: the host running the endpoint.</summary>
    public const string HostHeader = "Host";

    /// <summary>Receive locations table heading and bullet label: the assigned pipeline.</summary>
    public const string PipelineHeader = "Pipeline";

    /// <summary>Receive locations table heading and bullet label: the inbound maps applied on the location.</summary>
    public const string InboundMaps = "Inbound maps";

    /// <summary>Send ports table heading and bullet label: the outbound maps applied on the port.</summary>
    public const string OutboundMaps = "Outbound maps";

    /// <summary>Receive locations bullet label and property row heading: the BizTalk application of the port or orchestration.</summary>
    public const string Application = "Application";

    /// <summary>Send ports table heading and property row heading shared with the orchestrations table: whether the port expects a response.</summary>
    public const string TwoWay = "Two-way";

    /// <summary>Send port table heading and property row heading: the tracking options enabled on the port.</summary>
    public const string Tracking = "Tracking";

    /// <summary>Property row heading: whether failed message routing is enabled on the port.</summary>
    public const string FailedMessageRouting = "Failed message routing";

    /// <summary>Receive ports and routing logic generator finding: a filter branch names a receive port the group does not contain.</summary>
    public const string ReceivePortNotInGroup = "Receive port **{0}** is named by the filter but does not exist in this BizTalk group.";

    /// <summary>Receive side section text when no route of the selection survives the entry-point check.</summary>
    public const string NoReceiveSide = "No route of this selection has a resolvable source receive port.";

    /// <summary>Routing logic section introduction.</summary>
    public const string RoutingIntro = "One line per route: the subscriber, then the filter branch that routes to it. Statements within a branch are combined with **and**.";

    /// <summary>Routing logic section text of a direct-bound route: which logical port, and the activation filter when it was read.</summary>
    public const string RoutingOrchestrationPort = "logical port **{0}**, activated by {1}";

    /// <summary>Routing logic section text of a direct-bound route of an orchestration that has both an activating receive and receives afterwards (singular: the plural form takes its Receive shape list).</summary>
    public const string RoutingOrchestrationPortShape = "logical port **{0}**, Receive shape {1}, activated by {2}";

    /// <summary>Routing logic section text of a direct-bound route of an orchestration with more than one Receive shape.</summary>
    public const string RoutingOrchestrationPortShapes = "logical port **{0}**, Receive shapes {1}, activated by {2}";

    /// <summary>Routing logic section text naming the message types of a filter.</summary>
    public const string RoutingMessageTypes = "message type {0}";

    /// <summary>Routing logic section text of a filter branch without a receive port statement.</summary>
    public const string RoutingNoSource = "no receive port in the filter: the publisher cannot be resolved from configuration";

    /// <summary>Routing logic section text of a direct-bound route whose activation filter and correlated receives were not read.</summary>
    public const string RoutingDirectBound = "direct-bound: the source cannot be resolved from configuration";

    /// <summary>Routing logic section text of a direct-bound route whose activation filter has at least one branch without a receive port.</summary>
    public const string RoutingDirectBoundPartly = "direct-bound: a filter branch names no receive port, so other publishers are possible";

    /// <summary>Routing logic section text of a direct-bound route whose activation filter could not be read; {0} is the reason.</summary>
    public const string RoutingFilterNotRead = "activation filter not read: {0}";

    /// <summary>One filter branch: the branch sits after the branch's message type clauses.</summary>
    public const string RoutingFilterOneBranch = ", when {0}";

    /// <summary>Several filter branches: the branch count precedes its own numbered list.</summary>
    public const string RoutingFilterBranches = ", when one of these {0} filter branches matches:";

    /// <summary>Label naming a count of filter branches.</summary>
    public const string RoutingFilterBranchLabel = "{0} filter branches";

    /// <summary>Section text of the correlated receives of an orchestration: each line names the receive, the conversation marker, and the branches that reach it.</summary>
    public const string RoutingWaitsFor = "Also waits for {0} on logical port **{1}** (Receive shape {2}), correlated on {3}: {4}.";

    /// <summary>Token of an untyped receive, written where "a message" sat in the sentence.</summary>
    public const string RoutingWaitsForAnyMessage = "a message";

    /// <summary>A correlation set whose properties the designer model could not name.</summary>
    public const string RoutingCorrelationSetOnly = "correlation set {0}";

    /// <summary>Section text of a send port path whose publisher is an orchestration port that sets the message type on its own send shape.</summary>
    public const string RoutingPublishedBy = "Published by orchestration **{0}** (logical port **{1}**, Send shape {2}).";

    /// <summary>Section text of a direct-bound route whose publishing orchestration is proven by the message type alone.</summary>
    public const string RoutingLikelyPublishedBy = "Likely published by orchestration **{0}** (logical port **{1}**, Send shape {2}), which sets {3} on the message.";

    /// <summary>Generator finding of a direct-bound route that a Send shape of a known orchestration sets the message type on, with the remaining properties still missing.</summary>
    public const string FindingLikelyPublisher = "Route **{0}** is likely published by orchestration **{1}**, which sets {2}; configuration cannot prove the values match.";

    /// <summary>Publishes section: the Send shapes of the selection's orchestrations that publish to the message box rather than to a named port (the routes whose Via is direct-bound).</summary>
    public const string PublishesHeader = "Publishes (direct-bound sends)";

    /// <summary>Publishes section introduction.</summary>
    public const string PublishesIntro = "These Send shapes publish to the MessageBox, not to a named port: whatever subscribes on the message type or on the context properties the message carries receives it. *Likely* means the subscriber filters only on properties this orchestration sets; configuration cannot prove the values match.";

    /// <summary>Publishes table heading: the Send shape.</summary>
    public const string SendShapeHeader = "Send shape";

    /// <summary>Publishes table heading: the message type the orchestration sets on its outgoing message.</summary>
    public const string SetsPropertiesHeader = "Sets properties";

    /// <summary>Publishes table heading: the Send ports and Send port groups whose route is this orchestration port.</summary>
    public const string SubscribersHeader = "Subscribers";

    /// <summary>Publishes table cell: a subscriber proven by the message type alone, its remaining properties unset.</summary>
    public const string SubscriberLikely = "{0} (likely)";

    /// <summary>Property row heading naming the publisher behind a direct-bound route on the orchestration port Article.</summary>
    public const string PublishedByRow = "Published by";

    /// <summary>Property row cell: the orchestration and Send shape that publish to the MessageBox.</summary>
    public const string PublishedByOrchestration = "orchestration {0} (Send shape {1})";

    /// <summary>Property row cell: as <see cref="PublishedByOrchestration"/>, for a publisher a Send shape proves by the message type alone.</summary>
    public const string PublishedByOrchestrationLikely = "orchestration {0} (Send shape {1}), likely";

    /// <summary>Publishes table cell in place of a message type that only the message carries at run time.</summary>
    public const string MessageTypeAtRunTime = "decided at run time";

    /// <summary>Correlation kind name used inside sentences and cells, lower case after a kind name.</summary>
    public const string CorrelationSequentialConvoy = "the next message of a sequential convoy (correlation set {0}, initialized by {1})";

    /// <summary>Correlation kind name used inside sentences and cells, lower case after a kind name.</summary>
    public const string CorrelationParallelConvoy = "the other message of a parallel convoy, when {1} arrived first (correlation set {0})";

    /// <summary>Initializer text of a parallel convoy: the receive that initializes the set when it arrives first.</summary>
    public const string CorrelationParallelInitializedBy = "{0}, when it arrives first";

    /// <summary>Correlation kind name used inside sentences and cells, lower case after a kind name.</summary>
    public const string CorrelationReply = "the reply to what {1} sent (correlation set {0})";

    /// <summary>Reason an orchestration-derived neighbour's subscriptions could not be read: the assembly was not deployed.</summary>
    public const string SubscriptionsNoAssemblyReason = "the management database stores no assembly for this orchestration";

    /// <summary>Reason an orchestration-derived neighbour's subscriptions could not be read: the orchestration has no designer model.</summary>
    public const string SubscriptionsNoDesignerModelReason = "the stored assembly holds no designer model for this orchestration";

    /// <summary>Reason an orchestration-derived neighbour's subscriptions could not be read: the designer model could not be deserialized.</summary>
    public const string SubscriptionsUnreadableReason = "the stored assembly could not be read";

    /// <summary>Reason an orchestration-derived neighbour's subscriptions could not be read: the management database read failed.</summary>
    public const string SubscriptionsAccessReason = "the stored assemblies could not be read from the management database (the SQL login needs SELECT on adpl_sat)";

    /// <summary>Reason an orchestration-derived neighbour was classified without reading its assembly: orchestration design generation was off.</summary>
    public const string SubscriptionsNotAttemptedReason = "the designer model was not read";

    /// <summary>Routing logic section text of a route whose send port is dynamic.</summary>
    public const string RoutingDynamic = "dynamic send port: the address is decided at run time";

    /// <summary>Routing logic section text of a route whose filter names a receive port missing in the group.</summary>
    public const string RoutingStale = "names a receive port that does not exist";

    /// <summary>Routing logic section text of a route the group no longer contains.</summary>
    public const string RoutingRemoved = "**{0}**: this route is no longer present in BizTalk.";

    /// <summary>Orchestration Article heading of the logical port table.</summary>
    public const string OrchestrationHeader = "Orchestration";

    /// <summary>Orchestration Article heading of the activation table - the ports that start an orchestration, with their filter.</summary>
    public const string ActivatedByHeader = "Activated by";

    /// <summary>Orchestration Article heading of the call and start table - the orchestrations and business rules this one invokes.</summary>
    public const string CallsHeader = "Calls or starts";

    /// <summary>Orchestration Article heading of the maps applied down the orchestration's bound ports.</summary>
    public const string BoundPortsHeader = "Bound ports";

    /// <summary>Orchestration Article heading and bullet label of the applied map.</summary>
    public const string MapHeader = "Map";

    /// <summary>Orchestration Article heading of the schema a map transforms from.</summary>
    public const string SourceSchemaHeader = "Source schema";

    /// <summary>Orchestration Article heading of the schema a map produces.</summary>
    public const string TargetSchemaHeader = "Target schema";

    /// <summary>Map Article heading of the list of orchestrations that reference the map and the bound ports where they are applied.</summary>
    public const string UsedByHeader = "Used by";

    /// <summary>Processing section text when no orchestration takes part and no map is applied.</summary>
    public const string NoProcessing = "No orchestration takes part in this selection and no map is applied on its ports.";

    /// <summary>Processing section paragraph heading of orchestrations.</summary>
    public const string Orchestrations = "Orchestrations";

    /// <summary>Processing section paragraph heading of applied maps.</summary>
    public const string Maps = "Maps";

    /// <summary>Send ports table heading: the send port name.</summary>
    public const string SendPortHeader = "Send port";

    /// <summary>Property row heading and value of a send port retry policy.</summary>
    public const string RetryHeader = "Retry";

    /// <summary>Retry policy value: retry count and retry interval.</summary>
    public const string RetryFormat = "{0} × {1} min";

    /// <summary>Send ports table heading: the port's backup transport adapter.</summary>
    public const string BackupTransport = "Backup transport";

    /// <summary>Send ports table heading: the port's transport adapter.</summary>
    public const string PrimaryTransport = "Primary transport";

    /// <summary>Send side section text when no route of the selection has a resolvable destination.</summary>
    public const string NoSendSide = "No send port takes part in this selection.";

    /// <summary>Table cell of a dynamic send port, which has no static transport address.</summary>
    public const string Dynamic = "dynamic";

    /// <summary>Mermaid send port node label qualifier that indicates a dynamic send port.</summary>
    public const string DynamicLabel = "Dynamic";

    /// <summary>Mermaid send port node label: how many routes a send port grouping node holds.</summary>
    public const string RoutesCount = "{0} routes";

    /// <summary>Phase sub-heading of the pipeline stage tables.</summary>
    public const string PipelineStages = "Pipeline stages";

    /// <summary>Pipeline stage table heading.</summary>
    public const string StageHeader = "Stage";

    /// <summary>Pipeline stage table heading.</summary>
    public const string ComponentHeader = "Component";

    /// <summary>Pipeline stage table heading.</summary>
    public const string TypeHeader = "Type";

    /// <summary>Subsection heading above the redacted adapter configuration.</summary>
    public const string Configuration = "Configuration";

    /// <summary>Heading of the hosts a route runs through.</summary>
    public const string HostsInvolved = "Hosts";

    /// <summary>Send port table heading: the port properties on which tracking is enabled.</summary>
    public const string TrackingEnabledOn = "Tracking enabled on";

    /// <summary>Table heading: the ports on which failed message routing is enabled.</summary>
    public const string FailedMessageRoutingOn = "Failed message routing on";

    /// <summary>Orchestration bound port table heading and bullet label of the port breaking transmission on failure.</summary>
    public const string StopOnFailureOn = "Stops on failure";

    /// <summary>Retry policies heading: how often BizTalk retries a failed transmission.</summary>
    public const string RetryPolicies = "Retry";

    /// <summary>Note pointing the person to the Relationships panel of the Article for the linked Resources and Log Views.</summary>
    public const string LinkedResourcesNote = "The linked Gallerel Resources and Log Views are listed in the Relationships panel of this Article.";

    /// <summary>Neighbours section heading: other subscribers of the same receive ports.</summary>
    public const string NeighboursAlsoSubscribe = "Other subscribers of the same receive ports";

    /// <summary>Neighbours section heading: where the routes continue.</summary>
    public const string NeighboursContinuesIn = "Continues in";

    /// <summary>Neighbours section heading: the applications referenced.</summary>
    public const string NeighboursReferencedApplications = "Referenced applications";

    /// <summary>Neighbours section text when no other subscriber shares a receive port with the selection.</summary>
    public const string NeighboursNone = "No other subscriber shares a receive port with this selection.";

    /// <summary>Neighbours and processing tables: names the Integration Article of a shared port, so the person sees which other integration shares it.</summary>
    public const string DocumentedIn = "documented in {0}";

    /// <summary>Neighbours and processing tables cell in place of an Integration Article slug: generated at a later run, when the Article of the shared port exists.</summary>
    public const string NotDocumentedYet = "not documented yet";

    /// <summary>Findings rule: a route that subscribes on the message type only and has no resolvable publisher.</summary>
    public const string FindingMessageTypeOnly = "Route **{0}** subscribes on message type only; its publisher cannot be resolved from configuration.";

    /// <summary>Findings rule: a direct-bound receive port with no resolvable source.</summary>
    public const string FindingDirectBound = "Logical port **{0}** of orchestration **{1}** is direct-bound; its source cannot be resolved from configuration.";

    /// <summary>Findings rule: a direct-bound receive port with a filter branch that names no receive port.</summary>
    public const string FindingDirectBoundPartly = "Logical port **{0}** of orchestration **{1}** is direct-bound and a branch of its filter names no receive port; other publishers are possible.";

    /// <summary>Findings rule: a direct-bound receive port whose activation filter and correlated receives could not be read.</summary>
    public const string FindingFilterNotRead = "The activation filter and correlated receives of orchestration **{1}** (logical port **{0}**) were not read: {2}. The route shows the message type only.";

    /// <summary>Findings rule: a route whose filter names a receive port the group does not contain.</summary>
    public const string FindingStaleReceivePort = "Route **{0}** names receive port **{1}**, which does not exist in this group.";

    /// <summary>Findings rule: a dynamic send port of the selection.</summary>
    public const string FindingDynamicSendPort = "Send port **{0}** is dynamic; the target address is decided at run time.";

    /// <summary>Findings rule: a route that existed when this Article was documented but no longer exists in the group.</summary>
    public const string FindingRouteRemoved = "Route **{0}** of the selection is no longer present in BizTalk.";

    /// <summary>Text of the findings section when nothing was noted.</summary>
    public const string FindingsNone = "No findings.";

    /// <summary>Tag the generator puts on an Article whose selection no longer matches anything in BizTalk: the page reads as retired, without deleting a document a person may still have filed against.</summary>
    public const string RetiredTag = "BizTalk: Retired";

    /// <summary>Banner of a retired Article: the generator takes none of the routes it holds any more, and its generated sections are kept frozen (a person's own sections are not the generator's to delete).</summary>
    public const string RetiredBanner = "> **No longer present in BizTalk since {0}.** None of the routes of this Article's selection was found in the BizTalk group at the last generation run. The generated sections below are frozen as they were; your own sections are kept. Delete the Article when it is no longer needed, or edit its selection if the integration moved.";

    /// <summary>Orchestration design node: start of the workflow.</summary>
    public const string DesignStart = "Start";

    /// <summary>Orchestration design node: end of the workflow.</summary>
    public const string DesignEnd = "End";

    /// <summary>Effect cell: a shape that receives a message from a linked port.</summary>
    public const string DesignReceive = "Receive";

    /// <summary>Orchestration design node: a receive shape that can start the orchestration.</summary>
    public const string DesignReceiveActivating = "Receive (activates)";

    /// <summary>Effect cell: a shape that sends a message over a linked port.</summary>
    public const string DesignSend = "Send";

    /// <summary>Effect cell: a decision shape.</summary>
    public const string DesignDecide = "Decide";

    /// <summary>Effect cell: a listen shape.</summary>
    public const string DesignListen = "Listen";

    /// <summary>Effect cell: a loop shape.</summary>
    public const string DesignLoop = "Loop";

    /// <summary>Effect cell: a loop that tests its condition at the bottom and runs the body at least once.</summary>
    public const string DesignRepeat = "repeat";

    /// <summary>Effect cell: the graceful way out of the enclosing loop.</summary>
    public const string DesignExit = "exit";

    /// <summary>Effect cell: a scope shape.</summary>
    public const string DesignScope = "Scope";

    /// <summary>Effect cell: an atomic transaction scope, whose compensation runs in its own transaction.</summary>
    public const string DesignScopeAtomic = "Scope (atomic)";

    /// <summary>Effect cell: a long-running transaction scope, whose compensation runs in its own transaction once the scope committed.</summary>
    public const string DesignScopeLongRunning = "Scope (long running)";

    /// <summary>Effect cell: a group shape: a labeled section without its own transaction or exception context.</summary>
    public const string DesignGroup = "Group";

    /// <summary>Effect cell: a catch block of a scope or group.</summary>
    public const string DesignCatch = "Catch";

    /// <summary>Effect cell: the compensation block of a scope.</summary>
    public const string DesignCompensation = "Compensation";

    /// <summary>Scope subgraph title: the handler the exception passes on to.</summary>
    public const string DesignOnException = "on exception";

    /// <summary>Scope subgraph title: the handler that undoes a committed scope.</summary>
    public const string DesignOnCompensate = "on compensate";

    /// <summary>Effect cell: a parallel actions shape.</summary>
    public const string DesignParallel = "Parallel";

    /// <summary>Effect cell: a synchronization point of parallel paths.</summary>
    public const string DesignJoin = "Join";

    /// <summary>Effect cell: a construct message block.</summary>
    public const string DesignConstruct = "Construct";

    /// <summary>Effect cell: a message assignment denoted by a transform.</summary>
    public const string DesignTransform = "Transform";

    /// <summary>Effect cell: a message assignment.</summary>
    public const string DesignAssign = "Assign";

    /// <summary>Effect cell: a call to an orchestration or business rule.</summary>
    public const string DesignCall = "Call";

    /// <summary>Effect cell: a start of a new orchestration instance.</summary>
    public const string DesignStartOrchestration = "Start orchestration";

    /// <summary>Effect cell: a single expression shape.</summary>
    public const string DesignExpression = "Expression";

    /// <summary>Effect cell: a delay shape.</summary>
    public const string DesignDelay = "Delay";

    /// <summary>Effect cell: a terminate shape.</summary>
    public const string DesignTerminate = "Terminate";

    /// <summary>Effect cell: a throw shape.</summary>
    public const string DesignThrow = "Throw";

    /// <summary>Effect cell: a suspend shape.</summary>
    public const string DesignSuspend = "Suspend";

    /// <summary>Effect cell: a compensate shape.</summary>
    public const string DesignCompensate = "Compensate";

    /// <summary>Caption of the shape count of the design summary.</summary>
    public const string DesignShapes = "shapes";

    /// <summary>Caption of the shape count when the orchestration holds exactly one shape (plural otherwise).</summary>
    public const string DesignShape = "shape";

    /// <summary>Caption of the logical port count of the design summary.</summary>
    public const string DesignLogicalPorts = "logical ports";

    /// <summary>Caption of the logical port count when the orchestration holds exactly one port (plural otherwise).</summary>
    public const string DesignLogicalPort = "logical port";

    /// <summary>Orchestration design heading of the facts: the orchestration name, its shape count and its logical port count.</summary>
    public const string DesignFacts = "Orchestration **{0}**: {1} {2}, {3} {4}. The diagram is rendered from the orchestration's designer model (ODX) in the deployed assembly; shape names are shown, expression code is not.";

    /// <summary>Orchestration design heading when nested bodies were collapsed into counts.</summary>
    public const string DesignCollapsed = "The design has more shapes than the diagram limit; nested bodies are collapsed into counts.";

    /// <summary>The designer image on the orchestration design heading, above the Mermaid it draws; <c>{0}</c> is its name on this Article's picture list page, which turns it into the /pictures/{id} address at publish time; the file stays beside the Article's own Markdown file.</summary>
    public const string DesignImageLink = "![Orchestration designer image]({0})";

    /// <summary>Comment in front of the Mermaid: the ODX hash, which lets a person tell the same ODX from a changed one without parsing the document.</summary>
    public const string DesignOdxHash = "<!-- odx-sha256: {0} -->";

    /// <summary>Orchestration design section text when the design is on but the ODX was not fetched; <c>{0}</c> is the reason, joined from the per-Article warnings of the run.</summary>
    public const string DesignUnavailable = "> Orchestration design not available: {0}";

    /// <summary>Design reason of the entry where nothing happened and no warning was written either (a selection the run resolved to nothing, e.g. BizTalkSearch="zzznomatch").</summary>
    public const string DesignUnavailableNoReason = "no BizTalk Monitoring Agent Resource provides it for this orchestration.";

    /// <summary>Design reason when the run was made without the agent on purpose - each other branch names a cause the person can act on.</summary>
    public const string DesignOffReason = "the run was made with Orchestration design set to None. Run again with ODX as Mermaid to draw it.";

    /// <summary>Design reason when the run had no agent to fetch from.</summary>
    public const string DesignNoAgentReason = "the run had no BizTalk Monitoring Agent (Add Monitoring on the Options step). Run again with one to fetch it.";

    /// <summary>Design reason when none of the agent's Orchestration Resources named the orchestration.</summary>
    public const string DesignNoResourceReason = "no Orchestration Resource of the BizTalk Monitoring Agent matched this orchestration.";

    /// <summary>Design reason when the agent named the orchestration but has no ODX for it (e.g. a shipped orchestration, or an assembly outside the GAC).</summary>
    public const string DesignNoOdxReason = "the BizTalk Monitoring Agent has no ODX for this orchestration (a shipped orchestration, or an assembly outside the GAC).";

    /// <summary>Generator finding when no agent Resource matched the orchestration; the warning says which orchestration.</summary>
    public const string DesignNoResourceWarning = "Orchestration '{0}': no Orchestration Resource of the BizTalk Monitoring Agent matched it, so its design was not fetched.";

    /// <summary>Generator finding when an Orchestration Resource matched but the fetch of its design failed; the reason is the fetcher's message.</summary>
    public const string DesignFetchWarning = "Orchestration '{0}' (Resource '{1}'): the design could not be fetched: {2}";

    /// <summary>Generator finding when the design fetch failed because of the image download: the Mermaid is drawn, comments and layout are lost.</summary>
    public const string DesignImageNotFetchedWarning = "Orchestration '{0}': the design is drawn without the designer image, which only the BizTalk Monitoring Agent provides: {1}";

    /// <summary>Generator finding when the designer image could not be stored after the fetch; <c>{0}</c> is the orchestration, <c>{1}</c> the reason: the Article is updated anyway, only the picture is missing.</summary>
    public const string DesignImageWarning = "Orchestration '{0}': the designer image could not be stored: {1}";

    /// <summary>Warning when an image already on the Article could not be brought under the run's tag (<c>{0}</c> name, <c>{1}</c> the reason): the image stays untagged, the cleanup skips untagged images, and the warning repeats on every run until the tag put succeeds.</summary>
    public const string DesignImageTagWarning = "Designer image {0}: a tag could not be put on it: {1}. The next run tries again.";

    /// <summary>The name the designer image is stored under.</summary>
    public const string DesignImageTitle = "Orchestration design: {0}";

    /// <summary>The designer image's file description; <c>{0}</c> the orchestration's full name, <c>{1}</c> the Agent Log Agent the design was fetched through.</summary>
    public const string DesignImageDescription = "Designer image of BizTalk orchestration {0}, fetched from the BizTalk Monitoring Agent by the BizTalk Article generator (Log Agent {1}). Replaced when the orchestration's ODX changes.";

    /// <summary>Generation options table header.</summary>
    public const string GeneratorHeader = "Generator";

    /// <summary>Generation options table header.</summary>
    public const string ExtractorHeader = "Extractor";
    
    /// <summary>Generation options table header.</summary>
    public const string EnvironmentHeader = "Environment";

    /// <summary>Generation options table header.</summary>
    public const string ModelHashHeader = "Model hash";

    /// <summary>Generation options table cell.</summary>
    public const string GeneratorName = "BizTalkArticleGenerator";

    /// <summary>Generation options section introduction.</summary>
    public const string OptionsIntro = "Generated with these options. Run the generation again with the same options to reproduce this document.";

    /// <summary>Generation options table header.</summary>
    public const string OptionHeader = "Option";

    /// <summary>Generation options table cell.</summary>
    public const string OptionTransportLoopbacks = "Follow transport loopbacks";

    /// <summary>Generation options table cell.</summary>
    public const string OptionPipelineStages = "Pipeline stages and components";

    /// <summary>Generation options table cell.</summary>
    public const string OptionConfiguration = "Pipeline and adapter configuration (redacted)";

    /// <summary>Generation options table cell.</summary>
    public const string OptionOrchestrationDesign = "Orchestration design";

    /// <summary>Generation options table cell.</summary>
    public const string OptionIntegrationKeyPattern = "Integration Key pattern";

    /// <summary>Generation options table cell: the repository system the Articles are stored in.</summary>
    public const string OptionRepositorySystem = "Repository System of {0}";

    /// <summary>Label of the orchestration design option None in the generation options table and search output.</summary>
    public const string OrchestrationDesignNoneText = "None";

    /// <summary>Label of the orchestration design option Mermaid in the generation options table and search output.</summary>
    public const string OrchestrationDesignOdxText = "ODX as Mermaid";

    /// <summary>Label of the orchestration design option Mermaid and image in the generation options table and search output.</summary>
    public const string OrchestrationDesignOdxAndImageText = "ODX as Mermaid and designer image";

    /// <summary>Block kind name: a receive port.</summary>
    public const string BlockKindReceivePort = "Receive port";

    /// <summary>Block kind name: a send port.</summary>
    public const string BlockKindSendPort = "Send port";

    /// <summary>Block kind name: an orchestration.</summary>
    public const string BlockKindOrchestration = "Orchestration";

    /// <summary>Block kind name: a custom pipeline.</summary>
    public const string BlockKindPipeline = "Pipeline";

    /// <summary>Block kind name: a map.</summary>
    public const string BlockKindMap = "Map";

    /// <summary>Building block Article text when the selection matches nothing in the group.</summary>
    public const string BlockNotFound = "{0} **{1}** is not present in this BizTalk group.";

    /// <summary>Building block Article property row heading: the assembly the artifact is deployed in.</summary>
    public const string Assembly = "Assembly";

    /// <summary>Pipeline Article property row heading.</summary>
    public const string Description = "Description";

    /// <summary>Pipeline Article property row heading.</summary>
    public const string Kind = "Kind";

    /// <summary>Pipeline kind wording of a pipeline shipped with BizTalk.</summary>
    public const string SystemPipeline = "Shipped with BizTalk";

    /// <summary>Send port Article property row heading of the port priority.</summary>
    public const string Priority = "Priority";

    /// <summary>Send port Article property row heading: whether the port stops sending on failure.</summary>
    public const string StopSendingOnFailure = "Stop sending on failure";

    /// <summary>Heading of the send port groups.</summary>
    public const string SendPortGroups = "Send port groups";

    /// <summary>Send port Article property row heading of enlisted filter subscriptions.</summary>
    public const string Filter = "Filter";

    /// <summary>Resource link table column header: the BizTalk receive or send port a Resource watches.</summary>
    public const string PortHeader = "Port";

    /// <summary>Column heading of the logical port table: the orchestration port, and on the overview table which ones took part in the selection.</summary>
    public const string LogicalPortHeader = "Logical port";

    /// <summary>Logical port table lead-in: a logical port is the orchestration's port; its binding names the BizTalk port.</summary>
    public const string LogicalPortsIntro = "A logical port is the orchestration's own port; **Bound to** names the BizTalk receive or send port that connects it. A message on an activating port starts a new instance of the orchestration, through its activating Receive shape, when it passes that shape's activation filter.";

    /// <summary>Waits section lead-in: the messages an instance receives after it has started.</summary>
    public const string WaitsForIntro = "Once an instance has started, it also waits for these messages. BizTalk delivers only those whose correlation properties have the same values as the messages that started the instance.";

    /// <summary>Column heading of the logical port table: messages received or sent.</summary>
    public const string PolarityHeader = "Direction";

    /// <summary>Column heading of the logical port table: a BizTalk port, or a linked orchestration or business rule.</summary>
    public const string BindingHeader = "Binding";

    /// <summary>Column heading of the logical port table: the BizTalk receive or send port a logical port is bound to.</summary>
    public const string BoundToHeader = "Bound to";

    /// <summary>Column heading of the activation table: the logical port a subscription attaches to.</summary>
    public const string ActivatesHeader = "Activates";

    /// <summary>Column heading of the activation table: the Receive shape a subscription activates, on an orchestration with more than one.</summary>
    public const string ActivatingReceiveHeader = "Activating Receive shape";

    /// <summary>Column heading of the activation table and the start paragraph of an orchestration Article: the message content filter that selects which messages start an instance.</summary>
    public const string ActivationFilterHeader = "Activation filter";

    /// <summary>Activation filter value when the orchestration was deployed without an assembly or the management database could not be read.</summary>
    public const string ActivationFilterNotRead = "not read";

    /// <summary>Activation filter value of a direct-bound port: only the port name differs from <see cref="ActivationFilterNone"/>'s nothing.</summary>
    public const string ActivationFilterNoneBound = "No filter: only messages from {0}";

    /// <summary>Activation filter value of a direct-bound port whose sources were not read (<see cref="ActivationFilterNotRead"/>).</summary>
    public const string ActivationFilterNoneDirect = "No filter: any publisher of this message type";

    /// <summary>Activation filter value when the subscription has no subscriptions filter: every message of the activating port starts an instance.</summary>
    public const string ActivationFilterNone = "No filter";

    /// <summary>Activation filter value of a port bound to a receive port: which messages of that port start an instance.</summary>
    public const string ActivationFilterBound = "From {0} only: {1}";

    /// <summary>Column heading of the correlated receives table and the section list item of an orchestration Article: the logical port the message comes through.</summary>
    public const string WaitsForHeader = "Waits for (correlated receives)";

    /// <summary>Column heading of the correlated receives table.</summary>
    public const string ReceiveShapeHeader = "Receive shape";

    /// <summary>Column heading of the correlated receives table: the message type, or "a message" when the receive carries no message type filter.</summary>
    public const string MessageTypeHeader = "Message type";

    /// <summary>Column heading of the correlated receives table: the correlation set, written as its bare name so the column stays narrow.</summary>
    public const string CorrelationSetHeader = "Correlation set";

    /// <summary>Column heading of the correlated receives table: the message context properties the correlation set binds its messages with.</summary>
    public const string CorrelatedOnHeader = "Correlated on";

    /// <summary>Column heading of the correlated receives table: what makes an orchestration instance wait for its message.</summary>
    public const string CorrelationKindHeader = "Kind";

    /// <summary>Kind cell of a correlation whose set the activation shape initializes: the instance's partner always comes from another instance.</summary>
    public const string CorrelationKindSequentialConvoy = "Sequential convoy";

    /// <summary>Kind cell of a correlation whose set another first receive on the same port initializes: which message starts an instance depends on run time.</summary>
    public const string CorrelationKindParallelConvoy = "Parallel convoy";

    /// <summary>Kind cell of a correlation on one of message properties the send shape always sets: the reply.</summary>
    public const string CorrelationKindReply = "Reply";

    /// <summary>Column heading of the correlated receives table: the shape that initializes the correlation set.</summary>
    public const string InitializedByHeader = "Initialized by";

    /// <summary>Notice of an orchestration Article whose activation filters and correlated receives could not be read: the table and the list are absent and the bare port listing is the only rendering; {0} is the verified reason.</summary>
    public const string SubscriptionsNotReadNote = "> The activation filters and correlated receives of this orchestration were not read: {0}.";

    /// <summary>Column heading of the receive location table and the receive location section title of an orchestration Article.</summary>
    public const string Locations = "Receive locations";

    /// <summary>Heading of the routes that subscribe.</summary>
    public const string SubscribingRoutes = "Subscribing routes";

    /// <summary>Bullet text of a pipeline file that contains no stages or components.</summary>
    public const string PassThrough = "Pass-through: no stages with components.";

    /// <summary>Label for a cell in a resource table with the text: Time window (e.g. 09:00–17:00).</summary>
    public const string ServiceWindow = "Service window";

    /// <summary>Label to set to indicate a setting that requires ordered delivery.</summary>
    public const string OrderedDelivery = "Ordered delivery";

    /// <summary>Word in documentation for Receive port, Orchestration Receive port section, Send Port Group filter list.</summary>
    public const string Receive = "Receive";

    /// <summary>Word in documentation for Send port - BizTalk artifact.</summary>
    public const string Send = "Send";
}
