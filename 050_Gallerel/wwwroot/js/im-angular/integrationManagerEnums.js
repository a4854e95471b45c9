// Enumerations the page scripts share, with the numbers the Web API sends.

// State of a call to the API (the views compare connection.state with enumState.Loading).
var enumState = { Idle: 0, Loading: 1, Done: 2, Error: 3 };

// MonitorStatusCode: the state of a resource or monitor view.
var StatusCodeHelper = {
    names: { '-1': 'Nothing to monitor', 0: 'OK', 1: 'Warning', 2: 'Error', 3: 'Unavailable', 4: 'Connection error', 5: 'Critical error' },
    icons: { '-1': 'fa-circle-minus text-black-50', 0: 'fa-circle-check text-success', 1: 'fa-triangle-exclamation text-warning', 2: 'fa-circle-xmark text-danger', 3: 'fa-circle-question text-secondary', 4: 'fa-plug-circle-xmark text-dark', 5: 'fa-skull text-danger' },
    getName: function (statusCode) {
        return StatusCodeHelper.names[statusCode] || '';
    },
    // HTML for ng-bind-html: the state's icon (of a code, or of a resource's state) with its name as title;
    // options.allowNothingToMonitor shows -1 too.
    getIcon: function (statusCode, title, options) {
        if (statusCode !== null && typeof statusCode === 'object') statusCode = StatusCodeHelper.getVirtualStatusCode(statusCode);
        if (statusCode == null || (statusCode == -1 && !(options && options.allowNothingToMonitor))) return '';
        var name = title || StatusCodeHelper.getName(statusCode);
        return '<i class="fas fa-fw ' + StatusCodeHelper.icons[statusCode] + '" title="' + name + '"></i><span class="sr-only">' + name + '</span>';
    },
    // A resource's state (the views read these as statusCodeHelper): the one its expected states make of the reported
    // one (ExpectedStatusCode), its icon (titled with the reported one where they differ), its auto-healing icon and a
    // state's row colour. getIcon takes a resource too.
    getVirtualStatusCode: function (resource) { return resource.ExpectedStatusCode != null ? resource.ExpectedStatusCode : resource.StatusCode; },
    getStatusIcon: function (resource) {
        var code = StatusCodeHelper.getVirtualStatusCode(resource), name = StatusCodeHelper.getName(code);
        return StatusCodeHelper.getIcon(code, code == resource.StatusCode ? name : name + ' (reported: ' + StatusCodeHelper.getName(resource.StatusCode) + ')', { allowNothingToMonitor: true });
    },
    getAutoHealingIcon: function (resource) { return resource.UsingAutoHealing ? '<i class="fas fa-fw fa-kit-medical" title="Auto healing"></i>' : ''; },
    getBackgroundClass: function (statusCode) { return { 0: 'bg-success', 1: 'bg-warning', 2: 'bg-danger', 3: 'bg-light', 4: 'bg-dark' }[statusCode] || ''; }
};

// CustomMetaDataRepositoryTypes (flags, one at a time): a type's name, its plural and its icon (the sidebar's; HTML for
// ng-bind-html), for the custom metadata pages and editor.
var CustomMetaDataRepositoryTypeHelper = {
    types: {
        0x1: ['Integration', 'Integrations', 'fas fa-puzzle-piece'], 0x2: ['Service', 'Services', 'fas fa-gear'], 0x4: ['Message Type', 'Message Types', 'far fa-file'],
        0x8: ['End Point', 'End Points', 'fas fa-sign-in-alt'], 0x10: ['System', 'Systems', 'fas fa-cube'], 0x20: ['Contract', 'Contracts', 'far fa-handshake'],
        0x40: ['Resource', 'Resources', 'far fa-lightbulb'], 0x80: ['Article', 'Articles', 'far fa-newspaper'], 0x100: ['BPM', 'BPMs', 'fas fa-bars-progress'],
        0x200: ['Domain', 'Domains', 'fas fa-users-between-lines'], 0x400: ['Map', 'Maps', 'fas fa-circle-nodes'], 0x800: ['C4 Diagram', 'C4 Diagrams', 'fas fa-chart-diagram'],
        0x1000: ['Mapify', 'Mapify', 'fas fa-circle-nodes'], 0x2000: ['User', 'Users', 'far fa-user'], 0x4000: ['C4 Diagram Set', 'C4 Diagram Sets', 'fas fa-sitemap'],
        0x8000: ['Environment', 'Environments', 'fas fa-globe']
    },
    getName: function (type) { return (CustomMetaDataRepositoryTypeHelper.types[type] || [''])[0]; },
    getNamePlural: function (type) { return (CustomMetaDataRepositoryTypeHelper.types[type] || ['', ''])[1]; },
    getIcon: function (type) {
        var t = CustomMetaDataRepositoryTypeHelper.types[type];
        return t ? '<i class="fa-fw ' + t[2] + '" title="' + t[0] + '"></i>' : '';
    }
};

