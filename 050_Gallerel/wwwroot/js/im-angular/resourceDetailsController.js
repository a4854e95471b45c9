// Resource details (/Monitor/ResourceDetails/{id}): the resource is rendered by the server; its first article's
// content is loaded from Monitor/Article.
gallerelApp.controller('resourceDetailsController', ['$scope', '$http', function ($scope, $http) {
    $scope.pristine = true;
    $scope.articleAvailable = false;
    $scope.init = function (articleId, resourceId, monitorViewId) {
        $scope.articleId = articleId;
        $scope.resourceId = resourceId;
        if (articleId == null) return;
        $scope.articleLoading = true;
        return $http.get(webClientBaseUrl + 'Monitor/Article', { params: { articleId: articleId, resourceId: resourceId, monitorViewId: monitorViewId || 0 } }).then(function (response) {
            $scope.articleContent = response.data;
            $scope.articleAvailable = true;
        }, function (response) {
            $scope.articleError = 'The article could not be read (' + response.status + ')';
        }).finally(function () {
            $scope.articleLoading = false;
        });
    };
}]);
