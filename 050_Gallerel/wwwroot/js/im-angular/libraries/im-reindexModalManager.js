// ReindexModalManager: the Reindex modal (Modals/ReindexModal, whose ng-init names it with setId, as a ModalHandle).
// open(items) shows it for those items; Reindex POSTs them to the manager's route and closes it.
// A page puts one on its scope: $scope.reindexModalManager = new ReindexModalManager('api/MessageTypes/Reindex').
gallerelApp.factory('ReindexModalManager', ['webApiService', function (webApiService) {
    function ReindexModalManager(route) {
        ModalHandle.call(this);
        this.route = route;
        this.items = [];
        this.apiCalls = webApiService.connection();
    }
    ReindexModalManager.prototype = Object.create(ModalHandle.prototype);
    ReindexModalManager.prototype.open = function (items) {
        this.items = items;
        this.apiCalls.message = null;
        ModalHandle.prototype.open.call(this);
    };
    ReindexModalManager.prototype.run = function () {
        var self = this;
        return webApiService.post(this.route, this.items, this.apiCalls).then(function () { self.close(); });
    };
    return ReindexModalManager;
}]);