// CustomMetaDataType: the icon of a custom metadata's data type (HTML for ng-bind-html).
var CustomMetaDataHelper = {
    icons: {
        0: 'fas fa-font', 1: 'fas fa-align-left', 2: 'fas fa-link', 3: 'far fa-square-caret-down', 4: 'fas fa-list-check', 5: 'far fa-square-check', 6: 'fas fa-table',
        7: 'fas fa-paperclip', 8: 'far fa-clock', 9: 'far fa-calendar', 10: 'far fa-file-lines', 11: 'fas fa-diagram-project', 12: 'fas fa-hashtag', 14: 'far fa-image',
        15: 'far fa-file', 16: 'fas fa-up-right-from-square'
    },
    getIcon: function (dataType) { return '<i class="fa-fw ' + (CustomMetaDataHelper.icons[dataType] || 'fas fa-tag') + '"></i>'; }
};

// MapType: the kinds of item on a map (MapObject.Type) as the Web API numbers them, by the enumeration's names
// (MapTypeEnum.Service ..., as the views name them); MapHelper: their names (shown with spaces between the words),
// plurals and icons (HTML for ng-bind-html).
var MapTypeEnum = (function (list) {
    var values = {};
    list.split(',').forEach(function (entry) { var pair = entry.split(' '); values[pair[1]] = +pair[0]; });
    return values;
})(
        '1 Integration,2 System,3 Service,4 Contract,5 TransportContract,6 MessageType,7 EndPoint,8 BPM,9 Domain,' +
        '10 CustomMetaData,11 Article,12 ArticleTag,13 ComponentType,14 C4DiagramSet,15 C4Diagram,100 Resource,' +
        '101 MonitorView,102 MonitorAgent,103 Application,104 Category,105 Alarm,200 LogView,201 LogAgent,' +
        '202 SearchField,203 SearchFieldExpression,204 LogStatusCode,205 DisplayFieldConfiguration,206 DisplayField,' +
        '300 Stylesheet,301 Role,302 UserNotification,303 TimeIntervalConfiguration,304 TimeInterval,305 Schema,' +
        '306 EndPointInProcess,307 MonitorApplication,308 MonitorCategory,309 ConnectedComponentType,310 C4DiagramNode,' +
        '311 MonitorAlarm,312 MonitorSource,313 LogAgentSource,314 StyleSheet,315 Messagetype,316 Endpoint,317 Bpm,' +
        '318 Customfield,319 AssetArticleReference,320 FileAssetArticleReference,321 Componenttype,322 Monitorview,' +
        '323 Alarmplugin,324 Displayfieldconfiguration,325 Usernotification,326 Source,327 Logview,328 Logagent,' +
        '329 Displayfield,330 Timeintervalconfig,331 Logagentvalue,332 Searchfield,333 Searchfieldexpression,' +
        '334 Stylesheets,335 User,336 ActiveDirectoryGroup,337 Policy,338 Claim,339 Timeintervaldefinition,340 Tag,' +
        '341 ApplicationGroup,342 Component,343 TransportJob,344 LogicalOperation,345 EndpointGroup,346 ComponentGroup,' +
        '347 Zone,348 C4NodeEntity,349 Logging,350 MessageInformation,351 MessageContext,352 SPN,353 MessageBodyValue,' +
        '354 VisualizationParticipantDetails,355 Message,356 MessageBody,357 VisualizationParticipant,' +
        '358 MessageTypeVersion,359 ExpressionType,360 SPNGroup,361 Visualization,362 VisualizationParticipantGroup,' +
        '363 Location,364 MsgDefinition,365 InterchangeProcessType,366 ServiceInstance,367 Activity,' +
        '368 ServiceOperation,369 MessageFlow,370 FlowSegment,371 LatestStateLocation,372 LatestEndpointHealthStatus,' +
        '373 LatestLocationHealthStatus,374 LatestLocationActivityHealthStatus,375 LatestStateMessageFlow,' +
        '376 LatestStateServiceInstance,377 ServiceContract,378 ProcessingContext,379 ExecutionInstance,380 Artifact,' +
        '381 Context,382 Properties,383 Data,384 ErrorData,385 ErrorProperties,386 Environment,387 ProcessingServer,' +
        '388 Process,389 ProcessStep,390 ProcessTrigger,391 ProcessGroup,392 Profile,393 Server,394 ActivityInstance,' +
        '395 Operation,396 Protocol,397 Step,398 Module,399 ServiceGroup,400 Action,401 Setting,402 Rule,403 Workflow,' +
        '404 Trigger,405 Schedule,406 Template,407 TemplateVersion,408 Parameter,409 MapifyField,410 EventDetail,' +
        '411 EventComment,412 Repository,413 ResourceDetail,414 ResourceDynamicValue,415 NotProcessable,416 Map,' +
        '417 Receiver,418 SendPort,419 Backend,420 BackendInformation,421 ReceivePort,422 Listener,423 SchemaType,' +
        '424 ListenerInformation,425 OrchestrationType,426 ProcessingSend,427 OrchestrationSend,428 ProcessingReceive,' +
        '429 OrchestrationReceive,430 ProcessingBackend,431 SchemaReferencedByMapType,432 MonitorViews,433 Categories,' +
        '434 LogViews,435 Resources,436 Applications,437 Placeholders,438 Expressions,439 Status,440 DisplayFields,' +
        '441 TimeIntervals,442 MachineNames,443 All,444 Diagram4SetType,445 Diagram4Type,446 MessageView,' +
        '447 LogMessageView,448 LogAgentValueView,449 TimeIntervalConfig,450 CustomValues,451 RepositoryRelation,' +
        '452 ArticleReference,453 Asset,454 Expression,455 MonitorHistoryItem,456 ResourceOwner,457 SnapshotItem,' +
        '458 SharedAsset,459 File,460 C4ComponentType,461 NotSet,462 BPMDataTransform,463 MapTypeStencil,' +
        '464 MapTypeChart,465 ImageAsset,466 FileAsset,467 Link,468 RuleMapify,469 MessageBox,470 StringDictionary,' +
        '471 UserPermission,472 OrchestrationInstance,473 OrchestrationService,474 Unknown,475 View,476 Queue,477 Alert,' +
        '478 subscription');

