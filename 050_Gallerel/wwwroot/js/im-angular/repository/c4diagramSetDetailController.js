// A diagram set's page (/Repository/C4DiagramSetDetail/{id}): the set from api/C4DiagramSets/{id} in the header and
// its diagrams from api/C4Diagrams?c4DiagramSetId={id} in an ng-table, filtered by text and state; a row's name
// and View lead to the diagram's page. The list's calls are c4DiagramsList's, Edit is c4DiagramSetEditor's (the set
// reloaded once saved) and the exports c4DiagramExport's. Sync opens the set's diagrams (Active and Draft, filtered by
// state), and Sync or, confirmed, Clear selected links posts the checked ones to api/C4DiagramSets/{id}/sync-links or
// sync-links/clear and shows what the Web API did. Import opens the C4 import (c4ImportWizard) on this set.
gallerelApp.controller('c4diagramSetDetailController', ['$scope', '$http', 'NgTableParams', 'webApiService', 'c4DiagramHelpers', 'c4DiagramsList', 'c4DiagramSetEditor', 'c4DiagramExport', 'c4ImportWizard', function ($scope, $http, NgTableParams, webApiService, c4DiagramHelpers, c4DiagramsList, c4DiagramSetEditor, c4DiagramExport, c4ImportWizard) {
    $scope.apiCalls = webApiService.connection();
    $scope.c4Routes = c4DiagramHelpers.routes;
    c4ImportWizard($scope);
    $scope.filters = { filter: '', diagramState: null };
    $scope.tableData = [];
    $scope.numberOfItems = 0;
    $scope.pagination = { length: 0 };

    // From BizTalk Application opens the Generate from BizTalk wizard (its modal hands itself to this manager) on this set.
    $scope.bizTalkWizardModal = { setModal: function (modal) { this.modal = modal; } };
    $scope.openBizTalkWizardForSet = function () { $scope.bizTalkWizardModal.modal.open($scope.diagramSet); };

    $scope.init = function (setId) {
        $scope.fixedSetId = setId;
        loadSet();
    };
    function loadSet() {
        webApiService.get('api/C4DiagramSets/' + $scope.fixedSetId, null, $scope.apiCalls).then(function (result) {
            $scope.diagramSet = result.items[0];
            $scope.showSyncButton = true;
        });
    }

    $scope.tableParams = new NgTableParams({ page: 1, count: 25 }, {
        getData: function (params) {
            if (!$scope.fixedSetId) return [];
            var query = { c4DiagramSetId: $scope.fixedSetId, numberOfItems: params.count(), page: params.page(), filter: $scope.filters.filter };
            if ($scope.filters.diagramState) query.diagramState = $scope.filters.diagramState;
            return webApiService.get('api/C4Diagrams', query, $scope.apiCalls).then(function (result) {
                var total = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                params.total(total);
                $scope.tableData = result.items;
                $scope.numberOfItems = $scope.pagination.length = total;
                return result.items;
            }, function (message) {
                $scope.tableData = [];
                $scope.tableData.message = message;
                return [];
            });
        }
    });

    $scope.$watch('filters', function (value, old) { if (value !== old) $scope.tableParams.reload(); }, true);


    c4DiagramsList.attach($scope);
    c4DiagramExport.attach($scope);
    c4DiagramSetEditor.attach($scope, function () {
        loadSet();
        $scope.tableParams.reload();
    });
    $scope.startEditSet = function () { $scope.editDiagramSet($scope.diagramSet, $scope.numberOfItems); };

    $scope.setSyncLinksModal = new ModalHandle();
    $scope.getDiagramTypeName = c4DiagramHelpers.levelName;
    $scope.openSyncModal = function () {
        $scope.syncResult = $scope.syncError = null;
        $scope.syncFilterActive = $scope.syncFilterDraft = true;
        return webApiService.get('api/C4Diagrams', { c4DiagramSetId: $scope.fixedSetId, numberOfItems: -1, page: 1 }, $scope.apiCalls).then(function (result) {
            $scope.syncDiagramList = result.items.filter(function (d) { return d.DiagramState !== 3; }).map(function (d) { return { diagram: d, checked: true, visible: true }; });
            $scope.onSyncCheckChanged();
            $scope.setSyncLinksModal.open();
        });
    };

    // Mermaid draws the set with its diagrams (MermaidModalService), Mapify too (MapifyModalService).
    $scope.openSetMermaid = function () { $scope.openMermaidModal(MapTypeEnum.C4DiagramSet, $scope.fixedSetId); };
    $scope.openSetMapify = function () { $scope.openMapifyModal(MapTypeEnum.C4DiagramSet, $scope.fixedSetId); };
    $scope.toggleSyncFilter = function (state) {
        if (state === 'active') $scope.syncFilterActive = !$scope.syncFilterActive;
        else $scope.syncFilterDraft = !$scope.syncFilterDraft;
        $scope.syncDiagramList.forEach(function (item) { item.visible = item.diagram.DiagramState === 1 ? $scope.syncFilterActive : $scope.syncFilterDraft; });
        $scope.onSyncCheckChanged();
    };
    function syncChecked() { return $scope.syncDiagramList.filter(function (item) { return item.checked && item.visible; }).map(function (item) { return item.diagram.C4DiagramId; }); }
    $scope.onSyncCheckChanged = function () { $scope.syncCheckedCount = syncChecked().length; };

    // The two routes answer the counts themselves (C4DiagramSetSyncLinksResult), an error in Collection+JSON.
    function postSync(route, body) {
        $scope.syncLoading = true;
        return $http.post(webClientBaseUrl + 'api/C4DiagramSets/' + $scope.fixedSetId + '/' + route, body).then(function (response) {
            $scope.syncResult = response.data;
        }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            $scope.syncError = error && error.Message ? error.Message : 'The call failed (' + response.status + ')';
        })['finally'](function () { $scope.syncLoading = false; });
    }
    $scope.executeSyncLinks = function () { return postSync('sync-links', { DiagramIds: syncChecked(), AddOnly: true }); };
    $scope.openClearSyncLinksConfirm = function () { $('#ConfirmModalClearSyncLinks').modal('show'); };
    $scope.executeClearSyncLinks = function () {
        $('#ConfirmModalClearSyncLinks').modal('hide');
        return postSync('sync-links/clear', { DiagramIds: syncChecked() });
    };
    $scope.getSyncResultPrimaryText = function (result) { return result ? result.DiagramsSynced + ' diagrams: ' + result.LinksCreated + ' links created, ' + result.LinksRemoved + ' removed' : ''; };
    $scope.getSyncResultSecondaryLines = function (result) { return result && result.DuplicatesSkipped ? [result.DuplicatesSkipped + ' duplicates skipped'] : []; };
    $scope.getSyncResultWarnings = function (result) { return (result && result.Warnings) || []; };
}]);
