// The BizTalk part of the Integrations list and an integration's edit page, their integrationArticle
// (bizTalkIntegrationArticleService($scope)); its run shows in Parts/_BizTalkArticleRun (busy, outcome, error). An
// integration's Integration Articles: the Articles linked to it (api/Articles/Links) that are generated BizTalk
// Integration Articles, with their routes (bizTalkRoutePickerService.selections). enable(id) reads them for the edit
// page's buttons; the list's rows ask once a page which integrations have linked Articles (api/Articles/Links/Counts).
// Refresh from BizTalk regenerates them (bizTalkArticleRefreshService; refreshMany those of several integrations), Edit
// BizTalk routes opens the route picker on the routes the first one holds and saves the ticked ones (PUT
// api/C4/BizTalk/articles/{id}/selection), which regenerates it.
gallerelApp.factory('bizTalkIntegrationArticleService', ['$q', 'webApiService', 'bizTalkRoutePickerService', 'bizTalkArticleRefreshService', function ($q, webApiService, pickers, refreshes) {
    var none = 'No BizTalk Integration Article documents this Integration.';

    function articlesOf(integrationIds) {
        return $q.all(integrationIds.map(function (id) { return webApiService.get('api/Articles/Links', { entityType: 'Integration', entityId: id }); })).then(function (results) {
            var ids = [].concat.apply([], results.map(function (result) { return result.items.map(function (link) { return link.ArticleId; }); }));
            return ids.length ? pickers.selections(ids) : [];
        });
    }

    // What a refresh or a new selection gave: the refusal, or the first document with its link.
    function outcome(result) {
        var refused = refreshes.refused(result), documents = [].concat.apply([], result.Runs.map(function (run) { return run.Documents; })), document = documents[0];
        if (refused) return { state: 'problem', title: 'Not refreshed', message: refused };
        return document ? { title: document.Title, href: document.ArticleId ? webClientBaseUrl + 'Repository/Article/' + document.ArticleId : null, message: documents.map(function (d) { return d.Outcome; }).join(', ') }
            : { state: 'problem', title: 'Nothing was refreshed', message: '' };
    }

    return function ($scope) {
        var runner = { busy: false, outcome: null, error: null, articles: [] }, counted = null, counts = {};

        function run(busyText, work) {
            runner.busy = true;
            runner.busyText = busyText;
            runner.outcome = runner.error = null;
            return work().then(function (result) { runner.outcome = outcome(result); }, function (message) { runner.error = message; }).finally(function () { runner.busy = false; });
        }

        // The edit page's integration (its id comes once the page's init has run).
        runner.enable = function (id) {
            var stop = $scope.$watch(function () { return id || $scope.integrationId; }, function (value) {
                if (!value) return;
                stop();
                articlesOf([value]).then(function (selections) { runner.articles = selections; });
            });
        };
        // A list row: whether the integration has linked Articles, asked once for the rows shown.
        runner.hasArticles = function (integrationId, rows) {
            if (rows && rows !== counted) {
                counted = rows;
                webApiService.get('api/Articles/Links/Counts', { entityType: 'Integration', entityIds: rows.map(function (row) { return row.IntegrationId; }).join(',') }).then(function (result) {
                    result.items.forEach(function (count) { counts[count.EntityId] = count.ArticleCount; });
                });
            }
            return counts[integrationId] > 0;
        };
        // integrations: their ids, or the list's rows (the With Selected menu's checked ones: those with linked Articles).
        runner.refreshMany = function (integrations) {
            var ids = integrations.filter(function (row) { return !row.IntegrationId || counts[row.IntegrationId] > 0; }).map(function (row) { return row.IntegrationId || row; });
            return run('Refreshing from BizTalk ...', function () {
                return articlesOf(ids).then(function (selections) {
                    return selections.length ? refreshes.refresh(selections.map(function (selection) { return selection.ArticleId; })) : $q.reject(none);
                });
            });
        };
        runner.refresh = function (integrationId) { return runner.refreshMany([integrationId]); };
        runner.editRoutes = function (integrationId) {
            runner.outcome = runner.error = null;
            return articlesOf([integrationId]).then(function (selections) {
                return selections.length ? pickers.open({ logAgentValueId: selections[0].LogAgentValueId, target: selections[0] }) : $q.reject(none);
            }).then(function (definition) {
                return run('Regenerating the Integration Article ...', function () {
                    return pickers.updateSelection(definition.ArticleId, { RouteIds: definition.RouteIds, IntegrationKeyPattern: definition.IntegrationKeyPattern });
                });
            }, function (message) { if (message !== 'cancelled') runner.error = message; });
        };
        return runner;
    };
}]);
