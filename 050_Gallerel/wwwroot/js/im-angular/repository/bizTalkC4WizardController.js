// The Generate from BizTalk wizard (Admin/Repository/_BizTalkC4WizardModal, on the Diagram Sets page and a set's page
// of an administrator with Mapify), loaded each time it opens: Environment (api/C4/BizTalk/Discovery/environments; one
// is chosen at once), Options (C4 diagrams, Articles or both, repository artifacts, provenance), Applications (the
// environment's, searched by name), Articles (when chosen: the environment's article settings; Entry Point,
// Applications and Building Block articles, bindings, existing ones, tags and technical detail), Diagram Types (when
// chosen) and Confirm. Generate POSTs the run to api/C4/BizTalk/generate into the set picked in Confirm's set selector
// (c4DiagramSetSelectorService; opened from a set's page, that set) or a new set, named as typed there or after the
// environment and applications; a set of the new name (409) is offered to be added to or
// versioned. Options: the BizTalk monitoring agents (api/MonitorAgents of type BizTalk) for Add monitoring. Articles: the
// Integration Key pattern's suggestions (routes/suggestions), accepted as one Integration Article each, or defined and
// edited in the route picker (bizTalkRoutePickerService), and previewed (api/C4/BizTalk/articles/preview). Grounding: a
// System for each application (its stored one, articles/environments/{id}/application-systems, another picked, or one
// created on generate) and the Integration whose landscape the run updates. Diagram Types: the applications'
// recommendations, Dynamic's from the runtime evidence of a DTA window (applications/{name}/recommendations). The
// grounding step's external parties (Discovery/environments/{id}/external-parties of the chosen applications, when the
// run makes repository artifacts and C4 diagrams), each bound to an existing System, one created on generate, or left
// unbound, sent with generate; its System pickers' Quick Add System POSTs the searched name to api/Systems.
gallerelApp.controller('bizTalkC4WizardController', ['$scope', '$element', '$http', '$q', 'webApiService', 'bizTalkRoutePickerService', 'c4DiagramSetSelectorService', function ($scope, $element, $http, $q, webApiService, pickers, c4DiagramSetSelectorService) {
    var discovery = 'api/C4/BizTalk/Discovery/environments', targetSet = null, format = 'YYYY-MM-DD HH:mm:ss', externalPartiesOf = null;
    var labels = { environment: 'Environment', options: 'Options', application: 'Applications', articles: 'Articles', grounding: 'Grounding', diagrams: 'Diagram Types', confirm: 'Confirm' };
    $scope.modal = { isMaximized: false };

    function call(method, url, data, params) {
        return $http({ method: method, url: webClientBaseUrl + url, data: data, params: params }).then(function (response) { return response.data; }, function (response) {
            var error = response.data && response.data.Collection && response.data.Collection.Error;
            return $q.reject({ status: response.status, data: response.data, message: error && error.Message ? error.Message : 'The call failed (' + response.status + ')' });
        });
    }

    function reset() {
        $scope.step = 'environment';
        $scope.reached = { environment: true };
        $scope.environments = [];
        $scope.selectedEnvironment = null;
        $scope.applications = $scope.filteredApplications = $scope.selectedApplications = [];
        $scope.applicationFilter = '';
        $scope.generateC4Diagrams = $scope.generateGallerelRepositoryArtifacts = $scope.generateSnapshotProvenanceCustomMetadata = true;
        $scope.generateArticles = $scope.addMonitoring = false;
        $scope.bizTalkMonitorAgents = [];
        $scope.selectedBizTalkMonitorAgentId = null;
        $scope.applicationGroundingPlans = null;
        $scope.externalPartyPlans = $scope.externalPartyGroups = [];
        $scope.externalPartyFilter = { text: '', unboundOnly: false };
        $scope.externalPartyError = externalPartiesOf = null;
        $scope.updateIntegrationLandscape = true;
        $scope.selectedTargetIntegration = null;
        $scope.newTargetIntegrationName = '';
        $scope.runtimeEvidenceFilters = { rangeText: '', maxEntries: 500, validationError: null };
        $scope.appliedRuntimeEvidence = null;
        $scope.runtimeEvidenceChecked = $scope.hasPendingRecommendationRefresh = false;
        $scope.recommendationError = $scope.recommendationRefreshMessage = null;
        $scope.articleSettings = null;
        $scope.articles = { definitions: [], touchedApplications: [], bindC4Nodes: true, bindMonitoringResources: true, bindRepositoryEntities: true, bindEndPoints: true, existingMode: 'Update', includePipelineStages: true, includePipelineConfiguration: true, orchestrationDesign: 'Odx' };
        $scope.diagramTypeOptions = [
            { key: 'landscape', type: 0, label: 'System Landscape', description: 'The BizTalk applications and the systems around them.' },
            { key: 'context', type: 1, label: 'Context', description: 'The BizTalk system and what it exchanges messages with.', selected: true },
            { key: 'container', type: 2, label: 'Container', description: 'The BizTalk applications and their ports.', selected: true },
            { key: 'component', type: 3, label: 'Component', description: 'Receive locations, orchestrations and send ports.', selected: true },
            { key: 'dynamic', type: 4, label: 'Dynamic', description: 'How messages flow at run time.' }];
        $scope.generating = $scope.confirmingDiscard = false;
        $scope.generationResult = $scope.generationError = $scope.conflictInfo = $scope.environmentError = $scope.applicationError = null;
        $scope.environmentSkipped = false;
        $scope.bizTalkMonitorAgentError = null;
        $scope.createSelectedSet = targetSet;
        $scope.createNewSetMode = false;
        $scope.onGenerationTargetsChanged();
    }

    c4DiagramSetSelectorService.attach($scope, function (set) { $scope.createSelectedSet = set; });
    function start() {
        reset();
        $scope.app.c4Picker.load();
        $scope.loadingBizTalkMonitorAgents = true;
        webApiService.get('api/MonitorAgents', { agentType: 'BizTalk', numberOfItems: 100, page: 1 }).then(function (result) { $scope.bizTalkMonitorAgents = result.items; },
            function (message) { $scope.bizTalkMonitorAgentError = message; }).finally(function () { $scope.loadingBizTalkMonitorAgents = false; });
        $scope.loadingEnvironments = true;
        call('GET', discovery).then(function (environments) {
            $scope.environments = environments.map(function (env) {
                return angular.extend(env, { Name: env.EnvironmentDisplayName || env.LogAgentName, Description: env.MgmtServerName + ' / ' + env.MgmtDatabaseName });
            });
            if ($scope.environments.length === 1) {
                $scope.environmentSkipped = true;
                $scope.selectEnvironment($scope.environments[0]);
                $scope.nextStep();
            }
        }, function (error) { $scope.environmentError = error.message; }).finally(function () { $scope.loadingEnvironments = false; });
    }

    // Opened through Bootstrap (the page's Generate from BizTalk entry) or its manager.
    $element.on('show.bs.modal', function (e) { if (e.target === $element[0]) $scope.$evalAsync(start); });
    $scope.init = function (modalId, manager) {
        $scope.manager = manager;
        $scope.modal.open = function (set) { targetSet = set || null; $element.modal('show'); };
        $scope.modal.close = function () { $element.modal('hide'); };
        return $scope.modal;
    };

    // Steps.
    $scope.onGenerationTargetsChanged = function () {
        var keys = ['environment', 'options', 'application'].concat($scope.generateArticles ? ['articles'] : [], ['grounding'], $scope.generateC4Diagrams ? ['diagrams'] : [], ['confirm']);
        $scope.steps = keys.map(function (key, i) { return { key: key, number: i + 1, label: labels[key] }; });
    };
    function index() { return $scope.steps.map(function (s) { return s.key; }).indexOf($scope.step); }
    $scope.isStep = function (key) { return $scope.step === key; };
    $scope.isStepReached = function (key) { return !!$scope.reached[key]; };
    $scope.isFirstStep = function () { return index() === 0; };
    $scope.isLastStep = function () { return index() === $scope.steps.length - 1; };
    $scope.goToStep = function (key) { if ($scope.reached[key] && !$scope.generating) $scope.step = key; };
    $scope.previousStep = function () { $scope.step = $scope.steps[index() - 1].key; };
    $scope.nextStep = function () {
        $scope.step = $scope.steps[index() + 1].key;
        $scope.reached[$scope.step] = true;
        if ($scope.step === 'articles' && !$scope.articleSettings) loadArticleSettings();
        if ($scope.step === 'grounding') loadGrounding();
    };
    $scope.hasGenerationTarget = function () { return $scope.generateC4Diagrams || $scope.generateArticles; };

    // Options: the monitoring agent (the one there is, or the one picked), and the repository artifacts the grounding needs.
    $scope.onAddMonitoringChanged = function () {
        $scope.selectedBizTalkMonitorAgentId = $scope.addMonitoring && $scope.bizTalkMonitorAgents.length === 1 ? $scope.bizTalkMonitorAgents[0].MonitorAgentId : null;
    };
    $scope.selectedBizTalkMonitorAgent = function (id) { if (arguments.length) $scope.selectedBizTalkMonitorAgentId = id; return $scope.selectedBizTalkMonitorAgentId; };
    $scope.getSelectedBizTalkMonitorAgentName = function () {
        return ($scope.bizTalkMonitorAgents.filter(function (agent) { return agent.MonitorAgentId === $scope.selectedBizTalkMonitorAgentId; })[0] || {}).Name;
    };
    $scope.onGenerateRepositoryArtifactsChanged = function () { $scope.applicationGroundingPlans = null; };
    $scope.canAdvance = function () {
        switch ($scope.step) {
            case 'environment': return !!$scope.selectedEnvironment;
            case 'options': return $scope.hasGenerationTarget();
            case 'application': return $scope.selectedApplications.length > 0;
            case 'articles': return $scope.canLeaveArticlesStep();
            case 'grounding': return $scope.isApplicationGroundingComplete() && (!$scope.generateC4Diagrams || !$scope.updateIntegrationLandscape || $scope.isIntegrationSelectionComplete());
            case 'diagrams': return $scope.getSelectedDiagramTypes().length > 0 && !($scope.isDynamicDiagramSelected() && ($scope.hasPendingRecommendationRefresh || $scope.runtimeEvidenceFilters.validationError));
        }
        return false;
    };

    // Environment and applications.
    $scope.selectEnvironment = function (env) {
        $scope.selectedEnvironment = env;
        $scope.selectedApplications = [];
        $scope.articleSettings = null;
        $scope.searchApplications();
    };
    $scope.searchApplications = function () {
        $scope.loadingApplications = true;
        $scope.applicationError = null;
        call('GET', discovery + '/' + $scope.selectedEnvironment.LogAgentValueId + '/applications', null, { term: $scope.applicationFilter || undefined }).then(function (applications) {
            $scope.applications = $scope.filteredApplications = applications;
        }, function (error) { $scope.applicationError = error.message; }).finally(function () { $scope.loadingApplications = false; });
    };
    function names() { return $scope.selectedApplications.map(function (app) { return app.Name; }); }
    $scope.isApplicationSelected = function (app) { return names().indexOf(app.Name) >= 0; };
    $scope.toggleApplicationSelection = function (app) {
        $scope.selectedApplications = $scope.isApplicationSelected(app) ? $scope.selectedApplications.filter(function (a) { return a.Name !== app.Name; }) : $scope.selectedApplications.concat([app]);
        $scope.articles.touchedApplications = names();
    };
    $scope.clearSelectedApplications = function () { $scope.selectedApplications = []; $scope.articles.touchedApplications = []; };
    $scope.getSelectionModeLabel = function () { return $scope.selectedApplications.length === 1 ? 'Single application' : 'Multiple applications'; };
    $scope.getSelectionSummaryText = function () { return 'One Diagram Set for ' + $scope.selectedApplications.length + ' BizTalk application(s).'; };
    $scope.getSelectionListText = function () { return names().join(', '); };
    $scope.getConfirmScopeSummary = $scope.getSelectionModeLabel;
    $scope.getSuggestedSetName = function () {
        if ($scope.createSelectedSet) return $scope.createSelectedSet.Name;
        return $scope.selectedEnvironment ? $scope.selectedEnvironment.Name + ' - ' + names().join(', ') : '';
    };
    $scope.getResolvedDiagramSetName = function () { return $scope.app.c4Picker.setName() || $scope.getSuggestedSetName(); };
    $scope.hasDiagramSetSelection = function () { return names().length > 0; };

    // Articles.
    function loadArticleSettings() {
        $scope.loadingArticleSettings = true;
        $scope.articleSettingsError = null;
        call('GET', discovery + '/' + $scope.selectedEnvironment.LogAgentValueId + '/article-settings').then(function (settings) {
            $scope.articleSettings = settings;
            previewPattern();
        }, function (error) { $scope.articleSettingsError = error.message; }).finally(function () { $scope.loadingArticleSettings = false; });
    }

    // Integration Articles: the pattern's suggestions (the answer to the latest pattern typed), accepted one Article a
    // key; or defined in the route picker.
    var previews = 0;
    function previewPattern() {
        var a = $scope.articles, asked = ++previews;
        a.loadingPatternPreview = true;
        a.patternPreviewError = null;
        call('GET', discovery + '/' + $scope.selectedEnvironment.LogAgentValueId + '/routes/suggestions', null, { pattern: a.integrationKeyPattern || undefined }).then(function (preview) {
            if (asked === previews) a.patternPreview = angular.extend(preview, { SuggestionCount: preview.Suggestions.length });
        }, function (error) { if (asked === previews) a.patternPreviewError = error.message; }).finally(function () { if (asked === previews) a.loadingPatternPreview = false; });
    }
    $scope.onIntegrationKeyPatternChanged = previewPattern;
    $scope.resetIntegrationKeyPattern = function () { $scope.articles.integrationKeyPattern = ''; previewPattern(); };
    function profileId() { return $scope.articles.integrationProfile ? $scope.articles.integrationProfile.ArticleId : null; }
    function touch(applications) { $scope.articles.touchedApplications = $scope.articles.touchedApplications.concat(applications.filter(function (name) { return $scope.articles.touchedApplications.indexOf(name) < 0; })); }
    $scope.acceptSuggestions = function () {
        var a = $scope.articles, keys = a.definitions.map(function (d) { return d.IntegrationKey; }), added = 0;
        a.patternPreview.Suggestions.forEach(function (suggestion) {
            if (keys.indexOf(suggestion.Key) >= 0) return;
            a.definitions.push({ Title: suggestion.Key, IntegrationKey: suggestion.Key, IntegrationKeyPattern: a.integrationKeyPattern || null, RouteIds: suggestion.RouteIds, DocumentProfileId: profileId() });
            touch(suggestion.Applications);
            added++;
        });
        a.acceptMessage = added + ' Integration Article(s) added' + (added < a.patternPreview.Suggestions.length ? '; the others were defined already.' : '.');
    };
    $scope.clearIntegrationArticles = function () { $scope.articles.definitions = []; $scope.articles.acceptMessage = null; };
    function picked(definition) {
        var others = $scope.articles.definitions.filter(function (d) { return d !== definition; });
        return pickers.open({ logAgentValueId: $scope.selectedEnvironment.LogAgentValueId, pattern: $scope.articles.integrationKeyPattern, myApplications: names(),
            profiles: $scope.articleSettings.Profiles, documentProfile: $scope.articles.integrationProfile, maxArticles: $scope.maxArticles(), remainingArticles: $scope.maxArticles() - $scope.articleCount(),
            runTitles: others.map(function (d) { return d.Title; }), runRouteIds: [].concat.apply([], others.map(function (d) { return d.RouteIds; })),
            title: definition && definition.Title, routeIds: definition && definition.RouteIds, editing: !!definition, articleId: definition && definition.ArticleId });
    }
    $scope.defineIntegrationArticle = function () {
        return picked(null).then(function (definition) { $scope.articles.definitions.push(definition); }, angular.noop);
    };
    $scope.editIntegrationArticle = function (definition) {
        return picked(definition).then(function (changed) { $scope.articles.definitions[$scope.articles.definitions.indexOf(definition)] = changed; }, angular.noop);
    };
    $scope.removeIntegrationArticle = function (definition) { $scope.articles.definitions.splice($scope.articles.definitions.indexOf(definition), 1); };
    $scope.definitionRouteCount = function (definition) { return definition.RouteIds.length; };
    $scope.definitionProfileName = function (definition) {
        return ($scope.articleSettings.Profiles.filter(function (profile) { return profile.ArticleId === definition.DocumentProfileId; })[0] || {}).Title;
    };
    // A row's preview: the whole run planned without writing, that row's Article rendered.
    $scope.previewArticle = function (index) {
        var a = $scope.articles;
        a.previewIndex = index;
        a.loadingPreview = true;
        a.preview = a.previewError = null;
        return call('POST', 'api/C4/BizTalk/articles/preview', { LogAgentValueId: $scope.selectedEnvironment.LogAgentValueId, BizTalkApplicationNames: names(), Articles: articlesRequest(), SampleIndex: index })
            .then(function (preview) { a.preview = preview; }, function (error) { a.previewError = error.message; }).finally(function () { a.loadingPreview = false; });
    };
    $scope.articleApplications = function () { return $scope.articleSettings ? $scope.articleSettings.Applications : []; };
    $scope.integrationProfiles = $scope.buildingBlockProfiles = $scope.entryPointProfiles = $scope.applicationOverviewProfiles = function () { return $scope.articleSettings ? $scope.articleSettings.Profiles : []; };
    $scope.maxArticles = function () { return $scope.articleSettings ? $scope.articleSettings.MaxArticlesPerRun : 0; };
    $scope.entryPointArticleCount = function () {
        if (!$scope.articles.entryPointArticles) return 0;
        var chosen = $scope.articles.entryPointApplications && $scope.articles.entryPointApplications.length ? $scope.articles.entryPointApplications : $scope.selectedApplications;
        return chosen.reduce(function (sum, app) { return sum + (app.ReceivePortCount || 0); }, 0);
    };
    $scope.applicationOverviewCount = function () { return $scope.articles.applicationOverviewArticles ? 1 : 0; };
    $scope.articleCount = function () { return $scope.articles.definitions.length + $scope.entryPointArticleCount() + $scope.applicationOverviewCount(); };
    $scope.isOverArticleCap = function () { return $scope.maxArticles() > 0 && $scope.articleCount() > $scope.maxArticles(); };
    $scope.canLeaveArticlesStep = function () { return !!$scope.articleSettings && !$scope.isOverArticleCap(); };
    $scope.getArticlesSummaryText = function () { return $scope.generateArticles ? $scope.articleCount() + ' Article(s)' + ($scope.articles.buildingBlocksForAll ? ' and the Building Blocks' : '') : 'No Articles'; };
    function flag(name, on) { return function (value) { if (arguments.length) $scope.articles[name] = value; return on() && $scope.articles[name]; }; }
    $scope.bindingSwitch = {
        c4Nodes: flag('bindC4Nodes', function () { return $scope.generateC4Diagrams; }),
        monitoringResources: flag('bindMonitoringResources', function () { return $scope.addMonitoring; }),
        repositoryEntities: flag('bindRepositoryEntities', function () { return $scope.generateGallerelRepositoryArtifacts; })
    };
    $scope.toggleArticlesHelp = function () { $scope.articlesHelp = { open: !($scope.articlesHelp && $scope.articlesHelp.open) }; };

    function articlesRequest() {
        var a = $scope.articles, id = function (profile) { return profile ? profile.ArticleId : null; }, name = function (item) { return item.Name; };
        return {
            IntegrationArticles: a.definitions, IntegrationKeyPattern: a.integrationKeyPattern || null, BuildingBlocksForAllArtifacts: !!a.buildingBlocksForAll,
            EntryPointArticles: !!a.entryPointArticles, EntryPointApplicationNames: (a.entryPointApplications || []).map(name),
            ApplicationOverviewArticles: !!a.applicationOverviewArticles, ApplicationOverviewApplicationNames: (a.applicationOverviewApplications || []).map(name),
            IntegrationProfileId: id(a.integrationProfile), BuildingBlockProfileId: id(a.buildingBlockProfile), EntryPointProfileId: id(a.entryPointProfile), ApplicationOverviewProfileId: id(a.applicationOverviewProfile),
            BindC4Nodes: !!$scope.bindingSwitch.c4Nodes(), BindMonitoringResources: !!$scope.bindingSwitch.monitoringResources(), BindRepositoryEntities: !!$scope.bindingSwitch.repositoryEntities(), BindEndPoints: !!a.bindEndPoints,
            ExistingArticlesMode: a.existingMode, Tags: (a.tags || []).map(name), FollowTransportLoopbacks: !!a.followTransportLoopbacks,
            IncludePipelineStages: !!a.includePipelineStages, IncludePipelineConfiguration: !!a.includePipelineConfiguration, OrchestrationDesign: a.orchestrationDesign
        };
    }

    // Grounding: a System for each application of the run, the one stored for it when there is one, else created on
    // generate under the name given; and the Integration whose landscape is updated.
    $scope.systemRoute = webClientBaseUrl + 'Repository/System';
    function loadGrounding() {
        $scope.onUpdateIntegrationLandscapeChanged();
        loadExternalParties();
        if ($scope.applicationGroundingPlans || !$scope.generateGallerelRepositoryArtifacts) return;
        $scope.loadingApplicationGrounding = true;
        call('GET', 'api/C4/BizTalk/articles/environments/' + $scope.selectedEnvironment.LogAgentValueId + '/application-systems').then(function (assigned) {
            $scope.applicationGroundingPlans = names().concat($scope.articles.touchedApplications.filter(function (name) { return names().indexOf(name) < 0; })).map(function (name) {
                var system = assigned.filter(function (a) { return a.ApplicationName.toLowerCase() === name.toLowerCase(); })[0];
                return { BizTalkApplicationName: name, SelectedSystem: system ? { SystemId: system.SystemId, Name: system.SystemName } : null, CreateIfMissing: true, SystemNameForCreate: name, ProposedSystemName: name };
            });
        }, function () { $scope.applicationGroundingPlans = []; }).finally(function () { $scope.loadingApplicationGrounding = false; });
    }
    $scope.getGroundingPlanMode = function (plan) {
        return plan.SelectedSystem && plan.SelectedSystem.SystemId ? 'Existing' : plan.CreateIfMissing && (plan.SystemNameForCreate || '').trim() ? 'Create' : 'Unresolved';
    };
    $scope.getGroundingPlanStatus = function (plan) {
        return { Existing: 'Bound to the System ' + (plan.SelectedSystem || {}).Name, Create: 'The System ' + plan.SystemNameForCreate + ' is created on generate', Unresolved: 'Choose a System or create one' }[$scope.getGroundingPlanMode(plan)];
    };
    $scope.isApplicationGroundingComplete = function () {
        return !$scope.generateGallerelRepositoryArtifacts || ($scope.applicationGroundingPlans || []).every(function (plan) { return $scope.getGroundingPlanMode(plan) !== 'Unresolved'; });
    };
    $scope.getGroundingSummaryText = function () {
        if (!$scope.generateGallerelRepositoryArtifacts) return 'Skipped (no repository artifacts)';
        return ($scope.applicationGroundingPlans || []).map(function (plan) { return plan.BizTalkApplicationName + ': ' + $scope.getGroundingPlanStatus(plan); }).join('; ');
    };
    function lister(route) {
        var director = { values: [], load: function ($select) {
            return webApiService.get(route, { filter: $select.search, numberOfItems: 25, page: 1 }).then(function (result) { director.values = result.items; });
        } };
        return director;
    }
    $scope.selectDirectorScopeSystems = lister('api/Systems');
    $scope.selectDirectorIntegrations = lister('api/Integrations');
    // The System pickers share one list: a picker that opens loads it again, unfiltered by another's search. A System
    // chosen for an application or a party clears its create flag (cleared again, the plan is unresolved or unbound).
    $scope.reloadSystemsOnOpen = function (isOpen, $select) { if (isOpen) $scope.selectDirectorScopeSystems.load($select); };
    $scope.onGroundingSystemSelected = function (plan) { plan.CreateIfMissing = false; };
    $scope.onExternalPartySystemSelected = function (plan) { plan.CreateSystem = false; };
    // External parties: one plan a party (its suggested System bound, else unbound, a System of its name offered to be
    // created), in groups by GroupKey that start collapsed; loaded again when the environment or the applications changed.
    function loadExternalParties() {
        var key = $scope.selectedEnvironment.LogAgentValueId + ':' + names().join('\n');
        if (!$scope.generateGallerelRepositoryArtifacts || !$scope.generateC4Diagrams || externalPartiesOf === key) return;
        externalPartiesOf = key;
        $scope.loadingExternalParties = true;
        $scope.externalPartyError = null;
        call('GET', discovery + '/' + $scope.selectedEnvironment.LogAgentValueId + '/external-parties', null, { applications: names() }).then(function (parties) {
            var groups = {};
            $scope.externalPartyPlans = parties.map(function (party) {
                return angular.extend(party, { SelectedSystem: party.SuggestedSystemId ? { SystemId: party.SuggestedSystemId, Name: party.SuggestedSystemDisplayName || party.SuggestedSystemName } : null,
                    CreateSystem: false, SystemNameForCreate: party.SuggestedSystemName || party.Label,
                    MemberSummary: party.Members.map(function (m) { return (m.ApplicationName ? m.ApplicationName + ' › ' : '') + m.Name; }).join(', ') });
            });
            $scope.externalPartyGroups = [];
            $scope.externalPartyPlans.forEach(function (plan) {
                if (!groups[plan.GroupKey]) $scope.externalPartyGroups.push(groups[plan.GroupKey] = { GroupKey: plan.GroupKey, GroupLabel: plan.GroupLabel, Transport: plan.Transport, Plans: [] });
                groups[plan.GroupKey].Plans.push(plan);
            });
        }, function (error) {
            externalPartiesOf = null;
            $scope.externalPartyPlans = $scope.externalPartyGroups = [];
            $scope.externalPartyError = error.message;
        }).finally(function () { $scope.loadingExternalParties = false; });
    }
    function externalPartyMode(plan) {
        return plan.SelectedSystem && plan.SelectedSystem.SystemId ? 'Existing' : plan.CreateSystem && (plan.SystemNameForCreate || '').trim() ? 'Create' : 'Unbound';
    }
    $scope.countExternalPartiesByMode = function (mode) { return $scope.externalPartyPlans.filter(function (plan) { return externalPartyMode(plan) === mode; }).length; };
    $scope.countGroupPartiesByMode = function (group, mode) { return group.Plans.filter(function (plan) { return externalPartyMode(plan) === mode; }).length; };
    $scope.isExternalPartyGroupOpen = function (group) { return !!group.Open; };
    $scope.getExternalPartyStatus = function (plan) {
        return { Existing: 'Bound to ' + (plan.SelectedSystem || {}).Name, Create: 'New System ' + (plan.SystemNameForCreate || '').trim() + ' on generate', Unbound: 'Unbound: Context only' }[externalPartyMode(plan)];
    };
    $scope.externalPartyMatches = function (plan) {
        var text = ($scope.externalPartyFilter.text || '').toLowerCase();
        return (!$scope.externalPartyFilter.unboundOnly || externalPartyMode(plan) === 'Unbound') && (!text || (plan.Label + ' ' + plan.MemberSummary).toLowerCase().indexOf(text) >= 0);
    };
    $scope.applyExternalPartyGroupSystem = function (group) { group.Plans.forEach(function (plan) { plan.SelectedSystem = group.ApplySystem || null; }); };
    $scope.getExternalPartySummaryText = function () {
        if (!$scope.generateGallerelRepositoryArtifacts || !$scope.generateC4Diagrams || !$scope.externalPartyPlans.length) return 'None';
        return $scope.countExternalPartiesByMode('Existing') + ' bound, ' + $scope.countExternalPartiesByMode('Create') + ' new, ' + $scope.countExternalPartiesByMode('Unbound') + ' unbound';
    };
    function externalPartyGroundings() {
        if (!$scope.generateGallerelRepositoryArtifacts || !$scope.generateC4Diagrams) return [];
        return $scope.externalPartyPlans.map(function (plan) {
            var mode = externalPartyMode(plan);
            return { PartyKey: plan.PartyKey, Mode: { Existing: 'BindExisting', Create: 'CreateAndBind', Unbound: 'Unbound' }[mode],
                SystemId: mode === 'Existing' ? plan.SelectedSystem.SystemId : null, SystemName: mode === 'Existing' ? plan.SelectedSystem.Name : mode === 'Create' ? plan.SystemNameForCreate.trim() : null };
        });
    }

    // Quick Add System (a System picker's search that found none): the searched name POSTed to api/Systems, the new
    // System then chosen in that picker (an application's, a party's, or a group's for all its parties); a refusal is
    // shown with the external parties.
    $scope.quickAddGroundingSystem = function ($select, target, kind) {
        var name = ($select.search || '').trim();
        if (!name) return null;
        $scope.externalPartyError = null;
        return webApiService.post('api/Systems', { Name: name }).then(function (result) {
            var system = result.items[0];
            $scope.selectDirectorScopeSystems.values.push(system);
            if (kind === 'group') { target.ApplySystem = system; $scope.applyExternalPartyGroupSystem(target); }
            else target.SelectedSystem = system;
            $select.close();
        }, function (message) { $scope.externalPartyError = 'Quick Add System: ' + message; });
    };

    $scope.onUpdateIntegrationLandscapeChanged = function () {
        if ($scope.updateIntegrationLandscape && !$scope.newTargetIntegrationName && !$scope.selectedTargetIntegration) $scope.newTargetIntegrationName = $scope.getResolvedDiagramSetName();
    };
    $scope.isIntegrationSelectionComplete = function () { return !!$scope.selectedTargetIntegration || !!($scope.newTargetIntegrationName || '').trim(); };
    $scope.getIntegrationSummaryText = function () {
        if (!$scope.updateIntegrationLandscape) return 'Not updated';
        return $scope.selectedTargetIntegration ? $scope.selectedTargetIntegration.Name : 'Created or reused by name: ' + $scope.newTargetIntegrationName;
    };

    // Diagram types; Dynamic needs runtime activity in the DTA window (by default the last 7 days, at most 500 entries).
    $scope.getSelectedDiagramTypes = function () { return $scope.diagramTypeOptions.filter(function (dt) { return dt.selected; }); };
    $scope.isDynamicDiagramSelected = function () { return $scope.getSelectedDiagramTypes().some(function (dt) { return dt.key === 'dynamic'; }); };
    $scope.runtimeEvidenceMaxEntriesLimit = 5000;
    function range() {
        var parts = ($scope.runtimeEvidenceFilters.rangeText || '').split(' - ');
        return parts.length === 2 ? { from: moment(parts[0], format, true), to: moment(parts[1], format, true) } : null;
    }
    $scope.onRuntimeEvidenceRangeInputChanged = function () {
        var r = range(), f = $scope.runtimeEvidenceFilters;
        f.validationError = !f.rangeText ? null : !r || !r.from.isValid() || !r.to.isValid() ? 'Give the window as ' + format + ' - ' + format + '.' : r.from.isAfter(r.to) ? 'The window ends before it starts.' : null;
        $scope.hasPendingRecommendationRefresh = true;
    };
    $scope.onRuntimeEvidenceMaxEntriesChanged = function () {
        var f = $scope.runtimeEvidenceFilters, max = f.maxEntries;
        f.validationError = !(max >= 1 && max <= $scope.runtimeEvidenceMaxEntriesLimit && max % 1 === 0) ? 'Max entries is a whole number from 1 to ' + $scope.runtimeEvidenceMaxEntriesLimit + '.' : null;
        $scope.hasPendingRecommendationRefresh = true;
    };
    $scope.showRuntimeEvidenceDateRangePicker = function () { $('#biztalkWizardRuntimeEvidenceDateRange').focus(); };
    function windowOf(bounds) {
        return bounds && bounds.from ? bounds.from.format(format) + ' - ' + bounds.to.format(format) + ', at most ' + bounds.maxEntries + ' entries' : 'The last 7 days, at most ' + (bounds ? bounds.maxEntries : 500) + ' entries';
    }
    $scope.getRuntimeEvidenceFromText = function () { var r = range(); return r && r.from.isValid() ? r.from.format(format) : '7 days ago'; };
    $scope.getRuntimeEvidenceToText = function () { var r = range(); return r && r.to.isValid() ? r.to.format(format) : 'now'; };
    $scope.getAppliedRuntimeEvidenceWindowSummary = function () { return windowOf($scope.appliedRuntimeEvidence); };
    $scope.refreshRecommendations = function () {
        var r = range(), bounds = angular.extend({ maxEntries: $scope.runtimeEvidenceFilters.maxEntries }, r && r.from.isValid() && r.to.isValid() ? r : {});
        var params = { includeRuntimeEvidence: true, maxEntries: bounds.maxEntries, fromDate: bounds.from ? bounds.from.format() : undefined, toDate: bounds.to ? bounds.to.format() : undefined };
        $scope.loadingRecommendations = true;
        $scope.recommendationError = null;
        return $q.all(names().map(function (name) {
            return call('GET', discovery + '/' + $scope.selectedEnvironment.LogAgentValueId + '/applications/' + encodeURIComponent(name) + '/recommendations', null, params);
        })).then(function (answers) {
            var recommendations = [].concat.apply([], answers);
            $scope.diagramTypeOptions.forEach(function (dt) {
                var mine = recommendations.filter(function (rec) { return rec.DiagramType.toLowerCase() === dt.key; });
                if (!mine.length) return;
                dt.isRecommended = mine.some(function (rec) { return rec.IsSuitable; });
                dt.reason = mine.map(function (rec) { return rec.Reason; }).join(' ');
                if (dt.key !== 'dynamic') return;
                dt.disabled = !dt.isRecommended;
                dt.isAutoSelectedByRecommendation = dt.selected = dt.isRecommended;
            });
            $scope.appliedRuntimeEvidence = bounds;
            $scope.runtimeEvidenceChecked = true;
            $scope.hasPendingRecommendationRefresh = false;
            $scope.recommendationRefreshMessage = 'Dynamic eligibility refreshed.';
        }, function (error) { $scope.recommendationError = error.message; }).finally(function () { $scope.loadingRecommendations = false; });
    };
    $scope.onDiagramTypeSelectionChanged = function (dt) { if (dt.key === 'dynamic' && dt.selected && !$scope.runtimeEvidenceChecked) $scope.refreshRecommendations(); };

    // Confirm and generate.
    $scope.canGenerateBizTalk = function () { return !$scope.generating && $scope.selectedApplications.length > 0 && (!$scope.generateC4Diagrams || $scope.getSelectedDiagramTypes().length > 0); };
    $scope.generatingText = function () { return 'Generating from BizTalk ...'; };
    $scope.generate = function (resolution) {
        $scope.generating = true;
        $scope.generationError = $scope.conflictInfo = null;
        var request = {
            LogAgentValueId: $scope.selectedEnvironment.LogAgentValueId, BizTalkApplicationName: names()[0], BizTalkApplicationNames: names(),
            GenerateC4Diagrams: $scope.generateC4Diagrams, DiagramTypesToGenerate: $scope.generateC4Diagrams ? $scope.getSelectedDiagramTypes().map(function (dt) { return dt.type; }) : [],
            DiagramSetName: $scope.getResolvedDiagramSetName(), GenerateGallerelRepositoryArtifacts: $scope.generateGallerelRepositoryArtifacts,
            GenerateSnapshotProvenanceCustomMetadata: $scope.generateSnapshotProvenanceCustomMetadata, AddMonitoring: $scope.addMonitoring,
            BizTalkMonitorAgentId: $scope.addMonitoring ? $scope.selectedBizTalkMonitorAgentId : null,
            GenerateArticles: $scope.generateArticles, Articles: $scope.generateArticles ? articlesRequest() : null,
            ApplicationGroundings: $scope.generateGallerelRepositoryArtifacts ? ($scope.applicationGroundingPlans || []).map(function (plan) {
                var system = plan.SelectedSystem && plan.SelectedSystem.SystemId ? plan.SelectedSystem : null;
                return { BizTalkApplicationName: plan.BizTalkApplicationName, ScopeEntityType: 'System', ScopeEntityId: system ? system.SystemId : null, ScopeEntityName: system ? system.Name : plan.SystemNameForCreate, CreateIfMissing: !!plan.CreateIfMissing };
            }) : [],
            ExternalPartyGroundings: externalPartyGroundings(),
            UpdateIntegrationLandscape: $scope.generateC4Diagrams && $scope.updateIntegrationLandscape,
            TargetIntegrationId: $scope.selectedTargetIntegration ? $scope.selectedTargetIntegration.IntegrationId : null,
            TargetIntegrationName: $scope.selectedTargetIntegration ? $scope.selectedTargetIntegration.Name : $scope.newTargetIntegrationName || null
        };
        if ($scope.generateC4Diagrams && $scope.isDynamicDiagramSelected() && $scope.appliedRuntimeEvidence) {
            var bounds = $scope.appliedRuntimeEvidence;
            angular.extend(request, { FromDate: bounds.from ? bounds.from.format() : null, ToDate: bounds.to ? bounds.to.format() : null, MaxEntries: bounds.maxEntries });
        }
        if ($scope.createSelectedSet) resolution = { ConflictResolution: 'update', ExistingDiagramSetId: $scope.createSelectedSet.C4DiagramSetId };
        if (resolution) angular.extend(request, resolution);
        return call('POST', 'api/C4/BizTalk/generate', request).then(function (result) { $scope.generationResult = result; }, function (error) {
            if (error.status === 409) $scope.conflictInfo = error.data;
            else $scope.generationError = error.message;
        }).finally(function () { $scope.generating = $scope.confirmingDiscard = false; });
    };
    $scope.resolveConflict = function (mode) { return $scope.generate({ ConflictResolution: mode, ExistingDiagramSetId: $scope.conflictInfo.ExistingDiagramSetId }); };

    // Cancel: a run under way asks first.
    $scope.requestCancel = function () { if ($scope.generating) $scope.confirmingDiscard = true; else $element.modal('hide'); };
    $scope.keepEditing = function () { $scope.confirmingDiscard = false; };
    $scope.discardRun = function () { $scope.confirmingDiscard = false; $element.modal('hide'); };

    reset();
}]);
