// The BizTalk route picker modal (Modals/Repository/BizTalkRoutePickerModal), which bizTalkRoutePickerService opens: an
// environment's routes (api/C4/BizTalk/Discovery/environments/{id}/routes, 50 a search), searched, narrowed by the facets
// and to the run's applications, sorted; the ticked routes, a title and a Document Profile define the Integration Article.
// A title another Article of the run has, or an existing Integration Article has (articles/resolve), is refused until
// changed, or that Article's routes are edited instead (its selection ticked, articles/{id}/selection; New Article instead
// goes back). In edit mode Update gives the ticked routes for the target Article, showing those added and removed. The
// existing Articles the ticked routes are in can be refreshed (bizTalkArticleRefreshService).
gallerelApp.controller('bizTalkRoutePickerModalController', ['$scope', '$q', 'bizTalkRoutePickerService', 'bizTalkArticleRefreshService', function ($scope, $q, pickers, bizTalkArticleRefreshService) {
    var options = {}, deferred = null, modalId, documented = {}, lastTerm = '', requests = 0;
    $scope.modal = { isMaximized: false };
    $scope.facetGroups = [
        { name: 'application', label: 'Application', icon: 'fa-cubes', list: 'Applications', help: 'The application of the subscriber' },
        { name: 'receivePort', label: 'Entry point', icon: 'fa-right-to-bracket', list: 'EntryPoints', help: 'The receive port the route starts at' },
        { name: 'subscriberType', label: 'Subscriber', icon: 'fa-paper-plane', list: 'SubscriberTypes', help: 'Send port or orchestration' },
        { name: 'adapter', label: 'Adapter', icon: 'fa-plug', list: 'Adapters', help: 'The adapter of the target' },
        { name: 'messageType', label: 'Message type', icon: 'fa-envelope', list: 'MessageTypes', help: 'A message type the filter names' },
        { name: 'property', label: 'Property', icon: 'fa-tag', list: 'Properties', help: 'A property the filter tests' },
        { name: 'status', label: 'Status', icon: 'fa-circle-check', list: 'Statuses', help: 'The state of the subscriber' },
        { name: 'integrationKey', label: 'Integration Key', icon: 'fa-key', list: 'IntegrationKeys', help: 'The key the pattern finds in subscriber names' }];

    function ids(routes) { return routes.map(function (route) { return route.Id; }); }
    function items() { return $scope.picker.result ? $scope.picker.result.Items : []; }
    function normal(title) { return (title || '').toLowerCase().replace(/[^a-z0-9]/g, ''); }

    // Only the answer to the latest request is shown (a search sends one a keystroke).
    function load() {
        var p = $scope.picker, asked = ++requests, params = angular.extend({ term: p.search.filter || undefined, integrationKeyPattern: p.pattern || undefined, sortBy: $scope.sort.field || undefined,
            sortDescending: $scope.sort.descending || undefined, skip: ($scope.pager.page - 1) * $scope.pager.size, take: $scope.pager.size }, $scope.query);
        if (p.onlyMyApplications) params.anyOfApplications = p.myApplications;
        p.loading = true;
        p.error = null;
        lastTerm = p.search.filter;
        return pickers.call('GET', 'api/C4/BizTalk/Discovery/environments/' + options.logAgentValueId + '/routes', null, params).then(function (result) {
            if (asked !== requests) return;
            p.result = result;
            $scope.pager.total = result.Total;
            sync();
        }, function (message) { if (asked === requests) p.error = message; }).finally(function () { if (asked === requests) p.loading = false; });
    }
    function reload() { $scope.pager.page = 1; return load(); }

    // The ticks, the Articles the ticked routes are in, the Integration Key and the suggested title follow the selection.
    function sync() {
        var p = $scope.picker, checked = {}, first = $scope.selected[0], suggested;
        $scope.selected.forEach(function (route) { checked[route.Id] = true; });
        $scope.check = { checked: checked, all: items().length > 0 && items().every(function (route) { return checked[route.Id]; }) };
        var found = {};
        $scope.selected.forEach(function (route) {
            (route.AlsoIn || []).forEach(function (article) {
                var id = article.ArticleId;
                if (p.target && p.target.ArticleId === id) return;
                if (!found[id]) found[id] = angular.extend(documented[id] || { ArticleId: id, Title: article.Title, href: webClientBaseUrl + 'Repository/Article/' + id }, { routeCount: 0 });
                found[id].routeCount++;
            });
        });
        documented = found;
        $scope.documented = Object.keys(found).map(function (id) { return found[id]; });
        p.integrationKey = first ? first.IntegrationKey : null;
        suggested = first ? (first.IntegrationKey ? first.IntegrationKey + ': ' : '') + first.SubscriberName : '';
        if (!p.titleLocked && (!p.title || p.title === p.suggestedTitle) && suggested !== p.title) {
            p.title = suggested;
            $scope.onTitleChanged();
        }
        p.suggestedTitle = suggested;
    }
    function tick(route) {
        if (!$scope.isSelected(route)) $scope.selected.push(route);
        $scope.removed = $scope.removed.filter(function (r) { return r.Id !== route.Id; });
    }
    function untick(route) {
        $scope.selected = $scope.selected.filter(function (r) { return r.Id !== route.Id; });
        if ($scope.original.indexOf(route.Id) >= 0 && !$scope.removed.some(function (r) { return r.Id === route.Id; })) $scope.removed.push(route);
    }

    // Edit mode: the target's routes ticked, next to those ticked already; its title stays.
    function edit(selection) {
        var p = $scope.picker;
        p.mode = 'edit';
        p.target = angular.extend(selection, { href: webClientBaseUrl + 'Repository/Article/' + selection.ArticleId });
        p.title = selection.SelectionTitle || selection.Title;
        p.titleLocked = true;
        p.owner = null;
        if (selection.IntegrationKeyPattern) p.pattern = p.patternDraft = selection.IntegrationKeyPattern;
        $scope.original = ids(selection.Routes);
        selection.Routes.forEach(tick);
        $scope.removed = [];
        documented = {};
        sync();
        return reload();
    }

    function state(o) {
        options = o;
        $scope.picker = { mode: 'create', title: o.title || '', myApplications: o.myApplications || [], onlyMyApplications: false, search: { filter: '' }, pattern: o.pattern || '',
            patternDraft: o.pattern || '', profiles: o.profiles || [], documentProfile: o.documentProfile || null, maxArticles: o.maxArticles == null ? null : o.maxArticles,
            remainingArticles: o.remainingArticles, facetSearch: {}, expandedFacets: {}, owner: null, createState: null };
        $scope.query = {};
        $scope.activeFacets = [];
        $scope.sort = { field: null, descending: false };
        $scope.pager = { page: 1, size: 50 };
        $scope.selected = (o.routeIds || []).map(function (id) { return { Id: id, SubscriberName: id }; });
        $scope.original = [];
        $scope.removed = [];
        documented = {};
        sync();
    }
    function open(o) {
        state(o);
        deferred = $q.defer();
        if (o.target) edit(o.target);
        else load();
        $('#' + modalId).modal('show');
        return deferred.promise;
    }
    $scope.init = function (id) {
        modalId = id;
        $scope.modal.open = open;
        $scope.modal.close = function (cancelled) {
            if (cancelled && deferred) deferred.reject('cancelled');
            $('#' + modalId).modal('hide');
        };
        pickers.register(open);
        return $scope.modal;
    };
    $scope.$watch('picker.search.filter', function (value) { if (value !== lastTerm) reload(); });

    // Filters, sorting, paging.
    $scope.capReached = function () { var p = $scope.picker; return !!p && p.mode === 'create' && !options.editing && p.maxArticles !== null && p.remainingArticles <= 0; };
    $scope.isMyApplication = function (name) { return $scope.picker.myApplications.indexOf(name) >= 0; };
    $scope.onOnlyMyApplicationsChanged = reload;
    function facetsChanged() {
        $scope.activeFacets = $scope.facetGroups.filter(function (g) { return $scope.query[g.name] != null; }).map(function (g) { return { name: g.name, label: g.label, value: $scope.query[g.name] }; });
        return reload();
    }
    $scope.toggleFacet = function (name, value) { $scope.query[name] = $scope.query[name] === value ? undefined : value; return facetsChanged(); };
    $scope.clearFacet = function (name) { delete $scope.query[name]; return facetsChanged(); };
    $scope.clearAllFilters = function () {
        $scope.query = {};
        $scope.picker.onlyMyApplications = false;
        $scope.picker.search.filter = '';
        return facetsChanged();
    };
    $scope.facetGroupValues = function (group) { var result = $scope.picker && $scope.picker.result; return result && result[group.list] || []; };
    $scope.facetValues = function (name, values) {
        var find = ($scope.picker.facetSearch[name] || '').toLowerCase();
        var found = values.filter(function (v) { return String(v.Value).toLowerCase().indexOf(find) >= 0; });
        return $scope.picker.expandedFacets[name] ? found : found.slice(0, 5);
    };
    $scope.facetHasMore = function (group) { return $scope.facetGroupValues(group).length > 5; };
    $scope.toggleFacetExpansion = function (name) { $scope.picker.expandedFacets[name] = !$scope.picker.expandedFacets[name]; };
    $scope.onPatternChanged = function () { $scope.picker.pattern = $scope.picker.patternDraft; return reload(); };
    $scope.resetPattern = function () { $scope.picker.pattern = $scope.picker.patternDraft = options.pattern || ''; return reload(); };
    $scope.patternDiffers = function () { return !!$scope.picker && ($scope.picker.patternDraft || '') !== (options.pattern || ''); };
    $scope.sortBy = function (field) {
        $scope.sort = { field: field, descending: $scope.sort.field === field && !$scope.sort.descending };
        return reload();
    };
    $scope.goToPage = function (page) { $scope.pager.page = page; return load(); };
    $scope.setPageSize = function (size) { $scope.pager.size = size; return reload(); };
    $scope.pageStart = function () { var r = $scope.picker.result; return r && r.Total ? r.Skip + 1 : 0; };
    $scope.pageEnd = function () { var r = $scope.picker.result; return r ? r.Skip + r.Items.length : 0; };

    // The routes and the ticked ones.
    $scope.isSelected = function (route) { return $scope.selected.some(function (r) { return r.Id === route.Id; }); };
    $scope.toggleRoute = function (route) { if ($scope.check.checked[route.Id]) tick(route); else untick(route); sync(); };
    $scope.togglePage = function () { var all = $scope.check.all; items().forEach(all ? tick : untick); sync(); };
    $scope.clearSelection = function () { $scope.selected.slice().forEach(untick); sync(); };
    $scope.removeRoute = function (route) { untick(route); sync(); };
    $scope.keepRoute = function (route) { tick(route); sync(); };
    $scope.routeState = function (route) { return $scope.picker.mode !== 'edit' ? null : $scope.original.indexOf(route.Id) >= 0 ? 'in' : 'added'; };
    $scope.changeSummary = function () {
        var added = $scope.selected.filter(function (route) { return $scope.original.indexOf(route.Id) < 0; }).length;
        return added + ' added, ' + $scope.removed.length + ' removed, ' + ($scope.selected.length - added) + ' kept';
    };
    $scope.subscriberIcon = function (kind) { return kind === 'Orchestration' ? 'fas fa-fw fa-diagram-project' : 'far fa-fw fa-paper-plane'; };
    $scope.statusClass = function (status) { return /^(Started|Enlisted|Enabled)/i.test(status || '') ? 'badge-success' : 'badge-secondary'; };
    $scope.filterChips = function (text) { return text ? text.split(' AND ') : []; };
    $scope.portChip = function (text) { return (text || '').split(' where ')[0]; };
    $scope.alsoInTitle = function (route) { return 'Documented by ' + route.AlsoIn.map(function (a) { return a.Title; }).join(', '); };
    $scope.waitsForTitle = function (route) { return 'Also waits for ' + route.WaitsFor.join(', '); };
    $scope.isUsedElsewhere = function (route) { return (options.runRouteIds || []).indexOf(route.Id) >= 0; };
    $scope.usedElsewhereTitle = function () { return 'Another Article of this run documents this route too'; };

    // The title: the run's other Articles' and the existing Integration Articles' titles are taken.
    $scope.onTitleChanged = function () {
        var p = $scope.picker, title = (p.title || '').trim();
        p.owner = null;
        if (p.mode !== 'create' || !title) return;
        pickers.resolve(options.logAgentValueId, [title]).then(function (matches) {
            if ((p.title || '').trim() === title && matches.length && matches[0].Selection.ArticleId !== options.articleId) p.owner = matches[0].Selection;
        });
    };
    $scope.titleOwner = function () { return $scope.picker && $scope.picker.mode === 'create' ? $scope.picker.owner : null; };
    $scope.titleInRun = function () {
        var title = normal($scope.picker && $scope.picker.title);
        return title && (options.runTitles || []).filter(function (t) { return normal(t) === title; })[0] || null;
    };
    $scope.titleTarget = function () { var owner = $scope.titleOwner(); return owner && documented[owner.ArticleId] || null; };
    $scope.canEditExisting = function (item) { return $scope.picker.mode === 'create'; };
    $scope.editExisting = function (item) {
        var p = $scope.picker;
        p.switching = true;
        return (item.Routes ? $q.when(item) : pickers.selection(item.ArticleId)).then(function (selection) {
            p.createState = { title: p.title, selected: $scope.selected.slice() };
            return edit(selection);
        }, function (message) { p.error = message; }).finally(function () { p.switching = false; });
    };
    $scope.newArticleInstead = function () {
        var p = $scope.picker, state = p.createState;
        angular.extend(p, { mode: 'create', target: null, titleLocked: false, createState: null, title: state.title, pattern: options.pattern || '', patternDraft: options.pattern || '' });
        $scope.selected = state.selected;
        $scope.original = [];
        $scope.removed = [];
        sync();
        $scope.onTitleChanged();
        return reload();
    };
    $scope.refreshDocumented = function (item) {
        item.refreshing = true;
        return bizTalkArticleRefreshService.refresh([item.ArticleId]).then(function (result) {
            var refused = result.Refused[0], document = result.Runs.length && result.Runs[0].Documents[0];
            item.outcome = refused ? { state: 'problem', message: refused.Reason }
                : document && document.Outcome !== 'Unchanged' ? { state: 'updated', message: document.Outcome } : { state: 'unchanged' };
        }, function (message) { item.outcome = { state: 'problem', message: message }; }).finally(function () { item.refreshing = false; });
    };

    // Create, or Update in edit mode.
    $scope.confirmBlockedReason = function () {
        var p = $scope.picker;
        if (!p) return '';
        if ($scope.selected.length === 0) return 'Tick the routes this Article documents.';
        if (!(p.title || '').trim()) return 'Give the Article a title.';
        if ($scope.titleInRun()) return 'This run already has an Article of this title.';
        if ($scope.titleOwner()) return 'An existing Article has this title: edit its routes, or give another title.';
        if ($scope.capReached()) return 'This run has the maximum number of Articles.';
        return '';
    };
    $scope.canConfirm = function () { return !$scope.confirmBlockedReason(); };
    $scope.confirmVerb = function () { return $scope.picker && $scope.picker.mode === 'edit' ? 'Update' : options.editing ? 'Save' : 'Create'; };
    $scope.confirm = function () {
        var p = $scope.picker;
        if (!$scope.canConfirm()) return;
        deferred.resolve({ Title: p.title.trim(), RouteIds: ids($scope.selected), IntegrationKey: p.integrationKey || null, IntegrationKeyPattern: p.pattern || null,
            DocumentProfileId: p.documentProfile ? p.documentProfile.ArticleId : null, ArticleId: p.target ? p.target.ArticleId : options.articleId || null });
        $scope.modal.close();
    };
    state({});
}]);
