// c4DiagramSetSelectorService: the diagram-set selector panel (Admin/Repository/Parts/_C4DiagramSetSelectorPanel, over
// C4DiagramSetSelectorPart) of the create-diagram modal and the Generate from BizTalk wizard. attach(scope, onSelect)
// puts its picker at scope.app.c4Picker: load() lists the sets (api/C4DiagramSets), rows() those of the name and mode
// filtered by; a set clicked becomes the scope's createSelectedSet, "+ Create new diagram set" turns the scope's
// createNewSetMode on (and off), the new set's name and description in app.c4Picker.newSet; onSelect(set) hears of each
// choice (null for a new set).
gallerelApp.factory('c4DiagramSetSelectorService', ['webApiService', 'c4DiagramHelpers', function (webApiService, c4DiagramHelpers) {
    return { attach: function ($scope, onSelect) {
        var picker = { sets: [], filter: { name: '', mode: null }, newSet: { Name: '', Description: '' }, modeOptions: c4DiagramHelpers.modeOptions };
        $scope.app = { c4Picker: picker }; // its own, not a page scope's it would inherit
        var chosen = function (set) { if (onSelect) onSelect(set); };

        picker.load = function () {
            picker.newSet = { Name: '', Description: '' };
            picker.loading = true;
            return webApiService.get('api/C4DiagramSets', { numberOfItems: -1, page: 1 }).then(function (result) { picker.sets = result.items; }, function (message) { picker.error = message; })['finally'](function () {
                picker.loading = false;
            });
        };
        picker.rows = function () {
            var name = (picker.filter.name || '').toLowerCase();
            return picker.sets.filter(function (set) {
                return (set.Name || '').toLowerCase().indexOf(name) >= 0 && (picker.filter.mode == null || set.DiagramMode === picker.filter.mode);
            });
        };
        picker.modeName = function (set) { return (c4DiagramHelpers.modeOptions[set.DiagramMode] || {}).Name; };
        picker.isSelected = function (set) { return !$scope.createNewSetMode && !!$scope.createSelectedSet && $scope.createSelectedSet.C4DiagramSetId === set.C4DiagramSetId; };
        picker.select = function (set) {
            $scope.createSelectedSet = set;
            $scope.createNewSetMode = false;
            chosen(set);
        };
        picker.toggleNewSet = function () {
            $scope.createNewSetMode = !$scope.createNewSetMode;
            chosen($scope.createNewSetMode ? null : $scope.createSelectedSet);
        };
        // The name of the set chosen: the new set's typed, else the one picked.
        picker.setName = function () { return $scope.createNewSetMode ? (picker.newSet.Name || '').trim() : $scope.createSelectedSet ? $scope.createSelectedSet.Name : ''; };
    } };
}]);
