// viewMessageModalManager: the log search's blank modal (FlowSearchFormModals: Modals/BlankModal, JSManager
// "viewMessageModalManager"). A result row's "view formatted" calls openViewMessageModal(stylesheet name, Message/View
// address); the modal shows the message as that stylesheet renders it (the StylesheetContent page) in a frame.
gallerelApp.factory('viewMessageModalManager', [function () {
    var manager = {
        open: function (title, url) {
            manager.title = title;
            manager.url = url.charAt(0) === '/' ? url : webClientBaseUrl + url;
            $('.modal[data-manager="viewMessageModalManager"]').modal('show');
        }
    };
    return manager;
}]);

gallerelApp.run(['$rootScope', 'viewMessageModalManager', function ($rootScope, viewMessageModalManager) {
    $rootScope.viewMessageModalManager = viewMessageModalManager;
    $rootScope.openViewMessageModal = viewMessageModalManager.open;
}]);

// ModalHandle: a modal that names itself on its page (ng-init="xModal.setId('Id')") and that the page's controller
// opens and closes; its Maximize and Restore links set isMaximized, which the view binds (modal-fullscreen). A page puts
// one on its scope per such modal: $scope.xModal = new ModalHandle().
function ModalHandle() { this.id = null; this.isMaximized = false; }
ModalHandle.prototype.setId = function (id) { this.id = id; };
ModalHandle.prototype.open = function () { $('#' + this.id).modal('show'); };
ModalHandle.prototype.close = function () { this.isMaximized = false; $('#' + this.id).modal('hide'); };
ModalHandle.prototype.maximize = function () { this.isMaximized = true; };
ModalHandle.prototype.restore = function () { this.isMaximized = false; };

// ModalManager: what a page hands a modal with a controller of its own (a picker, an edit modal):
// ng-init="xManager.setModal(init('Id', xManager))" gives it the modal that init returns, and the page opens it
// through the manager. $scope.xManager = new ModalManager().
function ModalManager() { this.modal = null; }
ModalManager.prototype.setModal = function (modal) { this.modal = modal; };
ModalManager.prototype.open = function () { return this.modal.open.apply(this.modal, arguments); };
ModalManager.prototype.close = function () { return this.modal.close.apply(this.modal, arguments); };

// ListManager: the manager of a related-item card's Edit (Cards/UsersCard, its JSManager) and of the picker modal that
// registers with it: open() opens the modal on the items the scope expression `list` holds (e.g. 'service.Resources'),
// confirm(items) puts the chosen ones there, so the card shows them and the item's Save sends them.
// $scope.resourcesManager = new ListManager($scope, 'service.Resources').
function ListManager($scope, list) { ModalManager.call(this); this.scope = $scope; this.list = list; }
ListManager.prototype = Object.create(ModalManager.prototype);
ListManager.prototype.open = function () { return this.modal.open(this.scope.$eval(this.list) || []); };
ListManager.prototype.confirm = function (items) { this.scope.$eval(this.list + ' = items', { items: items }); };

