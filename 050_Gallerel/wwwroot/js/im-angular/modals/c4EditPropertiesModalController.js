// The C4 diagram edit-properties modal (Admin/Repository/_C4DiagramEditPropertiesModal): the page's manager hands
// itself to init(modalId, manager) and gets the modal to open; the edit (editDiagram) lives on the page's scope.
// Save and Save and close send nothing while the form is invalid (a Name is required), else the manager saves.
gallerelApp.controller('c4EditPropertiesModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        manager.modal = $scope.modal;
    };
    $scope.save = function () {
        $scope.editDiagramPropertiesForm.$setSubmitted();
        return $scope.editDiagramPropertiesForm.$invalid ? null : $scope.manager.save();
    };
    $scope.saveAndClose = function () {
        var saved = $scope.save();
        if (saved) saved.then($scope.modal.close);
    };
    $scope.close = function () { $scope.modal.close(); };
}]);
