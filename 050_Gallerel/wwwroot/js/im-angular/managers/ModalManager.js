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
