// c4ImportWizard($scope): the C4 import (Admin/Repository/_C4ImportModal, its confirms and the component type edit overlay
// _ComponentTypeEditOverlay) on the page that renders it; the page calls it once and gets openImportMermaid(setId).
// Steps: 0 choose or create the diagram set (api/C4DiagramSets), 1 the markup (Mermaid, PlantUML, Structurizr DSL or
// Draw.io XML; pasted or uploaded) with its preview, validated by POST api/C4Diagrams/import/validate, 2 the diagram's
// architectural scope (a System, api/Systems), 3 the Draw.io icons' Component Types (api/C4ComponentTypes; the icon picker
// importIconPickerManager), 4 Review & Resolve (c4EntityResolver); Import posts api/C4Diagrams/import/apply and opens the
// new diagram's page.
gallerelApp.factory('c4ImportWizard', ['$timeout', '$window', '$sce', 'webApiService', 'c4DiagramHelpers', 'c4EntityResolver', 'c4MermaidHelpers', 'componentTypes',
    function ($timeout, $window, $sce, webApiService, c4DiagramHelpers, c4EntityResolver, c4MermaidHelpers, componentTypes) {
    var formats = [
        { description: 'Mermaid C4 diagram markup (C4Context, C4Container, C4Component, C4Dynamic, C4Deployment).', placeholder: 'C4Context\n  title My system\n  Person(user, "User")', accept: '.mmd,.md,.txt', ext: '.mmd' },
        { description: 'PlantUML with the C4-PlantUML macros (@startuml ... @enduml).', placeholder: '@startuml\n!include <C4/C4_Context>\nPerson(user, "User")\n@enduml', accept: '.puml,.plantuml,.txt', ext: '.puml' },
        { description: 'Structurizr DSL workspace (model and views).', placeholder: 'workspace {\n  model {\n    user = person "User"\n  }\n}', accept: '.dsl,.txt', ext: '.dsl' },
        { description: 'Draw.io (diagrams.net) XML of a C4 diagram.', placeholder: '<mxfile>...</mxfile>', accept: '.drawio,.xml', ext: '.drawio' }];
    var svgImage = function (svg) { return 'data:image/svg+xml;base64,' + btoa(unescape(encodeURIComponent(svg || ''))); };

    return function ($scope) {
        var preview = null, setsRoute = 'api/C4DiagramSets', importRoute = 'api/C4Diagrams/import/';
        $scope.importModal = new ModalHandle();
        $scope.importIconPickerManager = new ModalManager();
        $scope.importApiCalls = webApiService.connection();
        // The level, state and mode pickers (the same lists as the create-diagram modal's).
        $scope.c4LevelOptions = c4DiagramHelpers.levelOptions;
        $scope.c4StateOptions = c4DiagramHelpers.stateOptions;
        $scope.c4DiagramModeOptions = c4DiagramHelpers.modeOptions;
        c4EntityResolver.attach($scope);

        function reset(setId) {
            angular.extend($scope, {
                importStep: setId ? 1 : 0, importSkippedStep0: !!setId, importSelectedSet: null, importCreateNewSet: false, importNewSetName: '', importNewSetDescription: '',
                importSetError: null, importSourceFormat: 0, importTab: 'paste', importMarkup: '', importFileName: null, importDiagramName: '', importNameManual: false,
                importDiagramLevel: null, importDiagramSubType: null, importChoices: { diagramState: $scope.c4StateOptions[0], diagramMode: $scope.c4DiagramModeOptions[1] },
                importPreserveGeometry: false, importDrawioSplitFlowOnNewLine: true, importDrawioSplitFlowOnComma: false, importDrawioSplitFlowOnSemicolon: false,
                importValidation: null, importValidationValid: false, importValidationSummary: null, importValidationError: null, importMermaidPreviewMarkup: null,
                importPreviewError: false, importPreviewNoMermaid: false, importPreviewZoomPercent: 100, importScopeEntity: null, importScopeEntityName: null,
                importScopeDeferred: null, importScopeRadio: { key: null }, importScopePicker: { searchText: '', results: [], isSearching: false },
                importIconSuggestions: [], importEntityMatchesSorted: [], importComponentSubject: null, importApplyError: null, importExistingNames: []
            });
            zoom();
        }

        // Step 0: the set the diagram goes to, an existing one or one created here.
        $scope.openImportMermaid = function (setId) {
            reset(setId);
            if (setId) {
                webApiService.get(setsRoute + '/' + setId, null, $scope.importApiCalls).then(function (result) { $scope.importSelectSet(result.items[0]); });
            } else {
                $scope.importSetLoading = true;
                webApiService.get(setsRoute, { numberOfItems: -1, page: 1 }, $scope.importApiCalls).then(function (result) { $scope.importAvailableSets = result.items; })['finally'](function () { $scope.importSetLoading = false; });
            }
            $scope.importModal.open();
        };
        $scope.importSelectSet = function (set) {
            $scope.importSelectedSet = set;
            $scope.importCreateNewSet = false;
            // The set's diagram names: a new diagram's name must differ from them.
            webApiService.get('api/C4Diagrams', { c4DiagramSetId: set.C4DiagramSetId, numberOfItems: -1, page: 1 }).then(function (result) {
                $scope.importExistingNames = result.items.map(function (d) { return (d.Name || '').trim().toLowerCase(); });
            });
        };
        $scope.importToggleCreateNewSet = function () { $scope.importCreateNewSet = !$scope.importCreateNewSet; };
        $scope.importGetSetName = function () { return $scope.importSelectedSet ? $scope.importSelectedSet.Name : $scope.importNewSetName; };
        $scope.importCanProceedFromStep0 = function () { return !$scope.importCreatingSet && ($scope.importCreateNewSet ? !!($scope.importNewSetName || '').trim() : !!$scope.importSelectedSet); };
        $scope.importProceedToStep1 = function () {
            if (!$scope.importCreateNewSet) { $scope.importStep = 1; return; }
            $scope.importCreatingSet = true;
            var set = { Name: $scope.importNewSetName.trim(), Description: $scope.importNewSetDescription, DiagramMode: $scope.importChoices.diagramMode.Value };
            webApiService.post(setsRoute, set, $scope.importApiCalls).then(function (result) {
                $scope.importSelectSet(result.items[0] || set);
                $scope.importStep = 1;
            }, function (message) { $scope.importSetError = message; })['finally'](function () { $scope.importCreatingSet = false; });
        };

        // Step 1: the markup, its format and preview (the validation's Mermaid), and the diagram's name, level and state.
        $scope.setImportSourceFormat = function (format) { $scope.importSourceFormat = format; $scope.onImportMarkupChange(); };
        $scope.setImportTab = function (tab) { $scope.importTab = tab; };
        $scope.handleImportTabKeydown = angular.noop;
        $scope.getImportFormatDescription = function () { return formats[$scope.importSourceFormat].description; };
        $scope.getImportPlaceholder = function () { return formats[$scope.importSourceFormat].placeholder; };
        $scope.getImportFileAccept = function () { return formats[$scope.importSourceFormat].accept; };
        $scope.getImportFileExtLabel = function () { return formats[$scope.importSourceFormat].ext; };
        $scope.getImportFileHelpText = function () { return 'The file is read in the browser; its text is validated as ' + formats[$scope.importSourceFormat].description; };
        $scope.onFileSelected = function (files) {
            var file = files && files[0], reader = new FileReader();
            if (!file) return;
            reader.onload = function () {
                $scope.$apply(function () {
                    $scope.importMarkup = reader.result;
                    $scope.importFileName = file.name;
                    $scope.onImportMarkupChange();
                });
            };
            reader.readAsText(file);
        };
        $scope.onImportNameManualEdit = function () { $scope.importNameManual = true; };
        $scope.onImportLevelChange = function (level) { $scope.importDiagramSubType = level.Value <= 1 ? level.Value : null; };
        $scope.onImportSubTypeChange = function () { $scope.importDiagramLevel = $scope.c4LevelOptions[$scope.importDiagramSubType]; };
        $scope.importLevel = function () { return $scope.importDiagramLevel ? $scope.importDiagramLevel.Value : null; };
        $scope.importHasResolvedDiagramType = function () { return $scope.importLevel() !== null; };
        $scope.importHasDuplicateDiagramName = function () {
            var duplicate = $scope.importExistingNames.indexOf(($scope.importDiagramName || '').trim().toLowerCase()) >= 0;
            $scope.importNameDuplicateMessage = duplicate ? 'The set already holds a diagram of this name.' : null;
            return duplicate;
        };
        $scope.importCanValidateFromPreview = function () { return !!$scope.importMarkup && $scope.importHasResolvedDiagramType(); };
        $scope.getImportDiagramTypeSummary = function () { return $scope.importDiagramLevel ? $scope.importDiagramLevel.Name : ''; };

        function validation(override) {
            return webApiService.post(importRoute + 'validate', { MermaidMarkup: $scope.importMarkup, SourceFormat: $scope.importSourceFormat, DiagramTypeOverride: override,
                DrawioSplitFlowOnNewLine: $scope.importDrawioSplitFlowOnNewLine, DrawioSplitFlowOnComma: $scope.importDrawioSplitFlowOnComma, DrawioSplitFlowOnSemicolon: $scope.importDrawioSplitFlowOnSemicolon }, $scope.importApiCalls);
        }
        // A change of the markup validates it again (shortly after the typing stops): the preview, and the name and level the markup gives.
        $scope.onImportMarkupChange = function () {
            $scope.importValidationValid = $scope.importPreviewError = $scope.importPreviewNoMermaid = false;
            $scope.importValidationError = $scope.importMermaidPreviewMarkup = null;
            if (preview) $timeout.cancel(preview);
            if (!$scope.importMarkup) return;
            preview = $timeout(function () {
                validation(null).then(function (result) {
                    var parsed = result.items[0].ParsedDiagram || {};
                    if (!$scope.importNameManual && parsed.DiagramTitle) $scope.importDiagramName = parsed.DiagramTitle;
                    if (!$scope.importDiagramLevel && $scope.c4LevelOptions[parsed.DiagramType]) $scope.onImportLevelChange($scope.importDiagramLevel = $scope.c4LevelOptions[parsed.DiagramType]);
                    $scope.importValidationValid = result.items[0].IsValid;
                    $scope.importMermaidPreviewMarkup = result.items[0].MermaidPreview || ($scope.importSourceFormat === 0 ? $scope.importMarkup : null);
                    $scope.importPreviewNoMermaid = !$scope.importMermaidPreviewMarkup;
                    if ($scope.importMermaidPreviewMarkup) {
                        c4MermaidHelpers.render('#c4-import-preview-container', $scope.importMermaidPreviewMarkup).then(zoom, function () { $scope.importPreviewError = true; });
                    }
                }, function (message) { $scope.importValidationError = message; $scope.importPreviewError = true; });
            }, 500);
        };
        function zoom() { $('#c4-import-preview-container').css({ transform: 'scale(' + $scope.importPreviewZoomPercent / 100 + ')', transformOrigin: '0 0' }); }
        $scope.importPreviewZoomIn = function () { $scope.importPreviewZoomPercent = Math.min(400, $scope.importPreviewZoomPercent + 10); zoom(); };
        $scope.importPreviewZoomOut = function () { $scope.importPreviewZoomPercent = Math.max(10, $scope.importPreviewZoomPercent - 10); zoom(); };
        $scope.importPreviewFit = function () {
            var container = $('#c4-import-preview-container'), svg = container.find('svg'), panel = container.parent();
            $scope.importPreviewZoomPercent = svg.length && svg.width() ? Math.max(10, Math.min(400, Math.floor(100 * panel.width() / svg.width()))) : 100;
            zoom();
        };

        // Next: the markup validated at the chosen level; on to the scope (not for a System Landscape), the icons (Draw.io
        // icons found) or the review.
        $scope.validateImport = function () {
            $scope.importValidating = true;
            $scope.importValidationError = null;
            validation($scope.importLevel()).then(function (result) {
                var v = $scope.importValidation = result.items[0];
                $scope.importValidationValid = v.IsValid;
                $scope.importValidationSummary = v.IsValid ? 'Valid: ' + v.EntityMatches.length + ' elements, ' + (v.ParsedDiagram.Relationships || []).length + ' relationships'
                    : v.ValidationErrors.join(' ');
                if (!v.IsValid) return;
                if (!$scope.importDiagramName) $scope.importDiagramName = v.ParsedDiagram.DiagramTitle || $scope.importFileName || '';
                $scope.importSkippedStyleDirectiveCount = v.ParsedDiagram.SkippedStyleDirectiveCount;
                $scope.importRelationMatches = v.ParsedDiagram.Relationships || [];
                $scope.importRelationCount = $scope.importRelationMatches.length;
                $scope.importResolveRows(v.EntityMatches);
                $scope.importScopeRowCandidates = v.EntityMatches.filter(function (m) { return m.ResolvedEntityType === 1 && m.MatchStatus !== 0 && m.CanCreate; });
                $scope.importScopePicker.results = (v.SubjectCandidates || []).map(function (c) { return { entityKey: c.EntityType + ':' + c.EntityId, typeLabel: 'System', name: c.EntityName, id: c.EntityId }; });
                $scope.importIconSuggestions = (v.ParsedDiagram.IconStagingEntries || []).map(function (icon) {
                    var aliases = [icon.HostAlias].concat(icon.AdditionalHostAliases || []);
                    return { HostAlias: icon.HostAlias, AdditionalHostAliases: icon.AdditionalHostAliases || [], SvgContent: icon.SvgContent, Name: icon.MatchedComponentTypeName || icon.HostAlias,
                        MatchedComponentTypeId: icon.MatchedComponentTypeId, CreateAsComponentType: false, HostNodesDisplay: aliases.join(', '),
                        resolvedComponentType: icon.MatchedComponentTypeId ? { TypeId: icon.MatchedComponentTypeId, Name: icon.MatchedComponentTypeName } : null };
                });
                iconCounts();
                $scope.importStep = next(1);
            }, function (message) { $scope.importValidationError = message; })['finally'](function () { $scope.importValidating = false; });
        };
        // The steps this import shows, in order, and the one after / before a step.
        function steps() {
            return [0, 1, 2, 3, 4].filter(function (s) {
                return (s !== 0 || !$scope.importSkippedStep0) && (s !== 2 || $scope.importLevel() > 0) && (s !== 3 || $scope.importIconSuggestions.length > 0);
            });
        }
        function next(step) { var list = steps(); return list[list.indexOf(step) + 1]; }
        $scope.importStepDisplay = function () { var list = steps(); return { current: list.indexOf($scope.importStep) + 1, total: list.length }; };
        $scope.importGoBack = function () {
            if ($scope.importStep === 4 && $scope.importReviewChanged) $('#ConfirmModalImportBackFromReview').modal('show');
            else { var list = steps(); $scope.importStep = list[list.indexOf($scope.importStep) - 1]; }
        };
        $scope.confirmImportBackFromReview = function () {
            $('#ConfirmModalImportBackFromReview').modal('hide');
            $scope.importResolveRows($scope.importValidation.EntityMatches.map(function (m) { delete m.resolution; delete m.resolvedStatus; delete m.resolvedName; return m; }));
            $scope.importGoBack();
        };

        // Step 2: the architectural scope, a System (required for Context, Container and Component diagrams): one found by
        // name, the System this import creates, or set later (the diagram then stays a Draft).
        $scope.importIsScopeRequired = function () { return [1, 2, 3].indexOf($scope.importLevel()) >= 0; };
        $scope.importGetScopeEntityTypeLabel = $scope.importGetScopeEntityTypeName = function () { return 'System'; };
        $scope.importGetScopePlaceholder = function () { return 'Search Systems by name'; };
        $scope.importGetScopeHelpText = function () { return 'The System this ' + $scope.getImportDiagramTypeSummary() + ' diagram describes.'; };
        $scope.importOnScopeSearchTextChanged = function () {
            var picker = $scope.importScopePicker;
            picker.isSearching = true;
            webApiService.get('api/Systems', { filter: picker.searchText, numberOfItems: 25, page: 1 }, $scope.importApiCalls).then(function (result) {
                picker.results = result.items.map(function (s) { return { entityKey: '1:' + s.SystemId, typeLabel: 'System', name: s.Name, id: s.SystemId }; });
            })['finally'](function () { picker.isSearching = false; });
        };
        $scope.importUseScopeEntity = function (item) {
            $scope.importScopeEntity = item;
            $scope.importScopeEntityName = item.name;
            $scope.importScopeDeferred = null;
            $scope.importScopeRadio.key = null;
        };
        $scope.importClearScopeEntity = function () { $scope.importScopeEntity = $scope.importScopeEntityName = null; };
        $scope.importChooseScopeRow = function (row) { $scope.importClearScopeEntity(); $scope.importScopeDeferred = { mode: 'row', alias: row.ImportAlias, name: row.ImportName }; };
        $scope.importChooseScopeLater = function () { $scope.importClearScopeEntity(); $scope.importScopeDeferred = { mode: 'later' }; };
        $scope.importScopeForcesDraft = function () { return !!$scope.importScopeDeferred && $scope.importScopeDeferred.mode === 'later'; };
        $scope.importScopeFromRowSummary = function () {
            var deferred = $scope.importScopeDeferred || {};
            return deferred.mode === 'later' ? 'set later (the diagram is imported as a Draft)' : 'the System this import creates: ' + deferred.name;
        };
        $scope.importScopeStepComplete = function () { return !$scope.importIsScopeRequired() || !!$scope.importScopeEntityName || !!$scope.importScopeDeferred; };
        $scope.importProceedFromScope = function () { $scope.importStep = next(2); };

        // Step 3: each Draw.io icon bound to an existing Component Type, or to one the import creates; Next asks first
        // when icons are still unmatched (they are then imported without a type).
        function iconCounts() {
            var unmatched = function (icon) { return !icon.MatchedComponentTypeId && !icon.CreateAsComponentType; };
            $scope.importUnmatchedIconCount = $scope.importIconSuggestions.filter(function (icon) { return unmatched(icon) && !icon.IsSkipped; }).length;
            $scope.importSkippedIconCount = $scope.importIconSuggestions.filter(function (icon) { return unmatched(icon) && icon.IsSkipped; }).length;
            $scope.importComponentTypeSuggestionsNeedsReview = $scope.importUnmatchedIconCount > 0;
        }
        $scope.trustIconSvg = function (svg) { return $sce.trustAsHtml('<img src="' + svgImage(svg) + '" alt="" style="width:28px;height:28px" />'); };
        $scope.getImportSuggestionResolvedComponentType = function (icon) { return icon.resolvedComponentType; };
        $scope.importTryProceedFromIconResolver = function () {
            if ($scope.importUnmatchedIconCount > 0) $('#ConfirmModalUnmatchedIcons').modal('show');
            else $scope.importProceedFromIconResolver(false);
        };
        $scope.importProceedFromIconResolver = function (confirmed) {
            if (confirmed) {
                $('#ConfirmModalUnmatchedIcons').modal('hide');
                $scope.importIconSuggestions.forEach(function (icon) { if (!icon.MatchedComponentTypeId && !icon.CreateAsComponentType) icon.IsSkipped = true; });
                iconCounts();
            }
            $scope.importStep = 4;
        };

        // The Component Type edit overlay: an icon's type (bind an existing one, or create one: from the icon's SVG when
        // no other icon is picked), and from the Resolve modal a new type or the selected item's type edited.
        $scope.ctSelectDirectorCategories = { values: [] };
        $scope.importCtDirector = { values: [], load: function (search) {
            return webApiService.get(componentTypes.route, { search: search, numberOfItems: 25, page: 0 }).then(function (result) { $scope.importCtDirector.values = result.items; });
        } };
        $scope.ctImportSuggestedTypes = [];
        $scope.getCtImportSuggestedExistingTypes = function () { return $scope.ctImportSuggestedTypes; };
        function openCt(mode, data, icon, saved) {
            angular.extend($scope, { ctEditVisible: true, ctFormMode: mode, ctFormData: angular.copy(data), ctFormError: null, importCtEditMode: !!icon, ctEditIcon: icon, ctEditSaved: saved,
                ctFormIconPreview: icon && !data.IconReference ? { type: 'img', url: svgImage(icon.SvgContent) } : componentTypes.icon(data) });
            componentTypes.categories().then(function (values) { $scope.ctSelectDirectorCategories.values = values; });
        }
        $scope.importOpenComponentTypeEditForSuggestion = function (icon) {
            openCt('create', { Name: icon.Name, SortOrder: 0 }, icon);
            $scope.ctImportCreateNewMode = icon.CreateAsComponentType;
            $scope.ctImportExistingSelection = icon.CreateAsComponentType ? null : icon.resolvedComponentType;
        };
        $scope.onCtImportExistingSelected = function (type) { $scope.ctImportExistingSelection = type; $scope.ctFormData.Name = type.Name; };
        $scope.openImportNewComponentType = function () { $scope.ctImportCreateNewMode = true; $scope.ctImportExistingSelection = null; };
        $scope.openImportBindExistingComponentType = function () { $scope.ctImportCreateNewMode = false; };
        $scope.openImportSelectedExistingComponentTypeEdit = function () {
            var icon = $scope.ctEditIcon;
            openCt('edit', $scope.ctImportExistingSelection, null, function (type) { $scope.importOpenComponentTypeEditForSuggestion(icon); $scope.onCtImportExistingSelected(type); });
        };
        $scope.openResolveEditComponentType = function (id) {
            webApiService.get(componentTypes.route + '/' + id, null, $scope.importApiCalls).then(function (result) { openCt('edit', result.items[0], null, angular.noop); });
        };
        $scope.openResolveNewComponentType = function () {
            openCt('create', { Name: '', SortOrder: 0 }, null, function (type) { $scope.importResolveSelectedComponentType = type; $scope.onResolveSelectedComponentTypeChanged(type); });
        };
        $scope.ctTagCategory = function (name) { return { name: name, count: 0 }; };
        $scope.onCtCategorySelected = function () { $scope.ctFormData.Category = componentTypes.categoryName($scope.ctFormData.Category); };
        $scope.openCtIconPicker = function () {
            var icon = $scope.ctEditIcon;
            $scope.importIconPickerManager.open({ iconSource: 'custom', iconReference: $scope.ctFormData.IconReference }, function (picked) {
                $scope.ctFormData.IconSource = picked.IconSource;
                $scope.ctFormData.IconReference = picked.IconReference;
                $scope.ctFormIconPreview = componentTypes.icon($scope.ctFormData);
            }, icon ? [{ Name: icon.Name, SvgContent: icon.SvgContent }] : []);
        };
        $scope.closeCtEdit = function () { $scope.ctEditVisible = false; };
        function bindIcon(icon, type, create) {
            angular.extend(icon, { MatchedComponentTypeId: type ? type.TypeId : null, CreateAsComponentType: create, IsSkipped: false, Name: (type || $scope.ctFormData).Name,
                resolvedComponentType: type || { Name: $scope.ctFormData.Name } });
            iconCounts();
            $scope.closeCtEdit();
        }
        // Save (Bind, Create): the icon's type, or the type posted / put to api/C4ComponentTypes.
        $scope.saveCtEdit = function () {
            var icon = $scope.ctEditIcon, data = $scope.ctFormData;
            if (icon && !$scope.ctImportCreateNewMode) return bindIcon(icon, $scope.ctImportExistingSelection, false);
            if (icon && !data.IconReference) return bindIcon(icon, null, true);
            $scope.ctSaving = true;
            var request = $scope.ctFormMode === 'edit' ? webApiService.put(componentTypes.route + '/' + data.TypeId, data, $scope.importApiCalls) : webApiService.post(componentTypes.route, data, $scope.importApiCalls);
            request.then(function (result) {
                var type = result.items[0] || data;
                if (icon) bindIcon(icon, type, false);
                else { $scope.closeCtEdit(); $scope.ctEditSaved(type); }
            }, function (message) { $scope.ctFormError = message; })['finally'](function () { $scope.ctSaving = false; });
        };

        // Step 4's Import: with rows still unresolved it asks first; the new diagram's page opens.
        $scope.countImportRelationMessageTypes = function (withType) {
            return ($scope.importRelationMatches || []).filter(function (r) { return withType ? !!r.MessageTypeId : !r.MessageTypeId && !!r.MessageTypeText; }).length;
        };
        $scope.resolveAliasName = function (alias) {
            var row = $scope.importEntityMatchesSorted.filter(function (m) { return m.ImportAlias === alias; })[0];
            return row ? row.ImportName : alias;
        };
        $scope.applyImport = function () {
            if ($scope.importConflictCount > 0) $('#ConfirmModalImportWithUnresolved').modal('show');
            else apply();
        };
        $scope.confirmImportWithUnresolved = function () { $('#ConfirmModalImportWithUnresolved').modal('hide'); apply(); };
        function apply() {
            var set = $scope.importSelectedSet, scope = $scope.importScopeEntity, subject = $scope.importComponentSubject;
            var request = {
                MermaidMarkup: $scope.importMarkup, SourceFormat: $scope.importSourceFormat, DiagramName: $scope.importDiagramName.trim(), DiagramLevel: $scope.importLevel(),
                DiagramTypeOverride: $scope.importLevel(), DiagramState: $scope.importScopeForcesDraft() ? 2 : $scope.importChoices.diagramState.Value,
                DiagramMode: set.DiagramMode != null ? set.DiagramMode : $scope.importChoices.diagramMode.Value, C4DiagramSetId: set.C4DiagramSetId,
                ConflictResolutions: $scope.importResolutions(), PreserveImportedGeometry: $scope.importPreserveGeometry,
                DrawioSplitFlowOnNewLine: $scope.importDrawioSplitFlowOnNewLine, DrawioSplitFlowOnComma: $scope.importDrawioSplitFlowOnComma, DrawioSplitFlowOnSemicolon: $scope.importDrawioSplitFlowOnSemicolon,
                SelectedSubjectEntityType: scope ? 1 : null, SelectedSubjectEntityId: scope ? scope.id : null,
                SelectedScopeImportAlias: $scope.importScopeDeferred && $scope.importScopeDeferred.mode === 'row' ? $scope.importScopeDeferred.alias : null,
                ComponentSubjectEntityType: subject ? subject.type : null, ComponentSubjectEntityId: subject ? subject.id : null,
                IconSuggestions: $scope.importIconSuggestions.map(function (icon) {
                    return { HostAlias: icon.HostAlias, AdditionalHostAliases: icon.AdditionalHostAliases, Name: icon.Name, SvgContent: icon.SvgContent,
                        CreateAsComponentType: icon.CreateAsComponentType, MatchedComponentTypeId: icon.MatchedComponentTypeId };
                })
            };
            $scope.importApplying = true;
            $scope.importApplyError = null;
            webApiService.post(importRoute + 'apply', request, $scope.importApiCalls).then(function (result) {
                $scope.importModal.close();
                $window.location.href = c4DiagramHelpers.routes.diagramDetail(set.C4DiagramSetId, result.items[0].C4DiagramId);
            }, function (message) { $scope.importApplyError = message; })['finally'](function () { $scope.importApplying = false; });
        }

        // Escape asks before the pasted or uploaded markup is thrown away.
        $scope.handleImportModalKeydown = function ($event) {
            if ($event.key !== 'Escape') return;
            if ($scope.importMarkup) $('#ConfirmModalImportClose').modal('show');
            else $scope.importModal.close();
        };
        $scope.confirmDiscardImport = function () {
            $('#ConfirmModalImportClose').modal('hide');
            $scope.importModal.close();
            reset($scope.importSkippedStep0 && $scope.importSelectedSet ? $scope.importSelectedSet.C4DiagramSetId : null);
        };
        reset(null);
    };
}]);
