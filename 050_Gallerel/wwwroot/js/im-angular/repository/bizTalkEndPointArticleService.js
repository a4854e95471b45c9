// The BizTalk buttons of an end point's page, its edit page and the End Points list's rows (Document this port, Document
// the integration), their endPointArticle; the run shows in Parts/_BizTalkArticleRun (busy, outcome, error). canDocument:
// a BizTalk port (types 1 to 5) of a Log Agent, as the end point's page decides on the server. Both read the end point's BizTalk context (its
// environment, port, applications, building block and routes) from api/C4/BizTalk/articles/endpoints/{id}/context, then
// run api/C4/BizTalk/articles/generate: runPort the port's Building Block, run an Integration Article of its routes (existing
// articles updated, orchestrations as ODX, the wizard's defaults; the Web API refuses a request without them).
gallerelApp.factory('bizTalkEndPointArticleService', ['$http', '$q', function ($http, $q) {
    var runner = { busy: false, outcome: null, error: null };

    function call(method, url, data) {
        return $http({ method: method, url: webClientBaseUrl + url, data: data }).then(function (response) { return response.data; }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            return $q.reject(error && error.Message ? error.Message : 'The call failed (' + response.status + ')');
        });
    }

    function start(id, busyText, articles) {
        runner.busy = true;
        runner.busyText = busyText;
        runner.outcome = runner.error = null;
        return call('GET', 'api/C4/BizTalk/articles/endpoints/' + id + '/context').then(function (context) {
            return call('POST', 'api/C4/BizTalk/articles/generate', { LogAgentValueId: context.LogAgentValueId, BizTalkApplicationNames: context.Applications, Articles: angular.extend({ ExistingArticlesMode: 'Update', OrchestrationDesign: 'Odx' }, articles(context)) });
        }).then(function (result) {
            var document = (result.Documents || [])[0];
            runner.outcome = document
                ? { title: document.Title, href: document.ArticleId ? webClientBaseUrl + 'Repository/Article/' + document.ArticleId : null, message: document.Outcome }
                : { state: 'problem', title: 'Nothing was generated', message: (result.Warnings || []).join(' ') };
        }, function (message) { runner.error = message; }).finally(function () { runner.busy = false; });
    }

    runner.canDocument = function (endPoint) {
        var type = endPoint && endPoint.EndPointType && endPoint.EndPointType.EndPointTypeId;
        return !!(endPoint && endPoint.LogAgent && endPoint.LogAgent.LogAgentId > 0 && type >= 1 && type <= 5);
    };
    runner.runPort = function (id) {
        return start(id, 'Documenting the port ...', function (context) { return { BuildingBlocks: [context.BuildingBlock], BindEndPoints: true }; });
    };
    runner.run = function (id) {
        return start(id, 'Documenting the integration ...', function (context) {
            return { IntegrationArticles: [{ Title: context.EndPointName, RouteIds: context.Routes.map(function (route) { return route.Id; }) }], BindEndPoints: true };
        });
    };
    return runner;
}]);
