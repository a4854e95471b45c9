// The display fields modal (Modals/DisplayFieldsModal, on the monitor view's page): its manager hands itself to
// init(modalId, manager) and gets the modal back to open and close; the manager's items.selected are the fields chosen,
// in their order. All lists the display fields of the manager's view type (api/DisplayFields, filtered, by the display
// field type chosen, the manager's selectDirectorDisplayFieldTypes, kept in filters.direction, deleted ones on
// request), the chosen ones checked: checking one adds it at the end, unchecking takes it out; Selected lists the chosen
// ones with their artifact renaming, a row's checkbox takes it out. With an empty selection, its "default" button takes
// the default fields of the view type (api/DisplayFields/Default) and its "All" button shows the All tab. Confirm hands
// the selection to manager.save(). Selected's rows are dragged into their order (ui-sortable: orderStop renumbers them).
gallerelApp.requires.push('ui.sortable');

gallerelApp.controller('displayFieldModalController', ['$scope', '$filter', 'NgTableParams', 'webApiService', 'selectDirectors', function ($scope, $filter, NgTableParams, webApiService, selectDirectors) {
    var opened;
    var all = { filters: { filter: '', includeDeleted: false }, masterCheckbox: false, pagination: { length: 0 }, count: 0, showCount: 0 };
    var chosen = { filters: { filter: '' }, masterCheckbox: false, pagination: { length: 0 }, count: 0 };
    $scope.tableControl = { table: { all: all, selected: chosen } };
    $scope.tableData = [];
    $scope.showArtifactRenaming = true;

    function selected() { return $scope.manager.items.selected; }
    function isChosen(item) { return selected().some(function (field) { return field.DisplayFieldId === item.DisplayFieldId; }); }

    all.ngTable = new NgTableParams({ page: 1, count: 10 }, {
        getData: function (params) {
            if (!opened) return [];
            var query = { viewType: $scope.manager.viewType, numberOfItems: params.count(), page: params.page(), filter: all.filters.filter, includeDeleted: all.filters.includeDeleted, displayFieldType: all.filters.direction };
            return webApiService.get('api/DisplayFields', query).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                all.count = all.showCount = all.pagination.length = total;
                result.items.forEach(function (item) { item.checked = isChosen(item); });
                return $scope.tableData = result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    // All the chosen ones on one page, in their order.
    chosen.ngTable = new NgTableParams({ page: 1, count: 1000 }, {
        getData: function (params) {
            if (!opened) return [];
            var shown = $filter('filter')(selected(), chosen.filters.filter);
            params.total(shown.length);
            chosen.count = chosen.pagination.length = selected().length;
            return shown;
        }
    });

    $scope.$watchGroup(['tableControl.table.all.filters.filter', 'tableControl.table.all.filters.includeDeleted', 'tableControl.table.all.filters.direction'], function (value, old) { if (value !== old) all.ngTable.reload(); });
    $scope.$watch('tableControl.table.selected.filters.filter', function (value, old) { if (value !== old) chosen.ngTable.reload(); });

    function choose(item, on) {
        if (!on) $scope.manager.items.selected = selected().filter(function (field) { return field.DisplayFieldId !== item.DisplayFieldId; });
        else if (!isChosen(item)) selected().push(item);
        $scope.tableData.forEach(function (field) { if (field.DisplayFieldId === item.DisplayFieldId) field.checked = on; });
        chosen.masterCheckbox = false;
        chosen.ngTable.reload();
    }

    $scope.tableControl.checkboxChange = function (item, fromSelected) { choose(item, fromSelected ? false : item.checked); };
    $scope.tableControl.checkboxAllMasterChange = function () { $scope.tableData.forEach(function (item) { choose(item, all.masterCheckbox); }); };
    $scope.tableControl.checkboxSelectedMasterChange = function () { selected().slice().forEach(function (item) { choose(item, false); }); };

    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        manager.selectDirectorDisplayFieldTypes = selectDirectors.directors.selectDirectorDisplayFieldTypes;
        $scope.modal = new ModalHandle();
        $scope.modal.setId(modalId);
        $scope.modal.open = function () {
            opened = true;
            all.masterCheckbox = false;
            all.ngTable.reload();
            chosen.ngTable.reload();
            ModalHandle.prototype.open.call($scope.modal);
        };
        return $scope.modal;
    };
    $scope.getDefault = function () {
        webApiService.get('api/DisplayFields/Default', { viewType: $scope.manager.viewType }).then(function (result) {
            $scope.manager.items.selected = result.items;
            all.ngTable.reload();
            chosen.ngTable.reload();
        });
    };
    $scope.tab = function ($event, pane) {
        $event.preventDefault();
        $('a[href="' + pane + '"]').tab('show');
    };
    // A drag in Selected has moved the field in manager.items.selected (ui-sortable); its rows follow.
    $scope.orderStop = function () {
        $scope.$apply(function () {
            selected().forEach(function (field, i) { field.Order = i; });
            chosen.ngTable.reload();
        });
    };
    $scope.confirm = function () {
        $scope.manager.save();
        $scope.modal.close();
    };
}]);
