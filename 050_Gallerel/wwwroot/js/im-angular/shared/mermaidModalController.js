// The Mermaid modal (Modals/MermaidModal): hands itself to MermaidModalService. An item is drawn from its relations
// (api/Mapify/Relations: the nodes and edges within the traversal depth and relation limit) as the diagram type chosen
// (MermaidDiagramTypes, below: flowchart, ER, mindmap, C4, architecture, class; the dependency, impact and domain views), whose
// direction, edge labels, depth and limit the toolbar changes; a type the graph gives nothing to show is disabled with its
// reason. Markup given as it is (a C4 diagram's) is drawn alone, and so is a Dynamic C4 diagram's numbered steps
// (options.diagramType 'sequence': api/C4Diagrams/{id}/Sequence) as a sequence diagram.
// Mermaid draws the markup into the modal; zoom, print, copy of the markup and download as SVG, PNG or JPG.
gallerelApp.controller('mermaidModalController', ['$scope', '$q', '$timeout', 'webApiService', 'MermaidModalService', function ($scope, $q, $timeout, webApiService, MermaidModalService) {
    var directions = ['TD', 'LR', 'BT', 'RL'], drawn = 0, element, types = MermaidDiagramTypes;
    var m = $scope.m = {
        minDepth: 1, maxDepth: 9, minRelationLimit: 100, maxRelationLimit: 500, depth: 1, relationLimit: 100, zoomPercent: 100,
        diagramType: 'flowchart', direction: 'TD', showLabels: true, diagramTypes: types.list, diagramTypeGroups: types.groups, fitness: null,
        currentDiagramType: function () { return types.get(m.diagramType); },
        isDiagramEnabled: function (key) { return !m.fitness || !m.fitness[key] || m.fitness[key].enabled; },
        diagramDisabledReason: function (key) { return m.isDiagramEnabled(key) ? '' : m.fitness[key].reason; },
        supportsDirection: function (key) { return !!types.get(key).direction; },
        directionTooltip: function () { return 'Layout direction: ' + m.direction; },
        relationLimitWarningText: function () { return 'The relation limit of ' + m.relationLimit + ' was reached: the item may have more relations than drawn.'; },
        hasExtendedIconTokens: function () { return m.isSourceOnlyMode && /fa:fa-|img:\/api\/icons\//i.test(m.source || ''); }
    };
    $scope.relationLimitQuickStep = 10;
    $scope.modal = new ModalHandle();
    $scope.apiCalls = webApiService.connection();

    $scope.init = function (modalId) {
        $scope.modal.setId(modalId);
        element = $('#' + modalId);
        MermaidModalService.modal = { openItem: openItem, openSource: openSource };
    };

    function openItem(mapType, id, options) {
        if (options && options.diagramType === 'sequence') return openSequence(id);
        var name = Object.keys(MapTypeEnum).filter(function (key) { return MapTypeEnum[key] === mapType; })[0];
        angular.extend(m, { entityType: name, entityId: id, isSourceOnlyMode: false, modalTitle: name + ' ' + id, titleIconClass: 'fas fa-fw fa-diagram-project', entityDescription: null, entityWebSite: null });
        $scope.modal.open();
        $scope.refresh();
    }

    function openSequence(id) {
        return webApiService.get('api/C4Diagrams/' + id + '/Sequence', null, $scope.apiCalls).then(function (result) {
            var sequence = result.items[0] || {}, lines = ['sequenceDiagram'], text = function (value) { return String(value || '').replace(/[;#]/g, ' '); };
            (sequence.Participants || []).forEach(function (p) { lines.push('    participant ' + p.Id + ' as ' + text(p.Name)); });
            (sequence.Steps || []).forEach(function (step) { lines.push('    ' + step.FromId + '->>' + step.ToId + ': ' + step.Number + '. ' + text(step.Label)); });
            openSource(lines.join('\n'), 'Sequence');
            m.errorMessage = sequence.Unavailable || null;
        });
    }

    function openSource(source, title) {
        angular.extend(m, { isSourceOnlyMode: true, source: source, modalTitle: title, titleIconClass: 'fas fa-fw fa-chart-diagram', errorMessage: null, isRelationLimitReached: false, entityDescription: null, entityWebSite: null });
        $scope.modal.open();
        draw();
    }

    // The item's relations, then the flowchart of them (node ids "Type_id", as the Web API builds them).
    $scope.refresh = function () {
        if (m.isSourceOnlyMode) return draw();
        m.isRefreshing = m.isLoading = true;
        m.errorMessage = null;
        return webApiService.get('api/Mapify/Relations', { entityType: m.entityType, entityId: m.entityId, depth: m.depth, relationLimit: m.relationLimit }, $scope.apiCalls).then(function (result) {
            m.graph = result.items[0] || { Nodes: [], Edges: [] };
            var focal = m.graph.Nodes.filter(function (node) { return node.Id === m.entityType + '_' + m.entityId; })[0];
            if (focal) m.modalTitle = focal.Label;
            m.entityDescription = m.graph.FocalDescription;
            m.entityWebSite = m.graph.FocalWebSite;
            m.isRelationLimitReached = m.graph.Nodes.length >= m.relationLimit;
            // A type this graph gives nothing to show falls back to the flowchart.
            m.fitness = types.fitness(m.graph, m.entityType + '_' + m.entityId);
            if (!m.isDiagramEnabled(m.diagramType)) m.diagramType = 'flowchart';
            return draw();
        }, function (message) { m.errorMessage = message; })['finally'](function () { m.isRefreshing = m.isLoading = false; });
    };

    function draw() {
        m.markup = m.isSourceOnlyMode ? m.source : types.get(m.diagramType).build(m.graph, { focal: m.entityType + '_' + m.entityId, direction: m.direction, showLabels: m.showLabels });
        var container = element.find('#mermaidModalDiagramContainer').empty();
        if (!window.mermaid) return $q.resolve();
        return $q.when(mermaid.render('mermaidModalSvg' + (++drawn), m.markup)).then(function (result) {
            container.html(result.svg);
            zoom();
        }, function (error) { m.errorMessage = 'Mermaid could not draw the diagram: ' + (error && error.message || error); });
    }

    function zoom() { element.find('#mermaidModalDiagramContainer > svg').css('transform', 'scale(' + m.zoomPercent / 100 + ')'); }
    function clamp(value, min, max) { return Math.min(max, Math.max(min, Math.round(+value) || min)); }

    $scope.close = function () { $scope.modal.close(); };
    $scope.setDiagramType = function (key) { if (!m.isDiagramEnabled(key)) return; m.diagramType = key; draw(); };
    $scope.rotateDirectionRight = function () { m.direction = directions[(directions.indexOf(m.direction) + 1) % 4]; draw(); };
    $scope.rotateDirectionLeft = function () { m.direction = directions[(directions.indexOf(m.direction) + 3) % 4]; draw(); };
    $scope.toggleLabels = function () { m.showLabels = !m.showLabels; draw(); };
    $scope.toggleShowAllRelations = function () { m.showAllRelations = !m.showAllRelations; m.depth = m.showAllRelations ? m.maxDepth : 1; $scope.refresh(); };
    $scope.adjustDepth = function (step) { m.depth = clamp(m.depth + step, m.minDepth, m.maxDepth); $scope.refresh(); };
    $scope.onDepthChange = function () { m.depth = clamp(m.depth, m.minDepth, m.maxDepth); $scope.refresh(); };
    $scope.adjustRelationLimit = function (step) { m.relationLimit = clamp(m.relationLimit + step, m.minRelationLimit, m.maxRelationLimit); $scope.refresh(); };
    $scope.onRelationLimitChange = function () { m.relationLimit = clamp(m.relationLimit, m.minRelationLimit, m.maxRelationLimit); $scope.refresh(); };
    $scope.zoomIn = function () { m.zoomPercent += 10; zoom(); };
    $scope.zoomOut = function () { m.zoomPercent = Math.max(10, m.zoomPercent - 10); zoom(); };
    $scope.zoomReset = function () { m.zoomPercent = 100; zoom(); };

    // Print shows the modal alone (the view's mermaid-printing rules).
    $scope.print = function () {
        $('body').addClass('mermaid-printing');
        window.print();
        $('body').removeClass('mermaid-printing');
    };

    $scope.copySource = function () {
        return $q.when(navigator.clipboard.writeText(m.markup)).then(function () {
            m.copyFeedback = true;
            $timeout(function () { m.copyFeedback = false; }, 2000);
        });
    };

    // The drawn SVG as it is, or painted on a canvas (white under a JPG) as PNG or JPG.
    $scope.download = function (format) {
        var svg = element.find('#mermaidModalDiagramContainer > svg')[0];
        if (!svg) return;
        var name = (m.modalTitle || 'diagram') + '.' + format, source = new XMLSerializer().serializeToString(svg);
        var save = function (url) { $('<a>').attr({ href: url, download: name })[0].click(); };
        if (format === 'svg') return save(URL.createObjectURL(new Blob([source], { type: 'image/svg+xml' })));
        m.isDownloading = true;
        var image = new Image(), size = svg.getBoundingClientRect();
        image.onload = function () {
            if (!m.isDownloading) return;
            var canvas = $('<canvas>').attr({ width: size.width || image.width, height: size.height || image.height })[0], context = canvas.getContext('2d');
            if (format === 'jpg') { context.fillStyle = '#fff'; context.fillRect(0, 0, canvas.width, canvas.height); }
            context.drawImage(image, 0, 0, canvas.width, canvas.height);
            save(canvas.toDataURL(format === 'jpg' ? 'image/jpeg' : 'image/png'));
            $scope.$apply(function () { m.isDownloading = false; });
        };
        image.src = 'data:image/svg+xml;charset=utf-8,' + encodeURIComponent(source);
    };
    $scope.cancelDownload = function () { m.isDownloading = false; };
}]);

// The diagram types of the Mermaid modal (the Blazor Components/MermaidModal names them, their icons and tooltips), each
// built from an item's relations graph ({Nodes: [{Id "Type_id", Label, Type, IsDeleted}], Edges: [{Source, Target, Label}]}),
// and what a graph gives each to show (fitness: {key: {enabled, reason}}).
var MermaidDiagramTypes = (function () {
    var list = [
        { key: 'flowchart', label: 'Flowchart', icon: 'fas fa-fw fa-diagram-project', direction: true, build: flowchart,
            tooltip: 'Flowchart — the default all-purpose diagram. Renders entities as nodes and relations as directed edges. Supports all topologies including cycles, and allows direction rotation (TB, LR, RL, BT) to find the clearest layout for your data.' },
        { key: 'erDiagram', label: 'Entity-Relationship', icon: 'fas fa-fw fa-table-cells', build: er,
            tooltip: 'Entity-Relationship Diagram — models entities as ER tables with their attributes shown as rows. Ideal when you want to inspect the properties of each CMDB entity and understand cardinality between them, similar to a database schema view.' },
        { key: 'mindmap', label: 'Mindmap', icon: 'fas fa-fw fa-brain', build: mindmap,
            tooltip: 'Mindmap — a radial tree centered on the focal entity. Perfect for exploring hierarchical relationships or quickly seeing how one entity fans out to its neighbours. Requires an acyclic (tree-like) topology.' },
        { key: 'c4', label: 'C4 Context', icon: 'fas fa-fw fa-chart-diagram', build: c4,
            tooltip: 'C4 Context Diagram — arranges entities as C4 system boxes grouped inside a boundary. Useful for understanding system-level relationships when your CMDB contains software systems, services, or architectural components.' },
        { key: 'architecture', label: 'Architecture (beta)', icon: 'fas fa-fw fa-city', build: architecture,
            tooltip: 'Architecture (beta) — a spatial layout that places entities in distinct horizontal layers based on their type. Best for small, strictly layered topologies without cycles. Disabled automatically when the data contains cycles or too many nodes.' },
        { key: 'classDiagram', label: 'Class Diagram', icon: 'fas fa-fw fa-sitemap', build: classDiagram,
            tooltip: 'Class Diagram — presents each entity as a UML class box with its attributes listed as members and relations shown as UML associations. Great for a structured, compact view when you want to see entity details and connections side by side.' },
        { key: 'dependency', label: 'Dependency View', icon: 'fas fa-fw fa-link', direction: true, build: dependency,
            tooltip: 'Dependency View — traces all dependency chains from the focal entity. Performs a bi-directional breadth-first search to reveal both upstream providers and downstream consumers, filtering out unrelated nodes. Use this to answer: what does this entity depend on, and what depends on it?' },
        { key: 'impact', label: 'Impact View', icon: 'fas fa-fw fa-bolt', direction: true, build: impact,
            tooltip: 'Impact View — highlights the downstream blast radius from the focal entity. Follows outgoing relations to show every entity that would be affected if the focal entity fails or changes. The focal entity is shown in red, directly impacted entities in orange, and unrelated entities are muted.' },
        { key: 'domainView', label: 'Domain View', icon: 'far fa-fw fa-object-group', build: domain,
            tooltip: 'Domain View — groups entities by their CMDB type into separate C4 boundaries, showing only cross-type relations. Useful for understanding how different domains (e.g. servers, applications, databases) interact with each other at a high level. Requires at least two distinct entity types.' }
    ];
    var architectureMaxNodes = 30;

    // The graph with its nodes numbered (n0, n1 ...), the edges between its own nodes, and each node's edges out and in.
    function read(graph, focal) {
        var ids = {}, nodes = graph.Nodes.map(function (node, i) { ids[node.Id] = 'n' + i; return { id: 'n' + i, key: node.Id, label: node.Label, type: node.Type || '', deleted: node.IsDeleted, out: [], in: [] }; });
        var byId = {}; nodes.forEach(function (node) { byId[node.id] = node; });
        var edges = graph.Edges.filter(function (edge) { return ids[edge.Source] && ids[edge.Target]; })
            .map(function (edge) { var e = { from: byId[ids[edge.Source]], to: byId[ids[edge.Target]], label: edge.Label }; e.from.out.push(e); e.to.in.push(e); return e; });
        return { nodes: nodes, edges: edges, focal: byId[ids[focal]] || nodes[0] };
    }
    // The nodes reached from a node along its edges out (or in), by distance.
    function reach(node, way) {
        var distance = {}, queue = [node];
        distance[node.id] = 0;
        while (queue.length) {
            var current = queue.shift();
            current[way].forEach(function (edge) {
                var next = way === 'out' ? edge.to : edge.from;
                if (!(next.id in distance)) { distance[next.id] = distance[current.id] + 1; queue.push(next); }
            });
        }
        return distance;
    }
    function quoted(value) { return '"' + String(value == null ? '' : value).replace(/"/g, '#quot;') + '"'; }
    // C4 shows #quot; as it is.
    function c4Quoted(value) { return '"' + String(value == null ? '' : value).replace(/"/g, "'") + '"'; }
    // Text the diagrams that take no quoted strings can hold.
    function plain(value) { return String(value == null ? '' : value).replace(/["()[\]{}<>:;,`]/g, ' ').replace(/\s+/g, ' ').trim() || '-'; }
    function name(type) { return type.replace(/([a-z])([A-Z])/g, '$1 $2'); }
    function label(edge, options) { return options.showLabels && edge.label ? edge.label : ''; }

    function flowchart(graph, options, keep, classes) {
        var g = read(graph, options.focal), lines = ['flowchart ' + options.direction];
        g.nodes.forEach(function (node) { if (!keep || node.id in keep) lines.push('    ' + node.id + '[' + quoted(node.label) + ']'); });
        g.edges.forEach(function (edge) {
            if (!keep || (edge.from.id in keep && edge.to.id in keep)) lines.push('    ' + edge.from.id + ' -->' + (label(edge, options) ? '|' + quoted(edge.label) + '|' : '') + ' ' + edge.to.id);
        });
        return lines.concat(classes ? classes(g) : []).join('\n');
    }
    function er(graph, options) {
        var g = read(graph, options.focal), lines = ['erDiagram'];
        g.nodes.forEach(function (node) {
            lines.push('    ' + node.id + '[' + quoted(node.label) + '] {', '        string Type ' + quoted(name(node.type)), '        string Id ' + quoted(node.key.split('_').pop()));
            if (node.deleted) lines.push('        bool Deleted "true"');
            lines.push('    }');
        });
        g.edges.forEach(function (edge) { lines.push('    ' + edge.from.id + ' }o--o{ ' + edge.to.id + ' : ' + quoted(label(edge, options))); });
        return lines.join('\n');
    }
    // A tree from the focal item along the relations either way (fitness keeps it for graphs without a cycle).
    function mindmap(graph, options) {
        var g = read(graph, options.focal), lines = ['mindmap'], seen = {};
        (function add(node, depth) {
            seen[node.id] = true;
            lines.push(new Array(depth + 2).join('  ') + node.id + (depth ? '[' + plain(node.label) + ']' : '((' + plain(node.label) + '))'));
            node.out.map(function (edge) { return edge.to; }).concat(node.in.map(function (edge) { return edge.from; }))
                .forEach(function (next) { if (!seen[next.id]) add(next, depth + 1); });
        })(g.focal, 0);
        return lines.join('\n');
    }
    function c4(graph, options) {
        var g = read(graph, options.focal), lines = ['C4Context', '    Enterprise_Boundary(b0, ' + c4Quoted(g.focal.label) + ') {'];
        g.nodes.forEach(function (node) { lines.push('        System' + (node.deleted ? '_Ext' : '') + '(' + node.id + ', ' + c4Quoted(node.label) + ', ' + c4Quoted(name(node.type)) + ')'); });
        lines.push('    }');
        g.edges.forEach(function (edge) { lines.push('    Rel(' + edge.from.id + ', ' + edge.to.id + ', ' + c4Quoted(label(edge, options)) + ')'); });
        return lines.join('\n');
    }
    // One group a type; architecture-beta draws no edge labels.
    function architecture(graph, options) {
        var g = read(graph, options.focal), lines = ['architecture-beta'], groups = [];
        g.nodes.forEach(function (node) { if (groups.indexOf(node.type) < 0) { groups.push(node.type); lines.push('    group g' + (groups.length - 1) + '(cloud)[' + plain(name(node.type)) + ']'); } });
        g.nodes.forEach(function (node) { lines.push('    service ' + node.id + '(server)[' + plain(node.label) + '] in g' + groups.indexOf(node.type)); });
        g.edges.forEach(function (edge) { lines.push('    ' + edge.from.id + ':R --> L:' + edge.to.id); });
        return lines.join('\n');
    }
    function classDiagram(graph, options) {
        var g = read(graph, options.focal), lines = ['classDiagram'];
        g.nodes.forEach(function (node) {
            lines.push('    class ' + node.id + '[' + quoted(node.label) + '] {', '        +Type ' + plain(name(node.type)), '        +Id ' + plain(node.key.split('_').pop()));
            if (node.deleted) lines.push('        +Deleted');
            lines.push('    }');
        });
        g.edges.forEach(function (edge) { lines.push('    ' + edge.from.id + ' --> ' + edge.to.id + (label(edge, options) ? ' : ' + plain(edge.label) : '')); });
        return lines.join('\n');
    }
    // The items the focal one depends on (upstream, along the relations in) and that depend on it (downstream).
    function dependency(graph, options) {
        var g = read(graph, options.focal);
        return flowchart(graph, options, angular.extend(reach(g.focal, 'in'), reach(g.focal, 'out')), function (g) {
            return ['    classDef focal stroke-width:3px', '    class ' + g.focal.id + ' focal'];
        });
    }
    // The focal item red, the items its relations reach directly orange, further ones light orange, the rest muted.
    function impact(graph, options) {
        return flowchart(graph, options, null, function (g) {
            var distance = reach(g.focal, 'out'), lines = ['    classDef focal fill:#dc3545,color:#fff', '    classDef direct fill:#fd7e14,color:#fff', '    classDef reached fill:#ffe5d0', '    classDef muted fill:#f8f9fa,color:#adb5bd,stroke:#dee2e6'];
            g.nodes.forEach(function (node) {
                var d = distance[node.id];
                lines.push('    class ' + node.id + ' ' + (d === 0 ? 'focal' : d === 1 ? 'direct' : d > 1 ? 'reached' : 'muted'));
            });
            return lines;
        });
    }
    // One C4 boundary a type, and only the relations between items of different types.
    function domain(graph, options) {
        var g = read(graph, options.focal), lines = ['C4Context'], types = [];
        g.nodes.forEach(function (node) { if (types.indexOf(node.type) < 0) types.push(node.type); });
        types.forEach(function (type, i) {
            lines.push('    Boundary(b' + i + ', ' + c4Quoted(name(type)) + ') {');
            g.nodes.forEach(function (node) { if (node.type === type) lines.push('        System(' + node.id + ', ' + c4Quoted(node.label) + ')'); });
            lines.push('    }');
        });
        g.edges.forEach(function (edge) { if (edge.from.type !== edge.to.type) lines.push('    Rel(' + edge.from.id + ', ' + edge.to.id + ', ' + c4Quoted(label(edge, options)) + ')'); });
        return lines.join('\n');
    }

    // A cycle along the relations either way (for the tree of a mindmap: two relations between the same two items
    // count as one), or along their direction (architecture).
    function hasCycle(g, directed) {
        var state = {};
        function visit(node, parent) {
            state[node.id] = 1;
            var next = node.out.map(function (edge) { return edge.to; });
            if (!directed) next = next.concat(node.in.map(function (edge) { return edge.from; }));
            var found = next.filter(function (other, i) { return next.indexOf(other) === i; }).some(function (other) {
                if (!directed && other === parent) return false;
                if (state[other.id] === 1 || (!directed && state[other.id])) return true;
                return !state[other.id] && visit(other, node);
            });
            state[node.id] = 2;
            return found;
        }
        return g.nodes.some(function (node) { return !state[node.id] && visit(node, null); });
    }
    function fitness(graph, focal) {
        var g = read(graph, focal), result = {}, types = {};
        var off = function (key, reason) { result[key] = { enabled: false, reason: reason }; };
        list.forEach(function (type) { result[type.key] = { enabled: true, reason: '' }; });
        g.nodes.forEach(function (node) { types[node.type] = true; });
        if (!g.nodes.length) { list.slice(1).forEach(function (type) { off(type.key, 'The relations answered no items.'); }); return result; }
        if (hasCycle(g, false)) off('mindmap', 'The relations form a cycle, which a tree cannot show.');
        if (g.nodes.length > architectureMaxNodes) off('architecture', 'More than ' + architectureMaxNodes + ' items.');
        else if (hasCycle(g, true)) off('architecture', 'The relations form a cycle.');
        if (!g.focal.out.length && !g.focal.in.length) off('dependency', 'The item has no relations to trace.');
        if (!g.focal.out.length) off('impact', 'The item has no outgoing relations.');
        if (Object.keys(types).length < 2) off('domainView', 'All items are of one type.');
        return result;
    }

    var groups = [{ name: 'Diagram', types: list.slice(0, 6) }, { name: 'Focused view', types: list.slice(6) }];
    return { list: list, groups: groups, fitness: fitness, get: function (key) { return list.filter(function (type) { return type.key === key; })[0] || list[0]; } };
})();
