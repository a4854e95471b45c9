// The View Raw Message modal (Modals/ViewRawMessageModal): init(modalId, manager) hands viewRawMessageManager the modal;
// open(event) shows that event's message body in the raw message editor (ViewRawMessageEditorManager), read-only.
gallerelApp.controller('viewRawMessageModalController', ['$scope', function ($scope) {
    $scope.modal = new ModalHandle();
    $scope.ViewRawMessageEditorManager = { readOnly: true, event: null };

    $scope.init = function (modalId) {
        $scope.modal.setId(modalId);
        $scope.modal.open = function (event) {
            $scope.ViewRawMessageEditorManager.event = angular.copy(event);
            ModalHandle.prototype.open.call($scope.modal);
        };
        return $scope.modal;
    };
}]);
