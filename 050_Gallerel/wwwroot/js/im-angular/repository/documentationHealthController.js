// Documentation health (/Repository/DocumentationHealth): the findings of api/Articles/DocumentationHealth (of the
// document type picked) in an ng-table, filtered by text and by the rules picked (or clicked in the counts or a row),
// each linking to the article it is about; Reload computes them again. A soft-deleted document's Restore
// (PUT api/Articles/N/Restore) and Permanently Delete (DELETE api/Articles/N/HardDelete), an orphan link's Unlink
// (POST api/Articles/Links/Delete/Batch, the orphan links checked, multiCheck), each once confirmed. The Change impact card: the documents that depend on the
// Snippet, Template or Document Profile picked (api/Articles/N/Impact, to the depth given).
gallerelApp.controller('documentationHealthController', ['$scope', '$q', 'NgTableParams', 'webApiService', 'multiCheck', function ($scope, $q, NgTableParams, webApiService, multiCheck) {
    var kinds = ['Article', 'Snippet', 'Template', 'DocumentProfile'];
    var icons = ['far fa-fw fa-file-lines', 'fas fa-fw fa-puzzle-piece', 'fas fa-fw fa-book', 'far fa-fw fa-id-card'];
    // DocumentationHealthRule's values.
    $scope.rules = ['Broken reference', 'Dangling content part', 'Empty required part', 'Stale', 'Orphan snippet', 'Untagged', 'Never used template',
        'Soft-deleted', 'Orphan link', 'Drifted generated part', 'Sensitive data at source'].map(function (label, i) { return { value: i + 1, label: label, icon: 'fas fa-fw fa-stethoscope' }; });
    $scope.documentTypes = kinds.map(function (kind, i) { return { value: i, label: kind, icon: icons[i] }; });
    $scope.ruleLabel = function (rule) { return ($scope.rules[rule - 1] || {}).label; };
    $scope.ruleIcon = function (rule) { return ($scope.rules[rule - 1] || {}).icon; };
    $scope.documentTypeLabel = function (type) { return kinds[type]; };
    $scope.documentTypeIcon = function (type) { return icons[type]; };

    $scope.apiCalls = webApiService.connection();
    $scope.filters = { filter: '', rules: [] };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = $scope.filters.documentType == null ? null : { documentType: $scope.filters.documentType };
            return webApiService.get('api/Articles/DocumentationHealth', query, $scope.apiCalls).then(function (result) {
                var text = $scope.filters.filter.toLowerCase(), counts = {};
                var findings = result.items.filter(function (item) {
                    item.RuleValue = item.Rule;
                    item.RouteSegment = kinds[item.DocumentType];
                    counts[item.Rule] = (counts[item.Rule] || 0) + 1;
                    return (!$scope.filters.rules.length || $scope.isRuleSelected(item.Rule)) && (item.Title + ' ' + item.Detail).toLowerCase().indexOf(text) >= 0;
                });
                $scope.ruleCounts = $scope.rules.filter(function (rule) { return counts[rule.value]; })
                    .map(function (rule) { return { rule: rule.value, label: rule.label, icon: rule.icon, count: counts[rule.value] }; });
                params.total(findings.length);
                $scope.tableData = findings;
                $scope.numberOfItems = findings.length;
                $scope.findingsLoaded = true;
                return findings.slice((params.page() - 1) * params.count(), params.page() * params.count());
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });
    $scope.multiCheck = multiCheck($scope, function () { return $scope.tableParams.data; }, 'LinkId');
    $scope.$watch('filters.filter', function (value, old) { if (value !== old) $scope.tableParams.reload(); });
    $scope.reloadTable = $scope.reloadFindings = function () { $scope.tableParams.reload(); };
    // Reload is disabled while the findings load: the table's state is that of the page's calls.
    $scope.$watchGroup(['apiCalls.state', 'tableData'], function (values) { angular.extend($scope.tableData, { apiState: values[0], enumState: enumState }); });
    $scope.isRuleSelected = function (rule) { return $scope.filters.rules.indexOf(rule) >= 0; };
    $scope.toggleRule = function (rule) {
        var at = $scope.filters.rules.indexOf(rule);
        if (at < 0) $scope.filters.rules.push(rule); else $scope.filters.rules.splice(at, 1);
        $scope.reloadTable();
    };
    $scope.isSoftDeleted = function (item) { return item.Rule === 8; }; // DocumentationHealthRule.SoftDeleted
    $scope.isOrphanLink = function (item) { return item.LinkId != null; };

    function act(request, modalId) {
        request.then(function () {
            $('#' + modalId).modal('hide');
            $scope.reloadFindings();
        });
    }
    $scope.setSelectedArticle = function (item) { $scope.selectedArticle = item; };
    $scope.restoreArticle = function () { act(webApiService.put('api/Articles/' + $scope.selectedArticle.ArticleId + '/Restore', null, $scope.apiCalls), 'ConfirmModalRestore'); };
    $scope.hardDeleteArticle = function () { act(webApiService.remove('api/Articles/' + $scope.selectedArticle.ArticleId + '/HardDelete', $scope.apiCalls), 'ConfirmModalHardDelete'); };
    $scope.confirmUnlink = function (items) {
        $scope.unlinkTargets = items;
        $('#ConfirmModalUnlink').modal('show');
    };
    $scope.unlinkOrphans = function () {
        var ids = $scope.unlinkTargets.map(function (item) { return item.LinkId; });
        act(webApiService.post('api/Articles/Links/Delete/Batch', { Ids: ids }, $scope.apiCalls), 'ConfirmModalUnlink');
    };

    // The change impact of a Snippet, Template or Document Profile, picked by title.
    $scope.impact = { depth: 3 };
    $scope.selectDirectorImpactDocuments = {
        values: [],
        load: function ($select) {
            var self = this;
            $q.all([1, 2, 3].map(function (type) {
                return webApiService.get('api/Articles', { filter: $select.search, documentType: type, numberOfItems: 10, page: 1 });
            })).then(function (results) {
                var ids = {};
                self.values = [].concat.apply([], results.map(function (result) { return result.items; }))
                    .filter(function (doc) { return !ids[doc.ArticleId] && (ids[doc.ArticleId] = true); });
            });
        },
        loadMore: function () { }
    };
    $scope.documentHref = function (entry) { return webClientBaseUrl + 'Repository/ItemEdit?item=' + kinds[entry.DocumentType] + '&id=' + entry.ArticleId; };
    $scope.relationLabel = function (kind) { return ['Snippet inclusion', 'Profile part', 'Profile assignment', 'Template lineage', 'Clone lineage'][kind] || kind; };
    $scope.loadImpact = function () {
        var impact = $scope.impact;
        if (!impact.document) return;
        impact.loading = true;
        impact.error = null;
        webApiService.get('api/Articles/' + impact.document.ArticleId + '/Impact', { depth: impact.depth }).then(function (result) {
            impact.root = impact.document;
            impact.entries = result.items;
            impact.advisoryCount = result.items.filter(function (entry) { return entry.Advisory; }).length;
        }, function (message) { impact.error = message; }).finally(function () { impact.loading = false; });
    };
}]);

// The kind picker's ui-select theme (nSearchKinds): drawn with ui-select's bootstrap templates.
gallerelApp.run(['$templateCache', function ($templateCache) {
    ['choices', 'match', 'match-multiple', 'no-choice', 'select', 'select-multiple'].forEach(function (part) {
        $templateCache.put('nSearchKinds/' + part + '.tpl.html', $templateCache.get('bootstrap/' + part + '.tpl.html'));
    });
}]);
