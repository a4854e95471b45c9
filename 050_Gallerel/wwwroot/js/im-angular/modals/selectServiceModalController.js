// The pickers of a BPM's designer (Parts/BPMDiagram, editable): Modals/Repository/SelectServiceModal and, with the
// same form, SelectBPMModal (selectBPMModalController). The manager hands itself to init(modalId, manager) and gets
// the modal back, whose open({ occupied, use, cancel }) lists the items of api/Services (api/BPMs) by name, deleted ones
// on request, by direction and system (selectDirectors.query), those already in the BPM (occupied) marked; a row's Use, or the footer's Use for the checked row, hands
// the item to use; the service modal's Add Service tab posts a new service (api/Services), which is then used. Closed
// without a Use, it calls cancel.
function selectRepositoryItemModal(route, idKey) {
    return ['$scope', 'NgTableParams', 'webApiService', 'selectDirectors', function ($scope, NgTableParams, webApiService, selectDirectors) {
        var manager, modalId, options = {}, used;
        var all = { filters: { filter: '', includeDeleted: false }, pagination: { length: 0 }, count: 0, showCount: 0 };
        $scope.tableControl = { table: { all: all } };
        $scope.tableData = [];
        $scope.apiCalls = webApiService.connection();
        $scope.modal = new ModalHandle();

        all.ngTable = new NgTableParams({ page: 1, count: 10 }, {
            getData: function (params) {
                if (!options.use) return [];
                var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: all.filters.filter, includeDeleted: all.filters.includeDeleted }, selectDirectors.query(all.filters));
                return webApiService.get(route, query).then(function (result) {
                    var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                    params.total(total);
                    all.count = all.showCount = all.pagination.length = total;
                    result.items.forEach(function (item) { item.occupied = (options.occupied || []).indexOf(item[idKey]) >= 0; });
                    return $scope.tableData = result.items;
                }, function (message) {
                    $scope.tableData = [];
                    $scope.tableData.message = message;
                    return [];
                });
            }
        });
        $scope.$watch('tableControl.table.all.filters', function (value, old) { if (value !== old) all.ngTable.reload(); }, true);

        $scope.tableControl.checkboxChange = function (item) {
            $scope.tableData.forEach(function (other) { if (other !== item) other.checked = false; });
            manager.items.selected = item.checked ? item : null;
        };

        $scope.init = function (id, jsManager) {
            modalId = id;
            manager = jsManager;
            manager.items = { selected: null };
            manager.selectMode = 2;
            $scope.modal.setId(id);
            // The tabs (Add Service, Select existing Service) choose what the footer's button does.
            $(document).on('shown.bs.tab', '#' + id + ' a[data-toggle="tab"]', function (e) {
                $scope.$evalAsync(function () { manager.selectMode = /add-tab$/.test(e.target.getAttribute('href')) ? 1 : 2; });
            });
            $(document).on('hidden.bs.modal', '#' + id, function () { if (!used && options.cancel) $scope.$evalAsync(options.cancel); });
            return {
                open: function (opened) {
                    options = opened || {};
                    used = false;
                    manager.items.selected = null;
                    $scope.service = { Name: '', Description: '', Direction: 0, System: null };
                    $scope.settingsPristine = true;
                    if (route === 'api/Services') webApiService.get('api/Systems', { numberOfItems: 500, page: 1 }, $scope.apiCalls).then(function (result) { $scope.systems = result.items; });
                    all.ngTable.reload();
                    $scope.modal.open();
                },
                close: function () { $scope.modal.close(); }
            };
        };

        $scope.$watch('service', function (service, old) { if (service !== old) $scope.settingsPristine = !(service && service.Name); }, true);
        $scope.onDirectionChanged = $scope.onSystemChanged = angular.noop;

        function use(item) {
            used = true;
            $scope.modal.close();
            if (options.use) options.use(item);
        }
        $scope.saveWithUseButton = use;
        $scope.saveAndClose = function () {
            if (manager.selectMode === 2) return use(manager.items.selected);
            return webApiService.post(route, $scope.service, $scope.apiCalls).then(function (result) { use(result.items[0]); });
        };
    }];
}
gallerelApp.controller('selectServiceModalController', selectRepositoryItemModal('api/Services', 'ServiceId'));
