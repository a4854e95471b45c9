// Windows AD Group (/Admin/ActiveDirectoryGroup/{id}, when the AD groups are on): one group's DOMAIN\Group name and
// description, loaded from api/ActiveDirectoryGroups/{id}, or a new one from the page's blank model
// (activeDirectoryGroupModel). A changed name is checked to be free (api/ActiveDirectoryGroups/[N/]IsNameAvailable)
// before Save (once something changed and the name is DOMAIN\Group) puts it to api/ActiveDirectoryGroups/{id}, or
// posts a new one to api/ActiveDirectoryGroups.
gallerelApp.controller('activeDirectoryGroupController', ['$scope', '$window', 'webApiService', 'nameInUse', function ($scope, $window, webApiService, nameInUse) {
    $scope.apiCalls = webApiService.connection();
    $scope.pristine = true;
    var stop, isInUse = nameInUse('api/ActiveDirectoryGroups', function () { return $scope.activeDirectoryGroup.ActiveDirectoryGroupId || null; });

    function show(group) {
        if (stop) stop();
        $scope.activeDirectoryGroup = group;
        $scope.pristine = true;
        $scope.inUse = false;
        var loaded = angular.copy(group);
        stop = $scope.$watch('activeDirectoryGroup', function (value) {
            $scope.pristine = angular.equals(value, loaded);
            if (!value.DomainGroupName || value.DomainGroupName.toLowerCase() === (loaded.DomainGroupName || '').toLowerCase()) { $scope.inUse = $scope.nameCheckPending = false; return; }
            $scope.nameCheckPending = true;
            var name = value.DomainGroupName;
            isInUse(name).then(function (inUse) {
                if (value === $scope.activeDirectoryGroup && name === value.DomainGroupName) $scope.inUse = inUse;
            }).finally(function () { if (name === value.DomainGroupName) $scope.nameCheckPending = false; });
        }, true);
    }

    $scope.init = function (id) {
        if (id == null) {
            var blank = angular.copy($window.activeDirectoryGroupModel || {});
            if (blank.DomainGroupName === '\\') blank.DomainGroupName = '';
            show(blank);
            $scope.addActiveDirectoryGroup = true;
            return;
        }
        webApiService.get('api/ActiveDirectoryGroups/' + id, null, $scope.apiCalls).then(function (result) {
            show(result.items[0]);
            $scope.activeDirectoryGroupAvailable = true;
        });
    };

    $scope.save = function () {
        if ($scope.pristine || $scope.nameCheckPending || $scope.inUse || ($scope.ActiveDirectoryGroupForm && $scope.ActiveDirectoryGroupForm.$invalid)) return;
        var group = $scope.activeDirectoryGroup, parts = group.DomainGroupName.split('\\');
        group.Domain = parts[0];
        group.Name = parts[1];
        var saved = $scope.addActiveDirectoryGroup
            ? webApiService.post('api/ActiveDirectoryGroups', group, $scope.apiCalls)
            : webApiService.put('api/ActiveDirectoryGroups/' + group.ActiveDirectoryGroupId, group, $scope.apiCalls);
        saved.then(function (result) {
            show(result.items[0] || group);
            $scope.addActiveDirectoryGroup = false;
            $scope.activeDirectoryGroupAvailable = true;
        });
    };
}]);
