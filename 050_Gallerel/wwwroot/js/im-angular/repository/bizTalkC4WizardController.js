// The Generate from BizTalk wizard (Admin/Repository/_BizTalkC4WizardModal, on the Diagram Sets page and a set's page
// of an administrator with Mapify), loaded each time it opens: Environment (api/C4/BizTalk/Discovery/environments; one
// is chosen at once), Options (C4 diagrams, Articles or both, repository artifacts, provenance), Applications (the
// environment's, searched by name), Articles (when chosen: the environment's article settings; Entry Point,
// Applications and Building Block articles, bindings, existing ones, tags and technical detail), Diagram Types (when
// chosen) and Confirm. Generate POSTs the run to api/C4/BizTalk/generate into a new set named after the environment and
// applications, or, opened from a set's page, into that set; a set of the new name (409) is offered to be added to or
// versioned. Not written: the grounding step (systems for the applications and external parties), Dynamic's runtime
// evidence, the monitoring agents, Integration Article definitions (route picker) and their previews.
gallerelApp.controller('bizTalkC4WizardController', ['$scope', '$element', '$http', '$q', function ($scope, $element, $http, $q) {
    var discovery = 'api/C4/BizTalk/Discovery/environments', targetSet = null;
    var labels = { environment: 'Environment', options: 'Options', application: 'Applications', articles: 'Articles', diagrams: 'Diagram Types', confirm: 'Confirm' };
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
        $scope.createSelectedSet = targetSet;
        $scope.onGenerationTargetsChanged();
    }

    function start() {
        reset();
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
        var keys = ['environment', 'options', 'application'].concat($scope.generateArticles ? ['articles'] : [], $scope.generateC4Diagrams ? ['diagrams'] : [], ['confirm']);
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
    };
    $scope.hasGenerationTarget = function () { return $scope.generateC4Diagrams || $scope.generateArticles; };
    $scope.canAdvance = function () {
        switch ($scope.step) {
            case 'environment': return !!$scope.selectedEnvironment;
            case 'options': return $scope.hasGenerationTarget();
            case 'application': return $scope.selectedApplications.length > 0;
            case 'articles': return $scope.canLeaveArticlesStep();
            case 'diagrams': return $scope.getSelectedDiagramTypes().length > 0;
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
    $scope.getResolvedDiagramSetName = $scope.getSuggestedSetName;
    $scope.hasDiagramSetSelection = function () { return names().length > 0; };

    // Articles.
    function loadArticleSettings() {
        $scope.loadingArticleSettings = true;
        $scope.articleSettingsError = null;
        call('GET', discovery + '/' + $scope.selectedEnvironment.LogAgentValueId + '/article-settings').then(function (settings) {
            $scope.articleSettings = settings;
        }, function (error) { $scope.articleSettingsError = error.message; }).finally(function () { $scope.loadingArticleSettings = false; });
    }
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

    // Diagram types.
    $scope.getSelectedDiagramTypes = function () { return $scope.diagramTypeOptions.filter(function (dt) { return dt.selected; }); };
    $scope.isDynamicDiagramSelected = function () { return $scope.getSelectedDiagramTypes().some(function (dt) { return dt.key === 'dynamic'; }); };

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
            GenerateArticles: $scope.generateArticles, Articles: $scope.generateArticles ? articlesRequest() : null
        };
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
