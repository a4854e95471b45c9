// The map diagram (Views/Repository/MapDiagram). On a saved map's page it draws the items and relations of
// api/Maps/{id}/SearchMapRelations; editable (the map's edit page, whose manager holds the map) it searches with POST
// api/Maps/SearchMapRelations: the toolbar's settings, the item and relation types picked in its Items and Relations menus
// (api/Maps/GetMapStructure) and the filter clauses on the mapify fields (api/Maps/GetMapifyFields), written back to the
// manager's map for its Save. A page at a time (Load more appends the next). Drawn as plain elements: a node per item on
// a circle, an SVG line per relation with its label; a node's right-click menu filters on it, views it, edits its
// custom metadata and, on a saved map, shows it in Mapify mode (below). Zoom, fit, find, fullscreen, PNG/JPG download
// and print work on the drawing.
gallerelApp.controller('mapDiagramController', ['$scope', '$element', '$window', '$document', '$injector', 'webApiService', function ($scope, $element, $window, $document, $injector, webApiService) {
    var pageSize = 100, manager, permissions = {}, at = {}, view = { zoom: 1, x: 0, y: 0, size: 0 }, menuEdgesChanged = false, structureLoaded, createUrl;
    $scope.apiCalls = webApiService.connection();
    $scope.loaded = false;
    $scope.sums = { total: 0 };
    $scope.MapHelper = MapHelper;
    $scope.nodes = [];
    $scope.edges = [];
    $scope.settings = { labels: true, sizeByRelations: false, includeDeleted: false, onlyWithRelations: false, includeRelated: false, searchDepth: 1, allowBackwardsTraversal: false };
    $scope.filters = { nodes: {}, edges: {}, nodesCheckAll: true, edgesCheckAll: true, edgesOrdered: [] };
    $scope.enumOrdered = [];
    $scope.pagination = { page: 1, hasMorePages: false, isAppending: false, visibleCount: 0, totalAvailable: 0 };
    $scope.searchParameters = { filters: [] };
    var fieldDirector = { values: [], load: function () { } };
    $scope.filterGroupHelper = new FilterGroupHelper($scope.searchParameters, fieldDirector);
    $scope.dynamicEditModalManager = new ModalManager();
    $scope.nodeFinder = { selected: null };
    $scope.nodeFinderSelect = {
        values: [], limit: 50,
        load: function ($select) {
            var search = ($select.search || '').toLowerCase(), finder = $scope.nodeFinderSelect;
            finder.search = search;
            finder.values = $scope.nodes.filter(function (n) { return n.name.toLowerCase().indexOf(search) >= 0; }).slice(0, finder.limit);
        },
        loadMore: function () { var finder = $scope.nodeFinderSelect; finder.limit += 50; finder.load({ search: finder.search }); }
    };

    $scope.init = function (mapManager, editable, contractsEnabled, mapTypes, mapifyMode, mapifyEntityType, mapifyEntityId, canCreateMaps, createMapUrl) {
        manager = mapManager;
        $scope.editable = editable;
        $scope.canCreateMaps = canCreateMaps;
        createUrl = createMapUrl;
        (mapTypes || []).forEach(function (t) { permissions[t.mapType] = t; });
        $element.find('.map-diagram-surface').on('contextmenu', '.map-node', function (event) {
            event.preventDefault();
            $scope.$apply(function () { openMenu($scope.nodes.filter(function (n) { return n.key === $(event.currentTarget).attr('data-key'); })[0], event); });
        });
        $document.on('click', closeMenuOnClick);
        $scope.$on('$destroy', function () { $document.off('click', closeMenuOnClick); });
        if (!manager) return;
        if (!editable) { if (manager.mapId != null) search(); return; }
        // The manager's map once the types and fields are loaded and its page has loaded it.
        structure().then(function () {
            $scope.$watch(function () { return manager.map; }, function (map) { if (map) { apply(map); search(); } });
        });
    };

    // The item and relation types and the mapify fields (the editable map's menus and filter clauses, Mapify mode's search).
    function structure() {
        return structureLoaded = structureLoaded || webApiService.get('api/Maps/GetMapStructure', null, $scope.apiCalls).then(function (result) {
            var structure = result.items[0] || {}, types = {};
            (structure.AllRelations || []).forEach(function (r) { types[r.Item1] = types[r.Item2] = true; });
            (structure.DefaultMapTypes || []).forEach(function (t) { types[t] = true; });
            $scope.enumOrdered = Object.keys(types).map(function (t) { return entry(+t); })
                .sort(function (a, b) { return a.name.localeCompare(b.name); });
            $scope.filters.edgesOrdered = (structure.AllRelations || []).map(function (r) {
                return { key: r.Item1 + '_' + r.Item2, from: r.Item1, to: r.Item2, infoFrom: entry(r.Item1), infoTo: entry(r.Item2), 'class': 'dropdown-item item-link' };
            });
            $scope.structure = structure;
            return webApiService.get('api/Maps/GetMapifyFields', null, $scope.apiCalls);
        }).then(function (result) {
            fieldDirector.values = result.items;
        });
    }

    function entry(type) { return { 'enum': type, name: MapHelper.getName(type), plural: MapHelper.getPlural(type), 'class': 'dropdown-item item-link' }; }

    // The saved map's search settings onto the toolbar (a new map: the default types and relations).
    function apply(map) {
        var s = $scope.settings, types = map.SelectedMapTypes && map.SelectedMapTypes.length ? map.SelectedMapTypes : $scope.structure.DefaultMapTypes || [];
        var relations = map.SelectedRelations && map.SelectedRelations.length ? map.SelectedRelations : $scope.structure.DefaultRelations || [];
        s.includeDeleted = !!map.IncludeDeleted; s.includeRelated = !!map.IncludeRelated; s.onlyWithRelations = !!map.OnlyWithRelations;
        s.allowBackwardsTraversal = !!map.AllowBackwardsTraversal; s.searchDepth = map.SearchDepth || 1;
        $scope.enumOrdered.forEach(function (e) { $scope.filters.nodes[e.enum] = types.indexOf(e.enum) >= 0; });
        $scope.filters.edgesOrdered.forEach(function (e) { $scope.filters.edges[e.key] = relations.some(function (r) { return r.Item1 === e.from && r.Item2 === e.to; }); });
        $scope.update();
        $scope.filterGroupHelper.load(map.FilterGroups);
    }

    // The search as the Web API takes it (SearchMapRelationsParameters).
    function parameters() {
        var s = $scope.settings, f = $scope.filters;
        return {
            SelectedMapTypes: $scope.enumOrdered.filter(function (e) { return f.nodes[e.enum]; }).map(function (e) { return e.enum; }),
            SelectedRelations: f.edgesOrdered.filter(function (e) { return f.edges[e.key]; }).map(function (e) { return { Item1: e.from, Item2: e.to }; }),
            FilterGroups: $scope.filterGroupHelper.toFilterGroups(),
            IncludeDeleted: s.includeDeleted, IncludeRelated: s.includeRelated, OnlyWithRelations: s.onlyWithRelations,
            SearchDepth: s.searchDepth, AllowBackwardsTraversal: s.allowBackwardsTraversal
        };
    }

    // A search the user asked for (write) goes to the manager's map too.
    function search(append, write) {
        var p = $scope.pagination, page = append ? p.page + 1 : 1, request;
        if ($scope.editable || $scope.mapifyMode) {
            var search = parameters();
            if (write && manager.map) angular.extend(manager.map, search);
            request = webApiService.post('api/Maps/SearchMapRelations', angular.extend({ NumberOfItems: pageSize, Page: page }, search), $scope.apiCalls);
        } else {
            request = webApiService.get('api/Maps/' + manager.mapId + '/SearchMapRelations', { numberOfItems: pageSize, page: page }, $scope.apiCalls);
        }
        $scope.loading = true;
        p.isAppending = !!append;
        return request.then(function (result) {
            var map = result.items[0] || {}, key = function (type, id) { return type + '_' + id; }, known = {};
            if (!append) { $scope.nodes = []; $scope.edges = []; }
            $scope.nodes.forEach(function (n) { known[n.key] = true; });
            (map.MapObjects || []).forEach(function (o) {
                if (known[key(o.Type, o.Id)]) return;
                known[key(o.Type, o.Id)] = true;
                $scope.nodes.push({ key: key(o.Type, o.Id), id: o.Id, type: o.Type, name: o.Name, typeName: MapHelper.getName(o.Type), iconSource: o.IconSource, iconReference: o.IconReference });
            });
            $scope.edges = $scope.edges.concat((map.MapRelations || []).map(function (r) { return { from: key(r.Type, r.Id), to: key(r.OtherType, r.OtherId), label: r.Label || '' }; }));
            $scope.sums = { total: $scope.nodes.length };
            $scope.nodes.forEach(function (n) { $scope.sums[n.type] = ($scope.sums[n.type] || 0) + 1; });
            p.page = page;
            p.visibleCount = $scope.nodes.length;
            p.totalAvailable = Math.max(result.pagination.TotalNumberOfItemsAvailable || 0, p.visibleCount);
            p.hasMorePages = p.visibleCount < p.totalAvailable;
            draw();
            if (!append) $scope.zoomToFit(20);
        })['finally'](function () {
            $scope.loading = false;
            p.isAppending = false;
            $scope.loaded = true;
        });
    }

    $scope.doSearch = function () { search(false, true); };
    $scope.loadMore = function () { search(true); };

    function draw() {
        var surface = $element.find('.map-diagram-surface');
        surface.find('.map-diagram-layer').remove();
        var layer = $('<div class="map-diagram-layer">').css({ position: 'absolute', left: 0, top: 0, 'transform-origin': '0 0' }).appendTo(surface);
        var size = view.size = 160 + 40 * $scope.nodes.length, centre = size / 2, radius = size / 2 - 80, count = {};
        layer.css({ width: size, height: size });
        at = {};
        $scope.edges.forEach(function (e) { count[e.from] = (count[e.from] || 0) + 1; count[e.to] = (count[e.to] || 0) + 1; });
        $scope.nodes.forEach(function (node, i) {
            var angle = 2 * Math.PI * i / $scope.nodes.length;
            at[node.key] = { x: centre + radius * Math.cos(angle), y: centre + radius * Math.sin(angle) };
            $('<div class="map-node">').attr('data-key', node.key).text(node.name).css({
                position: 'absolute', left: at[node.key].x, top: at[node.key].y, transform: 'translate(-50%, -50%)', 'white-space': 'nowrap',
                'font-size': $scope.settings.sizeByRelations ? Math.min(12 + 2 * (count[node.key] || 0), 32) : '',
                'background-color': 'white', border: '1px solid #6c757d', 'border-radius': 4, padding: '2px 6px'
            }).appendTo(layer);
        });
        var svg = $(document.createElementNS('http://www.w3.org/2000/svg', 'svg')).attr({ 'class': 'map-edges', width: size, height: size })
            .css({ position: 'absolute', left: 0, top: 0, 'pointer-events': 'none' }).prependTo(layer);
        $scope.edges.forEach(function (edge) {
            var from = at[edge.from], to = at[edge.to];
            if (!from || !to) return;
            var line = document.createElementNS('http://www.w3.org/2000/svg', 'line');
            $(line).attr({ x1: from.x, y1: from.y, x2: to.x, y2: to.y, stroke: '#6c757d', 'data-from': edge.from, 'data-to': edge.to }).appendTo(svg);
            var label = document.createElementNS('http://www.w3.org/2000/svg', 'text');
            $(label).attr({ x: (from.x + to.x) / 2, y: (from.y + to.y) / 2, 'font-size': 11 }).css('display', $scope.settings.labels ? '' : 'none').text(edge.label).appendTo(svg);
        });
        transform();
    }

    function transform() {
        $element.find('.map-diagram-layer').css('transform', 'translate(' + view.x + 'px,' + view.y + 'px) scale(' + view.zoom + ')');
    }

    function surfaceSize() {
        var surface = $element.find('.map-diagram-surface')[0];
        return { w: surface.clientWidth || view.size, h: surface.clientHeight || view.size };
    }

    $scope.toggleSetting = function (name) {
        $scope.settings[name] = !$scope.settings[name];
        if (name === 'labels' || name === 'sizeByRelations') draw();
        else if ($scope.mapifyMode) search();
    };
    $scope.searchDepthChanged = function () {
        var depth = $scope.settings.searchDepth;
        if (depth != null && depth < 1) $scope.settings.searchDepth = 1;
        if ($scope.mapifyMode && $scope.settings.searchDepth) search();
    };
    $scope.normalizeSearchDepthSetting = function () {
        $scope.settings.searchDepth = Math.max(1, Math.round($scope.settings.searchDepth) || 1);
    };

    // Zoom in or out about the middle of the surface; fit shows the whole drawing with padding around it.
    $scope.zoomInOut = function (zoomIn) {
        var s = surfaceSize(), factor = zoomIn ? 1.25 : 0.8;
        view.x = s.w / 2 - (s.w / 2 - view.x) * factor;
        view.y = s.h / 2 - (s.h / 2 - view.y) * factor;
        view.zoom *= factor;
        transform();
    };
    $scope.zoomToFit = function (padding) {
        var s = surfaceSize();
        view.zoom = Math.max(0.05, Math.min((s.w - 2 * padding) / view.size, (s.h - 2 * padding) / view.size));
        view.x = (s.w - view.size * view.zoom) / 2;
        view.y = (s.h - view.size * view.zoom) / 2;
        transform();
    };
    $scope.findNode = function (node) {
        $element.find('.map-node').css('outline', '');
        if (!node || !at[node.key]) return;
        var s = surfaceSize();
        $element.find('.map-node[data-key="' + node.key + '"]').css('outline', '3px solid #ffc107');
        view.x = s.w / 2 - at[node.key].x * view.zoom;
        view.y = s.h / 2 - at[node.key].y * view.zoom;
        transform();
    };
    $scope.maximizeToggle = function () {
        $scope.maximized = !$scope.maximized;
        $element.find('.svg-container').toggleClass('maximized', $scope.maximized);
    };

    // The Items and Relations menus: a row's click toggles its type (the menu stays open), All toggles them all.
    function stop($event) { $event.preventDefault(); $event.stopPropagation(); }
    $scope.hasNodeFilterPermission = function (e) { var p = permissions[e.enum]; return !p || p.visibleInMapPermission; };
    $scope.toggleAllFilter = function ($event) {
        stop($event);
        var all = $scope.filters.nodesCheckAll = !$scope.filters.nodesCheckAll;
        $scope.enumOrdered.forEach(function (e) { if ($scope.hasNodeFilterPermission(e)) $scope.filters.nodes[e.enum] = all; });
    };
    $scope.filter = function (e, $event) { stop($event); $scope.filters.nodes[e.enum] = !$scope.filters.nodes[e.enum]; $scope.update(); };
    $scope.toggleAllEdgesFilter = function ($event) {
        stop($event);
        var all = $scope.filters.edgesCheckAll = !$scope.filters.edgesCheckAll;
        $scope.filters.edgesOrdered.forEach(function (e) { $scope.filters.edges[e.key] = all; });
    };
    $scope.filterEdge = function (key, $event) { stop($event); $scope.filters.edges[key] = !$scope.filters.edges[key]; $scope.update(); };
    $scope.update = function () {
        var f = $scope.filters;
        f.nodesCheckAll = $scope.enumOrdered.every(function (e) { return f.nodes[e.enum]; });
        f.edgesCheckAll = f.edgesOrdered.every(function (e) { return f.edges[e.key]; });
    };
    $scope.getIcon = function (e) { return e ? MapHelper.getIcon(e.enum) : ''; };
    $scope.getBGColor = function () { return '#e9ecef'; };
    $scope.getTextColor = function () { return '#343a40'; };
    $scope.nodeTypeIcon = function (node) { return node ? MapHelper.getIcon(node.type) : ''; };
    $scope.nodeTypeName = function (node) { return node ? MapHelper.getName(node.type) : ''; };

    // A node's right-click menu, at the mouse; a click elsewhere closes it (searching again if its relations changed).
    function menu() { return $element.find('.map-context-dropdown > .dropdown-menu'); }
    function openMenu(node, event) {
        if (!node) return;
        var box = $element.find('.svg-container')[0].getBoundingClientRect();
        $scope.currentItem = node;
        $scope.currentItemRelations = $scope.filters.edgesOrdered.filter(function (e) { return e.from === node.type || e.to === node.type; });
        $scope.canDynamicEdit = !!$scope.dynamicEditModalManager.modal && $scope.dynamicEditModalManager.modal.canEdit(node.type);
        menuEdgesChanged = false;
        menu().css({ display: 'block', position: 'absolute', left: event.clientX - box.left, top: event.clientY - box.top });
    }
    function closeMenu() {
        menu().css('display', 'none');
        if (menuEdgesChanged && $scope.editable) search(false, true);
        menuEdgesChanged = false;
    }
    function closeMenuOnClick(event) {
        var inMenu = $(event.target).closest(menu()).length, onEntry = $(event.target).closest('.clickable, a.dropdown-item').length;
        if (menu().css('display') !== 'none' && (!inMenu || onEntry)) $scope.$apply(closeMenu);
    }
    $scope.onSubmenuRelationToggle = function ($event) { $event.stopPropagation(); menuEdgesChanged = true; };
    $scope.removeNodeType = function ($event) {
        $event.stopPropagation();
        $scope.filters.nodes[$scope.currentItem.type] = false;
        $scope.update();
        menuEdgesChanged = true;
        closeMenu();
    };

    // The node's Filter menu: clauses on the mapify fields ExactMatch ([id,type]), Name and Type.
    $scope.$watch(function () {
        return $scope.searchParameters.filters.some(function (f) { return f.Field && f.Field.MapifyField && f.Field.MapifyField.Name === 'ExactMatch'; });
    }, function (exact) { $scope.canExclude = !exact; });
    function filterOn(name, operator, value, logicalOperator) {
        $scope.filterGroupHelper.add(name, operator, value, logicalOperator);
        menuEdgesChanged = true;
        closeMenu();
    }
    $scope.filterAdd = function (node) { filterOn('ExactMatch', '=', '[' + node.id + ',' + node.type + ']', $scope.searchParameters.filters.length ? FilterGroupHelper.OR : null); };
    $scope.filterExact = function (node) { $scope.filterGroupHelper.load([]); $scope.filterAdd(node); };
    $scope.excludeType = function () { filterOn('Type', '<>', String($scope.currentItem.type)); };
    $scope.excludeName = function () { filterOn('Name', '<>', $scope.currentItem.name); };

    // Mapify mode (a saved map's node menu: Mapify): one item and what relates to it, over every item and relation type
    // (ExactMatch on the item, Include Related, with the Mapify toolbar's Include Deleted, depth and back-traversal); a
    // node's Mapify moves to it, Back, Forward and the history's entries walk the items visited; create a map opens the
    // create map page with these settings.
    $scope.mapifyHistory = [];
    $scope.mapifyHistoryIndex = -1;
    $scope.canEnterMapifyFromSavedMap = function () { return !$scope.editable && !$scope.mapifyMode && !!$scope.currentItem; };
    $scope.enterMapifyFromSavedMap = function (node) {
        structure().then(function () {
            $scope.mapifyMode = true;
            $scope.settings.includeRelated = true;
            $scope.enumOrdered.forEach(function (e) { $scope.filters.nodes[e.enum] = $scope.hasNodeFilterPermission(e); });
            $scope.filters.edgesOrdered.forEach(function (e) { $scope.filters.edges[e.key] = true; });
            $scope.update();
            $scope.mapifyNavigate(node);
        });
    };
    $scope.mapifyNavigate = function (node) {
        $scope.mapifyHistory.splice($scope.mapifyHistoryIndex + 1);
        $scope.mapifyHistory.push({ id: node.id, type: node.type, name: node.name });
        $scope.mapifyJumpTo($scope.mapifyHistory.length - 1);
    };
    $scope.mapifyJumpTo = function (index) {
        var item = $scope.mapifyCurrent = $scope.mapifyHistory[$scope.mapifyHistoryIndex = index];
        $scope.filterGroupHelper.load([]);
        $scope.filterGroupHelper.add('ExactMatch', '=', '[' + item.id + ',' + item.type + ']');
        search();
    };
    $scope.mapifyBack = function () { $scope.mapifyJumpTo($scope.mapifyHistoryIndex - 1); };
    $scope.mapifyForward = function () { $scope.mapifyJumpTo($scope.mapifyHistoryIndex + 1); };
    $scope.mapifyEntryIcon = function (item) { return MapHelper.getIcon(item.type); };
    $scope.mapifyEntryTypeName = function (item) { return MapHelper.getName(item.type); };
    $scope.openCreateMapFromMapify = function () {
        $window.open(createUrl + '&settings=' + encodeURIComponent(angular.toJson(parameters())), '_blank');
    };

    // View: the item's Full Details (the entity view); Edit Custom Metadata: the diagram's DynamicEditModal.
    $scope.canViewItem = function (node) {
        var p = node && permissions[node.type];
        return !!node && $injector.has('EntityViewModalService') && (!p || p.viewPermission);
    };
    $scope.hasItemActions = function () { return $scope.canViewItem($scope.currentItem) || $scope.canDynamicEdit; };
    $scope.openViewModal = function (node) { $injector.get('EntityViewModalService').open(node.type, node.id); };
    $scope.openDynamicEditModal = function (node) { $scope.dynamicEditModalManager.open(node.type, node.id, node.name); };

    // The drawing as one SVG image: the relations' lines and labels and a box with its name per item, all of it (fit) or
    // what the surface shows.
    function image(fit) {
        var s = surfaceSize(), box = fit ? { x: 0, y: 0, w: view.size, h: view.size }
            : { x: -view.x / view.zoom, y: -view.y / view.zoom, w: s.w / view.zoom, h: s.h / view.zoom };
        var esc = function (text) { return $('<div>').text(text).html(); }, parts = [];
        $element.find('.map-edges line').each(function () {
            parts.push('<line x1="' + this.getAttribute('x1') + '" y1="' + this.getAttribute('y1') + '" x2="' + this.getAttribute('x2') + '" y2="' + this.getAttribute('y2') + '" stroke="#6c757d"/>');
        });
        if ($scope.settings.labels) $element.find('.map-edges text').each(function () {
            parts.push('<text x="' + this.getAttribute('x') + '" y="' + this.getAttribute('y') + '" font-size="11" font-family="sans-serif">' + esc(this.textContent) + '</text>');
        });
        $scope.nodes.forEach(function (node) {
            var p = at[node.key], w = 7 * node.name.length + 12;
            parts.push('<rect x="' + (p.x - w / 2) + '" y="' + (p.y - 10) + '" width="' + w + '" height="20" rx="4" fill="white" stroke="#6c757d"/>' +
                '<text x="' + p.x + '" y="' + (p.y + 4) + '" text-anchor="middle" font-size="12" font-family="sans-serif">' + esc(node.name) + '</text>');
        });
        return { width: Math.round(box.w), height: Math.round(box.h), svg: '<svg xmlns="http://www.w3.org/2000/svg" width="' + Math.round(box.w) + '" height="' + Math.round(box.h) +
            '" viewBox="' + [box.x, box.y, box.w, box.h].join(' ') + '"><rect x="' + box.x + '" y="' + box.y + '" width="' + box.w + '" height="' + box.h + '" fill="white"/>' + parts.join('') + '</svg>' };
    }
    function fileName() { return (manager && manager.map && manager.map.Name) || 'map'; }

    // PNG or JPG: the image drawn on a canvas, saved as a file.
    $scope.downloadImage = function (format, fit) {
        var picture = image(fit), img = new Image();
        img.onload = function () {
            var canvas = document.createElement('canvas'), link = document.createElement('a');
            canvas.width = picture.width;
            canvas.height = picture.height;
            canvas.getContext('2d').drawImage(img, 0, 0);
            link.download = fileName() + '.' + format;
            link.href = canvas.toDataURL(format === 'jpg' ? 'image/jpeg' : 'image/png');
            document.body.appendChild(link);
            link.click();
            $(link).remove();
        };
        img.src = 'data:image/svg+xml;charset=utf-8,' + encodeURIComponent(picture.svg);
    };
    $scope.printDiagram = function (fit) {
        var w = $window.open('', '_blank');
        w.document.write('<html><head><title>' + $('<div>').text(fileName()).html() + '</title></head><body>' + image(fit).svg + '</body></html>');
        w.document.close();
        w.focus();
        w.print();
    };
}]);
