// Diagram Sets (/Repository/C4DiagramSets): the sets from api/C4DiagramSets in an ng-table, filtered by text; each
// links to its set's page. The Generate from BizTalk wizard's modal hands itself to bizTalkWizardModal.
gallerelApp.controller('c4diagramSetsController', ['$scope', 'NgTableParams', 'webApiService', 'c4DiagramHelpers', function ($scope, NgTableParams, webApiService, c4DiagramHelpers) {
    $scope.apiCalls = webApiService.connection();
    $scope.bizTalkWizardModal = new ModalManager();
    $scope.c4Routes = c4DiagramHelpers.routes;
    $scope.filters = { filter: '' };
    $scope.tableData = [];
    $scope.numberOfItems = 0;

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            var query = { numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            return webApiService.get('api/C4DiagramSets', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.tableData = result.items;
                $scope.numberOfItems = total;
                return result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);
}]);
