// The Custom Metadata definition form (Repository/CustomMetaDatas/_DefinitionForm), which the custom metadata editor of
// an item's edit page holds for its inline New / Edit: init(bridge, options) keeps the editor's bridge and a blank
// definition. Nothing on the built pages opens the inline form yet, so only that.
gallerelApp.controller('customMetaDataDefinitionController', ['$scope', function ($scope) {
    $scope.def = { repoTypes: [], required: {}, optionValues: [] };
    $scope.init = function (bridge, options) {
        $scope.bridge = bridge;
        $scope.options = options;
    };
}]);
