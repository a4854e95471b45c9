/*
 * Defines the named lists of script and stylesheet paths that make up the site's bundles, plus a
 * WebOptimizer extension that builds a JavaScript bundle from such a list. Each public accessor
 * passes a fixed route string and a path array through checkBundle, which returns them unchanged
 * as a (bundleName, files) tuple. Every path that interpolates _useMin is built once, during
 * static initialization, so it always names the .min file whatever the build. AddJsBundle takes a
 * route and source files, joins them in the given order under a UTF-8 JavaScript content type with
 * a nosniff header, and minifies the result only when its settings ask for it.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Gallerel.WebClientCore.Bundles
{
    public static class GallerelBundles
    {
        /// <summary>
        /// _useMin must stay declared above every array that interpolates it, because static field
        /// initializers run in textual order. An array placed earlier would read null here, and
        /// interpolating null gives an empty string, so its paths would lose the suffix:
        /// "/lib/jquery/jquery.js" instead of "/lib/jquery/jquery.min.js". Since the value is
        /// readonly and never changes, every interpolated path names the minified file in all
        /// builds.
        /// </summary>
        static readonly string _useMin = ".min";
        /// <summary>
        /// AddJsBundle sets this content type on each bundle it creates, so the joined output is
        /// declared as UTF-8 JavaScript, and its nosniff header makes browsers keep to this
        /// declared type instead of guessing one.
        /// </summary>
        const string s_jsContentType = "text/javascript; charset=UTF-8";
		
        #region Scripts
        /// <summary>
        /// Returns the Chart.js route and its one-file list. Like every accessor backed by a stored
        /// static array, it hands out that same array instance on each call, so an element written
        /// through the returned tuple changes the list for every later caller.
        /// </summary>
        public static (string bundleName, string[] files) ScriptChartJs()
        {
            return checkBundle("~/weboptimizer/js/Chart.js", ScriptChartJSFiles);
        }

        /// <summary>
        /// The single entry resolves to "/lib/Chart.js/chart.min.js".
        /// </summary>
        static readonly string[] ScriptChartJSFiles = new string[]
        {
              $"/lib/Chart.js/chart{_useMin}.js"
        };

        public static (string bundleName, string[] files) ScriptFontAwesomeJs()
        {
            return checkBundle("~/weboptimizer/js/fontawesome.js", ScriptFontAwesomeJSFiles);
        }

        /// <summary>
        /// The configuration script is listed before all.min.js, so in the joined bundle its code
        /// runs before the library's. Only the second entry interpolates _useMin; the first has no
        /// placeholder and names the same unminified file in every build.
        /// </summary>
        static readonly string[] ScriptFontAwesomeJSFiles = new string[]
        {
              $"/js/gallerel/fontAwesomeConfig.js",
              $"/js/fontawesome/all{_useMin}.js"
        };

        /// <summary>
        /// The route is named UpdateNoticeBanner.js under ~/weboptimizer/js, while the source path
        /// under /js/gallerel/Banner carries the .min suffix; the two names are set independently,
        /// so renaming one does not change the other.
        /// </summary>
        public static (string bundleName, string[] files) ScriptBanner()
        {
            return checkBundle("~/weboptimizer/js/UpdateNoticeBanner.js", ScriptBannerJSFiles);
        }

        /// <summary>
        /// This resolves to "/js/gallerel/Banner/UpdateNoticeBanner.min.js".
        /// </summary>
        static readonly string[] ScriptBannerJSFiles = new string[]
        {
              $"/js/gallerel/Banner/UpdateNoticeBanner{_useMin}.js"
        };

        /// <summary>
        /// Returns the main application bundle built from userScripts in its listed order. This is
        /// the only list in the class that holds the AngularJS core, its modules and
        /// gallerelApp.js. The repository and admin lists hold none of them.
        /// </summary>
        public static (string bundleName, string[] files) ScriptsUser()
        {
            return checkBundle("~/weboptimizer/js/GallerelScripts.js", userScripts);
        }

        /// <summary>
        /// Order is load order. AngularJS core must come first, then its modules, then
        /// gallerelApp.js, then the services, helpers, managers, modals, directives and controllers
        /// that register on the app. Moving a file above what it registers on or calls at load time
        /// breaks it inside the concatenated bundle. Entries without the {_useMin} suffix are used
        /// under the same name in every build.
        /// </summary>
        static string[] userScripts = new string[]
        {

            $"/lib/angular.js/angular{_useMin}.js",
            $"/lib/angular-sanitize/angular-sanitize{_useMin}.js",
            $"/lib/angular-cookies/angular-cookies{_useMin}.js",
            $"/lib/angular-resource/angular-resource{_useMin}.js",
            $"/js/angular-bind-html-compile/angular-bind-html-compile{_useMin}.js",
            $"/lib/angular-ui-bootstrap/ui-bootstrap-tpls{_useMin}.js",
            $"/lib/angular-gridster/angular-gridster{_useMin}.js",
            $"/lib/angular-summernote/angular-summernote{_useMin}.js",
            $"/js/ng/ng-file-upload-shim{_useMin}.js",
            $"/lib/angular-ui-slider/slider{_useMin}.js",
            $"/lib/angularjs-slider/rzslider{_useMin}.js",
            $"/js/select/select.es5{_useMin}.js",
            $"/js/ng/ng-table{_useMin}.js",
            $"/js/ng/ng-file-upload{_useMin}.js",
            $"/js/ng/ng-jsonpath{_useMin}.js",
            $"/js/im-angular/integrationManagerEnums.js",
            $"/js/im-angular/libraries/im-scroller.js",
            $"/js/double-scroll-bars/double-scroll-bars{_useMin}.js",
            $"/lib/angular-ui-sortable/sortable{_useMin}.js",
            $"/lib/angular-ui-codemirror/ui-codemirror{_useMin}.js",
            $"/js/autoField/autofields.js",
            $"/js/autoField/autofields-bootstrap.js",
            $"/js/im-angular/libraries/im-autoFields.js",
            $"/lib/angular-animate/angular-animate{_useMin}.js",
            $"/js/im-angular/libraries/valritoReadmore.js",
            $"/js/im-angular/libraries/valritoTextSelection.js",
            $"/js/im-angular/libraries/valritoGridLayout.js",
            $"/js/im-angular/gallerelApp.js",
            $"/js/im-angular/shared/MapifyModalService.js",
            $"/js/im-angular/shared/MermaidModalService.js",
            // Gallerel Assistant (chat)
            $"/js/im-angular/assistant/assistantStore.js",
            $"/js/im-angular/assistant/assistantHub.js",
            $"/js/im-angular/assistant/assistantService.js",
            $"/js/im-angular/shared/EntityViewModalService.js",
            $"/js/gallerel/services/nCommon.js",
            $"/js/gallerel/services/nAgent.js",
            $"/js/gallerel/services/nPermissions.js",
            $"/js/im-angular/webApiService.js",
            $"/js/im-angular/multiCheckService.js",
            $"/js/im-angular/hardDeleteBatchService.js",
            $"/js/im-angular/c4ApiService.js",
            $"/js/im-angular/articleApiService.js",
            
            $"/js/im-angular/webClientService.js",
            $"/js/im-angular/libraries/im-apiMessageManager.js",
            $"/js/im-angular/libraries/im-beforeUnload.js",
            $"/js/gallerelToolbox/gallerelToolbox.js",

            "/js/im-angular/helpers/DirectionHelper.js",
            "/js/im-angular/helpers/FilterGroupHelper.js",
            "/js/im-angular/helpers/LogViewSeedHelper.js",           
            "/js/im-angular/helpers/MessageEncodingHelper.js",
            "/js/im-angular/helpers/Select2Helper.js",
            "/js/im-angular/helpers/SplitPaneHelper.js",

            "/js/im-angular/managers/ModalManager.js",
            "js/im-angular/managers/DuplicateManager.js",
            "js/im-angular/modals/duplicateModalController.js",			
            "/js/im-angular/managers/FindRelatedManager.js",
            "/js/im-angular/managers/ViewRawMessageManager.js",
            "/js/im-angular/managers/RepairMessageManager.js",
            "/js/im-angular/managers/ResendMessageManager.js",
            "/js/im-angular/managers/ResourceMetricsManager.js",
            "/js/im-angular/managers/DropdownMenuManagers.js",
            "/js/im-angular/managers/BpmGroupSearchManager.js",

            "/js/im-angular/parts/inputClipboardPartController.js",
            "/js/im-angular/parts/customMetaDataFilterController.js",

            "/js/im-angular/modals/viewRawMessageModalController.js",
            "/js/im-angular/modals/repairMessageModalController.js",
            "/js/im-angular/modals/resendMessageModalController.js",
            "/js/im-angular/modals/resourceMetricsModalController.js",
            "/js/im-angular/modals/findRelatedModalController.js",
            "/js/im-angular/modals/blankModalController.js",
            "/js/im-angular/modals/bulkCommentModalController.js",
            "/js/im-angular/modals/printSettingsModalController.js",

            "/js/im-angular/libraries/im-reindexModalManager.js",
            "/js/im-angular/libraries/im-dateValidDirective.js",
            "/js/im-angular/libraries/im-chartManager.js",
            "/js/im-angular/libraries/im-logPointStatisticsManager.js",
            "/js/im-angular/libraries/im-searchFieldsManager.js",
            "/js/im-angular/modals/eventToTransportContractModalController.js",
            "/js/im-angular/managers/EventToSearchFieldManager.js",
            "/js/im-angular/modals/eventToSearchFieldModalController.js",
            "/js/gallerel/directives/nMaxlength.js",
            "/js/gallerel/directives/nHideIfEmpty.js",
            "/js/gallerel/directives/nDraggableModal.js",
            "/js/im-angular/libraries/im-hrefWebSiteDirective.js",
            "/js/im-angular/libraries/im-numericDirective.js",
            "/js/im-angular/libraries/im-componentTypeIconDirective.js",
            "/js/im-angular/libraries/ngThumb.js",
            "/js/im-angular/libraries/ngFocus.js",
            "/js/im-angular/libraries/im-selectOnClick.js",
            "/js/im-angular/tabs/integrationLandscapeTabController.js",

            "/js/im-angular/logViewController.js",
            "/js/im-angular/bpmLogViewController.js",
            "/js/im-angular/bpmSearchController.js",
            "/js/im-angular/c4LogViewController.js",
            "/js/im-angular/logViewsController.js",
            "/js/im-angular/monitorViewController.js",
            "/js/im-angular/monitorTimelineChartController.js",
            "/js/im-angular/monitorViewsController.js",
            "/js/im-angular/statusController.js",
            "/js/im-angular/dashboardController.js",
            "/js/im-angular/messageDetailsController.js",
            "/js/im-angular/resourceHistoryDetailsController.js",
            "/js/im-angular/resourceDetailsController.js",
            "/js/im-angular/widget/auditLogs.js",
            "/js/im-angular/widget/logViews.js",
            "/js/im-angular/widget/monitorViews.js",
            "/js/im-angular/widget/other.js",
            "/js/im-angular/widget/repository.js",
            "/js/im-angular/widget/customJsonCountController.js",

            $"/lib/jsdiff/diff{_useMin}.js",
            "/js/gallerel/services/diffRenderService.js",
            "/js/im-angular/parts/ViewRawMessageEditorController.js"

		};

        /// <summary>
        /// Returns the repository bundle route with repositoryScripts. None of its entries begins
        /// with a slash, unlike the user and admin entries, and checkBundle passes them on exactly
        /// as written.
        /// </summary>
        public static (string bundleName, string[] files) ScriptsRepository()
        {
            return checkBundle("~/weboptimizer/js/GallerelScriptsRepository.js", repositoryScripts);
        }

        /// <summary>
        /// Once handed to AddJsBundle, which joins files in the given order, an entry's position
        /// decides when its code runs relative to the rest. For example, the four
        /// c4InteractiveView.*.js files come before c4InteractiveView.js, and jszip.min.js comes
        /// directly before c4DiagramExport.js. Moving either group changes which code runs first.
        /// jszip is the one entry pinned to a .min file by a literal.
        /// </summary>
        static string[] repositoryScripts = new string[]
        {
            "js/gallerel/managers/RepositoryManagers.js",
            "js/im-angular/managers/EndPointsManager.js",
            "js/im-angular/managers/ServicesManager.js",
            "js/im-angular/managers/ContractsManager.js",
            "js/im-angular/managers/TransportContractsManager.js",
            "js/im-angular/managers/CustomFieldsManager.js",
            "js/im-angular/managers/CustomMetaDataManager.js",
            "js/im-angular/managers/CustomMetaDataBridge.js",
            "js/im-angular/managers/CustomMetaDataDefinitionBridge.js",
            "js/im-angular/managers/SplitEditorManager.js",
            "js/im-angular/managers/StylesheetManager.js",
            "js/im-angular/managers/EditSystemManager.js",
            "js/im-angular/managers/EditIntegrationManager.js",
            "js/im-angular/managers/EditServiceManager.js",
            "js/im-angular/managers/EditContractManager.js",
            "js/im-angular/managers/ResourcesManager.js",

            "js/gallerel/modals/integrationModalController.js",
            "js/gallerel/modals/systemModalController.js",
            "js/gallerel/modals/messageTypeModalController.js",

            "js/im-angular/modals/serviceModalController.js",
            "js/im-angular/modals/endPointModalController.js",
            "js/im-angular/modals/contractModalController.js",
            "js/im-angular/modals/customFieldModalController.js",
            "js/im-angular/modals/transportContractModalController.js",
            "js/im-angular/modals/editSystemModalController.js",
            "js/im-angular/modals/editIntegrationModalController.js",
            "js/im-angular/modals/editServiceModalController.js",
            "js/im-angular/modals/editDomainModalController.js",
            "js/im-angular/modals/editBPMModalController.js",
            "js/im-angular/modals/editContractModalController.js",
            "js/im-angular/modals/resourceModalController.js",
            "js/gallerel/modals/categoryModalController.js",
            "js/gallerel/modals/applicationModalController.js",
            "js/im-angular/modals/logViewModalController.js",
            "js/im-angular/modals/monitorViewModalController.js",
            "js/im-angular/modals/c4DiagramSetsModalController.js",
            "js/im-angular/modals/c4CustomMetaDataModalController.js",

            "js/im-angular/admin/logViewController.js",
            "js/im-angular/admin/logViewsController.js",
            "js/im-angular/admin/logAgentController.js",
            "js/im-angular/admin/logAgentsController.js",

            "js/im-angular/admin/monitorAgentController.js",
            "js/im-angular/admin/monitorAgentsController.js",
            "js/im-angular/modals/integrationLandscapeStatusModalController.js",

            //Cards
            "js/gallerel/cards/servicesCardController.js",
            "js/gallerel/cards/transportContractsCardController.js",
            "js/gallerel/cards/contractsCardController.js",


            //Repository
            "js/im-angular/repository/componentTypePickerService.js",
            "js/im-angular/repository/repositoryController.js",
            "js/im-angular/repository/contractController.js",
            "js/im-angular/repository/contractsController.js",
            "js/im-angular/repository/customFieldController.js",
            "js/im-angular/repository/customFieldsController.js",
            "js/im-angular/repository/customMetaDataController.js",
            "js/im-angular/repository/customMetaDataEditorController.js",
            "js/im-angular/repository/customMetaDataDefinitionController.js",
            "js/im-angular/repository/customMetaDataViewController.js",
            "js/im-angular/repository/customMetaDatasController.js",
            "js/im-angular/repository/endPointController.js",
            "js/im-angular/repository/endPointsController.js",
            "js/im-angular/repository/integrationController.js",
            "js/im-angular/repository/integrationsController.js",
            "js/im-angular/repository/messageTypeController.js",
            "js/im-angular/repository/messageTypesController.js",
            "js/gallerel/c4TypeOptions.js",
            "js/im-angular/repository/serviceController.js",
            "js/im-angular/repository/servicesController.js",
            "js/im-angular/repository/systemsController.js",
            "js/im-angular/repository/systemController.js",
            "js/im-angular/repository/articlesController.js",
            "js/im-angular/repository/documentationHealthController.js",
            "js/im-angular/repository/articleDocumentTypesService.js",
            "js/im-angular/repository/articleNamingService.js",
            "js/im-angular/repository/articleTemplateVariablesService.js",
            "js/im-angular/repository/articleTokensService.js",
            "js/im-angular/repository/articlePageContextService.js",
            "js/im-angular/repository/articleApiCollectionsService.js",
            "js/im-angular/repository/articleReservedTagsService.js",
            "js/im-angular/repository/articleMacrosService.js",
            "js/im-angular/repository/articleReferenceHealthService.js",
            "js/im-angular/repository/articleRelationsService.js",
            "js/im-angular/repository/articleCompositeService.js",
            "js/im-angular/repository/articleHistoryService.js",
            "js/im-angular/repository/documentationCardController.js",
            "js/im-angular/repository/articleController.js",
            "js/im-angular/repository/repositoryBaseItemPanelController.js",
            "js/im-angular/repository/mapDiagramGlyphAtlas.js",
            "js/im-angular/repository/mapDiagramWebGlRenderer.js",
            "js/im-angular/repository/mapDiagramInspectionLens.js",
            "js/im-angular/repository/dynamicEditModalController.js",
            "js/im-angular/repository/mapDiagramController.js",
            "js/im-angular/repository/mapsController.js",
            "js/im-angular/repository/mapController.js",
            "js/im-angular/shared/mapifyModalController.js",
            "js/im-angular/shared/mermaidModalController.js",
            "js/im-angular/shared/EntityViewRegistry.js",
            "js/im-angular/shared/EntityViewFields.js",
            "js/im-angular/shared/EntityViewLinks.js",
            "js/im-angular/shared/entityViewModalController.js",
            "js/im-angular/repository/domainController.js",
            "js/im-angular/repository/domainsController.js",
            "js/im-angular/repository/bpmController.js",
            "js/im-angular/repository/bpmsController.js",
            "js/im-angular/repository/bpmDiagramController.js",
            "js/im-angular/managers/ActiveDirectoryGroupsManager.js",
            "js/gallerel/c4DiagramHelpers.js",
            "js/gallerel/c4ImpactInbox.js",
            "js/gallerel/c4SetDetail.js",
            "js/gallerel/c4ImportWizard.js",
            "js/gallerel/c4Assistance.js",
            "js/gallerel/c4DiagramsList.js",
            "js/gallerel/c4DesignerPropertiesPanel.js",
            "js/gallerel/c4DesignerBoundaryToolbox.js",
            "js/gallerel/c4DesignerContextMenu.js",
            "js/gallerel/c4StepsToolbox.js",
            "js/gallerel/c4ConnectorEditor.js",
            "js/gallerel/c4DesignerToolbox.js",
            "js/gallerel/c4DesignerFilterBar.js",
            "js/gallerel/c4DesignerAssistancePanel.js",
            "js/gallerel/c4NavigationModel.js",
            "js/gallerel/c4DiagramSetEditor.js",
            "js/gallerel/c4OperationalStrip.js",
            "js/gallerel/c4EditPropertiesCustomMetadata.js",
            "js/gallerel/c4DiagramSaveHelpers.js",
            "js/gallerel/c4ScopePersistence.js",
            "js/gallerel/c4CompareMermaid.js",
            "js/gallerel/c4LinkManager.js",
            "js/gallerel/c4ArticlePicker.js",
            "js/gallerel/c4EntityResolver.js",
            "js/gallerel/c4CanvasMonitoring.js",
            "js/gallerel/c4CanvasPorts.js",
            "js/gallerel/c4NodeVisuals.js",
            "js/gallerel/c4CanvasLayout.js",
            "js/gallerel/c4FlowFilter.js",
            "js/gallerel/c4InteractiveView.inspectors.js",
            "js/gallerel/c4InteractiveView.boundaries.js",
            "js/gallerel/c4InteractiveView.rendering.js",
            "js/gallerel/c4InteractiveView.wiring.js",
            "js/gallerel/c4InteractiveView.js",
            "lib/jszip/jszip.min.js",
            "js/gallerel/c4DiagramExport.js",
            "js/gallerel/c4MermaidHelpers.js",
            "js/im-angular/repository/c4RelatedDiagramsToolbox.js",
            "js/im-angular/repository/c4diagramsController.js",
            "js/im-angular/repository/c4diagramSetDetailController.js",
            "js/im-angular/repository/c4diagramSetsController.js",
            "js/im-angular/repository/bizTalkC4WizardController.js",
            "js/gallerel/c4PanZoom.js",
            "js/im-angular/repository/c4diagramDetailController.js",
            "js/im-angular/repository/c4diagramDesignerController.js",
            "js/im-angular/repository/c4diagramViewController.js",
            "js/im-angular/repository/c4ArticleEditorController.js",
            "js/im-angular/repository/c4diagramCompareController.js",
            "js/im-angular/repository/c4dynamicInterchangeController.js",
            "js/im-angular/repository/componentTypesController.js",

            // Article browser modals (loaded site-wide so they work on every page
            // that may open them — repository, settings, etc.)
            "js/im-angular/modals/iconPickerModalController.js",
            "js/im-angular/modals/createSnippetFromSelectionModalController.js",
            "js/im-angular/modals/snippetTagMergeModalController.js",
            "js/im-angular/shared/articleLinkPickerModalController.js",
            "js/im-angular/shared/articleBulkDocumentProfileModalController.js",
            "js/im-angular/shared/imagePickerModalController.js",
            "js/im-angular/admin/imageManagerController.js",

            // CustomFields
            "js/im-angular/libraries/im-customFieldsManager.js",
            "js/im-angular/libraries/im-customValuesManager.js"
        };

        /// <summary>
        /// Returns the admin bundle route with adminScripts. Four of the assistant files live here:
        /// markdown, transcript, directives and controller. assistantStore.js, assistantHub.js and
        /// assistantService.js sit in userScripts instead, so a change to the assistant scripts may
        /// touch both lists.
        /// </summary>
        public static (string bundleName, string[] files) ScriptsAdmin()
        {
            return checkBundle("~/weboptimizer/js/GallerelScriptsAdmin.js", adminScripts);
        }

        /// <summary>
        /// C# array initializers allow the trailing comma after the last entry, and it adds no
        /// element, so the array holds exactly the listed paths. FactoryExportHelper.js is listed
        /// ahead of every export controller, and the import, port and log-audit controllers close
        /// the list.
        /// </summary>
        static string[] adminScripts = new string[]
        {

            "/js/im-angular/admin/activeDirectoryGroupController.js",

            "/js/im-angular/managers/AlarmPluginsManager.js",
            "/js/im-angular/managers/ResourceAutoHealingManager.js",
            "/js/im-angular/managers/SearchFieldLinkManager.js",
            "/js/im-angular/managers/FilterGroupsManager.js",
            "/js/im-angular/managers/LogAuditCorrelationManager.js",
            "/js/im-angular/managers/SearchFieldExpressionsManager.js",
            "/js/im-angular/managers/DisplayFieldsManager.js",
            "/js/im-angular/modals/activeDirectoryGroupModalController.js",
            "/js/im-angular/modals/alarmPluginModalController.js",
            "/js/im-angular/modals/searchFieldLinkModalController.js",
            "/js/im-angular/modals/filterGroupModalController.js",
            "/js/im-angular/modals/logAuditCorrelationModalController.js",
            "/js/im-angular/modals/displayFieldModalController.js",
            "/js/im-angular/admin/overviewController.js",
            "/js/im-angular/admin/alarmPluginController.js",
            "/js/im-angular/admin/alarmPluginsController.js",
            "/js/im-angular/admin/applicationController.js",
            "/js/im-angular/admin/applicationsController.js",
            "/js/im-angular/admin/categoryController.js",
            "/js/im-angular/admin/categoriesController.js",
            "/js/im-angular/admin/externalInstanceController.js",
            "/js/im-angular/admin/externalInstancesController.js",
            "/js/im-angular/admin/logDatabaseController.js",
            "/js/im-angular/admin/logDatabasesController.js",
            "/js/im-angular/admin/systemParametersController.js",
            "/js/im-angular/admin/aiSettingsController.js",
            "/js/im-angular/assistant/assistantMarkdown.js",
            "/js/im-angular/assistant/assistantTranscript.js",
            "/js/im-angular/assistant/assistantDirectives.js",
            "/js/im-angular/assistant/assistantController.js",
            "/js/im-angular/admin/manageLicenseController.js",
            "/js/im-angular/admin/downloadAgentsController.js",
            "/js/im-angular/admin/monitorViewController.js",
            "/js/im-angular/admin/monitorViewsController.js",
            "/js/im-angular/admin/rolesController.js",
            "/js/im-angular/admin/roleController.js",
            "/js/im-angular/admin/searchFieldController.js",
            "/js/im-angular/admin/searchFieldsController.js",
            "/js/im-angular/admin/displayFieldConfigurationController.js",
            "/js/im-angular/admin/displayFieldConfigurationsController.js",
            "/js/im-angular/admin/timeIntervalController.js",
            "/js/im-angular/admin/timeIntervalsController.js",
            "/js/im-angular/admin/timeIntervalConfigurationController.js",
            "/js/im-angular/admin/timeIntervalConfigurationsController.js",
            "/js/im-angular/admin/tagsController.js",
            "/js/im-angular/admin/usersController.js",
            "/js/im-angular/admin/userController.js",
            "/js/im-angular/admin/userNotificationsController.js",
            "/js/im-angular/admin/userNotificationController.js",
            "/js/im-angular/admin/activeDirectoryGroupsController.js",
            "/js/im-angular/admin/policiesAndClaimsController.js",
            "/js/im-angular/admin/alarmQueuesController.js",
            "/js/im-angular/admin/stylesheetController.js",
            "/js/im-angular/admin/stylesheetsController.js",
            "/js/im-angular/admin/resourceController.js",
            "/js/im-angular/admin/resourcesController.js",


            "/js/im-angular/export/FactoryExportHelper.js",
            "/js/im-angular/export/exportIntegrationsController.js",
            "/js/im-angular/export/exportServicesController.js",
            "/js/im-angular/export/exportContractsController.js",
            "/js/im-angular/export/exportEndPointsController.js",
            "/js/im-angular/export/exportMessageTypesController.js",
            "/js/im-angular/export/exportSystemsController.js",
            "/js/im-angular/export/exportCustomFieldsController.js",
            "/js/im-angular/export/exportCustomMetaDatasController.js",
            "/js/im-angular/export/exportArticlesController.js",
            "/js/im-angular/export/exportLogViewsController.js",
            "/js/im-angular/export/exportRolesController.js",
            "/js/im-angular/export/exportUsersController.js",

            "/js/im-angular/import/importController.js",
            "/js/im-angular/admin/port/portUploadController.js",
            "/js/im-angular/admin/port/portImportController.js",
            "/js/im-angular/logAudit/logAuditController.js",
        };

        public static (string bundleName, string[] files) ScriptsJquery()
        {
            return checkBundle("~/weboptimizer/js/jquery.js", jQueryFiles);
        }

        /// <summary>
        /// jQuery comes first because toastr, jquery.fileDownload, jquery.floatThead and jQuery UI
        /// all build on the jQuery object, which must exist when their code runs. toastr is pinned
        /// to its .min file by a literal rather than through _useMin.
        /// </summary>
        static string[] jQueryFiles = new string[]
        {
              $"/lib/jquery/jquery{_useMin}.js",
              "/lib/toastr.js/toastr.min.js",
              $"/lib/jquery.fileDownload/jquery.fileDownload{_useMin}.js",
              $"/js/jquery.floatThead/jquery.floatThead{_useMin}.js",
              $"/lib/jqueryui/jquery-ui{_useMin}.js"
        };

        /// <summary>
        /// Returns the base bundle route with baseScripts.
        /// </summary>
        public static (string bundleName, string[] files) ScriptsBase()
        {
            return checkBundle("~/weboptimizer/js/scripts.js", baseScripts);
        }

        /// <summary>
        /// Popper precedes Bootstrap because Bootstrap's dropdowns and tooltips use Popper. moment
        /// precedes daterangepicker because daterangepicker uses moment. The vis-data, EJ2 and D3
        /// entries are literal .min paths and do not depend on _useMin. The trailing comma after
        /// the D3 entry adds no element.
        /// </summary>
        static string[] baseScripts = new string[]
        {
            $"/lib/popper.js/umd/popper{_useMin}.js",
            $"/lib/bootstrap/js/bootstrap{_useMin}.js",
            $"/js/jsTree/jstree{_useMin}.js",
            $"/lib/moment.js/moment{_useMin}.js",
            $"/js/gallerel/Variables{_useMin}.js",
            $"/js/daterangepicker/daterangepicker{_useMin}.js",
            "/js/gallerel/vis-data/vis-data.min.js",
            $"/js/vis-timeline-graph2d/vis-timeline-graph2d{_useMin}.js",
            $"/js/base64/base64{_useMin}.js",
            $"/lib/javascript-detect-element-resize/detect-element-resize{_useMin}.js",
            $"/js/scripts/Scripts{_useMin}.js",
            $"/lib/summernote/summernote-bs4{_useMin}.js",
            $"/lib/mustache.js/mustache{_useMin}.js",
            // Syncfusion EJ2 — used by c4DesignerContextMenu/Toolbox
            "/js/ej2/ej2.min.js",
            // D3.js — force-directed layout for the C4 Map designer
            "/lib/d3/d3.min.js",
        };

        /// <summary>
        /// Returns the CodeMirror script route with CodeMirrorJsFiles. StylesCodeMirror supplies
        /// the matching stylesheets under a separate route.
        /// </summary>
        public static (string bundleName, string[] files) ScriptsCodeMirrorJs()
        {
            return checkBundle("~/weboptimizer/js/codemirror.js", CodeMirrorJsFiles);
        }

        /// <summary>
        /// codemirror.min.js must stay first: each mode and addon file after it registers itself on
        /// the CodeMirror global as it runs, and that fails if the core has not loaded yet. The
        /// liquid mode and the show-invisibles addon come from /js rather than /lib, so updating
        /// the packages under /lib leaves those two untouched.
        /// </summary>
        static string[] CodeMirrorJsFiles = new string[]
        {
            $"/lib/codemirror/codemirror{_useMin}.js",
            $"/lib/codemirror/mode/javascript/javascript{_useMin}.js",
            $"/js/codemirror/mode/liquid/liquid{_useMin}.js",
            $"/lib/codemirror/mode/sql/sql{_useMin}.js",
            $"/lib/codemirror/mode/xml/xml{_useMin}.js",
            $"/lib/codemirror/mode/markdown/markdown{_useMin}.js",
            $"/lib/codemirror/addon/edit/matchbrackets{_useMin}.js",
            $"/js/codemirror/addon/cm-show-invisibles/show-invisibles{_useMin}.js",
            $"/lib/codemirror/addon/hint/show-hint{_useMin}.js",
            $"/lib/codemirror/addon/hint/javascript-hint{_useMin}.js",
            $"/lib/codemirror/addon/hint/xml-hint{_useMin}.js",
            $"/lib/codemirror/addon/display/rulers{_useMin}.js",
            $"/lib/codemirror/addon/display/autorefresh{_useMin}.js",
            $"/lib/codemirror/addon/display/fullscreen{_useMin}.js",
            $"/lib/codemirror/addon/dialog/dialog{_useMin}.js",
            $"/lib/codemirror/addon/scroll/annotatescrollbar{_useMin}.js",
            $"/lib/codemirror/addon/search/jump-to-line{_useMin}.js",            
            $"/lib/codemirror/addon/search/matchesonscrollbar{_useMin}.js",
            $"/lib/codemirror/addon/search/search{_useMin}.js",
            $"/lib/codemirror/addon/search/searchcursor{_useMin}.js",            
            $"/lib/codemirror/addon/fold/foldcode{_useMin}.js",
            $"/lib/codemirror/addon/fold/foldgutter{_useMin}.js",
            $"/lib/codemirror/addon/fold/brace-fold{_useMin}.js",
            $"/lib/codemirror/addon/fold/comment-fold{_useMin}.js",
            $"/lib/codemirror/addon/fold/indent-fold{_useMin}.js",
            $"/lib/codemirror/addon/fold/markdown-fold{_useMin}.js",
            $"/lib/codemirror/addon/fold/xml-fold{_useMin}.js"
        };

        /// <summary>
        /// Returns the jsPlumb Toolkit bundle route with its file list.
        /// </summary>
        public static (string bundleName, string[] files) ScriptsJsPlumbtoolkit()
        {
            return checkBundle("~/weboptimizer/js/jsplumbtoolkit.js", JsPlumbtoolkit);
        }

        /// <summary>
        /// The core toolkit file is listed first. The drop, Angular 1.x, editable-connectors,
        /// labels, print, search, testing and undo-redo files follow it, so the core's code has run
        /// before any of theirs.
        /// </summary>
        static string[] JsPlumbtoolkit = new string[]
        {
            $"/js/jsPlumb/jsplumbtoolkit{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-drop{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-angular-1.x{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-editable-connectors{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-labels{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-print{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-search{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-testing{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-undo-redo{_useMin}.js"
        };
        #endregion

        #region Styles
        /// <summary>
        /// Returns the base stylesheet route with BaseStyles. AddJsBundle does not suit this list:
        /// its extension check accepts only .js, .jsx, .es5 and .es6, and its content type is
        /// JavaScript.
        /// </summary>
        public static (string bundleName, string[] files) StylesBase()
        {
            return checkBundle("~/weboptimizer/css/gallerelstyle.css", BaseStyles);
        }

        /// <summary>
        /// Later files override earlier ones at equal specificity. The portal's gallerel and
        /// gallerel-xxl sheets come after the third-party styles so they can restyle them. The ej2
        /// fluent sheet is last and always the .min file.
        /// </summary>
        static string[] BaseStyles = new string[]
        {
            $"/css/themes/jstree-im/style{_useMin}.css",
            $"/css/jsplumbtoolKit/jsplumbtoolkit{_useMin}.css",
            $"/css/jsplumbtoolKit/jsplumbtoolkit-editable-connectors{_useMin}.css",
            $"/lib/angular-gridster/angular-gridster{_useMin}.css",
            $"/css/select/select{_useMin}.css",
            $"/lib/jqueryui/jquery-ui{_useMin}.css",
            $"/css/ng-table/ng-table{_useMin}.css",
            $"/css/Chart/Chart{_useMin}.css",
            $"/css/vis-timeline-graph2d/vis-timeline-graph2d{_useMin}.css",
            $"/css/gallerel/gallerel-vis-timeline-graph2d{_useMin}.css",
            $"/lib/angularjs-slider/rzslider{_useMin}.css",
            $"/lib/summernote/summernote-bs4{_useMin}.css",
            $"/css/gallerel/gallerel{_useMin}.css",
            $"/css/gallerel/gallerel-xxl{_useMin}.css",
            $"/lib/toastr.js/toastr{_useMin}.css",
            // Syncfusion EJ2 Fluent theme — powers the native <ejs-contextmenu>
            // and other EJ2 components used by the C4 Map designer.
            "/css/ej2/styles/fluent.min.css"
        };

        /// <summary>
        /// Returns the CodeMirror stylesheet route. The liquid mode sheet and each addon sheet here
        /// (dialog, fullscreen, matchesonscrollbar, show-hint, foldgutter) pair with a script of
        /// the same name in CodeMirrorJsFiles, so adding or dropping one of these means editing
        /// both lists.
        /// </summary>
        public static (string bundleName, string[] files) StylesCodeMirror()
        {
            return checkBundle("~/weboptimizer/css/codemirror.css", CodeMirrorCSSFiles);
        }
        /// <summary>
        /// codemirror.min.css comes first so the mode and addon sheets after it can override its
        /// rules at equal specificity.
        /// </summary>
        static string[] CodeMirrorCSSFiles = new string[]
        {
            $"/lib/codemirror/codemirror{_useMin}.css",
            $"/css/codemirror/mode/liquid/liquid{_useMin}.css",
            $"/lib/codemirror/addon/dialog/dialog{_useMin}.css",
            $"/lib/codemirror/addon/display/fullscreen{_useMin}.css",
            $"/lib/codemirror/addon/search/matchesonscrollbar{_useMin}.css",
            $"/lib/codemirror/addon/hint/show-hint{_useMin}.css",
            $"/lib/codemirror/addon/fold/foldgutter{_useMin}.css"
        };

        /// <summary>
        /// Returns the print stylesheet route with its one-file list, which is stored readonly like
        /// the banner and Chart.js lists.
        /// </summary>
        public static (string bundleName, string[] files) StylesPrint()
        {
            return checkBundle("~/weboptimizer/css/print.css", StylePrintCSSFiles);
        }

        /// <summary>
        /// This resolves to "/css/gallerel/print/print.min.css".
        /// </summary>
        static readonly string[] StylePrintCSSFiles = new string[]
        {
            $"/css/gallerel/print/print{_useMin}.css"
        };
        #endregion

        #region Helper methods
        /// <summary>
        /// Returns its two arguments as a tuple, unchanged. No path is checked, resolved or copied,
        /// and a null name or null array passes straight through. Because the accessors call it
        /// with stored static arrays, everyone calling the same accessor shares one array.
        /// </summary>
        static (string, string[]) checkBundle(string strBundleName, string[] arrBundleContent)
        {
            return (strBundleName, arrBundleContent);
        }
        #endregion
        /// <summary>
        /// Add a JavaScript bundle using WebOptimizer.
        /// Minify scripts when settings.CodeSettings.MinifyCode is true.
        /// Headers: X-Content-Type-Options, nosniff.
        /// Combine all scripts into one file to reduce number of Web Requests.
        /// </summary>
        public static WebOptimizer.IAsset AddJsBundle(
            this WebOptimizer.IAssetPipeline pipeline, string route, WebOptimizer.Processors.JsSettings settings,
            params string[] sourceFiles)
        {
            // settings and settings.CodeSettings must not be null, since this line reads both
            // before any bundle is added. When MinifyCode is false, entries whose path already
            // names a .min file are still served as those files, because _useMin is fixed. Only
            // unsuffixed files, such as fontAwesomeConfig.js, reach the browser as written.
            if (settings.CodeSettings.MinifyCode)
            {
                // Both branches build the same chain, and only this one ends with
                // MinifyJavaScript. A change to the content type, extension list or header must
                // therefore be made in both branches. Concatenate runs before minification, so the
                // minifier works on one combined script in source order rather than on separate
                // files.
                return pipeline.AddBundle(route, s_jsContentType, sourceFiles)
                    .EnforceFileExtensions(".js", ".jsx", ".es5", ".es6")
                    .Concatenate()
                    .AddResponseHeader("X-Content-Type-Options", "nosniff")
                    .MinifyJavaScript(settings);
            }
            else
            {
                // Without minification, the files are joined in sourceFiles order and served with
                // the nosniff header. The joined text is not rewritten by a minifier, so each
                // file's names and layout stay as in its source.
                return pipeline.AddBundle(route, s_jsContentType, sourceFiles)
                    .EnforceFileExtensions(".js", ".jsx", ".es5", ".es6")
                    .Concatenate()
                    .AddResponseHeader("X-Content-Type-Options", "nosniff");
            }
        }

        /// <summary>
        /// Unlike the other accessors, this one builds a new one-element array on every call, so
        /// changing the returned array affects only that caller. The path resolves to
        /// "/js/scripts/pluginContentScripts.min.js".
        /// </summary>
        public static (string bundleName, string[] files) GetPluginContentScripts()
        {
            return checkBundle("~/weboptimizer/js/pluginContentScripts.js", new string[]
            {
                $"/js/scripts/pluginContentScripts{_useMin}.js"
            });
        }
    }
}
