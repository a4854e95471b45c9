// Apply Document Profile (Modals/ArticleBulkDocumentProfileModal, the Articles list's With Selected menu): init(modalId) gives
// the page's manager (bulkDocumentProfileManager) the modal, which opens on the ids of the documents to change and what to
// do once they are; the Document Profiles from api/Articles?documentType=3; Apply, once one is picked, POSTs it with the
// ids to api/Articles/Bulk/ApplyDocumentProfile and lists each document's result.
gallerelApp.controller('articleBulkDocumentProfileModalController', ['$scope', 'webApiService', function ($scope, webApiService) {
    var ids, done;
    $scope.bulk = { profiles: [] };
    $scope.init = function (modalId) {
        return {
            open: function (articleIds, then) {
                ids = articleIds;
                done = then;
                $scope.bulk = { profiles: [], profileId: null, results: null };
                webApiService.get('api/Articles', { documentType: 3, numberOfItems: 1000, page: 1 }).then(function (result) { $scope.bulk.profiles = result.items; });
                $('#' + modalId).modal('show');
            }
        };
    };
    $scope.apply = function () {
        webApiService.post('api/Articles/Bulk/ApplyDocumentProfile', { Ids: ids, DocumentProfileId: $scope.bulk.profileId }, $scope.apiCalls).then(function (result) {
            $scope.bulk.results = result.items;
            done();
        });
    };
}]);
