// The C4 article editor modal (Admin/Repository/_C4ArticleEditorModal): init(modalId) gives the modal to open and
// close. Nothing on the built C4 pages opens it (the diagram's nodes and their articles are edited in the designer,
// whose view is not in the tree), so only that.
gallerelApp.controller('c4ArticleEditorController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId) {
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
}]);
