// Log View in Administration (/Admin/LogView/{id}, the "Edit/Add Log View" pages): one log view's name and
// description, with its roles, message types and end points by name, loaded from api/LogViews/{id}, or a new one
// from the page's blank model (logViewModel, with the default roles). Save (once the Name is given) puts it to
// api/LogViews/{id}, or posts a new one to api/LogViews; Delete and Restore once their confirm modal is answered.
gallerelApp.controller('adminLogViewController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    $scope.init = function (id) {
        if (id == null) {
            $scope.logView = angular.copy($window.logViewModel || {});
            $scope.addLogView = true;
            return;
        }
        webApiService.get('api/LogViews/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.logView = result.items[0];
            $scope.logViewAvailable = true;
        });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.logView || !$scope.logView.Name) return;
        var saved = $scope.addLogView ? webApiService.post('api/LogViews', $scope.logView, $scope.apiCalls)
            : webApiService.put('api/LogViews/' + $scope.logView.LogViewId, $scope.logView, $scope.apiCalls);
        saved.then(function (result) {
            $scope.logView = result.items[0] || $scope.logView;
            $scope.addLogView = false;
            $scope.logViewAvailable = true;
            $scope.pristine = true;
        });
    };

    $scope.deleteLogView = function () {
        webApiService.remove('api/LogViews/' + $scope.logView.LogViewId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.logView.IsDeleted = true;
        });
    };

    $scope.restoreLogView = function () {
        webApiService.put('api/LogViews/' + $scope.logView.LogViewId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.logView.IsDeleted = false;
        });
    };
}]);
