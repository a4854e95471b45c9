// Stylesheet (/Admin/Stylesheet/{id}): one stylesheet's name, description, template and options, loaded from
// api/Stylesheets/{id}, or a new one from the page's blank model. Save (once something changed) puts it to
// api/Stylesheets/{id}, or posts a new one to api/Stylesheets; Delete and Restore once their confirm modal is answered.
// A shipped (system) stylesheet is read-only.
gallerelApp.controller('stylesheetController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;

    function show(stylesheet) {
        $scope.stylesheet = stylesheet;
        $scope.pristine = true;
        var loaded = angular.copy(stylesheet);
        var stop = $scope.$watch('stylesheet', function (value) {
            if (!angular.equals(value, loaded)) { $scope.pristine = false; stop(); }
        }, true);
    }

    $scope.init = function (id) {
        if (id == null) {
            show(angular.copy($window.stylesheetModel || {}));
            $scope.addStylesheet = true;
            return;
        }
        webApiService.get('api/Stylesheets/' + id, null, $scope.apiCalls).then(function (result) {
            show(result.items[0]);
            $scope.stylesheetAvailable = true;
        });
    };

    $scope.isSystem = function () { return !!($scope.stylesheet && $scope.stylesheet.IsSystem); };

    $scope.save = function () {
        var saved = $scope.addStylesheet ? webApiService.post('api/Stylesheets', $scope.stylesheet, $scope.apiCalls)
            : webApiService.put('api/Stylesheets/' + $scope.stylesheet.StylesheetId, $scope.stylesheet, $scope.apiCalls);
        saved.then(function (result) {
            show(result.items[0] || $scope.stylesheet);
            $scope.addStylesheet = false;
            $scope.stylesheetAvailable = true;
        });
    };

    $scope.deleteStylesheet = function () {
        webApiService.remove('api/Stylesheets/' + $scope.stylesheet.StylesheetId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.stylesheet.IsDeleted = true;
        });
    };

    $scope.restoreStylesheet = function () {
        webApiService.put('api/Stylesheets/' + $scope.stylesheet.StylesheetId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.stylesheet.IsDeleted = false;
        });
    };
}]);
