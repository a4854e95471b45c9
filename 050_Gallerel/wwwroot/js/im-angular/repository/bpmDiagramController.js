// A BPM's diagram (Parts/BPMDiagram), drawn with Syncfusion EJ2's diagram (the global `ej`, baseScripts' ej2.min.js):
// init takes the page's manager, whether it is editable, the BPM's id (unused: the page hands the BPM to manager.draw),
// its height and whether monitoring is on.
// The manager gets draw(bpm), read() (the BPM's Width, Height, Lanes, Phases and Connectors as the diagram holds them),
// showEventCounts({serviceId: count}), status(serviceId) and openStatus(serviceId), and is told of each change
// (manager.changed). The BPM is one swimlane: its
// lanes (their height, the domain's name in the header), its phases at their offset, in each lane its services and
// sub-processes at their X/Y (from the lane's top left) and size, and the connectors between them with their labels;
// the names are read from the items the BPM refers to. Editable: the palette (service, sub-process, lane, phase,
// connector) and the toolbar (add a service, a lane or a phase, connect, delete); a service or sub-process dropped or
// added is picked in its modal (selectServiceManager, selectBPMManager), a lane's domain in the domain modal
// (selectDomainManager); moving, resizing and connecting are EJ2's own. With monitoring, each service's status badge
// (api/Resources/StatusByServiceIds) opens the status modal (Modals/Repository/LandscapeStatusModal,
// resourceStatusModalManager) with its resources (api/Resources/GetByServiceIdsOrContractIds).
gallerelApp.controller('bpmDiagramController', ['$scope', '$element', '$q', '$timeout', 'webApiService', function ($scope, $element, $q, $timeout, webApiService) {
    var SWIMLANE = 'swimlane', LEFT = 20, TOP = 20, HEADER = 40, PHASE = 24, LANE_HEADER = 50, SYMBOL = { width: 120, height: 50 };
    var PORTS = ['None', 'Left', 'Top', 'Right', 'Bottom']; // BPMConnectorPort
    var state = { names: { service: {}, process: {}, domain: {} }, counts: null, statuses: {}, manager: {} };
    var diagram, palette, toolbar;
    $scope.apiCalls = webApiService.connection();
    $scope.resourceStatusModalManager = new ModalManager();
    $scope.selectServiceManager = new ModalManager();
    $scope.selectBPMManager = new ModalManager();
    $scope.selectDomainManager = { domains: [], apiCalls: webApiService.connection() };

    $scope.init = function (manager, editable, bpmId, fixedHeight, monitoringEnabled) {
        $scope.editable = editable;
        $scope.monitoringEnabled = monitoringEnabled;
        $scope.diagramStyle = fixedHeight ? { height: fixedHeight } : {};
        $scope.diagramContainerStyle = angular.extend({ flex: '1 1 0' }, $scope.diagramStyle); // the row's width beside the palette
        state.manager = manager || {};
        angular.extend(state.manager, { draw: draw, read: read, showEventCounts: showEventCounts, status: function (id) { return state.statuses[id]; }, openStatus: openStatus });
    };
    $scope.$on('$destroy', destroy);

    function host(role) { return $element[0].querySelector('[data-bpm-host="' + role + '"]'); }

    // Reads the names of the BPM's services, sub-processes and domains, then draws it once the view has shown it.
    function draw(bpm) {
        $scope.bpm = bpm;
        var ids = { service: [], process: [], domain: [] };
        (bpm.Lanes || []).forEach(function (lane) {
            ids.domain.push(lane.DomainId);
            (lane.Services || []).forEach(function (s) { ids.service.push(s.ServiceId); });
            (lane.Processes || []).forEach(function (p) { ids.process.push(p.ProcessBPMId); });
        });
        var lists = { service: ['api/Services/GetByServiceIds', 'serviceIds', 'ServiceId'], process: ['api/BPMs/GetByBPMIds', 'bpmIds', 'BPMId'], domain: ['api/Domains/GetByDomainIds', 'domainIds', 'DomainId'] };
        var calls = Object.keys(lists).filter(function (kind) { return ids[kind].length; }).map(function (kind) {
            var list = lists[kind], params = { includeDeleted: true };
            params[list[1]] = ids[kind];
            return webApiService.get(list[0], params, $scope.apiCalls).then(function (result) {
                result.items.forEach(function (item) { state.names[kind][item[list[2]]] = item.Name; });
            });
        });
        return $q.all(calls)['finally'](function () {
            return $timeout(function () {
                render();
                if ($scope.monitoringEnabled && !$scope.editable && ids.service.length) loadStatuses(ids.service);
            });
        });
    }

    function destroy() {
        [diagram, palette, toolbar].forEach(function (control) { if (control) control.destroy(); });
        diagram = palette = toolbar = null;
    }

    function render() {
        var D = ej.diagrams;
        destroy();
        diagram = new D.Diagram({
            width: '100%', height: $scope.diagramContainerStyle.height || '600px',
            nodes: [swimlane($scope.bpm)], connectors: ($scope.bpm.Connectors || []).map(connector),
            tool: $scope.editable ? D.DiagramTools.Default : D.DiagramTools.ZoomPan,
            snapSettings: $scope.editable ? {} : { constraints: D.SnapConstraints.None },
            getConnectorDefaults: function (c) { c.type = c.type || 'Orthogonal'; },
            collectionChange: function (args) { if (args.state === 'Changed') added(args); },
            historyChange: changed
        });
        diagram.appendTo(host('diagram'));
        if (!$scope.editable) return;
        palette = new D.SymbolPalette({
            width: '100%', height: '500px', expandMode: 'Multiple', symbolHeight: 50, symbolWidth: 100,
            getSymbolInfo: function (s) { return { description: { text: { service: 'Service', process: 'Sub-process', lane: 'Lane', phase: 'Phase', connector: 'Connector' }[s.id] } }; },
            palettes: [{
                id: 'bpm', title: 'BPM', expanded: true, symbols: [
                    symbol('service', null, { Width: 100, Height: 40 }, 'Service'),
                    symbol('process', null, { Width: 100, Height: 40 }, 'Sub-process'),
                    { id: 'lane', shape: { type: 'SwimLane', orientation: 'Horizontal', isLane: true, lanes: [{ id: 'lane', height: 60, width: 150, header: { width: LANE_HEADER, annotation: { content: 'Lane' } } }] }, width: 140, height: 60, offsetX: 70, offsetY: 30 },
                    { id: 'phase', shape: { type: 'SwimLane', orientation: 'Horizontal', isPhase: true }, width: 140, height: 60 },
                    { id: 'connector', type: 'Orthogonal', sourcePoint: { x: 0, y: 0 }, targetPoint: { x: 60, y: 60 }, targetDecorator: { shape: 'Arrow' } }
                ]
            }]
        });
        palette.appendTo(host('palette'));
        toolbar = new ej.navigations.Toolbar({
            overflowMode: 'Popup',
            items: [
                { id: 'addService', text: 'Service', tooltipText: 'Add a service', click: function () { pickSymbol(addSymbol('service')); } },
                { id: 'addLane', text: 'Lane', tooltipText: 'Add a lane', click: function () { addLane(); } },
                { id: 'addPhase', text: 'Phase', tooltipText: 'Add a phase', click: function () { addPhase(); } },
                { id: 'connect', text: 'Connect', tooltipText: 'Draw a connector', click: function () { diagram.drawingObject = { type: 'Orthogonal', targetDecorator: { shape: 'Arrow' } }; diagram.tool = D.DiagramTools.DrawOnce; } },
                { id: 'delete', text: 'Delete', tooltipText: 'Delete the selected items', click: function () { remove(); } }
            ]
        });
        toolbar.appendTo(host('toolbar'));
    }

    function changed() { if (state.manager.changed) $scope.$applyAsync(state.manager.changed); }

    // --- The BPM as EJ2's model ---
    function swimlane(bpm) {
        var lanes = bpm.Lanes || [], phases = bpm.Phases || [];
        var width = Math.max(bpm.Width || 0, phases.length ? phases[phases.length - 1].Offset : 0, 600);
        var height = HEADER + PHASE + lanes.reduce(function (sum, lane) { return sum + (lane.Height || 100); }, 0);
        return {
            id: SWIMLANE, offsetX: LEFT + width / 2, offsetY: TOP + height / 2, width: width, height: height,
            constraints: ej.diagrams.NodeConstraints.Default & ~ej.diagrams.NodeConstraints.Drag,
            shape: {
                type: 'SwimLane', orientation: 'Horizontal', phaseSize: PHASE,
                header: { height: HEADER, annotation: { content: bpm.Name || '' }, style: { fill: '#e9ecef' } },
                phases: (phases.length ? phases : [{ Offset: width }]).map(function (phase, i) { return { id: 'phase' + i, offset: phase.Offset, header: { annotation: { content: 'Phase ' + (i + 1) } } }; }),
                lanes: lanes.map(function (lane, i) {
                    return { id: 'lane' + i, height: lane.Height || 100, addInfo: { domainId: lane.DomainId }, children: children(lane), header: { width: LANE_HEADER, annotation: { content: state.names.domain[lane.DomainId] || lane.ArtifactRenaming || '' } } };
                })
            }
        };
    }

    // A lane's services and sub-processes at their X (from the swimlane's left) and Y (from the lane's top).
    function children(lane) {
        var place = function (node, item) { node.margin = { left: item.X == null ? LANE_HEADER + 20 : item.X, top: item.Y == null ? 20 : item.Y }; return node; };
        return (lane.Services || []).map(function (s) { return place(symbol('service', s.ServiceId, s), s); })
            .concat((lane.Processes || []).map(function (p) { return place(symbol('process', p.ProcessBPMId, p), p); }));
    }
    function symbol(kind, id, item, name) {
        var service = kind === 'service', node = {
            id: kind + (id == null ? '' : id), width: item.Width || SYMBOL.width, height: item.Height || SYMBOL.height,
            addInfo: { kind: kind, id: id },
            shape: service ? { type: 'Basic', shape: 'Rectangle', cornerRadius: 8 } : { type: 'Flow', shape: 'PreDefinedProcess' },
            style: { fill: service ? '#ffffff' : '#f3f6fb', strokeColor: '#5a6268' },
            annotations: [{ content: name || item.ArtifactRenaming || state.names[kind][id] || '' }],
            ports: PORTS.slice(1).map(function (side, i) {
                return { id: side, offset: [{ x: 0, y: 0.5 }, { x: 0.5, y: 0 }, { x: 1, y: 0.5 }, { x: 0.5, y: 1 }][i], visibility: ej.diagrams.PortVisibility.Hover, constraints: ej.diagrams.PortConstraints.Default | ej.diagrams.PortConstraints.Draw };
            })
        };
        if (service && id != null) badges(node, id);
        return node;
    }
    // The event count (BPM search) at the top right, the monitoring status at the top left.
    function badges(node, serviceId) {
        if (state.counts) {
            var count = state.counts[serviceId] || 0;
            node.annotations.push({ id: 'count', width: 16, height: 16, offset: { x: 1, y: 0 }, template: '<div class="bpm_diagram_eventcount' + (count > 99 ? ' smallerFont' : count > 9 ? ' smallFont' : '') + '" title="Events">' + count + '</div>' });
        }
        if (state.statuses[serviceId] != null) {
            var status = state.statuses[serviceId];
            node.annotations.push({ id: 'status', width: 16, height: 16, offset: { x: 0, y: 0 }, template: '<div class="bpm-status-badge" data-service-id="' + serviceId + '" title="' + StatusCodeHelper.getName(status) + ': show the resources" style="cursor:pointer;width:16px;height:16px;border-radius:8px;border:1px solid #fff;background:' + ({ 0: '#28a745', 1: '#ffc107', 2: '#dc3545', 5: '#dc3545' }[status] || '#6c757d') + '"></div>' });
        }
    }

    var STYLES = { straight: [4, 5, 7], dotted: [1, 3, 5], line: [2, 3] }; // BPMConnectorStyle
    function connector(c, i) {
        var style = c.Style || 0, has = function (kind) { return STYLES[kind].indexOf(style) >= 0; };
        var end = function (side) {
            var serviceId = c[side + '_ServiceId'], processId = c[side + '_ProcessId'];
            return serviceId != null ? 'service' + serviceId : processId != null ? 'process' + processId : null;
        };
        var model = {
            id: 'connector' + i, type: has('straight') ? 'Straight' : 'Orthogonal', addInfo: { style: style },
            style: { strokeColor: '#5a6268', strokeDashArray: has('dotted') ? '4 4' : '' },
            targetDecorator: { shape: has('line') ? 'None' : 'Arrow', style: { fill: '#5a6268', strokeColor: '#5a6268' } },
            annotations: c.Label ? [{ content: c.Label }] : []
        };
        ['From', 'To'].forEach(function (side) {
            var key = side === 'From' ? 'source' : 'target', node = end(side);
            if (node) model[key + 'ID'] = node;
            else model[key + 'Point'] = { x: LEFT + (c[side + '_X'] || 0), y: TOP + (c[side + '_Y'] || 0) };
            if (node && c[side + '_Port']) model[key + 'PortID'] = PORTS[c[side + '_Port']];
        });
        return model;
    }

    // --- What the diagram holds, as the BPM's model (bpmController's Save) ---
    function read() {
        var sw = diagram.nameTable[SWIMLANE], bounds = sw.wrapper.bounds, bpmId = $scope.bpm.BPMId || 0;
        var lanes = sw.shape.lanes.map(function (lane, i) {
            var cell = diagram.nameTable[SWIMLANE + lane.id + '0'].wrapper.bounds;
            return { model: { LaneId: i, BPMId: bpmId, DomainId: (lane.addInfo || {}).domainId, Height: cell.height, Services: [], Processes: [] }, top: cell.y, bottom: cell.y + cell.height };
        });
        var phases = sw.shape.phases.map(function (phase, i) { return { PhaseId: i, BPMId: bpmId, Offset: phase.offset }; });
        var kindOf = function (node) { return node && node.addInfo && node.addInfo.kind && node.addInfo.id != null ? node.addInfo : null; };
        diagram.nodes.forEach(function (node) {
            var info = kindOf(node);
            if (!info || !lanes.length) return;
            var b = node.wrapper.bounds, middle = b.y + b.height / 2;
            var laneIndex = Math.max(0, lanes.findIndex(function (lane) { return middle < lane.bottom; }));
            if (middle >= lanes[lanes.length - 1].bottom) laneIndex = lanes.length - 1;
            var phaseIndex = phases.findIndex(function (phase) { return b.x + b.width / 2 - bounds.x <= phase.Offset; });
            var item = { BPMId: bpmId, LaneId: laneIndex, PhaseId: phaseIndex < 0 ? phases.length - 1 : phaseIndex, Width: b.width, Height: b.height, X: b.x - bounds.x, Y: b.y - lanes[laneIndex].top };
            if (info.kind === 'service') lanes[laneIndex].model.Services.push(angular.extend({ ServiceId: info.id }, item));
            else lanes[laneIndex].model.Processes.push(angular.extend({ ProcessBPMId: info.id }, item));
        });
        var connectors = diagram.connectors.map(function (c, i) {
            var model = { ConnectorId: i, BPMId: bpmId, Style: c.addInfo && c.addInfo.style != null ? c.addInfo.style : c.type === 'Straight' ? 4 : 0, Label: c.annotations.length ? c.annotations[0].content : null };
            [['From', c.sourceID, c.sourcePortID, c.sourcePoint], ['To', c.targetID, c.targetPortID, c.targetPoint]].forEach(function (end) {
                var info = kindOf(diagram.nameTable[end[1]]), side = end[0];
                model[side + '_ServiceId'] = info && info.kind === 'service' ? info.id : null;
                model[side + '_ProcessId'] = info && info.kind === 'process' ? info.id : null;
                model[side + '_X'] = info ? null : end[3].x - bounds.x;
                model[side + '_Y'] = info ? null : end[3].y - bounds.y;
                model[side + '_Port'] = info ? Math.max(0, PORTS.indexOf(end[2])) : 0;
            });
            return model;
        });
        return { Width: bounds.width, Height: bounds.height, Lanes: lanes.map(function (lane) { return lane.model; }), Phases: phases, Connectors: connectors };
    }

    // --- Editing ---
    // A service or sub-process from the palette is picked in its modal; a lane dropped from it gets its domain.
    function added(args) {
        var element = args.element, info = element && element.addInfo;
        if (args.type !== 'Addition') return;
        if (info && info.kind && info.id == null) pickSymbol(element);
        var lane = laneOf(element && element.id);
        if (lane && !(lane.addInfo && lane.addInfo.domainId)) pickDomain(function (domain) { setLaneDomain(lane, domain); }, function () { diagram.removeLane(diagram.nameTable[SWIMLANE], lane); });
    }
    function laneOf(id) { return id && diagram.nameTable[SWIMLANE] ? diagram.nameTable[SWIMLANE].shape.lanes.filter(function (lane) { return lane.id === id; })[0] : null; }

    function addSymbol(kind) {
        var lane = diagram.nameTable[SWIMLANE].shape.lanes[0], node = symbol(kind, null, {});
        if (!lane) return null;
        node.id = kind + ej.base.getUniqueID('new');
        node.margin = { left: LANE_HEADER + 20, top: 20 };
        diagram.addNodeToLane(node, SWIMLANE, lane.id);
        return diagram.nameTable[node.id];
    }

    function inDiagram(kind) { return diagram.nodes.filter(function (n) { return n.addInfo && n.addInfo.kind === kind && n.addInfo.id != null; }).map(function (n) { return n.addInfo.id; }); }

    function pickSymbol(node) {
        if (!node || state.picking === node.id) return;
        state.picking = node.id;
        var kind = node.addInfo.kind, service = kind === 'service';
        (service ? $scope.selectServiceManager : $scope.selectBPMManager).open({
            occupied: inDiagram(kind).concat(service ? [] : [$scope.bpm.BPMId]),
            use: function (item) {
                var id = service ? item.ServiceId : item.BPMId;
                state.names[kind][id] = item.Name;
                node.addInfo = { kind: kind, id: id };
                node.annotations[0].content = item.Name;
                diagram.dataBind();
                state.picking = null;
                changed();
            },
            cancel: function () { state.picking = null; diagram.remove(node); }
        });
    }

    // The domain modal (Modals/Repository/SelectDomainModal): the domains of api/Domains, one of which is used.
    function pickDomain(use, cancel) {
        var picker = $scope.selectDomainManager;
        angular.extend(picker, {
            filter: '', used: false,
            use: function (domain) { picker.used = true; $('#' + picker.modalId).modal('hide'); state.names.domain[domain.DomainId] = domain.Name; use(domain); }
        });
        $('#' + picker.modalId).one('hidden.bs.modal', function () { if (!picker.used) $scope.$applyAsync(cancel); }).modal('show');
        return webApiService.get('api/Domains', { numberOfItems: 500, page: 1 }, picker.apiCalls).then(function (result) { picker.domains = result.items; });
    }
    function setLaneDomain(lane, domain) {
        lane.addInfo = { domainId: domain.DomainId };
        redraw();
    }

    // A lane or phase added: the BPM as the diagram holds it, with the lane (phase), drawn again.
    function redraw(change) {
        var bpm = angular.extend({}, $scope.bpm, read());
        if (change) change(bpm);
        $scope.bpm = bpm;
        render();
        changed();
    }

    function addLane() {
        pickDomain(function (domain) {
            redraw(function (bpm) { bpm.Lanes.push({ LaneId: bpm.Lanes.length, BPMId: bpm.BPMId, DomainId: domain.DomainId, Height: 100, Services: [], Processes: [] }); });
        }, angular.noop);
    }

    function addPhase() {
        redraw(function (bpm) {
            bpm.Width += 200;
            bpm.Phases.push({ PhaseId: bpm.Phases.length, BPMId: bpm.BPMId, Offset: bpm.Width });
        });
    }

    // The selected symbols and connectors, or the selected lane or phase.
    function remove() {
        var sw = diagram.nameTable[SWIMLANE], structure = null;
        diagram.selectedItems.nodes.slice().forEach(function (node) {
            var id = node.id.indexOf(SWIMLANE) === 0 ? node.id.slice(SWIMLANE.length) : null;
            var lane = id && sw.shape.lanes.filter(function (l) { return id === l.id + '0' || id.indexOf(l.id + '_') === 0; })[0];
            var phase = id && sw.shape.phases.filter(function (p) { return id === p.id + '_header'; })[0];
            if (lane) diagram.removeLane(sw, lane);
            else if (phase && sw.shape.phases.length > 1) diagram.removePhase(sw, phase);
            else if (node.id !== SWIMLANE && !id) diagram.remove(node);
            structure = structure || lane || phase;
        });
        diagram.selectedItems.connectors.slice().forEach(function (c) { diagram.remove(c); });
        if (structure) redraw(); else changed();
    }

    // --- Event counts and monitoring ---
    function showEventCounts(counts) {
        state.counts = counts;
        if ($scope.bpm) render();
    }

    function loadStatuses(serviceIds) {
        return webApiService.get('api/Resources/StatusByServiceIds', { ids: serviceIds.join(',') }, $scope.apiCalls).then(function (result) {
            state.statuses = result.items[0] || {};
            render();
        });
    }

    function openStatus(serviceId) {
        return webApiService.get('api/Resources/GetByServiceIdsOrContractIds', { serviceIds: serviceId }, $scope.apiCalls).then(function (result) {
            $scope.resourceStatusModalManager.open(state.names.service[serviceId] || '', 'Service', result.items);
        });
    }
    $element.on('click', '.bpm-status-badge', function () { openStatus(+this.getAttribute('data-service-id')); });
}]);
