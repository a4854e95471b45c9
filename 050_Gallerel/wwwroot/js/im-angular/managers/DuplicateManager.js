// DuplicateManager: a list's or an item page's Duplicate (Modals/DuplicateModal, whose ng-init names it with setId, as
// a ModalHandle). open(id) shows the modal for the item with that id; Duplicate POSTs the copy's {Name} to
// <route>/<id>/Duplicate (with the manager's query, e.g. a target document type) and hands the copy to done(copy).
// A page puts one on its scope: $scope.duplicateManager = new DuplicateManager('api/Articles', done).
gallerelApp.factory('DuplicateManager', ['webApiService', function (webApiService) {
    function DuplicateManager(route, done, query) {
        ModalHandle.call(this);
        this.route = route;
        this.done = done;
        this.query = query;
        this.apiCalls = webApiService.connection();
    }
    DuplicateManager.prototype = Object.create(ModalHandle.prototype);
    DuplicateManager.prototype.open = function (id) {
        this.itemId = id;
        this.name = '';
        this.apiCalls.message = null;
        ModalHandle.prototype.open.call(this);
    };
    DuplicateManager.prototype.duplicate = function () {
        var self = this, url = this.route + '/' + this.itemId + '/Duplicate' + (this.query ? '?' + $.param(this.query) : '');
        return webApiService.post(url, { Name: this.name }, this.apiCalls).then(function (result) {
            self.close();
            self.done(result.items[0]);
        });
    };
    return DuplicateManager;
}]);
