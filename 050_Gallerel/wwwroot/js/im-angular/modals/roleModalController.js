// Role modal (Modals/RoleModal): picks roles for the page's manager. `init(modalId, manager)` gives the manager the
// modal, which opens on the roles chosen so far; All lists the roles of api/Roles (filtered, deleted ones on
// request) with the chosen ones checked, Selected lists the chosen ones, and Confirm hands them to manager.confirm.
gallerelApp.controller('roleModalController', ['$scope', '$filter', 'NgTableParams', 'webApiService', function ($scope, $filter, NgTableParams, webApiService) {
    var manager, modalId, selected = [];
    var all = { filters: { filter: '', includeDeleted: false }, masterCheckbox: false, pagination: { length: 0 }, count: 0, showCount: 0 };
    var chosen = { filters: { filter: '' }, masterCheckbox: false, pagination: { length: 0 }, count: 0 };
    $scope.tableControl = { table: { all: all, selected: chosen } };
    $scope.tableData = [];

    function isChosen(role) { return selected.some(function (r) { return r.RoleId === role.RoleId; }); }

    all.ngTable = new NgTableParams({ page: 1, count: 10 }, {
        getData: function (params) {
            if (!manager) return [];
            var query = { numberOfItems: params.count(), page: params.page(), filter: all.filters.filter, includeDeleted: all.filters.includeDeleted };
            return webApiService.get('api/Roles', query).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                all.count = all.showCount = all.pagination.length = total;
                result.items.forEach(function (role) { role.checked = isChosen(role); });
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    chosen.ngTable = new NgTableParams({ page: 1, count: 10 }, {
        getData: function (params) {
            var shown = $filter('filter')(selected, chosen.filters.filter);
            params.total(shown.length);
            chosen.count = chosen.pagination.length = selected.length;
            return shown.slice((params.page() - 1) * params.count(), params.page() * params.count());
        }
    });

    $scope.$watchGroup(['tableControl.table.all.filters.filter', 'tableControl.table.all.filters.includeDeleted'], function (value, old) { if (value !== old) all.ngTable.reload(); });
    $scope.$watch('tableControl.table.selected.filters.filter', function (value, old) { if (value !== old) chosen.ngTable.reload(); });

    function choose(role, on) {
        selected = selected.filter(function (r) { return r.RoleId !== role.RoleId; });
        if (on) selected.push(role);
        $scope.tableData.forEach(function (r) { if (r.RoleId === role.RoleId) r.checked = on; });
        chosen.masterCheckbox = false;
        chosen.ngTable.reload();
    }

    $scope.tableControl.checkboxChange = function (item, fromSelected) { choose(item, fromSelected ? false : item.checked); };
    $scope.tableControl.checkboxAllMasterChange = function () { $scope.tableData.forEach(function (role) { choose(role, all.masterCheckbox); }); };
    $scope.tableControl.checkboxSelectedMasterChange = function () { selected.slice().forEach(function (role) { choose(role, false); }); };

    $scope.init = function (id, jsManager) {
        modalId = id;
        manager = jsManager;
        $scope.modal = {
            isMaximized: false,
            open: function (roles) {
                selected = (roles || []).slice();
                all.masterCheckbox = false;
                all.ngTable.reload();
                chosen.ngTable.reload();
                $('#' + modalId).modal('show');
            }
        };
        return $scope.modal;
    };

    $scope.confirm = function () {
        manager.confirm(selected.slice());
        $('#' + modalId).modal('hide');
    };
}]);
