// nPermissions: the permission tabs of a role's and a user's page (their Log, Monitor, Repository and C4 Set
// Permissions tabs) and the permit icons the views call. A list of permissions as the Web API gives them (a role's
// Permissions from api/Roles/{id}, a user's from api/Users/{id}/Permissions: ObjectType, ObjectId, Permitted, the view
// in Object, the child permissions in Permissions) becomes, on the page's scope, staticPermissions (p<ObjectType> of
// each permission that names no item) and the log and monitor views' rows (tableControlLog/Monitor.items, each with
// p<ObjectType> of its own and its children's permits) in ng-tables filtered by filtersLog/Monitor; on a role's page
// the permits chosen in them (Parts/Select2/Permit) go back into the role's Permissions.
gallerelApp.factory('nPermissions', ['$filter', 'NgTableParams', function ($filter, NgTableParams) {
    var icons = { 'true': 'fa-check text-success', 'false': 'fa-ban text-danger', 'null': 'fa-minus text-black-50' };

    function permit(permission) {
        var value = permission ? !!permission.Permitted : null;
        return { value: value, displayName: value === null ? 'Not set' : value ? 'Allow' : 'Deny' };
    }

    function flatten(permissions, into) {
        (permissions || []).forEach(function (p) { into.push(p); flatten(p.Permissions, into); });
        return into;
    }

    // The permission of objectType in list's tree (of objectId, unless any), with the list that holds it.
    function locate(list, objectType, objectId, any) {
        var found = null;
        (list || []).some(function (p) {
            if (p.ObjectType === objectType && (any || p.ObjectId == objectId)) found = { list: list, p: p };
            return found = found || locate(p.Permissions, objectType, objectId, any);
        });
        return found;
    }

    // A permit chosen on the page into owner's permissions, which the role's Save sends: the permission gets it (Allow,
    // Deny), or is added when not there, or is taken out (Not set).
    function choose(owner, objectType, objectId, chosen, any) {
        var at = locate(owner.Permissions, objectType, objectId, any);
        if (chosen.value === null) { if (at) at.list.splice(at.list.indexOf(at.p), 1); }
        else if (at) at.p.Permitted = chosen.value;
        else (owner.Permissions = owner.Permissions || []).push({ ObjectType: objectType, ObjectId: objectId, Permitted: chosen.value });
    }

    // The page's permits (staticPermissions, and the log and monitor views' rows: a view's own, and its children's under
    // it with its ObjectId) into owner's permissions.
    function store($scope, owner) {
        angular.forEach($scope.staticPermissions, function (held, key) { choose(owner, +key.slice(1), null, held.value); });
        ['Log', 'Monitor'].forEach(function (name) {
            (($scope['tableControl' + name] || {}).items || []).forEach(function (item) {
                angular.forEach(item, function (held, key) {
                    var objectType = /^p\d+$/.test(key) && +key.slice(1), p = item.Permission;
                    if (objectType === p.ObjectType) p.Permitted = held.value.value;
                    else if (objectType) choose(p, objectType, p.ObjectId, held.value, true);
                });
            });
        });
    }

    function rows($scope, all, objectType, name) {
        var items = all.filter(function (p) { return p.ObjectType === objectType && p.ObjectId != null; }).map(function (p) {
            var item = { Name: (p.Object || {}).Name, Permission: p };
            item['p' + objectType] = { value: permit(p) };
            flatten(p.Permissions, []).forEach(function (child) { item['p' + child.ObjectType] = { value: permit(child) }; });
            return item;
        });
        var filters = $scope['filters' + name] = $scope['filters' + name] || { filter: '', includeDeleted: false };
        $scope['filterByNotDeleted' + name] = function (item) { return !(item.Permission.Object || {}).IsDeleted; };
        $scope['tableControl' + name] = { items: items };
        $scope['tableParams' + name] = new NgTableParams({ page: 1, count: 25 }, {
            getData: function (params) {
                var shown = $filter('filter')(items.filter(function (item) { return filters.includeDeleted || $scope['filterByNotDeleted' + name](item); }), { Name: filters.filter });
                params.total(shown.length);
                return shown.slice((params.page() - 1) * params.count(), params.page() * params.count());
            }
        });
        $scope.$watch('filters' + name, function (value, old) { if (value !== old) $scope['tableParams' + name].reload(); }, true);
    }

    return {
        permit: permit,
        getIcon: function (value) { return '<i class="fas fa-fw ' + icons[String(value == null ? null : value)] + '"></i>'; },
        getPermitIcon: function (permit) { return this.getIcon(permit && permit.value); },
        // The tabs' loads on the page's scope: each (re)reads the permissions that permissions() gives, first storing
        // the permits chosen into owner()'s, where given (the role's page).
        tabs: function ($scope, permissions, owner) {
            function statics() {
                if (owner) store($scope, owner());
                var all = flatten(permissions(), []);
                $scope.staticPermissions = {};
                all.filter(function (p) { return p.ObjectId == null; }).forEach(function (p) { $scope.staticPermissions['p' + p.ObjectType] = { value: permit(p) }; });
                return all;
            }
            $scope.logLoad = function () { rows($scope, statics(), 110, 'Log'); };
            $scope.monitorLoad = function () { rows($scope, statics(), 210, 'Monitor'); };
            $scope.repositoryLoad = statics;
            return statics;
        }
    };
}]);

gallerelApp.run(['$rootScope', 'nPermissions', function ($rootScope, nPermissions) { $rootScope.nPermissions = nPermissions; }]);