var MapHelper = {
    names: (function () {
        var names = {};
        Object.keys(MapTypeEnum).forEach(function (name) { names[MapTypeEnum[name]] = name.replace(/([a-z])([A-Z])/g, '$1 $2'); });
        return names;
    })(),
    icons: { 1: 'fas fa-puzzle-piece', 2: 'fas fa-cube', 3: 'fas fa-gear', 4: 'far fa-handshake', 6: 'far fa-file', 7: 'fas fa-sign-in-alt', 8: 'fas fa-bars-progress', 9: 'fas fa-users-between-lines',
        11: 'far fa-newspaper', 14: 'fas fa-sitemap', 15: 'fas fa-chart-diagram', 100: 'far fa-lightbulb', 335: 'far fa-user', 416: 'fas fa-circle-nodes' },
    getName: function (type) { return MapHelper.names[type] || ''; },
    getPlural: function (type) { var name = MapHelper.getName(type); return /s$/.test(name) ? name : name.replace(/y$/, 'ie') + 's'; },
    getIcon: function (type) { return '<i class="fa-fw ' + (MapHelper.icons[type] || 'far fa-circle') + '" title="' + MapHelper.getName(type) + '"></i>'; }
};

// A name and an icon (HTML for ng-bind-html) by number: the helpers below, which the views read by their lowercase names
// (gallerelApp.js). icons[value] is a Font Awesome icon (its style and name), or [icon, colour class].
function EnumHelper(names, icons) {
    var helper = {
        names: names,
        getName: function (value) { return names[value] == null ? '' : names[value]; },
        getIcon: function (value) {
            var icon = [].concat(icons[value] || 'far fa-circle-question');
            return '<i class="fa-fw ' + icon.join(' ') + '" title="' + helper.getName(value) + '"></i>';
        }
    };
    return helper;
}

