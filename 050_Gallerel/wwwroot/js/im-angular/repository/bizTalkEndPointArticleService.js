// The BizTalk buttons of an end point's page, its edit page and the End Points list's rows (Document this port, Document
// the integration), their endPointArticle; the run shows in Parts/_BizTalkArticleRun (busy, outcome, error). canDocument:
// a BizTalk port (types 1 to 5) of a Log Agent, as the end point's page decides on the server. Both read the end point's BizTalk context (its
// environment, port, applications, building block and routes) from api/C4/BizTalk/articles/endpoints/{id}/context, then
// run api/C4/BizTalk/articles/generate: runPort the port's Building Block, run an Integration Article of its routes (existing
// articles updated, orchestrations as ODX, the wizard's defaults; the Web API refuses a request without them). The End
// Points list's Document these ports (its With Selected menu): runPorts the Building Blocks of the checked end points that
// canDocument (countPorts), one generate a Log Agent.
gallerelApp.factory('bizTalkEndPointArticleService', ['$http', '$q', function ($http, $q) {
    var runner = { busy: false, outcome: null, error: null };

    function call(method, url, data) {
        return $http({ method: method, url: webClientBaseUrl + url, data: data }).then(function (response) { return response.data; }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            return $q.reject(error && error.Message ? error.Message : 'The call failed (' + response.status + ')');
        });
    }

    // The end points' contexts, then a generate for each Log Agent of them (articles(contexts) its Articles).
    function start(ids, busyText, articles) {
        runner.busy = true;
        runner.busyText = busyText;
        runner.outcome = runner.error = null;
        return $q.all(ids.map(function (id) { return call('GET', 'api/C4/BizTalk/articles/endpoints/' + id + '/context'); })).then(function (contexts) {
            var agents = {};
            contexts.forEach(function (context) { (agents[context.LogAgentValueId] = agents[context.LogAgentValueId] || []).push(context); });
            return $q.all(Object.keys(agents).map(function (agent) {
                var group = agents[agent], applications = [].concat.apply([], group.map(function (context) { return context.Applications; }));
                return call('POST', 'api/C4/BizTalk/articles/generate', { LogAgentValueId: group[0].LogAgentValueId, BizTalkApplicationNames: applications.filter(function (name, i) { return applications.indexOf(name) === i; }),
                    Articles: angular.extend({ ExistingArticlesMode: 'Update', OrchestrationDesign: 'Odx' }, articles(group)) });
            }));
        }).then(function (results) {
            var documents = [].concat.apply([], results.map(function (result) { return result.Documents || []; })), document = documents[0];
            runner.outcome = document
                ? { title: document.Title, href: document.ArticleId ? webClientBaseUrl + 'Repository/Article/' + document.ArticleId : null, message: documents.map(function (d) { return d.Outcome; }).join(', ') }
                : { state: 'problem', title: 'Nothing was generated', message: [].concat.apply([], results.map(function (result) { return result.Warnings || []; })).join(' ') };
        }, function (message) { runner.error = message; }).finally(function () { runner.busy = false; });
    }
    function buildingBlocks(contexts) { return { BuildingBlocks: contexts.map(function (context) { return context.BuildingBlock; }), BindEndPoints: true }; }

    runner.canDocument = function (endPoint) {
        var type = endPoint && endPoint.EndPointType && endPoint.EndPointType.EndPointTypeId;
        return !!(endPoint && endPoint.LogAgent && endPoint.LogAgent.LogAgentId > 0 && type >= 1 && type <= 5);
    };
    runner.runPort = function (id) { return start([id], 'Documenting the port ...', buildingBlocks); };
    runner.run = function (id) {
        return start([id], 'Documenting the integration ...', function (contexts) {
            return { IntegrationArticles: [{ Title: contexts[0].EndPointName, RouteIds: contexts[0].Routes.map(function (route) { return route.Id; }) }], BindEndPoints: true };
        });
    };
    runner.countPorts = function (endPoints) { return endPoints.filter(runner.canDocument).length; };
    runner.runPorts = function (endPoints) {
        var ids = endPoints.filter(runner.canDocument).map(function (endPoint) { return endPoint.EndPointId; });
        return ids.length ? start(ids, 'Documenting ' + ids.length + ' ports ...', buildingBlocks) : $q.when();
    };
    return runner;
}]);
