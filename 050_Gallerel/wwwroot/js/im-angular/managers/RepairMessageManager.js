// repairMessageManager: the Repair Message modal's manager (Modals/RepairMessageModal, JSManager
// "repairMessageManager"). The message page's Repair and Resubmit calls openRepairMessage({eventId, messageId,
// logViewId, logDatabaseId, messageWrapper}); the modal edits the message and sends it (repairMessageModalController).
gallerelApp.factory('repairMessageManager', [function () { return new ModalManager(); }]);

gallerelApp.run(['$rootScope', 'repairMessageManager', function ($rootScope, repairMessageManager) {
    $rootScope.repairMessageManager = repairMessageManager;
    $rootScope.openRepairMessage = function (data) { if (repairMessageManager.modal) repairMessageManager.open(data); };
}]);