// EventDirection (018's Log.EventDirection, an event's direction flags): below 2048 the interface's (getName, getIcon),
// from 2048 up the system's bits (getBizTalkName, getBizTalkIcon: the names of the bits set).
var EventDirectionHelper = EnumHelper(
    { 0: 'Unknown', 1: 'Incoming Interface', 2: 'Outgoing Interface', 4: 'Request', 8: 'Response', 16: 'External Interface', 32: 'Internal Interface', 64: 'Process',
        5: 'Incoming Request', 6: 'Outgoing Request', 9: 'Incoming Response', 10: 'Outgoing Response', 17: 'External Incoming Interface', 18: 'External Outgoing Interface',
        21: 'External Request Incoming', 22: 'External Request Outgoing', 25: 'External Response Incoming', 26: 'External Response Outgoing',
        33: 'Internal Incoming Process', 34: 'Internal Outgoing Process', 65: 'Incoming Process', 66: 'Outgoing Process' },
    { 0: 'fas fa-question', 1: 'fas fa-arrow-right-to-bracket', 2: 'fas fa-arrow-right-from-bracket', 4: 'fas fa-reply fa-flip-horizontal', 8: 'fas fa-reply', 16: 'fas fa-globe', 32: 'fas fa-house', 64: 'fas fa-gears',
        5: 'fas fa-arrow-right-to-bracket', 6: 'fas fa-arrow-right-from-bracket', 9: 'fas fa-arrow-right-to-bracket', 10: 'fas fa-arrow-right-from-bracket', 17: 'fas fa-arrow-right-to-bracket', 18: 'fas fa-arrow-right-from-bracket',
        21: 'fas fa-arrow-right-to-bracket', 22: 'fas fa-arrow-right-from-bracket', 25: 'fas fa-arrow-right-to-bracket', 26: 'fas fa-arrow-right-from-bracket',
        33: 'fas fa-arrow-right-to-bracket', 34: 'fas fa-arrow-right-from-bracket', 65: 'fas fa-arrow-right-to-bracket', 66: 'fas fa-arrow-right-from-bracket' });
EventDirectionHelper.bizTalkBits = ('Receive Raised,Send Raised,Receive In Pass Thru F,Send In Pass Thru F,Send Out Pass Thru M,Send Out Pass Thru,Receive Out Pass Thru F,' +
    'Send Response In Pass Thru,Receive In Pass Thru M,Receive Out Pass Thru M,Receive Out Pass Thru,Receive In Pass Thru,Original Routing,Received Request,' +
    'Received Response,Received One Way,Sent Request,Sent Response,Sent One Way,Sent One Way Fault,Received One Way Fault').split(',');
EventDirectionHelper.getBizTalkName = function (value) {
    return EventDirectionHelper.bizTalkBits.filter(function (name, i) { return (value >>> (11 + i)) & 1; }).join(', ');
};
EventDirectionHelper.getBizTalkIcon = function (value) {
    var name = EventDirectionHelper.getBizTalkName(value);
    return '<i class="fas fa-fw ' + (/^Sen/.test(name) ? 'fa-arrow-right-from-bracket' : 'fa-arrow-right-to-bracket') + '" title="' + name + '"></i>';
};

