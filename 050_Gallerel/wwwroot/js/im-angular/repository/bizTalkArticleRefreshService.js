// Refresh from BizTalk: an article's stored refresh options (api/C4/BizTalk/articles/{id}/options), and the refresh of
// BizTalk-generated articles, POSTing their ids, and the options when chosen (Refresh from BizTalk options modal), to
// api/C4/BizTalk/articles/refresh. The connection (as webApiService's) holds a call's state and error message; the
// promise gives the Web API's answer (the options; the run's Runs and Refused); refused(answer) words its refusals.
gallerelApp.factory('bizTalkArticleRefreshService', ['$http', '$q', 'webApiService', function ($http, $q, webApiService) {
    function call(method, url, data, conn) {
        conn = conn || webApiService.connection();
        conn.state = conn.enumState.Loading;
        conn.message = null;
        return $http({ method: method, url: webClientBaseUrl + url, data: data }).then(function (response) {
            conn.state = conn.enumState.Done;
            return response.data;
        }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            conn.state = conn.enumState.Error;
            conn.message = error && error.Message ? error.Message : 'The call failed (' + response.status + ')';
            return $q.reject(conn.message);
        });
    }

    return {
        options: function (articleId, conn) { return call('GET', 'api/C4/BizTalk/articles/' + articleId + '/options', null, conn); },
        refresh: function (articleIds, options, bizTalkMonitorAgentId, conn) {
            return call('POST', 'api/C4/BizTalk/articles/refresh', { ArticleIds: articleIds, Options: options || null, BizTalkMonitorAgentId: bizTalkMonitorAgentId || null }, conn);
        },
        refused: function (result) {
            return (result.Refused || []).map(function (refusal) { return (refusal.Title ? refusal.Title + ': ' : '') + refusal.Reason; }).join(' ') || null;
        }
    };
}]);
