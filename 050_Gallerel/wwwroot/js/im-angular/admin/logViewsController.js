// Log Views in Administration (/Admin/LogViews, Admin/LogViews/LogViewsPartial): every log view from api/LogViews in an
// ng-table filtered by text and by the tags picked from a row's tag buttons, deleted ones on request (the repository
// lists' repositoryManagers.list). Delete and Restore act on the view set by setSelectedLogView once their confirm
// modal is answered (deleteLogView, restoreLogView: DELETE api/LogViews/N, PUT api/LogViews/N/Restore); Duplicate
// (duplicateSelectedLogView) opens the duplicate modal on the view, POST api/LogViews/N/Duplicate.
gallerelApp.controller('adminLogViewsController', ['$scope', 'repositoryManagers', function ($scope, repositoryManagers) {
    repositoryManagers.list($scope, 'api/LogViews');
    $scope.batch.isProtected = function (logView) { return logView.LogViewId === 0; }; // the Admin Log View
}]);
