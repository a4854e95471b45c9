// Role (/Admin/Role/{id}): one role's name and description, loaded from api/Roles/{id}, or a new role from the page's
// blank model (roleModel); with sign-in other than Windows, the policies that grant it (api/Policies/GetByRoleId).
// Save (once the Name is given) puts the role to api/Roles/{id}, or posts a new one to api/Roles; Delete and Restore
// once their confirm modal is answered. The shipped Administrator role (RoleId 0) is read-only.
gallerelApp.controller('roleController', ['$scope', '$window', 'webApiService', function ($scope, $window, webApiService) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;
    $scope.policies = [];

    $scope.init = function (id, isWindowsAuth) {
        $scope.isWindowsAuth = isWindowsAuth;
        if (id == null) {
            $scope.role = angular.copy($window.roleModel || {});
            $scope.addRole = true;
            return;
        }
        webApiService.get('api/Roles/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.role = result.items[0];
            $scope.roleAvailable = true;
        });
        if (!isWindowsAuth)
            webApiService.get('api/Policies/GetByRoleId', { roleId: id }, $scope.apiCalls).then(function (result) { $scope.policies = result.items; });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.role || !$scope.role.Name || $scope.role.RoleId === 0) return;
        var saved = $scope.addRole ? webApiService.post('api/Roles', $scope.role, $scope.apiCalls)
            : webApiService.put('api/Roles/' + $scope.role.RoleId, $scope.role, $scope.apiCalls);
        saved.then(function (result) {
            $scope.role = result.items[0] || $scope.role;
            $scope.addRole = false;
            $scope.roleAvailable = true;
            $scope.pristine = true;
        });
    };

    $scope.deleteRole = function () {
        webApiService.remove('api/Roles/' + $scope.role.RoleId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.role.IsDeleted = true;
        });
    };

    $scope.restoreRole = function () {
        webApiService.put('api/Roles/' + $scope.role.RoleId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.role.IsDeleted = false;
        });
    };
}]);
