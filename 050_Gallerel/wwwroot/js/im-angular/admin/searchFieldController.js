// Search Field in Administration (/Admin/SearchField/{id}, the "Edit/Add Search Field" pages): one search field's name,
// description, data type and expressions (an expression that is not global and names no message type is marked),
// loaded from api/SearchFields/{id}, or a new one from the page's blank model (searchFieldModel). Save (once the Name
// is given) puts it to api/SearchFields/{id}, or posts a new one to api/SearchFields; Delete and Restore once their
// confirm modal is answered.
gallerelApp.controller('adminSearchFieldController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id) {
        if (id == null) {
            $scope.searchField = angular.copy($window.searchFieldModel || {});
            $scope.addSearchField = true;
            return;
        }
        webApiService.get('api/SearchFields/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.searchField = result.items[0];
            $scope.searchFieldAvailable = true;
        });
    };

    $scope.checkIfCompleted = function (expression) {
        return expression.MessageTypes && expression.MessageTypes.length ? '' : '<span class="badge badge-warning"><i class="fas fa-triangle-exclamation"></i> This expression has no Message Types</span>';
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.searchField || !$scope.searchField.Name) return;
        var saved = $scope.addSearchField ? webApiService.post('api/SearchFields', $scope.searchField, $scope.apiCalls)
            : webApiService.put('api/SearchFields/' + $scope.searchField.SearchFieldId, $scope.searchField, $scope.apiCalls);
        saved.then(function (result) {
            $scope.searchField = result.items[0] || $scope.searchField;
            $scope.addSearchField = false;
            $scope.searchFieldAvailable = true;
            $scope.pristine = true;
        });
    };

    $scope.deleteSearchField = function () {
        webApiService.remove('api/SearchFields/' + $scope.searchField.SearchFieldId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.searchField.IsDeleted = true;
        });
    };

    $scope.restoreSearchField = function () {
        webApiService.put('api/SearchFields/' + $scope.searchField.SearchFieldId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.searchField.IsDeleted = false;
        });
    };
}]);
