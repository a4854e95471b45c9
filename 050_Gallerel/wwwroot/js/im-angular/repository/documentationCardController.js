// The documentation card (Cards/DocumentationCard) on a service's and an integration's edit page and an end point's
// page: the Articles linked to the item (api/Articles/Links?entityType&entityId), the item's id read from the page's
// scope (the card's NgEntityId) or given as it is. Link opens the article picker (documentationPickerManager) and
// POSTs the Article picked to api/Articles/{id}/Links; Unlink DELETEs api/Articles/{id}/Links/{linkId}. Both only
// where the card is rendered with them (the user may modify the item).
gallerelApp.controller('documentationCardController', ['$scope', 'webApiService', function ($scope, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.documentationPickerManager = new ModalManager();
    $scope.links = [];

    function load() {
        return webApiService.get('api/Articles/Links', { entityType: $scope.entityType, entityId: $scope.entityId }, $scope.apiCalls).then(function (result) {
            $scope.links = result.items;
        });
    }

    $scope.init = function (entityType, ngEntityId) {
        $scope.entityType = entityType;
        $scope.$watch(ngEntityId, function (id) {
            $scope.entityId = id;
            $scope.links = [];
            if (id) load();
        });
    };

    $scope.link = function () {
        $scope.documentationPickerManager.open({
            documentType: 0,
            select: function (article) {
                if (!article || $scope.links.some(function (l) { return l.ArticleId === article.ArticleId; })) return;
                webApiService.post('api/Articles/' + article.ArticleId + '/Links', { EntityType: $scope.entityType, EntityId: $scope.entityId }, $scope.apiCalls).then(load);
            }
        });
    };

    $scope.unlink = function (link) {
        webApiService.remove('api/Articles/' + link.ArticleId + '/Links/' + link.RepositoryEntityInArticleId, $scope.apiCalls).then(load);
    };
}]);
