// The BizTalk part of the Systems list, its systemArticle (bizTalkSystemArticleService($scope)); its run shows in
// Parts/_BizTalkArticleRun (busy, outcome, error). enableApplicationLookup() asks, for the systems each page of the list
// shows, which stand for a BizTalk application (api/C4/BizTalk/articles/systems/with-application); those rows offer
// Document this application, runApplication(id): the System's applications in each environment
// (articles/systems/{id}/context), then their Application Overview Article, one run an environment (articles/generate;
// existing articles updated, orchestrations as ODX, as an end point's buttons send).
gallerelApp.factory('bizTalkSystemArticleService', ['$q', 'bizTalkRoutePickerService', function ($q, pickers) {
    var articles = 'api/C4/BizTalk/articles/';
    return function ($scope) {
        var runner = { busy: false, outcome: null, error: null }, withApplication = [];

        runner.enableApplicationLookup = function () {
            $scope.$watch('tableData', function (rows) {
                if (!rows || !rows.length) return;
                pickers.call('GET', articles + 'systems/with-application', null, { systemIds: rows.map(function (row) { return row.SystemId; }) }).then(function (ids) { withApplication = ids; });
            });
        };
        runner.isApplicationSystem = function (systemId) { return withApplication.indexOf(systemId) >= 0; };
        runner.runApplication = function (systemId) {
            runner.busy = true;
            runner.busyText = 'Documenting the application ...';
            runner.outcome = runner.error = null;
            return pickers.call('GET', articles + 'systems/' + systemId + '/context').then(function (context) {
                var environments = {};
                context.Applications.forEach(function (app) { (environments[app.LogAgentValueId] = environments[app.LogAgentValueId] || []).push(app.ApplicationName); });
                if (!context.Applications.length) return $q.reject('No BizTalk application of ' + context.SystemName + ' was found' + (context.UnreadEnvironments.length ? ' (not read: ' + context.UnreadEnvironments.join(', ') + ')' : '') + '.');
                return $q.all(Object.keys(environments).map(function (id) {
                    var names = environments[id];
                    return pickers.call('POST', articles + 'generate', { LogAgentValueId: Number(id), BizTalkApplicationNames: names,
                        Articles: { ApplicationOverviewArticles: true, ApplicationOverviewApplicationNames: names, ExistingArticlesMode: 'Update', OrchestrationDesign: 'Odx' } });
                }));
            }).then(function (results) {
                var documents = [].concat.apply([], results.map(function (result) { return result.Documents; })), document = documents[0];
                runner.outcome = document
                    ? { title: document.Title, href: document.ArticleId ? webClientBaseUrl + 'Repository/Article/' + document.ArticleId : null, message: document.Outcome }
                    : { state: 'problem', title: 'Nothing was generated', message: [].concat.apply([], results.map(function (result) { return result.Warnings || []; })).join(' ') };
            }, function (message) { runner.error = message; }).finally(function () { runner.busy = false; });
        };
        return runner;
    };
}]);
