// The log agents' hard-delete modal (LogAgentHardDeleteModal): its manager is handed the modal that init(modalId)
// returns, opened on a deleted log agent (the list's openHardDelete, with what to do once it is gone). The review step shows what the
// permanent delete removes (api/LogAgents/N/HardDeleteImpact), the log views that lose it from their filter
// (HardDeleteLogViews) and the transport contracts that would survive (HardDeleteSurvivingTransportContracts, paged),
// some or all of which may be picked to go too; once acknowledged, Permanently Delete posts the choice to
// api/LogAgents/N/HardDelete and shows the outcome.
gallerelApp.controller('logAgentHardDeleteModalController', ['$scope', 'NgTableParams', 'webApiService', function ($scope, NgTableParams, webApiService) {
    var contracts = $scope.contracts = { filters: { filter: '' }, all: false, numberOfItems: 0, tableData: webApiService.connection() };
    var check = contracts.check = {
        checked: {}, numChecked: 0, all: false, page: [],
        toggle: function () {
            check.numChecked = Object.keys(check.checked).filter(function (id) { return check.checked[id]; }).length;
            check.all = check.page.length > 0 && check.page.every(function (c) { return check.checked[c.TransportContractId]; });
        },
        toggleAll: function () {
            check.page.forEach(function (c) { check.checked[c.TransportContractId] = check.all; });
            check.toggle();
        },
        clear: function () { check.checked = {}; check.toggle(); }
    };
    $scope.modal = { isMaximized: false };
    $scope.state = {};

    contracts.tableParams = new NgTableParams({ page: 1, count: 10 }, {
        getData: function (params) {
            if (!$scope.state.logAgent) return [];
            var query = { numberOfItems: params.count(), page: params.page(), filter: contracts.filters.filter };
            return webApiService.get('api/LogAgents/' + $scope.state.logAgent.LogAgentId + '/HardDeleteSurvivingTransportContracts', query, contracts.tableData).then(function (result) {
                params.total(result.pagination.TotalNumberOfItemsAvailable || result.items.length);
                contracts.numberOfItems = result.items.length;
                contracts.loaded = true;
                check.page = result.items;
                check.toggle();
                return result.items;
            }, function () { return []; });
        }
    });
    $scope.$watch('contracts.filters.filter', function (value, old) { if (value !== old) contracts.tableParams.reload(); });

    $scope.init = function (modalId) {
        $scope.modal.open = function (logAgent, deleted) {
            var id = logAgent.LogAgentId, loading = webApiService.connection();
            $scope.state = { step: 'review', logAgent: logAgent, logViews: [], loading: loading, result: webApiService.connection(), deleted: deleted };
            contracts.all = contracts.loaded = false;
            check.clear();
            webApiService.get('api/LogAgents/' + id + '/HardDeleteImpact', null, loading).then(function (result) { $scope.state.impact = result.items[0]; });
            webApiService.get('api/LogAgents/' + id + '/HardDeleteLogViews', null, loading).then(function (result) { $scope.state.logViews = result.items; });
            contracts.tableParams.page(1);
            contracts.tableParams.reload();
            $('#' + modalId).modal('show');
        };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };

    // "Remove all surviving Transport Contracts" replaces a selection made by hand.
    $scope.allSurvivorsChanged = function () { check.clear(); };

    $scope.formatDateTime = function (value) { return moment(value).format('YYYY-MM-DD HH:mm:ss'); };

    $scope.canPurge = function () { return !!$scope.state.impact && !$scope.state.impact.Reason; };

    $scope.purge = function () {
        var state = $scope.state;
        if (!$scope.canPurge() || !state.acknowledged) return;
        var request = {
            TransportContractIds: contracts.all ? [] : Object.keys(check.checked).filter(function (id) { return check.checked[id]; }).map(Number),
            AllSurvivingTransportContracts: contracts.all
        };
        state.running = true;
        state.step = 'result';
        return webApiService.post('api/LogAgents/' + state.logAgent.LogAgentId + '/HardDelete', request, state.result).then(function (result) {
            var outcome = result.items[0] || {}, refusal = (outcome.Refusals || [])[0];
            state.result.message = refusal ? 'Not deleted: ' + refusal.Reason
                : outcome.Completed === false ? 'The permanent delete goes on in the background; its result is written to the Log Audits.'
                    : 'Log Agent ' + state.logAgent.Name + ' was permanently deleted.';
            if (state.deleted) state.deleted();
        })['finally'](function () { state.running = false; });
    };
}]);
