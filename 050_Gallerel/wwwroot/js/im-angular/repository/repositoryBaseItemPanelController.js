// A repository item's panel (Log/Tabs/RepositoryBaseItemPanel: an end point's page, a message's Repository tab):
// the server writes the item; the panel binds a service's or end point's direction (its icon and name, from the
// Direction enum's numbers) and the first and last event times in local time.
gallerelApp.controller('repositoryBaseItemPanelController', ['$scope', '$sce', 'nCommon', function ($scope, $sce, nCommon) {
    var directions = {
        '-2': ['None', 'fa-ban'], '-1': ['Unknown', 'fa-question'], 0: ['Receive', 'fa-arrow-right-to-bracket'], 1: ['Send', 'fa-arrow-right-from-bracket'],
        2: ['Receive First', 'fa-arrow-right-to-bracket'], 3: ['Send Last', 'fa-arrow-right-from-bracket'], 4: ['Receive Last', 'fa-arrow-right-to-bracket'],
        5: ['Send First', 'fa-arrow-right-from-bracket'], 6: ['All', 'fa-arrows-left-right'], 10: ['Two Way Receive', 'fa-arrow-right-arrow-left'],
        11: ['Two Way Send', 'fa-arrow-right-arrow-left'], 12: ['Receive = Receive Raised', 'fa-arrow-right-to-bracket'],
        13: ['Send = Send Raised', 'fa-arrow-right-from-bracket'], 14: ['Receive System', 'fa-arrow-right-to-bracket'],
        15: ['Send System', 'fa-arrow-right-from-bracket'], 16: ['Bi-Directional', 'fa-arrows-left-right']
    };
    var direction = function (value) { return directions[value] || directions[-1]; };
    $scope.nCommon = nCommon;
    $scope.directionHelper = {
        getName: function (value) { return direction(value)[0]; },
        getSpanIcon: function (value) {
            return $sce.trustAsHtml('<span title="' + direction(value)[0] + '"><i class="far fa-fw ' + direction(value)[1] + '"></i></span>');
        }
    };
}]);
