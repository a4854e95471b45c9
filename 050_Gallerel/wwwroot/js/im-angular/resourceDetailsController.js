// Resource details (/Monitor/ResourceDetails/{id}): the resource is rendered by the server; its first article's
// content is loaded from Monitor/Article, and another linked article's when its row is clicked (loadArticle); its
// custom metadata card shows that article's (api/Articles/N), or is hidden when it has none.
// An administrator's "Generate with AI" (when the chat is on) opens the assistant drawer and sends it the request.
gallerelApp.controller('resourceDetailsController', ['$scope', '$http', 'assistantService', 'webApiService', function ($scope, $http, assistantService, webApiService) {
    $scope.pristine = true;
    $scope.articleAvailable = false;
    $scope.init = function (articleId, resourceId, monitorViewId) {
        $scope.resourceId = resourceId;
        $scope.monitorViewId = monitorViewId;
        if (articleId == null) return;
        return $scope.loadArticle(articleId, resourceId, monitorViewId);
    };
    $scope.loadArticle = function (articleId, resourceId, monitorViewId) {
        $scope.articleId = articleId;
        $scope.articleContent = null;
        $scope.articleError = null;
        $scope.articleLoading = true;
        webApiService.get('api/Articles/' + articleId, { resourceId: resourceId, monitorViewId: monitorViewId }).then(function (result) {
            $scope.article = result.items[0];
            $scope.noCustomMetaDataFound = !($scope.article.CustomMetaDatas || []).length;
        });
        return $http.get(webClientBaseUrl + 'Monitor/Article', { params: { articleId: articleId, resourceId: resourceId, monitorViewId: monitorViewId || 0 } }).then(function (response) {
            $scope.articleContent = response.data;
            $scope.articleAvailable = true;
        }, function (response) {
            $scope.articleError = 'The article could not be read (' + response.status + ')';
        }).finally(function () {
            $scope.articleLoading = false;
        });
    };
    $scope.generateWithAi = function () {
        assistantService.isOpen = true;
        return assistantService.send('Write an Article for the Resource with id ' + $scope.resourceId + ': what it monitors, what its states mean ' +
            'and what to do when it is not OK, and create it in the Repository.');
    };
}]);
