// repairMessageManager: the Repair Message modal's manager (Modals/RepairMessageModal, JSManager
// "repairMessageManager"). The message page's Repair and Resubmit calls openRepairMessage({eventId, messageId,
// logViewId, logDatabaseId, messageWrapper}); the modal edits the message and sends it (repairMessageModalController).
gallerelApp.factory('repairMessageManager', [function () {
    var manager = {
        setModal: function (modal) { manager.modal = modal; },
        open: function (data) { if (manager.modal) manager.modal.open(data); }
    };
    return manager;
}]);

gallerelApp.run(['$rootScope', 'repairMessageManager', function ($rootScope, repairMessageManager) {
    $rootScope.repairMessageManager = repairMessageManager;
    $rootScope.openRepairMessage = repairMessageManager.open;
}]);
