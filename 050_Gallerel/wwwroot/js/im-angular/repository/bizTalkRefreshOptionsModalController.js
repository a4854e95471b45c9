// The Refresh from BizTalk options modal (Modals/Repository/_BizTalkRefreshOptionsModal, on the article and snippet edit
// pages of an administrator with Mapify): its manager hands itself to init(modalId, manager) and gets the modal back to
// open and close. Nothing on the built pages opens it yet (bizTalkArticleRefreshService is not written), so only that.
gallerelApp.controller('bizTalkRefreshOptionsModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.form = {};
    $scope.agents = [];
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
}]);
