// The BizTalk route picker (Modals/Repository/BizTalkRoutePickerModal, bizTalkRoutePickerModalController), shared by the
// pages that render it: open(options) opens it on an environment's routes, to define an Integration Article or, given a
// target (an Integration Article's selection), to change the routes it documents; its promise gives the definition made
// (Title, RouteIds, IntegrationKey, IntegrationKeyPattern, DocumentProfileId, and the target's ArticleId) and is rejected
// on Cancel. options: logAgentValueId, target, title, pattern, myApplications, profiles, maxArticles, remainingArticles,
// runTitles (the titles of the run's other Articles). Also the calls the picker and its pages share, to
// api/C4/BizTalk/articles: an Integration Article's selection (GET and PUT {id}/selection), the selections of some
// articles (select) and the Integration Articles of some titles (resolve). Errors reject with the Web API's message.
gallerelApp.factory('bizTalkRoutePickerService', ['$http', '$q', function ($http, $q) {
    var open = null, articles = 'api/C4/BizTalk/articles/';

    function call(method, url, data, params) {
        return $http({ method: method, url: webClientBaseUrl + url, data: data, params: params }).then(function (response) { return response.data; }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            return $q.reject(error && error.Message ? error.Message : 'The call failed (' + response.status + ')');
        });
    }

    return {
        call: call,
        register: function (opener) { open = opener; },
        open: function (options) { return open(options); },
        selection: function (articleId) { return call('GET', articles + articleId + '/selection'); },
        updateSelection: function (articleId, change) { return call('PUT', articles + articleId + '/selection', change); },
        selections: function (articleIds) { return call('POST', articles + 'select', { ArticleIds: articleIds }); },
        resolve: function (logAgentValueId, titles) { return call('POST', articles + 'resolve', { Titles: titles }, { logAgentValueId: logAgentValueId }); }
    };
}]);
