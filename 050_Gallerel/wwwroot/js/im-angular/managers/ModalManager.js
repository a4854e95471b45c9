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
