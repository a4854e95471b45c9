// Role (/Admin/Role/{id}): one role's name and description, loaded from api/Roles/{id}, or a new role from the page's
// blank model (roleModel); with sign-in other than Windows, the policies that grant it (api/Policies/GetByRoleId).
// Save (once the Name is given and its form's checks pass: the Name at most 256 characters and no other role's,
// api/Roles/{id}/IsNameAvailable) puts the role to api/Roles/{id}, or posts a new one to api/Roles; Delete and Restore
// once their confirm modal is answered. The shipped Administrator role (RoleId 0) is read-only. The permission tabs
// show the role's permissions (nPermissions; the C4 sets named from api/C4DiagramSets) and the permits chosen in them,
// stored by Save; the Log and Monitor tabs' Edit picks the views the role holds (the Log View and Monitor View modals:
// role.MessageViewIds, stored by Save), the C4 tab's Edit its C4 Diagram Sets (role.C4DiagramSetIds, stored by Save).
gallerelApp.controller('roleController', ['$scope', '$window', 'webApiService', 'nPermissions', 'viewsModals', 'nameInUse', function ($scope, $window, webApiService, nPermissions, viewsModals, nameInUse) {
    $scope.apiCalls = webApiService.connection();
    $scope.nInUse = nameInUse('api/Roles', function () { return ($scope.role || {}).RoleId; });
    // With Windows sign-in, the Users card's Edit: the user picker puts the chosen users on the role, which Save sends.
    $scope.usersManager = new ListManager($scope, 'role.Users');
    // and with the Windows AD groups on, the Windows AD Groups card's: the group picker.
    $scope.activeDirectoryGroupsManager = new ListManager($scope, 'role.ActiveDirectoryGroups');
    $scope.pristine = true;
    $scope.policies = [];
    var permissions = nPermissions.tabs($scope, function () { return ($scope.role || {}).Permissions; }, function () { return $scope.role; });

    $scope.c4Load = function () {
        var granted = permissions().filter(function (p) { return p.ObjectType === 560 && p.ObjectId != null; });
        var c4 = $scope.tableControlC4 = { items: [], count: granted.length, loading: true };
        webApiService.get('api/C4DiagramSets', { numberOfItems: -1, includeRestricted: true, includeDeleted: true }).then(function (result) {
            c4.items = granted.map(function (p) {
                var set = result.items.filter(function (s) { return s.C4DiagramSetId === p.ObjectId; })[0] || {};
                var modify = (p.Permissions || []).filter(function (c) { return c.ObjectType === 5601; })[0];
                return { Name: set.Name, p560: { value: nPermissions.permit(p) }, p5601: { value: nPermissions.permit(modify) } };
            });
        })['finally'](function () { c4.loading = false; c4.loaded = true; });
    };

    // The views of one type the role holds (ObjectType 110 log views, 210 monitor views); Edit picks them anew, the
    // other type's kept.
    function viewIds(objectType) {
        return permissions().filter(function (p) { return p.ObjectType === objectType && p.ObjectId != null; }).map(function (p) { return p.ObjectId; });
    }
    var chosen = {};
    function editViews(modalId, objectType, otherType) {
        viewsModals.open(modalId, chosen[objectType] || viewIds(objectType), function (ids) {
            chosen[objectType] = ids;
            $scope.role.MessageViewIds = ids.concat(chosen[otherType] || viewIds(otherType));
        });
    }
    $scope.openEditLogViews = function () { editViews('EditLogViews', 110, 210); };
    $scope.openEditMonitorViews = function () { editViews('EditMonitorViews', 210, 110); };
    $scope.openEditC4DiagramSets = function () {
        viewsModals.open('EditC4DiagramSets', $scope.role.C4DiagramSetIds || viewIds(560), function (ids) { $scope.role.C4DiagramSetIds = ids; });
    };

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
            permissions();
        });
        if (!isWindowsAuth)
            webApiService.get('api/Policies/GetByRoleId', { roleId: id }, $scope.apiCalls).then(function (result) { $scope.policies = result.items; });
    };

    $scope.save = function () {
        $scope.pristine = false;
        if (!$scope.role || !$scope.role.Name || $scope.role.RoleId === 0 || ($scope.RoleForm && ($scope.RoleForm.$invalid || $scope.RoleForm.$pending))) return;
        permissions();
        var saved = $scope.addRole ? webApiService.post('api/Roles', $scope.role, $scope.apiCalls)
            : webApiService.put('api/Roles/' + $scope.role.RoleId, $scope.role, $scope.apiCalls);
        saved.then(function (result) {
            $scope.role = result.items[0] || $scope.role;
            chosen = {};
            if ($scope.tableControlLog) $scope.logLoad();
            if ($scope.tableControlMonitor) $scope.monitorLoad();
            if ($scope.tableControlC4) $scope.c4Load();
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
