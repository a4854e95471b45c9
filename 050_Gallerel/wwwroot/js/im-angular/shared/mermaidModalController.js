// The Mermaid modal (Modals/MermaidModal): hands itself to MermaidModalService. An item is drawn from its relations
// (api/Mapify/Relations: the nodes and edges within the traversal depth and relation limit) as a flowchart, whose
// direction, edge labels, depth and limit the toolbar changes; markup given as it is (a C4 diagram's) is drawn alone.
// Mermaid draws the markup into the modal; zoom, print, copy of the markup and download as SVG, PNG or JPG.
gallerelApp.controller('mermaidModalController', ['$scope', '$q', '$timeout', 'webApiService', 'MermaidModalService', function ($scope, $q, $timeout, webApiService, MermaidModalService) {
    var directions = ['TD', 'LR', 'BT', 'RL'], drawn = 0, element;
    var flowchart = { key: 'flowchart', label: 'Flowchart', icon: 'far fa-fw fa-diagram-project', tooltip: 'Flowchart: the items as nodes and their relations as directed edges' };
    var m = $scope.m = {
        minDepth: 1, maxDepth: 9, minRelationLimit: 100, maxRelationLimit: 500, depth: 1, relationLimit: 100, zoomPercent: 100,
        diagramType: 'flowchart', direction: 'TD', showLabels: true, diagramTypes: [flowchart], diagramTypeGroups: [{ name: 'Diagram', types: [flowchart] }],
        currentDiagramType: function () { return flowchart; },
        isDiagramEnabled: function () { return true; },
        diagramDisabledReason: function () { return ''; },
        supportsDirection: function (type) { return type === 'flowchart'; },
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

    function openItem(mapType, id) {
        var name = Object.keys(MapTypeEnum).filter(function (key) { return MapTypeEnum[key] === mapType; })[0];
        angular.extend(m, { entityType: name, entityId: id, isSourceOnlyMode: false, modalTitle: name + ' ' + id, titleIconClass: 'far fa-fw fa-diagram-project', entityDescription: null, entityWebSite: null });
        $scope.modal.open();
        $scope.refresh();
    }

    function openSource(source, title) {
        angular.extend(m, { isSourceOnlyMode: true, source: source, modalTitle: title, titleIconClass: 'far fa-fw fa-chart-diagram', errorMessage: null, isRelationLimitReached: false, entityDescription: null, entityWebSite: null });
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
            return draw();
        }, function (message) { m.errorMessage = message; })['finally'](function () { m.isRefreshing = m.isLoading = false; });
    };

    function markup() {
        if (m.isSourceOnlyMode) return m.source;
        var ids = {}, text = function (value) { return '"' + String(value == null ? '' : value).replace(/"/g, '#quot;') + '"'; };
        var lines = ['flowchart ' + m.direction];
        m.graph.Nodes.forEach(function (node, i) { ids[node.Id] = 'n' + i; lines.push('    n' + i + '[' + text(node.Label) + ']'); });
        m.graph.Edges.forEach(function (edge) {
            if (ids[edge.Source] && ids[edge.Target]) lines.push('    ' + ids[edge.Source] + ' -->' + (m.showLabels && edge.Label ? '|' + text(edge.Label) + '|' : '') + ' ' + ids[edge.Target]);
        });
        return lines.join('\n');
    }

    function draw() {
        m.markup = markup();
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
    $scope.setDiagramType = function (key) { m.diagramType = key; draw(); };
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
