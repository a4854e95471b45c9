// The hard-delete modal of a repository list (Modals/_RepositoryHardDeleteModal): ng-init hands the list's
// hardDeleteModalManager the modal that init(modalId, apiRoute, ...) returns. open(items, done) reviews the deleted items:
// POST api/<Route>/HardDelete/Impact with their ids, the refused ones (a Reason), what goes and what stays (Entities,
// Effects, Views, Bpms). Permanently Delete, once acknowledged, POSTs the others' ids to api/<Route>/HardDelete/Batch,
// shows the outcome and calls done (the list reloads).
gallerelApp.controller('repositoryHardDeleteModalController', ['$scope', 'webApiService', function ($scope, webApiService) {
    var route, key, done;
    $scope.modal = { isMaximized: false };
    $scope.state = { ids: [], purgeIds: [] };
    $scope.init = function (modalId, apiRoute, plural) {
        route = 'api/' + apiRoute + '/HardDelete/';
        key = apiRoute.replace(/s$/, '') + 'Id';
        $scope.modal.open = function (items, then) {
            done = then;
            var state = $scope.state = { step: 'review', ids: items.map(function (item) { return item[key]; }), purgeIds: [], refused: [], loading: webApiService.connection() };
            webApiService.post(route + 'Impact', { Ids: state.ids }, state.loading).then(function (result) {
                var impact = state.impact = result.items[0];
                state.refused = impact.Items.filter(function (item) { return item.Reason; });
                var refusedIds = state.refused.map(function (item) { return item.Id; });
                state.purgeIds = state.ids.filter(function (id) { return refusedIds.indexOf(id) < 0; });
                state.purged = impact.Entities.filter(function (entity) { return entity.Effect === 2; });
                state.detached = impact.Entities.filter(function (entity) { return entity.Effect === 3; });
                state.views = impact.Views;
                state.bpms = impact.Bpms;
                state.widens = impact.Views.some(function (view) { return view.Widens; });
            });
            $('#' + modalId).modal('show');
        };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        $scope.purge = function () {
            var state = $scope.state;
            state.running = true;
            state.result = webApiService.connection();
            webApiService.post(route + 'Batch', { Ids: state.purgeIds }, state.result).then(function (result) {
                state.result.message = 'Permanently deleted ' + result.items[0].DeletedIds.length + ' ' + plural + '.';
                done();
            }).finally(function () { state.step = 'result'; state.running = false; });
        };
        return $scope.modal;
    };
    $scope.canPurge = function () { return !!$scope.state.impact && $scope.state.purgeIds.length > 0 && !$scope.state.running; };
    // The count of one kind of effect of the impact (Effect: Removed, Detached, Unbound; What: the rows' kind).
    $scope.effect = function (action, what) {
        var effect = (($scope.state.impact && $scope.state.impact.Effects) || []).filter(function (e) { return e.Effect === action && e.What === what; })[0];
        return effect ? effect.Count : 0;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
}]);
