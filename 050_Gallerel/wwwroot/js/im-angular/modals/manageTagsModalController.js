// The manage tags modal (ManageTagsModal): its manager hands itself to init(modalId, manager) and gets the modal back to
// open and close. The manager (a list's batch.tags, the Articles' manageTags: withSelectedBatch) holds the checked items
// and saves their tags; with one item the footer's Save and close saves it (saveAndClose).
gallerelApp.controller('manageTagsModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
    $scope.saveAndClose = function () {
        var entry = $scope.manager.individual[0];
        if ($scope.manager.sectionPristine(entry)) return $scope.modal.close();
        return $scope.manager.saveSection(entry).then(function () { if (entry.status === 2) $scope.modal.close(); });
    };
}]);
