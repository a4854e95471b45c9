// A C4 diagram's page (/Repository/C4DiagramView/{id}, and C4DiagramDetail for a diagram in a set): the diagram from
// api/C4Diagrams/{id} and its Mermaid markup from api/C4Diagrams/{id}/mermaid (which the Mermaid and Print buttons wait
// for), which Mermaid draws in the view's #mermaid-c4-view. Edit opens the edit-properties modal (with its custom
// metadata), whose Save puts the edited diagram to api/C4Diagrams/{id} and whose Permanently Delete (an archived
// diagram) deletes it. Print prints the page; SVG and PNG download api/C4Diagrams/{id}/export.svg|png; the sync links
// modal's Sync posts to api/C4Diagrams/{id}/links/synchronize; Navigate lists the diagrams the view mode's links lead to,
// and the set's diagrams by scope and level from its scope coverage (api/C4DiagramSets/{setId}/scope-coverage).
gallerelApp.controller('c4diagramViewController', ['$scope', '$element', '$http', '$window', 'webApiService', 'c4DiagramHelpers', 'CustomMetaDataManager', function ($scope, $element, $http, $window, webApiService, c4DiagramHelpers, CustomMetaDataManager) {
    $scope.apiCalls = webApiService.connection();
    $scope.customMetaDataManager = new CustomMetaDataManager('api/C4Diagrams', 0x800); // CustomMetaDataRepositoryTypes.C4Diagrams
    $scope.c4Routes = c4DiagramHelpers.routes;
    $scope.getC4LevelName = c4DiagramHelpers.levelName;
    $scope.getDiagramStateName = c4DiagramHelpers.stateName;
    $scope.getDiagramStateBadgeClass = c4DiagramHelpers.stateBadgeClass;
    $scope.isLoading = true;
    $scope.isDynamicDiagram = function (diagram) { return !!diagram && diagram.DiagramType === 4; };

    $scope.init = function (diagramId) {
        $scope.diagramId = diagramId;
        load();
    };

    function load() {
        $scope.isLoading = true;
        webApiService.get('api/C4Diagrams/' + $scope.diagramId, null, $scope.apiCalls).then(function (result) {
            $scope.diagram = result.items[0];
            $scope.setId = $scope.diagram.C4DiagramSetId;
            $scope.scopeNavigation.available = $scope.setId > 0;
            return $http.get(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/mermaid', { responseType: 'text' });
        }).then(function (response) {
            $scope.mermaidSource = response.data;
            $scope.$$postDigest(function () { c4DiagramHelpers.draw($element.find('#mermaid-c4-view'), $scope.mermaidSource, $scope.apiCalls); });
        })['finally'](function () {
            $scope.isLoading = false;
        });
    }

    // The edit-properties modal edits a copy of the diagram on this scope; its Save comes back here.
    $scope.editPropertiesModalManager = {
        save: function () {
            $scope.isEditSaving = true;
            return webApiService.put('api/C4Diagrams/' + $scope.diagramId, $scope.editDiagram, $scope.apiCalls).then(function () {
                load();
            })['finally'](function () {
                $scope.isEditSaving = false;
            });
        }
    };

    $scope.openEditPropertiesModal = function () {
        $scope.editDiagram = $scope.customMetaDataManager.repositoryItem = angular.copy($scope.diagram);
        $scope.editPropertiesModalManager.modal.open();
    };
    $scope.isEditDiagramArchived = function () { return $scope.editDiagram && $scope.editDiagram.DiagramState === 3; };

    // The Mermaid modal shows the diagram's markup with zoom, print, copy and download (MermaidModalService).
    $scope.openMermaidView = function () { $scope.openMermaidSource($scope.mermaidSource, $scope.diagram.Name); };
    // Permanently Delete (an archived diagram, administrators): its confirm's Yes deletes it, then the page goes to its set.
    $scope.showDeleteEditedDiagramConfirm = function () { $('#ConfirmModalDeleteEditedDiagram').modal('show'); };
    $scope.deleteEditedDiagram = function () {
        $scope.isEditSaving = true;
        webApiService.remove('api/C4Diagrams/' + $scope.diagramId, $scope.apiCalls).then(function () {
            $('#ConfirmModalDeleteEditedDiagram').modal('hide');
            $scope.editPropertiesModalManager.modal.close();
            $window.location.href = $scope.setId > 0 ? $scope.c4Routes.diagramSet($scope.setId) : $scope.c4Routes.diagramSets();
        })['finally'](function () {
            $scope.isEditSaving = false;
        });
    };

    $scope.printDiagram = function () { $window.print(); };

    // The Web API renders the image (it answers 503 where no renderer is registered); the browser saves it.
    $scope.exportImage = function (format) {
        $http.get(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/export.' + format, { responseType: 'blob' }).then(function (response) {
            var link = document.createElement('a');
            link.href = URL.createObjectURL(response.data);
            link.download = $scope.diagram.Name + '.' + format;
            link.click();
        }, function (response) {
            $scope.apiCalls.state = enumState.Error;
            $scope.apiCalls.message = 'The ' + format.toUpperCase() + ' export failed (' + response.status + ')';
        });
    };

    // The sync links modal: Sync links the diagram's nodes to the set's diagrams holding the same entity (add only).
    $scope.syncLinksModal = new ModalHandle();
    $scope.confirmSync = function () {
        $scope.syncLoading = true;
        $scope.syncResult = $scope.syncError = null;
        $http.post(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/links/synchronize', { AddOnly: true }).then(function (response) {
            $scope.syncResult = response.data;
        }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            $scope.syncError = error && error.Message ? error.Message : 'The synchronization failed (' + response.status + ')';
        })['finally'](function () {
            $scope.syncLoading = false;
        });
    };
    $scope.getSyncResultPrimaryText = function (result) { return result.LinksCreated + ' link(s) created, ' + result.LinksRemoved + ' removed.'; };
    $scope.getSyncResultSecondaryLines = function (result) { return ['Candidates evaluated: ' + result.CandidatesEvaluated, 'Duplicates skipped: ' + result.DuplicatesSkipped]; };
    $scope.getSyncResultWarnings = function (result) { return result.Warnings || []; };

    // Navigate (a diagram in a set): the diagrams the view mode's links (parents, children, siblings, alternates) lead
    // to, as pills, and the set's diagrams from its scope coverage: the Landscape row's, then each scope's by level;
    // each shown for the states selected by the badges (Active, Draft).
    var pillKinds = ['None', 'Explicit', 'Zoom out', 'Drill down', 'Relationship', 'Related diagrams', 'Owner', 'Up', 'Navigation', 'Unspecified'];
    var navigationLinks = [], coverageRows = [];
    $scope.scopeNavigation = { available: false, pills: [], parentTargets: [], scopeGroups: [], otherGroups: [], states: [1, 2] };
    function showNavigation() {
        var nav = $scope.scopeNavigation, shown = function (d) { return $scope.isScopeNavigationStateSelected(d.DiagramState); };
        nav.pills = navigationLinks.filter(function (link) { return $scope.isScopeNavigationStateSelected(link.TargetDiagramState); });
        var groups = coverageRows.map(function (row) {
            return {
                scopeKey: row.ScopeKey, scopeName: row.Label, isLandscape: row.RowKind === 'Landscape',
                isCurrentScope: !!row.ScopeEntityId && row.ScopeEntityId === $scope.diagram.ScopeEntityId && row.ScopeEntityType === $scope.diagram.ScopeEntityType,
                levels: Object.keys(row.Cells || {}).map(function (level) {
                    return { levelKey: level, levelName: c4DiagramHelpers.levelName(+level), diagrams: (row.Cells[level].Diagrams || []).filter(shown) };
                }).filter(function (level) { return level.diagrams.length > 0; })
            };
        });
        nav.parentTargets = [].concat.apply([], groups.filter(function (g) { return g.isLandscape; }).map(function (g) {
            return [].concat.apply([], g.levels.map(function (level) { return level.diagrams; }));
        }));
        nav.scopeGroups = groups.filter(function (g) { return !g.isLandscape && g.levels.length > 0; });
    }
    $scope.reloadScopeNavigation = function () {
        $http.get(webClientBaseUrl + 'api/C4Diagrams/' + $scope.diagramId + '/view-mode').then(function (response) {
            var groups = response.data.GroupedLinks || {};
            navigationLinks = [].concat(groups.Parent || [], groups.Children || [], groups.Sibling || [], groups.Alternate || []).map(function (link) {
                return angular.extend({ TargetDiagramId: link.TargetC4DiagramId }, link);
            });
            showNavigation();
        });
        $http.get(webClientBaseUrl + 'api/C4DiagramSets/' + $scope.setId + '/scope-coverage').then(function (response) {
            coverageRows = response.data.Rows || [];
            showNavigation();
        });
    };
    $scope.isScopeNavigationStateSelected = function (state) { return $scope.scopeNavigation.states.indexOf(state) >= 0; };
    $scope.toggleScopeNavigationState = function (state, $event) {
        $event.stopPropagation();
        var states = $scope.scopeNavigation.states, at = states.indexOf(state);
        if (at >= 0) states.splice(at, 1); else states.push(state);
        showNavigation();
    };
    $scope.getScopeNavigationPillKind = function (pill) {
        var name = pillKinds[pill.PillKind] || '';
        return { key: name.toLowerCase().replace(/ /g, '-'), name: name, title: pill.MatchExplanation };
    };
    $scope.isScopeNavigationPillDraft = function (pill) { return pill.TargetDiagramState === 2; };
    $scope.openScopeNavigationPill = function (pill) { $window.location.href = $scope.c4Routes.diagramDetail(pill.TargetDiagramSetId, pill.TargetDiagramId); };
    $scope.openScopeNavigationDiagram = function (target) { $window.location.href = $scope.c4Routes.diagramDetail($scope.setId, target.C4DiagramId); };
}]);
