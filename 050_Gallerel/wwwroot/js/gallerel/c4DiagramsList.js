// The C4 diagrams list (Admin/Repository/C4DiagramsPartial and its _C4DiagramsTable) on a page's scope, which lists the
// diagrams in tableParams: c4DiagramsList.attach(scope) gives it the list's calls. A row's View opens the diagram's page;
// New Diagram opens the create modal on the page's set, another picked or a new one in its set selector
// (c4DiagramSetSelectorService; a new set is posted to api/C4DiagramSets first), whose Create posts the diagram to
// api/C4Diagrams (a layered Container or Component diagram with the System searched by name in its Architectural Scope
// box, or without one once the override is confirmed, with allowLayeredScopeOverride) and offers to open it in the
// designer; a row's Edit Properties opens the edit-properties
// modal on the diagram from api/C4Diagrams/{id}, whose Save puts it there and whose Permanently Delete (an archived
// diagram) deletes it; Clone as Draft posts to api/C4Diagrams/{id}/Clone, Archive to api/C4Diagrams/Delete/Batch and
// Hard Delete deletes api/C4Diagrams/{id}, each confirmed; the list reloads. The With Selected menu's Manage Tags, Delete
// (archives: an archived diagram, DiagramState 3, counts as deleted) and Permanently Delete of the checked diagrams
// (multiCheck, batch: POST api/C4Diagrams/Tags|Delete/Batch; hardDeleteDiagrams: the archived ones, POST
// api/C4Diagrams/HardDelete/Batch, its refusals shown on the page's apiCalls).
gallerelApp.factory('c4DiagramsList', ['$window', '$http', 'webApiService', 'c4DiagramHelpers', 'CustomMetaDataManager', 'c4DiagramSetSelectorService', 'multiCheck', 'withSelectedBatch', 'hardDeleteBatch', function ($window, $http, webApiService, c4DiagramHelpers, CustomMetaDataManager, c4DiagramSetSelectorService, multiCheck, withSelectedBatch, hardDeleteBatch) {
    var levels = c4DiagramHelpers.levelOptions, states = c4DiagramHelpers.stateOptions, modes = c4DiagramHelpers.modeOptions;
    var layerName = { 2: 'Container', 3: 'Component' }, levelIcons = ['fa-globe', 'fa-sitemap', 'fa-cubes', 'fa-cube', 'fa-route', 'fa-server'];
    return {
        attach: function ($scope) {
            function reload() { $scope.tableParams.reload(); }
            $scope.c4LevelOptions = levels;
            $scope.c4StateOptions = states;
            $scope.c4DiagramModeOptions = modes;
            $scope.createDiagramModal = new ModalHandle();
            $scope.createLayeredOverrideModal = new ModalHandle();
            $scope.customMetaDataManager = new CustomMetaDataManager('api/C4Diagrams', 0x800); // CustomMetaDataRepositoryTypes.C4Diagrams
            $scope.getC4LevelName = c4DiagramHelpers.levelName;
            // The table's Level column: a diagram's level is its DiagramType (L0-L5), shown with an icon.
            $scope.$watchCollection('tableParams.data', function (rows) { (rows || []).forEach(function (diagram) { diagram.Level = diagram.DiagramType; diagram.IsDeleted = diagram.DiagramState === 3; }); });
            $scope.getC4LevelBadgeClass = function (level) { return levels[level] ? 'badge-info' : 'badge-light'; };
            $scope.getC4LevelIcon = function (level) { return levels[level] ? '<i class="fas fa-fw ' + levelIcons[level] + '"></i>' : ''; };
            $scope.getDiagramStateName = c4DiagramHelpers.stateName;
            $scope.getDiagramStateBadgeClass = c4DiagramHelpers.stateBadgeClass;
            $scope.viewDiagram = function (diagram) { $window.location.href = c4DiagramHelpers.routes.diagramDetail(diagram.C4DiagramSetId, diagram.C4DiagramId); };

            // New Diagram: the modal on the page's set, or the set picked (its mode is the diagram's); a Context diagram by default.
            c4DiagramSetSelectorService.attach($scope, function (set) { if (set) $scope.newDiagram.DiagramMode = modes[set.DiagramMode] || modes[1]; });
            $scope.openCreateDialog = function () {
                $scope.createSelectedSet = $scope.diagramSet || null;
                $scope.createNewSetMode = false;
                $scope.newDiagram = { Name: '', Description: '', Level: levels[1], DiagramState: states[1], DiagramMode: modes[($scope.diagramSet || {}).DiagramMode] || modes[1], CopyTagsFromSet: false };
                $scope.createClearScopeEntity();
                scopeBox.text = '';
                $scope.createScopeSearchResults = [];
                $scope.app.c4Picker.load();
                $scope.createDiagramModal.open();
            };
            $scope.cancelCreateDiagram = function () { $scope.createDiagramModal.close(); };

            // A layered Container or Component diagram without an Architectural Scope is refused (422), unless created
            // with the explicit override.
            function layer() { return $scope.newDiagram ? layerName[$scope.newDiagram.Level.Value] : ''; }
            $scope.createRequiresScopeSelection = function () { return !!layer() && $scope.newDiagram.DiagramMode.Value === 1; };
            $scope.createHasLayeredScopeBlockReason = function () { return $scope.createRequiresScopeSelection() && !$scope.createScopeEntityId; };
            $scope.getCreateLayeredScopeBlockTitle = function () { return 'Layered ' + layer() + ' diagram without scope'; };
            $scope.getCreateLayeredScopeBlockReason = function () { return 'A layered ' + layer() + ' diagram needs a System as its Architectural Scope.'; };
            $scope.getCreateLayeredScopeBlockAction = function () { return 'Open the parent layer and use Generate next layer from a focused node or boundary to infer its scope.'; };
            $scope.openCreateLayeredScopeOverrideDialog = function () { $scope.createLayeredOverrideModal.open(); };
            $scope.cancelCreateLayeredScopeOverride = function () { $scope.createLayeredOverrideModal.close(); };
            $scope.confirmCreateLayeredScopeOverride = function () {
                $scope.createLayeredOverrideModal.close();
                create(true);
            };
            // The Architectural Scope (C4ModelRules: a System): the box, in an ng-if scope of its own, writes its text and
            // whether its list is open through these accessors; each text typed lists the Systems of that name.
            var scopeBox = { text: '', open: false };
            Object.defineProperty($scope, 'createScopeSearchText', { get: function () { return scopeBox.text; }, set: function (text) { scopeBox.text = text; searchScope(text); } });
            Object.defineProperty($scope, 'createScopePickerOpen', { get: function () { return scopeBox.open; }, set: function (open) { scopeBox.open = open; } });
            $scope.createScopeEntityTypeLabel = function () { return 'System'; };
            function searchScope(text) {
                $scope.createScopeSearching = true;
                webApiService.get('api/Systems', { filter: text, numberOfItems: 25, page: 1 }).then(function (result) {
                    if (text === scopeBox.text) $scope.createScopeSearchResults = result.items.map(function (system) { return { type: 1, id: system.SystemId, name: system.Name }; });
                })['finally'](function () { if (text === scopeBox.text) $scope.createScopeSearching = false; });
            }
            $scope.createSelectScopeEntity = function (item) {
                $scope.createScopeEntityId = item.id;
                $scope.createScopeEntityName = item.name;
                scopeBox.open = false;
            };
            $scope.createClearScopeEntity = function () { $scope.createScopeEntityId = $scope.createScopeEntityName = null; };

            $scope.isCreateDiagramButtonDisabled = function () {
                return !$scope.newDiagram || !$scope.newDiagram.Name || $scope.createCreatingSet || $scope.createHasLayeredScopeBlockReason() || !$scope.app.c4Picker.setName();
            };
            $scope.createDiagram = function () { return $scope.isCreateDiagramButtonDisabled() ? null : create(false); };

            function create(allowLayeredScopeOverride) {
                if (!$scope.newDiagram.Name) return null;
                if ($scope.createNewSetMode) {
                    var newSet = $scope.app.c4Picker.newSet, set = { Name: newSet.Name.trim(), Description: newSet.Description, DiagramMode: $scope.newDiagram.DiagramMode.Value };
                    $scope.createCreatingSet = true;
                    return webApiService.post('api/C4DiagramSets', set, $scope.apiCalls).then(function (result) {
                        $scope.createSelectedSet = result.items[0];
                        $scope.createNewSetMode = false;
                        return create(allowLayeredScopeOverride);
                    }, function () { $scope.createCreatingSet = false; });
                }
                var diagram = {
                    C4DiagramSetId: $scope.createSelectedSet.C4DiagramSetId, Name: $scope.newDiagram.Name, Description: $scope.newDiagram.Description,
                    DiagramType: $scope.newDiagram.Level.Value, DiagramState: $scope.newDiagram.DiagramState.Value, DiagramMode: $scope.newDiagram.DiagramMode.Value,
                    Tags: $scope.newDiagram.CopyTagsFromSet ? $scope.createSelectedSet.Tags : []
                };
                if ($scope.createRequiresScopeSelection() && $scope.createScopeEntityId) angular.extend(diagram, { ScopeEntityType: 1, ScopeEntityId: $scope.createScopeEntityId });
                $scope.createCreatingSet = true;
                return webApiService.post('api/C4Diagrams' + (allowLayeredScopeOverride ? '?allowLayeredScopeOverride=true' : ''), diagram, $scope.apiCalls).then(function (result) {
                    $scope.createCreatedDiagram = result.items[0];
                    $scope.createDiagramModal.close();
                    $('#ConfirmModalOpenCreatedC4DiagramDesigner').modal('show');
                    reload();
                })['finally'](function () { $scope.createCreatingSet = false; });
            }
            $scope.onConfirmOpenCreatedDiagramDesigner = function () { $scope.openDesigner($scope.createCreatedDiagram); };
            $scope.onDeclineOpenCreatedDiagramDesigner = function () { $('#ConfirmModalOpenCreatedC4DiagramDesigner').modal('hide'); };

            $scope.openDesigner = function (diagram) { $window.location.href = c4DiagramHelpers.routes.diagramDesign(diagram.C4DiagramSetId, diagram.C4DiagramId); };
            // A row's Show Diagram in Mermaid: the diagram's own markup (api/C4Diagrams/{id}/mermaid) in the Mermaid modal.
            $scope.openMermaid = function (diagram) {
                return $http.get(webClientBaseUrl + 'api/C4Diagrams/' + diagram.C4DiagramId + '/mermaid', { responseType: 'text' }).then(function (response) { $scope.openMermaidSource(response.data, diagram.Name); });
            };
            $scope.cloneDiagramAsDraft = function (diagram) {
                return webApiService.post('api/C4Diagrams/' + diagram.C4DiagramId + '/Clone?diagramState=2', {}, $scope.apiCalls).then(reload);
            };

            // Archive and Hard Delete act on the row picked, once their confirm modal is answered.
            $scope.setSelectedDiagram = function (diagram) { $scope.selectedDiagram = diagram; };
            $scope.archiveDiagram = function () {
                return webApiService.post('api/C4Diagrams/Delete/Batch', { Ids: [$scope.selectedDiagram.C4DiagramId] }, $scope.apiCalls).then(function () {
                    $('#ConfirmModalArchive').modal('hide');
                    reload();
                });
            };
            $scope.deleteDiagram = function () {
                return webApiService.remove('api/C4Diagrams/' + $scope.selectedDiagram.C4DiagramId, $scope.apiCalls).then(function () {
                    $('#ConfirmModalDelete').modal('hide');
                    reload();
                });
            };

            // /Admin/C4Diagrams has its menu's multiCheck and batch from repositoryManagers.list; a set's page gets them here.
            if (!$scope.batch) {
                $scope.multiCheck = multiCheck($scope, function () { return $scope.tableParams.data; }, 'C4DiagramId');
                $scope.batch = withSelectedBatch($scope, $scope.multiCheck, { name: 'batch', route: 'api/C4Diagrams', key: 'C4DiagramId', done: reload });
                withSelectedBatch.tagChoices($scope.selectDirectorTags = {});
            }
            $scope.hardDeleteDiagrams = hardDeleteBatch($scope.multiCheck, { modalId: 'ConfirmModalHardDeleteDiagrams', send: function (diagrams) {
                return webApiService.post('api/C4Diagrams/HardDelete/Batch', { Ids: diagrams.map(function (diagram) { return diagram.C4DiagramId; }) }, $scope.apiCalls);
            }, done: function (result) {
                var refusals = (result.items[0] || {}).Refusals || [];
                return $scope.tableParams.reload().then(function () {
                    if (!refusals.length) return;
                    $scope.apiCalls.state = enumState.Error;
                    $scope.apiCalls.message = 'Not deleted: ' + refusals.map(function (r) { return (r.Name || r.Id) + ' (' + r.Reason + ')'; }).join(', ');
                });
            } });

            // The edit-properties modal edits the diagram on this scope; its Save and the archived diagram's
            // Permanently Delete come back here.
            $scope.editPropertiesModalManager = {
                save: function () {
                    $scope.isEditSaving = true;
                    return webApiService.put('api/C4Diagrams/' + $scope.editDiagram.C4DiagramId, $scope.editDiagram, $scope.apiCalls).then(reload)['finally'](function () {
                        $scope.isEditSaving = false;
                    });
                }
            };
            $scope.openEditPropertiesModal = function (diagram) {
                return webApiService.get('api/C4Diagrams/' + diagram.C4DiagramId, null, $scope.apiCalls).then(function (result) {
                    $scope.editDiagram = $scope.customMetaDataManager.repositoryItem = result.items[0];
                    $scope.editPropertiesModalManager.modal.open();
                });
            };
            $scope.isEditDiagramArchived = function () { return !!$scope.editDiagram && $scope.editDiagram.DiagramState === 3; };
            $scope.showDeleteEditedDiagramConfirm = function () { $('#ConfirmModalDeleteEditedDiagram').modal('show'); };
            $scope.deleteEditedDiagram = function () {
                return webApiService.remove('api/C4Diagrams/' + $scope.editDiagram.C4DiagramId, $scope.apiCalls).then(function () {
                    $('#ConfirmModalDeleteEditedDiagram').modal('hide');
                    $scope.editPropertiesModalManager.modal.close();
                    reload();
                });
            };
        }
    };
}]);
