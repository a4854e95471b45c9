// A component type's page (/Repository/ComponentTypeDetail/{id}): the type from api/C4ComponentTypes/{id} and the
// diagram elements that use it from api/C4ComponentTypes/{id}/Usage (all of them, shown a page at a time: `pager`), each
// linked to its diagram and set; Edit, Delete, Restore and Permanently Delete change the type (componentTypes, as the list
// does).
gallerelApp.controller('componentTypeDetailController', ['$scope', '$window', 'webApiService', 'c4DiagramHelpers', 'componentTypes', function ($scope, $window, webApiService, c4DiagramHelpers, componentTypes) {
    $scope.apiCalls = webApiService.connection();
    $scope.usage = [];
    $scope.pager = { page: 1, size: 25, total: 0 };
    $scope.ctIconPickerManager = new ModalManager();

    $scope.init = function (id) {
        $scope.typeId = id;
        return webApiService.get('api/C4ComponentTypes/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.componentType = result.items[0];
            $scope.componentTypeAvailable = !!$scope.componentType;
            $scope.categoryName = $scope.componentType.Category || 'Uncategorized';
            $scope.icon = componentTypes.icon($scope.componentType);
            return webApiService.get('api/C4ComponentTypes/' + id + '/Usage', null, $scope.apiCalls);
        }).then(function (result) {
            $scope.usage = result.items;
            $scope.pager.total = result.items.length;
            $scope.goToPage(1);
            $scope.usageLoaded = true;
        });
    };
    $scope.goToPage = function (page) { var p = $scope.pager; p.page = page; $scope.usageRows = $scope.usage.slice((page - 1) * p.size, page * p.size); };
    $scope.setPageSize = function (size) { $scope.pager.size = size; $scope.goToPage(1); };

    $scope.diagramUrl = function (row) { return c4DiagramHelpers.routes.diagramDetail(row.C4DiagramSetId, row.C4DiagramId); };
    $scope.diagramSetUrl = function (row) { return c4DiagramHelpers.routes.diagramSet(row.C4DiagramSetId); };
    $scope.isOverridden = function (row) { return row.Source === 'Overridden'; };
    $scope.getDiagramStateName = c4DiagramHelpers.stateName;
    $scope.getDiagramStateBadgeClass = c4DiagramHelpers.stateBadgeClass;

    function reload() { return $scope.init($scope.typeId); }
    $scope.editType = function () { componentTypes.form($scope, $scope.componentType, reload); };
    // Only a deleted type that nothing uses any more can be deleted for good; then the page goes back to the list.
    $scope.canPermanentlyDelete = function () { return !!$scope.componentType && $scope.componentType.IsDeleted && !$scope.componentType.IsBuiltIn && $scope.usageLoaded && !$scope.usage.length; };
    componentTypes.actions($scope, 'componentType', 'ConfirmModalHardDeleteComponentType', function (what, outcome) {
        if (what === 'hardDelete' && (outcome.DeletedIds || []).length) $window.location.href = webClientBaseUrl + 'Repository/ComponentTypes';
        else return reload();
    });
}]);
