// c4EntityResolver: the C4 import's Review & Resolve step (its table of the elements the Web API's validation matched,
// _C4ImportModal step 4) and the Resolve modal (_C4ImportResolveModal): each row is bound to an existing Repository item
// (listed from that item type's api route), created (a System with its Position Hint, a Domain with its Default Boundary Type),
// or left unbound; rows(matches) starts the table, resolutions() gives the apply request's ConflictResolutions.
gallerelApp.factory('c4EntityResolver', ['webApiService', function (webApiService) {
    // The tabs that bind to an existing item: the Repository route they list and the C4NodeEntityType they bind.
    var tabs = {
        UseExistingService: { route: 'Services', entityType: 2, label: 'Service' },
        UseExistingSystem: { route: 'Systems', entityType: 1, label: 'System' },
        UseExistingContract: { route: 'Contracts', entityType: 4, label: 'Contract' },
        UseExistingEndPoint: { route: 'EndPoints', entityType: 6, label: 'End Point' }
    };
    var c4Types = ['None', 'Internal System', 'External System', 'Person', 'External Person'];
    var containerTypes = ['None', 'Web App', 'Mobile App', 'API', 'Database', 'Message Bus', 'Microservice', 'Function', 'Event Stream', 'File Store', 'Single Page App', 'Queue', 'Cache', 'Software'];
    var positionHints = ['None', 'Place at Top', 'Place at Bottom']; // C4PositionHint
    var boundaryTypes = ['None', 'Boundary', 'System Boundary', 'Enterprise Boundary', 'Container Boundary', 'Deployment Node']; // C4BoundaryType (C4DiagramHelper's names)
    var options = function (names) { return names.map(function (name, i) { return { Name: name, Value: i }; }); };

    return { c4Types: c4Types, attach: function ($scope) {
        $scope.importResolveModal = new ModalHandle();
        $scope.c4SystemTypeOptions = options(c4Types).slice(1, 4);
        $scope.c4ContainerTypeOptions = options(containerTypes);
        $scope.c4PositionHintOptions = options(positionHints);
        $scope.c4BoundaryTypeOptions = options(boundaryTypes).map(function (opt) { return angular.extend(opt, { Icon: 'fas fa-fw fa-vector-square' }); });
        // The Container and Default Boundary Type pickers (ui-selects, each a scope of its own) bind these names: accessors,
        // so that a pick reaches this scope.
        ['importResolveSelectedContainerType', 'importResolveSelectedBoundaryType'].forEach(function (name) {
            var picked;
            Object.defineProperty($scope, name, { get: function () { return picked; }, set: function (value) { picked = value; } });
        });
        $scope.importResolvePageSizeOptions = [10, 25, 50];
        $scope.importResolvePageSize = 25;
        $scope.importResolveFormData = {};
        $scope.importResolveCtDirector = { values: [], load: function (search) {
            return webApiService.get('api/C4ComponentTypes', { search: search, numberOfItems: 25, page: 0 }).then(function (result) { $scope.importResolveCtDirector.values = result.items; });
        } };

        // The table: the matches sorted by name, their counts, and the state each row's buttons show.
        $scope.isResolutionRequired = function (match) { return [1, 2, 4].indexOf(match.MatchStatus) >= 0; };
        $scope.isPlaceholder = function (match) { return match.MatchStatus === 3 && !match.resolvedStatus; };
        $scope.isPlaceholderResolved = function (match) { return match.MatchStatus === 3 && !!match.resolvedStatus; };
        $scope.isSubjectPickerRow = function (match) { return !!match && match.IsSubjectBoundary && $scope.importLevel() === 3; };
        $scope.isScopeBoundaryRow = function (match) { return match.IsSubjectBoundary && $scope.importLevel() !== 3 && !!($scope.importScopeEntityName || $scope.importScopeDeferred); };
        $scope.getMatchedEntityDisplayName = function (match) {
            return match.resolvedStatus === 'External' ? null : match.resolvedName || (match.MatchStatus === 0 ? match.MatchedEntityName : null);
        };
        $scope.canUnlinkImportMatch = function (match) {
            return ['Matched', 'Replaced', 'New'].indexOf(match.resolvedStatus) >= 0 || (match.MatchStatus === 0 && !match.resolvedStatus);
        };
        function counts() {
            var rows = $scope.importEntityMatchesSorted || [];
            var count = function (test) { return rows.filter(test).length; };
            $scope.importMatchedCount = count(function (m) { return m.resolvedStatus === 'Matched' || m.resolvedStatus === 'Replaced' || (m.MatchStatus === 0 && !m.resolvedStatus); });
            $scope.importConflictCount = count(function (m) { return $scope.isResolutionRequired(m) && !m.resolvedStatus; });
            $scope.importNewCount = count(function (m) { return m.resolvedStatus === 'New'; });
        }
        function resolve(match, status, resolution, name) {
            match.resolvedStatus = status;
            match.resolution = angular.extend({ ImportAlias: match.ImportAlias }, resolution);
            match.resolvedName = name;
            $scope.importReviewChanged = true;
            counts();
        }
        $scope.importResolveRows = function (matches) {
            $scope.importEntitySortAsc = true;
            $scope.importEntityMatchesSorted = matches.slice().sort(function (a, b) { return (a.ImportName || '').localeCompare(b.ImportName || ''); });
            $scope.importReviewChanged = false;
            counts();
        };
        $scope.toggleImportEntitySort = function () {
            $scope.importEntitySortAsc = !$scope.importEntitySortAsc;
            $scope.importEntityMatchesSorted.reverse();
        };
        // Resolve All: each row still to resolve is created where it may be, else bound to its first candidate, else unbound.
        $scope.resolveAllDefaults = function () {
            $scope.importEntityMatchesSorted.filter(function (m) { return $scope.isResolutionRequired(m) && !m.resolvedStatus; }).forEach(function (m) {
                var candidate = m.CandidateEntities[0];
                if (m.CanCreate) resolve(m, 'New', { Resolution: 2, TargetName: m.SuggestedCreateName || m.ImportName, ContainerType: m.SuggestedContainerType, ComponentTypeId: m.SuggestedComponentType, C4Technology: m.ImportTechnology, Description: m.ImportDescription }, m.SuggestedCreateName || m.ImportName);
                else if (candidate) resolve(m, 'Matched', { Resolution: 1, ExistingEntityId: candidate.EntityId }, candidate.EntityName);
                else resolve(m, 'External', { Resolution: 3 });
            });
        };
        $scope.unlinkImportMatch = function (match) { resolve(match, 'External', { Resolution: 3 }); };
        // The apply request's ConflictResolutions: the rows the user (or Resolve All) resolved.
        $scope.importResolutions = function () {
            return ($scope.importEntityMatchesSorted || []).filter(function (m) { return m.resolution; }).map(function (m) { return m.resolution; });
        };

        // The Resolve modal of one row: its tabs, the existing items of the tab's type (paged, filtered by name and C4 type),
        // and the form of a new item.
        $scope.resolveOffersTab = function (tab) {
            var match = $scope.importResolveMatch;
            if (!match) return false;
            if (tab === 'CreateNew') return match.CanCreate;
            if (tab === 'LeaveUnbound') return true;
            var bindings = match.AllowedBindings || [];
            if (tab === 'UseExisting') return !bindings.length;
            return bindings.indexOf(tabs[tab].entityType) >= 0;
        };
        function tabRoute() {
            var tab = tabs[$scope.importResolveTab], match = $scope.importResolveMatch;
            return tab ? tab.route : match.EntityKind === 1 && match.RepositoryEntityType !== 'System' ? 'Domains' : match.RepositoryEntityType === 'Service' ? 'Services' : 'Systems';
        }
        function loadEntities() {
            var route = tabRoute(), type = route.replace(/s$/, '');
            $scope.importResolveLoadingEntities = true;
            return webApiService.get('api/' + route, { filter: $scope.importResolveSearchText, numberOfItems: $scope.importResolvePageSize, page: $scope.importResolvePage }).then(function (result) {
                $scope.importResolveEntities = result.items.map(function (item) {
                    return { EntityId: item[type + 'Id'], EntityName: item.Name, Description: item.Description, C4Type: item.C4Type, C4TypeLabel: c4Types[item.C4Type],
                        ComponentTypeId: item.ComponentTypeId, ComponentTypeName: item.ComponentTypeName, ComponentTypeIconSource: item.ComponentTypeIconSource, ComponentTypeIconReference: item.ComponentTypeIconReference };
                });
                $scope.importResolveTotalItems = result.pagination.TotalNumberOfItemsAvailable || result.items.length;
                filterEntities();
            })['finally'](function () { $scope.importResolveLoadingEntities = false; });
        }
        function filterEntities() {
            var c4Type = $scope.importResolveC4TypeFilter;
            $scope.importResolveFilteredEntities = $scope.importResolveEntities.filter(function (e) { return !c4Type || e.C4Type === c4Type; });
        }
        $scope.openImportResolveModal = function (match) {
            var resolution = match.resolution || {};
            $scope.importResolveMatch = match;
            $scope.importResolveSearchText = '';
            $scope.importResolveC4TypeFilter = null;
            $scope.importResolvePage = 1;
            $scope.importResolvePageSize = 25;
            $scope.importResolveEntities = $scope.importResolveFilteredEntities = [];
            $scope.importResolveExpectedC4Type = match.EntityKind === 0 ? match.MatchedC4Type : null;
            $scope.importResolveFormData = {
                selectedEntityId: resolution.ExistingEntityId || match.MatchedEntityId, selectedEntityName: match.resolvedName || match.MatchedEntityName,
                targetName: resolution.TargetName || match.SuggestedCreateName || match.ImportName, description: resolution.Description || match.ImportDescription,
                c4Type: String(resolution.C4Type || match.MatchedC4Type || (match.ImportActorKind === 1 ? 3 : 1)), c4PersonRole: resolution.C4PersonRole,
                c4Technology: resolution.C4Technology || match.ImportTechnology, componentTypeId: resolution.ComponentTypeId || match.ComponentTypeId, defaultTypeLabel: resolution.DefaultTypeLabel,
                c4PositionHint: resolution.C4PositionHint != null ? resolution.C4PositionHint : match.ImportPositionHint || 0
            };
            $scope.importResolveSelectedContainerType = $scope.c4ContainerTypeOptions[resolution.ContainerType || match.SuggestedContainerType || 0];
            $scope.importResolveSelectedBoundaryType = $scope.c4BoundaryTypeOptions[resolution.DefaultBoundaryType != null ? resolution.DefaultBoundaryType : match.ImportBoundaryType || 0];
            $scope.importResolveTab = ['UseExistingService', 'UseExistingSystem', 'UseExistingContract', 'UseExistingEndPoint', 'UseExisting', 'CreateNew', 'LeaveUnbound'].filter($scope.resolveOffersTab)[0];
            if (match.resolvedStatus === 'New') $scope.importResolveTab = 'CreateNew';
            if (match.resolvedStatus === 'External') $scope.importResolveTab = 'LeaveUnbound';
            if ($scope.importResolveTab.indexOf('UseExisting') === 0) loadEntities();
            $scope.importResolveModal.open();
        };
        $scope.setImportResolveTab = function (tab, $event) {
            if ($event) $event.preventDefault();
            $scope.importResolveTab = tab;
            $scope.importResolvePage = 1;
            if (tab.indexOf('UseExisting') === 0) loadEntities();
        };
        $scope.onResolveSearchChange = function () { $scope.importResolvePage = 1; loadEntities(); };
        $scope.focusResolveSearchInput = function ($event) { $event.stopPropagation(); };
        $scope.setResolveC4TypeFilter = function (c4Type) { $scope.importResolveC4TypeFilter = c4Type; filterEntities(); };
        $scope.resolveMaxPage = function () { return Math.max(1, Math.ceil(($scope.importResolveTotalItems || 0) / $scope.importResolvePageSize)); };
        $scope.resolvePageNumbers = function () {
            $scope.importResolvePageNumbers = $scope.importResolvePageNumbers || [];
            var max = $scope.resolveMaxPage();
            if ($scope.importResolvePageNumbers.length !== max) $scope.importResolvePageNumbers = Array.apply(null, Array(max)).map(function (x, i) { return i + 1; });
            return $scope.importResolvePageNumbers;
        };
        $scope.resolveGoToPage = function (page) {
            if (page < 1 || page > $scope.resolveMaxPage()) return;
            $scope.importResolvePage = page;
            loadEntities();
        };
        $scope.resolveSetPageSize = function (size) { $scope.importResolvePageSize = size; $scope.resolveGoToPage(1); };
        $scope.selectResolveEntity = function (entity) {
            $scope.importResolveFormData.selectedEntityId = entity.EntityId;
            $scope.importResolveFormData.selectedEntityName = entity.EntityName;
        };
        $scope.isResolveEntitySelected = function (entity) { return $scope.importResolveFormData.selectedEntityId === entity.EntityId; };
        $scope.getResolveSelectedEntity = function () {
            return ($scope.importResolveEntities || []).filter($scope.isResolveEntitySelected)[0];
        };
        $scope.isResolvePersonType = function () { return $scope.importResolveFormData.c4Type === '3'; };
        $scope.onResolveC4TypeChanged = function () { if (!$scope.isResolvePersonType()) $scope.importResolveFormData.c4PersonRole = null; };
        $scope.onResolveSelectedComponentTypeChanged = function (type) { $scope.importResolveFormData.componentTypeId = type ? type.TypeId : null; };
        $scope.getC4TypeLabel = function (c4Type) { return c4Types[c4Type] || 'None'; };
        $scope.getRepositoryTypeLabel = function (match) { return (match && match.RepositoryEntityType) || 'System'; };
        $scope.isResolveConfirmEnabled = function () {
            var tab = $scope.importResolveTab || '';
            return tab.indexOf('UseExisting') === 0 ? !!$scope.importResolveFormData.selectedEntityId
                : tab === 'CreateNew' ? !!($scope.importResolveFormData.targetName || '').trim() : true;
        };
        // Confirm: the row takes the tab's choice; Confirm and close closes the modal, Confirm goes on to the next row to resolve.
        $scope.confirmImportResolve = function (close) {
            var match = $scope.importResolveMatch, form = $scope.importResolveFormData, tab = $scope.importResolveTab;
            if (tab.indexOf('UseExisting') === 0) {
                var entityType = tabs[tab] ? tabs[tab].entityType : null;
                resolve(match, match.MatchStatus === 0 && form.selectedEntityId !== match.MatchedEntityId ? 'Replaced' : 'Matched',
                    { Resolution: 1, ExistingEntityId: form.selectedEntityId, EntityTypeOverride: entityType }, form.selectedEntityName);
                if ($scope.isSubjectPickerRow(match)) $scope.importComponentSubject = { type: entityType, id: form.selectedEntityId };
            } else if (tab === 'CreateNew') {
                resolve(match, 'New', { Resolution: 2, TargetName: form.targetName.trim(), Description: form.description, C4Type: match.EntityKind === 0 ? +form.c4Type : null,
                    C4PersonRole: form.c4PersonRole, C4Technology: form.c4Technology, ComponentTypeId: form.componentTypeId, DefaultTypeLabel: form.defaultTypeLabel,
                    C4PositionHint: match.EntityKind === 0 ? form.c4PositionHint : null,
                    DefaultBoundaryType: match.EntityKind === 1 && $scope.importResolveSelectedBoundaryType ? $scope.importResolveSelectedBoundaryType.Value || null : null,
                    ContainerType: match.EntityKind === 2 && $scope.importResolveSelectedContainerType ? $scope.importResolveSelectedContainerType.Value : null }, form.targetName.trim());
            } else {
                resolve(match, 'External', { Resolution: 3 });
                if ($scope.isSubjectPickerRow(match)) $scope.importComponentSubject = null;
            }
            var next = $scope.importEntityMatchesSorted.filter(function (m) { return $scope.isResolutionRequired(m) && !m.resolvedStatus; })[0];
            if (close || !next) $scope.importResolveModal.close();
            else $scope.openImportResolveModal(next);
        };
        $scope.cancelImportResolve = function () { $scope.importResolveModal.close(); };
        $scope.handleImportResolveKeydown = function ($event) { if ($event.key === 'Escape') $scope.cancelImportResolve(); };
    } };
}]);