// ProcessingState (018's Log.ProcessingState, a log agent's or event's processing).
var ProcessingStateHelper = EnumHelper(
    { '-1': 'Reindexing', 0: 'Unprocessed', 1: 'Processed', 2: 'Completed With Warnings', 3: 'Failed', 4: 'Counted', 5: 'Started', 6: 'Partial', 7: 'Overflowed',
        8: 'New', 9: 'Counted With Warnings', 10: 'Excluded Counted', 11: 'Paused' },
    { '-1': ['fas fa-rotate', 'text-info'], 0: ['far fa-hourglass', 'text-secondary'], 1: ['far fa-circle-check', 'text-success'], 2: ['fas fa-triangle-exclamation', 'text-warning'],
        3: ['far fa-circle-xmark', 'text-danger'], 4: ['fas fa-calculator', 'text-success'], 5: ['fas fa-play', 'text-info'], 6: ['fas fa-circle-half-stroke', 'text-warning'],
        7: ['fas fa-circle-exclamation', 'text-danger'], 8: ['far fa-star', 'text-secondary'], 9: ['fas fa-calculator', 'text-warning'], 10: ['fas fa-filter-circle-xmark', 'text-secondary'], 11: ['fas fa-pause', 'text-secondary'] });

// StylesheetTemplateType (018's Config.StylesheetTemplateType, a stylesheet's template language).
var StylesheetTemplateTypeHelper = EnumHelper({ 0: 'XSLT', 1: 'Liquid' }, { 0: 'fas fa-code', 1: 'fas fa-droplet' });

// DisplayFieldType (018's Config.DisplayFieldType, where a display field's value comes from).
var DisplayFieldTypeHelper = EnumHelper(
    { 1: 'Event Detail', 2: 'Repository', 3: 'Search Field', 4: 'Event Comment', 10: 'Resource Detail', 11: 'Resource Dynamic Value', 20: 'Mapify Field', 21: 'Custom Metadata',
        22: 'Map Custom Metadata', 23: 'Map Metadata', 24: 'Source', 25: 'Address', 26: 'Destination', 27: 'Raw Message Headers', 28: 'Attachment', 29: 'Message View Body Field', 30: 'Resource' },
    { 1: 'far fa-file-lines', 2: 'fas fa-book', 3: 'fas fa-magnifying-glass', 4: 'far fa-comment', 10: 'far fa-lightbulb', 11: 'fas fa-wave-square', 20: 'fas fa-circle-nodes', 21: 'fas fa-tags',
        22: 'fas fa-tags', 23: 'far fa-map', 24: 'fas fa-right-from-bracket', 25: 'fas fa-at', 26: 'fas fa-right-to-bracket', 27: 'fas fa-list', 28: 'fas fa-paperclip', 29: 'fas fa-envelope-open-text', 30: 'far fa-lightbulb' });

// UserNotificationStatus (018's Config.UserNotificationStatus, flags): a notification's icon by its highest flag, and
// the icon of its Deactivate (Postpone) entry.
var UserNotificationIconHelper = (function (states) {
    return {
        getIcon: function (status) { var flag = 32; while (flag && !(status & flag)) flag >>= 1; return states.getIcon(flag); },
        getDeleteIcon: function () { return '<i class="far fa-fw fa-bell-slash"></i>'; }
    };
})(EnumHelper({ 0: 'OK', 1: 'Information', 2: 'Warning', 4: 'Error', 8: 'Critical', 16: 'Maintenance', 32: 'Inactive' },
    { 0: ['far fa-circle-check', 'text-success'], 1: ['fas fa-circle-info', 'text-info'], 2: ['fas fa-triangle-exclamation', 'text-warning'], 4: ['far fa-circle-xmark', 'text-danger'],
        8: ['fas fa-skull', 'text-danger'], 16: ['fas fa-screwdriver-wrench', 'text-secondary'], 32: ['far fa-bell-slash', 'text-black-50'] }));
