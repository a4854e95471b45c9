// The Edit Diagram Set modal (Admin/Repository/_EditDiagramSetModal) on a page's scope: c4DiagramSetEditor.attach(scope,
// saved) gives it editSetModal, the set modes, the roles (the role modal through rolesManager) and Save, which puts the
// set (once it has a Name) to api/C4DiagramSets/{id}, or posts a new one to api/C4DiagramSets, then hands the saved set
// to `saved`. A set's page edits its set (startEditSet); the Diagram Sets list adds one (openCreateSetModal).
gallerelApp.factory('c4DiagramSetEditor', ['webApiService', function (webApiService) {
    var modes = [{ Value: 0, Name: 'Free Draw', Icon: 'fas fa-pen-nib' }, { Value: 1, Name: 'Layered', Icon: 'fas fa-layer-group' }];
    return {
        attach: function ($scope, saved) {
            var original;
            $scope.c4DiagramSetModeOptions = modes;
            $scope.editSetModal = new ModalHandle();
            $scope.rolesManager = new ModalManager();
            $scope.rolesManager.open = function () { this.modal.open($scope.editSet.Roles); };
            $scope.rolesManager.confirm = function (roles) { $scope.editSet.Roles = roles; };

            // Opens the modal on a copy of the set (its mode as the picker's option) with its roles, or on a new set
            // with the default roles.
            $scope.editDiagramSet = function (set, diagramCount) {
                var editSet = angular.copy(set);
                editSet.DiagramMode = modes[editSet.DiagramMode];
                $scope.editSetDiagramCount = diagramCount || 0;
                $scope.editSetModeChangeConfirmed = false;
                var roles = set.C4DiagramSetId ? webApiService.get('api/C4DiagramSets/' + set.C4DiagramSetId + '/Roles', null, $scope.apiCalls)
                    : webApiService.get('api/C4DiagramSets/DefaultRolesInViews', null, $scope.apiCalls);
                return roles.then(function (result) {
                    editSet.Roles = result.items;
                    $scope.editSet = editSet;
                    original = angular.copy(editSet);
                    $scope.editSetModal.open();
                });
            };
            $scope.hasEditSetModeChange = function () { return !!$scope.editSet && !!original.C4DiagramSetId && $scope.editSet.DiagramMode.Value !== original.DiagramMode.Value; };
            $scope.editSetHasDiagrams = function () { return $scope.editSetDiagramCount > 0; };
            $scope.isEditSetPristine = function () { return angular.equals($scope.editSet, original); };

            $scope.saveEdit = function () {
                if (!$scope.editSet.Name || !$scope.editSet.Name.trim()) return null;
                var set = angular.extend({}, $scope.editSet, { DiagramMode: $scope.editSet.DiagramMode.Value });
                var save = set.C4DiagramSetId ? webApiService.put('api/C4DiagramSets/' + set.C4DiagramSetId, set, $scope.apiCalls)
                    : webApiService.post('api/C4DiagramSets', set, $scope.apiCalls);
                return save.then(function (result) {
                    $scope.editSetModal.close();
                    saved(result.items[0] || set);
                });
            };
            $scope.cancelEditSetList = function () { $scope.editSetModal.close(); };
        }
    };
}]);
