// viewRawMessageManager: the View Raw Message modal's manager (Modals/ViewRawMessageModal, JSManager
// "viewRawMessageManager"). A result row's View message body and the message page's View raw message call
// openViewRawMessage({eventId, messageId, logViewId, logDatabaseId, size, bodyId}); the modal shows that body in the raw
// message editor, read-only.
gallerelApp.factory('viewRawMessageManager', [function () { return new ModalManager(); }]);

gallerelApp.run(['$rootScope', 'viewRawMessageManager', function ($rootScope, viewRawMessageManager) {
    $rootScope.viewRawMessageManager = viewRawMessageManager;
    $rootScope.openViewRawMessage = function (data) { if (viewRawMessageManager.modal) viewRawMessageManager.open(data); };
}]);