// pickerModalController(route, idName): the controller of a picker modal (Modals/RoleModal, ResourceModal,
// ApplicationModal, AlarmPluginModal; IntegrationModal, ServiceModal, ContractModal, CustomFieldModal, CategoryModal)
// that picks items of a route for the page's manager. `init(modalId, manager)` gives the manager the modal, which opens
// on the items chosen so far (manager.open() passes them: modal.open(items)); All lists the route's items (filtered,
// sorted, deleted ones on request, by the modal's other filters as selectDirectors.query sends them) with the chosen
// ones checked (by idName), Selected lists the chosen ones, and Confirm hands them to manager.confirm.
function pickerModalController(route, idName) {
    return ['$scope', '$filter', 'NgTableParams', 'webApiService', 'selectDirectors', function ($scope, $filter, NgTableParams, webApiService, selectDirectors) {
        var manager, opened, selected = [];
        var all = { filters: { filter: '', includeDeleted: false }, masterCheckbox: false, pagination: { length: 0 }, count: 0, showCount: 0 };
        var chosen = { filters: { filter: '' }, masterCheckbox: false, pagination: { length: 0 }, count: 0 };
        $scope.tableControl = { table: { all: all, selected: chosen } };
        $scope.tableData = [];

        function isChosen(item) { return selected.some(function (r) { return r[idName] === item[idName]; }); }

        all.ngTable = new NgTableParams({ page: 1, count: 10 }, {
            getData: function (params) {
                if (!opened) return [];
                var query = angular.extend({ numberOfItems: params.count(), page: params.page(), filter: all.filters.filter, includeDeleted: all.filters.includeDeleted }, selectDirectors.query(all.filters));
                var sorting = params.orderBy()[0];
                if (sorting) query.orderBy = sorting.replace(/^\+/, '');
                return webApiService.get(route, query).then(function (result) {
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

        chosen.ngTable = new NgTableParams({ page: 1, count: 10 }, {
            getData: function (params) {
                var shown = $filter('filter')(selected, chosen.filters.filter);
                params.total(shown.length);
                chosen.count = chosen.pagination.length = selected.length;
                return shown.slice((params.page() - 1) * params.count(), params.page() * params.count());
            }
        });

        $scope.$watch('tableControl.table.all.filters', function (value, old) { if (value !== old) all.ngTable.reload(); }, true);
        $scope.$watch('tableControl.table.selected.filters.filter', function (value, old) { if (value !== old) chosen.ngTable.reload(); });

        function choose(item, on) {
            selected = selected.filter(function (r) { return r[idName] !== item[idName]; });
            if (on) selected.push(item);
            $scope.tableData.forEach(function (r) { if (r[idName] === item[idName]) r.checked = on; });
            chosen.masterCheckbox = false;
            chosen.ngTable.reload();
        }

        $scope.tableControl.checkboxChange = function (item, fromSelected) { choose(item, fromSelected ? false : item.checked); };
        $scope.tableControl.checkboxAllMasterChange = function () { $scope.tableData.forEach(function (item) { choose(item, all.masterCheckbox); }); };
        $scope.tableControl.checkboxSelectedMasterChange = function () { selected.slice().forEach(function (item) { choose(item, false); }); };

        $scope.init = function (id, jsManager) {
            manager = jsManager;
            $scope.modal = new ModalHandle();
            $scope.modal.setId(id);
            $scope.modal.open = function (items) {
                opened = true;
                selected = (items || []).slice();
                all.masterCheckbox = false;
                all.ngTable.reload();
                chosen.ngTable.reload();
                ModalHandle.prototype.open.call($scope.modal);
            };
            return $scope.modal;
        };

        $scope.confirm = function () {
            manager.confirm(selected.slice());
            $scope.modal.close();
        };
    }];
}

// listEditorModalController(blank, required, choices): the controller of an editor modal of a list the page's manager
// holds (Modals/TransportContractModal, LogStatusCodesModal): `init(modalId, manager)` gives the manager the modal,
// which opens on a copy of the items (manager.open() passes them) as rows; Add appends a copy of `blank`, Remove drops a
// row; `choices` ({ EndPoints: ['api/EndPoints', 'EndPointId'] ...}) are loaded as the modal opens, and addTo(row,
// 'EndPoints', item) / removeFrom add one to a row's list or take it out. Confirm hands the rows to manager.confirm,
// unless a row lacks its `required` field (then `invalid` says so, until the rows change, and nothing is handed back).
function listEditorModalController(blank, required, choices) {
    return ['$scope', 'webApiService', function ($scope, webApiService) {
        var manager;
        $scope.rows = [];
        $scope.choices = {};
        $scope.apiCalls = webApiService.connection();

        $scope.init = function (id, jsManager) {
            manager = jsManager;
            $scope.modal = new ModalHandle();
            $scope.modal.setId(id);
            $scope.modal.open = function (items) {
                $scope.rows = angular.copy(items || []);
                $scope.invalid = false;
                angular.forEach(choices, function (source, list) {
                    webApiService.get(source[0], { numberOfItems: 1000, page: 1 }, $scope.apiCalls).then(function (result) { $scope.choices[list] = result.items; });
                });
                ModalHandle.prototype.open.call($scope.modal);
            };
            return $scope.modal;
        };

        $scope.$watch('rows', function () { $scope.invalid = false; }, true);
        $scope.add = function () { $scope.rows.push(angular.copy(blank)); };
        $scope.remove = function (row) { $scope.rows.splice($scope.rows.indexOf(row), 1); };
        $scope.addTo = function (row, list, item) {
            var idName = choices[list][1];
            if (!item || (row[list] || []).some(function (held) { return held[idName] === item[idName]; })) return;
            row[list] = (row[list] || []).concat([item]);
        };
        $scope.removeFrom = function (row, list, item) { row[list] = row[list].filter(function (held) { return held !== item; }); };

        $scope.confirm = function () {
            $scope.invalid = $scope.rows.some(function (row) { return row[required] == null || row[required] === ''; });
            if ($scope.invalid) return;
            manager.confirm($scope.rows);
            $scope.modal.close();
        };
    }];
}
