// A diagram set's page (/Repository/C4DiagramSetDetail/{id}): the set from api/C4DiagramSets/{id} in the header and
// its diagrams from api/C4Diagrams?c4DiagramSetId={id} in an ng-table, filtered by text and state; a row's name
// and View lead to the diagram's page.
gallerelApp.controller('c4diagramSetDetailController', ['$scope', '$window', 'NgTableParams', 'webApiService', 'c4DiagramHelpers', function ($scope, $window, NgTableParams, webApiService, c4DiagramHelpers) {
    $scope.apiCalls = webApiService.connection();
    $scope.c4Routes = c4DiagramHelpers.routes;
    $scope.filters = { filter: '', diagramState: null };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    // From BizTalk Application opens the Generate from BizTalk wizard (its modal hands itself to this manager) on this set.
    $scope.bizTalkWizardModal = { setModal: function (modal) { this.modal = modal; } };
    $scope.openBizTalkWizardForSet = function () { $scope.bizTalkWizardModal.modal.open($scope.diagramSet); };

    $scope.init = function (setId) {
        $scope.fixedSetId = setId;
        webApiService.get('api/C4DiagramSets/' + setId, null, $scope.apiCalls).then(function (result) {
            $scope.diagramSet = result.items[0];
        });
    };

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            if (!$scope.fixedSetId) return [];
            var query = { c4DiagramSetId: $scope.fixedSetId, numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            if ($scope.filters.diagramState) query.diagramState = $scope.filters.diagramState;
            return webApiService.get('api/C4Diagrams', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.tableData = result.items;
                $scope.numberOfItems = $scope.pagination.length = total;
                return result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);

    $scope.getC4LevelName = c4DiagramHelpers.levelName;
    $scope.getDiagramStateName = c4DiagramHelpers.stateName;
    $scope.getDiagramStateBadgeClass = c4DiagramHelpers.stateBadgeClass;
    $scope.viewDiagram = function (diagram) {
        $window.location.href = $scope.c4Routes.diagramDetail(diagram.C4DiagramSetId, diagram.C4DiagramId);
    };

    // Mermaid draws the set with its diagrams (MermaidModalService); Mapify is not written (README).
    $scope.openSetMermaid = function () { $scope.openMermaidModal(MapTypeEnum.C4DiagramSet, $scope.fixedSetId); };
}]);
