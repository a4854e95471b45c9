// A repository item's panel (Log/Tabs/RepositoryBaseItemPanel: an end point's page, a message's Repository tab):
// the server writes the item; the panel binds a service's or end point's direction (its icon and name: directionHelper,
// helpers/DirectionHelper.js) and the first and last event times in local time.
gallerelApp.controller('repositoryBaseItemPanelController', ['$scope', 'nCommon', function ($scope, nCommon) {
    $scope.nCommon = nCommon;
}]);
