// The article compare modal (ArticleCompareModal): its manager hands itself to init(modalId, manager) and gets the modal back to open and close.
// Nothing on the built pages opens it yet (the scripts that would are not written), so only that.
gallerelApp.controller('articleCompareModalController', ['$scope', function ($scope) {
    $scope.modal = { isMaximized: false };
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function () { $('#' + modalId).modal('show'); };
        $scope.modal.close = function () { $('#' + modalId).modal('hide'); };
        return $scope.modal;
    };
    $scope.cancelModal = function () { $scope.modal.close(); };
}]);

// The modal's revision dates: a UTC time in the user's local time, in the given moment format.
gallerelApp.filter('utcToLocal', function () {
    return function (value, format) { return value ? moment.utc(value).local().format(format) : ''; };
});
