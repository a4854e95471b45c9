// User (/Admin/User/{id}): one user's name, information, e-mail address and roles, loaded from api/Users/{id}, or a
// new user from the page's blank model. The roles are picked in the role modal through `rolesManager`; Save puts
// the user to api/Users/{id}, or posts a new one to api/Users, once its form's checks pass (a Domain\UserName no other
// user has, api/Users/{id}/IsNameAvailable, and an e-mail address of the form name@domain.tld); Delete and Restore once their confirm modal is answered.
// The Log, Monitor and Repository Permissions tabs show what the user's roles grant together
// (api/Users/{id}/Permissions, through nPermissions).
gallerelApp.controller('userController', ['$scope', '$window', 'webApiService', 'nPermissions', 'nameInUse', function ($scope, $window, webApiService, nPermissions, nameInUse) {
    $scope.apiCalls = webApiService.connection();
    $scope.nInUse = nameInUse('api/Users', function () { return ($scope.user || {}).UserId; });
    $scope.mailAddressPattern = /^[^@\s]+@[^@\s]+\.[^@\s]+$/;
    $scope.pristine = true;
    var permissions = [], load = nPermissions.tabs($scope, function () { return permissions; });

    $scope.init = function (id) {
        if (id == null) {
            $scope.user = angular.copy($window.userModel || {});
            $scope.user.Roles = $scope.user.Roles || [];
            $scope.addUser = true;
            return;
        }
        webApiService.get('api/Users/' + id, null, $scope.apiCalls).then(function (result) {
            $scope.user = result.items[0];
            $scope.user.Roles = $scope.user.Roles || [];
            $scope.userAvailable = true;
        });
        webApiService.get('api/Users/' + id + '/Permissions').then(function (result) {
            permissions = result.items;
            load();
        });
    };

    // The role modal registers itself here, opens on the user's roles and hands back the ones confirmed.
    $scope.rolesManager = new ListManager($scope, 'user.Roles');

    $scope.save = function () {
        $scope.pristine = false;
        $scope.saved = false;
        if ($scope.UserForm && ($scope.UserForm.$invalid || $scope.UserForm.$pending)) return;
        var saved = $scope.addUser ? webApiService.post('api/Users', $scope.user, $scope.apiCalls)
            : webApiService.put('api/Users/' + $scope.user.UserId, $scope.user, $scope.apiCalls);
        saved.then(function (result) {
            $scope.user = result.items[0] || $scope.user;
            $scope.addUser = false;
            $scope.userAvailable = $scope.saved = true;
        });
    };

    // Delete and Restore, from the edit footer, once their confirm modal is answered.
    $scope.deleteUser = function () {
        webApiService.remove('api/Users/' + $scope.user.UserId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDelete').modal('hide');
            $scope.user.IsDeleted = true;
        });
    };

    $scope.restoreUser = function () {
        webApiService.put('api/Users/' + $scope.user.UserId + '/Restore', null, $scope.apiCalls).then(function () {
            $('#ConfirmModalRestore').modal('hide');
            $scope.user.IsDeleted = false;
        });
    };
}]);
