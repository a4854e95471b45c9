/*
 * Builds the ordered source-file lists for every script and style bundle of the web client, and
 * registers JavaScript bundles with the WebOptimizer asset pipeline. Each public getter returns a
 * route and its file array as a tuple through checkBundle, which passes both through unchanged. A
 * caller then registers that pair, for scripts through AddJsBundle. All file arrays are built
 * once, during type initialization, from static field initializers that splice _useMin into paths,
 * so _useMin must be initialized before them. AddJsBundle concatenates the files in array order,
 * adds a nosniff header, and minifies the result only when the supplied settings ask for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Gallerel.WebClientCore.Bundles;
using Microsoft.Extensions.DependencyInjection;
using WebOptimizer;
using WebOptimizer.Processors;

namespace Gallerel.WebClientCore.Bundles
{
    /// <summary>
    /// Handle Javascript and CSS Bundling
    /// </summary>
    public static class GallerelBundles
    {
        /// <summary>
        /// Suffix spliced into most library paths so they point at pre-minified copies. For
        /// example, $"/lib/moment.js/moment{_useMin}.js" becomes "/lib/moment.js/moment.min.js".
        /// Static initializers run in textual order, so this field must stay above every array that
        /// uses it. An array declared earlier would read it while it is still null, and
        /// interpolating null yields an empty string, giving "moment.js" instead. Paths written
        /// with a literal .min, such as toastr, EJ2, D3, vis-data and jszip, ignore this field.
        /// </summary>
        static readonly string _useMin = ".min";

        /// <summary>
        /// Chart JS
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptChartJs()
        {
            // The local is the static array itself, not a copy. The returned tuple therefore
            // shares that array with every later call, so any change a caller makes to it is seen
            // by all of them.
            string[] arrBundleContent = ScriptChartJSFiles;

            // Yields ("~/weboptimizer/js/Chart.js", ["/lib/Chart.js/chart.min.js"]). The first
            // element is the URL the bundle is served at; every getter here uses a different
            // route, so each maps to its own asset.
            return (checkBundle("~/weboptimizer/js/Chart.js", arrBundleContent));
        }

        /// <summary>
        /// One-element list. The charting library gets a route of its own instead of joining a
        /// larger bundle, and _useMin selects its pre-minified copy.
        /// </summary>
        static readonly string[] ScriptChartJSFiles = // HomeController
            [
                // https://www.chartjs.org/docs/latest 
               $"/lib/Chart.js/chart{_useMin}.js"
            ];

        /// <summary>
        /// Mermaid, which draws the diagrams of the pages' Mermaid markup, on a route of its own like Chart JS.
        /// </summary>
        public static (string outputUrl, string[] scripts) ScriptMermaidJs()
            => checkBundle("~/weboptimizer/js/mermaid.js", ScriptMermaidJSFiles);

        static readonly string[] ScriptMermaidJSFiles =
            [
                // https://mermaid.js.org
                $"/lib/mermaid/mermaid{_useMin}.js"
            ];

        /// <summary>
        /// Gets the bundle name and bundle javascript files
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptFontAwesomeJs()   // HomeController
        {
            // Same pattern as the other getters: the shared static array is passed on as it is,
            // with nothing filtered or copied.
            string[] arrBundleContent = ScriptFontAwesomeJSFiles;

            // Yields the fontawesome.js route paired with two files, configuration first and the
            // icon library second, which AddJsBundle would concatenate in that order.
            return (checkBundle("~/weboptimizer/js/fontawesome.js", arrBundleContent));
        }

        /// <summary>
        /// The configuration script must stay ahead of the library. Concatenation keeps array
        /// order, so its settings are already in place when the library's code runs further down
        /// the same file.
        /// </summary>
        static readonly string[] ScriptFontAwesomeJSFiles = // HomeController
            [
                // First: Configuration                
                "/js/gallerel/fontAwesomeConfig.js",

                // Second - Full Style
                $"/js/fontawesome/all{_useMin}.js"
            ];


        /// <summary>
        /// Gets the bundle name and bundle javascript files
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptBanner()   // HomeController
        {
            // The banner list is read as is; its single entry is the only content of this bundle.
            string[] arrBundleContent = ScriptBannerJSFiles;

            // Route "~/weboptimizer/js/UpdateNoticeBanner.js" serves the one banner script, kept
            // apart so pages that need only the banner can load it alone.
            return (checkBundle("~/weboptimizer/js/UpdateNoticeBanner.js", arrBundleContent));
        }

        /// <summary>
        /// Uses an interpolated string with nothing spliced in, so the path is exactly as written.
        /// </summary>
        static readonly string[] ScriptBannerJSFiles =
        [
            // Update Information Banner (Admin panel)
            $"/js/gallerel/Banner/UpdateNoticeBanner.js",
        ];


        /// <summary>
        /// Gets the bundle name and bundle javascript files
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsUser() // "~/user")
        {
            // The largest list, the shared client application, is passed through without change.
            string[] arrBundleContent = userScripts;

            // Served under the route GallerelScripts.js. Since all of userScripts becomes one
            // concatenated file, one file failing at load time can stop the code after it in the
            // same response.
            return (checkBundle("~/weboptimizer/js/GallerelScripts.js", arrBundleContent));
        }

        /// <summary>
        /// Gets the repository bundle name and bundle javascript files
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsRepository()
        {
            // Repository pages get their own list, served separately from the shared user bundle.
            string[] arrBundleContent = repositoryScripts;

            // Route GallerelScriptsRepository.js. Nothing in this class merges it with the user
            // bundle, so the two stay separate responses.
            return (checkBundle("~/weboptimizer/js/GallerelScriptsRepository.js", arrBundleContent));
        }

        /// <summary>
        /// Gets the administration bundle name and bundle javascript files
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsAdmin()
        {
            // The administration list, passed on unchanged like the others.
            string[] arrBundleContent = adminScripts;

            // Route GallerelScriptsAdmin.js pairs with adminScripts: managers, modals, admin
            // controllers, export, import and audit screens.
            return (checkBundle("~/weboptimizer/js/GallerelScriptsAdmin.js", arrBundleContent));
        }

        /// <summary>
        /// jQuery and jQuery plugins
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsJquery()
        {
            // jQuery and its plugins travel together so the plugins always come after the core
            // library in one file.
            string[] arrBundleContent = jQueryFiles;

            // Route jquery.js. Its first entry is the jQuery core, so the plugin files that follow
            // it in the same concatenated output run after it.
            return (checkBundle("~/weboptimizer/js/jquery.js", arrBundleContent));
        }

        /// <summary>
        /// Base scripts
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsBase()
        {
            // The base library list, passed through like every other list.
            string[] arrBundleContent = baseScripts;

            // Route scripts.js carries Popper, Bootstrap, jsTree, Moment, the date-range picker,
            // the vis timeline, Summernote, Mustache, EJ2 and D3, in that order.
            return (checkBundle("~/weboptimizer/js/scripts.js", arrBundleContent));
        }

        /// <summary>
        /// CodeMirror scripts
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsCodeMirrorJs()
        {
            // The editor core and its modes and add-ons are returned as one list.
            string[] arrBundleContent = CodeMirrorJsFiles;

            // Route codemirror.js. The core sits first in the array, so modes and add-ons
            // concatenated after it can attach to it.
            return (checkBundle("~/weboptimizer/js/codemirror.js", arrBundleContent));
        }

        /// <summary>
        /// JS Plumb toolkit scripts
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) ScriptsJsPlumbtoolkit()
        {
            // The diagram toolkit and its plugins are returned as one list.
            string[] arrBundleContent = JsPlumbtoolkit;

            // Route jsplumbtoolkit.js serves the toolkit core first, followed by its plugin files
            // in array order.
            return (checkBundle("~/weboptimizer/js/jsplumbtoolkit.js", arrBundleContent));
        }

        /// <summary>
        /// Order decides load order, because concatenation keeps array order. Angular core comes
        /// first, then its modules and third-party directives, then gallerelApp.js. After that come
        /// the common services, REST services, helpers, managers, modals, directives, views and
        /// widgets. A file that uses something at load time must stay below the file that provides
        /// it. Unlike the readonly arrays, this field and the following lists are plain static
        /// fields.
        /// </summary>
        static string[] userScripts =
        [
                // First: Angular JS - Include all modules or no modules will work at all
                $"/lib/angular.js/angular{_useMin}.js",

                $"/lib/angular-sanitize/angular-sanitize{_useMin}.js",

                $"/lib/angular-cookies/angular-cookies{_useMin}.js",

                $"/lib/angular-resource/angular-resource{_useMin}.js",

                $"/js/angular-bind-html-compile/angular-bind-html-compile{_useMin}.js",

                $"/lib/angular-ui-bootstrap/ui-bootstrap-tpls{_useMin}.js",

                $"/lib/angular-gridster/angular-gridster{_useMin}.js",

                // AngularJS binding for Summernote javascript editing
                $"/lib/angular-summernote/angular-summernote{_useMin}.js",

                $"/js/ng/ng-file-upload-shim{_useMin}.js", // inject before ng-summernote

                  $"/lib/angular-ui-slider/slider{_useMin}.js",
                  $"/lib/angularjs-slider/rzslider{_useMin}.js",
                    "/js/select/select.es5.js",
                  $"/js/ng/ng-table{_useMin}.js",
                  $"/js/ng/ng-file-upload{_useMin}.js",
                  $"/js/ng/ng-jsonpath{_useMin}.js",

                $"/js/im-angular/integrationManagerEnums.js",
                $"/js/gallerel/iconUrls.js",

                $"/js/im-angular/libraries/im-scroller.js",

                $"/js/double-scroll-bars/double-scroll-bars{_useMin}.js",

                // Sortable lists
                $"/lib/angular-ui-sortable/sortable{_useMin}.js",

                // Changes textarea to code mirror
                $"/lib/angular-ui-codemirror/ui-codemirror{_useMin}.js",

            // Autofields
            "/js/autoField/autofields.js",
            "/js/autoField/autofields-bootstrap.js",
            "/js/im-angular/libraries/im-autoFields.js",

            // Animate
            $"/lib/angular-animate/angular-animate{_useMin}.js",

            // Readmore
            $"/js/im-angular/libraries/valritoReadmore.js",
            $"/js/im-angular/libraries/valritoTextSelection.js",
            $"/js/im-angular/libraries/valritoGridLayout.js",

                // Gallerel Main App
                $"/js/im-angular/gallerelApp.js",

                // Indeterminate checkbox support
                $"/js/im-angular/libraries/im-indeterminate.js",

                // Shared component type modal service
                $"/js/im-angular/shared/MapifyModalService.js",
                $"/js/im-angular/shared/MermaidModalService.js",

                // In-app assistance
                $"/js/im-angular/assistant/assistantStore.js",
                // SignalR's browser client, which assistantHub.js connects to /hubs/mcpchat with
                $"/lib/microsoft-signalr/signalr{_useMin}.js",
                $"/js/im-angular/assistant/assistantHub.js",
                $"/js/im-angular/assistant/assistantService.js",

                // Shared entity view modal service
                $"/js/im-angular/shared/EntityViewModalService.js",

                // Gallerel Common services
                $"/js/gallerel/services/nCommon.js",

                // Client-side article HTML sanitizer
                $"/js/gallerel/services/articleHtmlSanitizer.js",

                // Client-side agent-template renderer
                $"/js/gallerel/services/agentTemplateRenderer.js",

                // Sandboxed article frame
                $"/js/gallerel/services/sandboxedFrame.js",

                // Shared application-agent helpers
                $"/js/gallerel/services/nAgent.js",

                // Client-side permission evaluator
                $"/js/gallerel/services/nPermissions.js",

                // WebClientCore InfoVersion parsing (IM default links).
                $"/js/gallerel/services/nVersion.js",

                $"/js/gallerel/services/nClaimTypeMap.js",

                // Shared batch-runner progress model
                $"/js/gallerel/services/nBatchRunner.js",

            // Gallerel rest base services
            $"/js/im-angular/webApiService.js",
                $"/js/im-angular/multiCheckService.js",
                $"/js/im-angular/hardDeleteBatchService.js",
                $"/js/im-angular/formPendingService.js",
                $"/js/im-angular/withSelectedBatchService.js",
                $"/js/im-angular/licenseLimitService.js",
                $"/js/im-angular/simplePagerService.js",
            $"/js/im-angular/c4ApiService.js",
                $"/js/im-angular/repository/articleDocumentTypesService.js",
                $"/js/im-angular/repository/generationSourcesService.js",
            $"/js/im-angular/articleApiService.js",
            $"/js/im-angular/webClientService.js",
            $"js/gallerel/textHighlighter.js",
            $"js/gallerel/c4ArticlePicker.js",
            $"/js/im-angular/articleViewerService.js",
            $"/js/im-angular/articleBadgeService.js",

                $"/js/im-angular/libraries/im-apiMessageManager.js",
                $"/js/im-angular/libraries/im-beforeUnload.js",

                // Compact toolbar manager
                $"/js/im-angular/libraries/im-compactToolbar.js",

                $"/js/gallerelToolbox/gallerelToolbox.js",

                // Shared helpers
                $"/js/im-angular/helpers/ConfigItemTypeHelper.js",
                $"/js/im-angular/helpers/DirectionHelper.js",
                $"/js/im-angular/helpers/FilterGroupHelper.js",
                $"/js/im-angular/helpers/LogViewSeedHelper.js",
                $"/js/im-angular/helpers/MessageEncodingHelper.js",
                $"/js/im-angular/helpers/Select2Helper.js",
                $"/js/im-angular/helpers/TagsHelper.js",
                $"/js/im-angular/helpers/SplitPaneHelper.js",
                $"/js/im-angular/helpers/SelectDirectors.js",

                // Managers
                $"/js/im-angular/managers/ModalManager.js",
                $"js/im-angular/managers/DuplicateManager.js",
                $"js/im-angular/modals/duplicateModalController.js",
                $"/js/im-angular/managers/FindRelatedManager.js",
                $"/js/im-angular/managers/ViewRawMessageManager.js",
                $"/js/im-angular/managers/RepairMessageManager.js",
                $"/js/im-angular/managers/ResendMessageManager.js",
                $"/js/im-angular/managers/ResourceMetricsManager.js",
                $"/js/im-angular/managers/DropdownMenuManagers.js",
                $"/js/im-angular/managers/BpmGroupSearchManager.js",

                // Parts
                $"/js/im-angular/parts/inputClipboardPartController.js",
                $"/js/im-angular/parts/customMetaDataFilterController.js",

                // Modals
                $"/js/im-angular/modals/viewRawMessageModalController.js",
                $"/js/im-angular/modals/repairMessageModalController.js",
                $"/js/im-angular/modals/resendMessageModalController.js",
                $"/js/im-angular/modals/resourceMetricsModalController.js",
                $"/js/im-angular/modals/findRelatedModalController.js",
                $"/js/im-angular/modals/blankModalController.js",
                $"/js/im-angular/modals/bulkCommentModalController.js",
                $"/js/im-angular/modals/manageTagsModalController.js",
                $"/js/im-angular/modals/componentTypeEditModalController.js",
                $"/js/im-angular/modals/printSettingsModalController.js",

                // Directives
                $"/js/im-angular/libraries/im-reindexModalManager.js",
                $"/js/im-angular/libraries/im-dateValidDirective.js",
                $"/js/im-angular/libraries/im-chartManager.js",
                $"/js/im-angular/libraries/im-logPointStatisticsManager.js",
                $"/js/im-angular/libraries/im-searchFieldsManager.js",
                $"/js/im-angular/modals/eventToTransportContractModalController.js",
                $"/js/im-angular/managers/EventToSearchFieldManager.js",
                $"/js/im-angular/modals/eventToSearchFieldModalController.js",

                $"/js/gallerel/directives/nMaxlength.js",
                $"/js/gallerel/directives/nHideIfEmpty.js",
                $"/js/gallerel/directives/nDraggableModal.js",
                $"/js/gallerel/directives/nWebClientBaseUrl.js",
                $"/js/gallerel/directives/nMergeView.js",
                $"/js/gallerel/directives/nSplitPane.js",
                $"/js/gallerel/directives/nTableDirectives.js",

                $"/js/im-angular/libraries/im-hrefWebSiteDirective.js",
                $"/js/gallerel/services/textLinks.js",
                $"/js/im-angular/libraries/im-customMetaDataInlineEditor.js",
                $"/js/im-angular/libraries/im-numericDirective.js",
                $"/js/im-angular/libraries/im-componentTypeIconDirective.js",
                $"/js/im-angular/libraries/ngThumb.js",
                $"/js/im-angular/libraries/ngFocus.js",
                $"/js/im-angular/libraries/im-selectOnClick.js",

                // Tabs
                $"/js/im-angular/tabs/integrationLandscapeTabController.js",

                // Log Views
                $"/js/im-angular/logViewController.js",
                $"/js/im-angular/bpmLogViewController.js",
                $"/js/im-angular/bpmSearchController.js",
                $"/js/im-angular/c4LogViewController.js",

                // Log Views
                $"/js/im-angular/logViewsController.js",

                // Monitor Views
                $"/js/im-angular/monitorViewController.js",
                $"/js/im-angular/monitorTimelineChartController.js",
                $"/js/im-angular/monitorViewsController.js",

                // Status Page
                $"/js/im-angular/statusController.js",

                // Header Search
                $"/js/im-angular/headerSearchController.js",

                // Dashboard
                $"/js/im-angular/dashboardController.js",

                // Message Details
                $"/js/im-angular/messageDetailsController.js",

                // Resource message history details
                $"/js/im-angular/resourceHistoryDetailsController.js",

                // Resource Details
                $"/js/im-angular/resourceDetailsController.js",

                // Widgets
                $"/js/im-angular/widget/auditLogs.js",
                $"/js/im-angular/widget/logViews.js",
                $"/js/im-angular/widget/monitorViews.js",
                $"/js/im-angular/widget/other.js",
                $"/js/im-angular/widget/repository.js",
                $"/js/im-angular/widget/customJsonCountController.js",

                // Shared diff engine (used by Snippets tab and View Raw Diff mode)
                $"/lib/jsdiff/diff{_useMin}.js",
                $"/js/gallerel/services/diffRenderService.js",

                $"/js/gallerel/services/gallerelSearchService.js",
                $"/js/gallerel/services/editorFindService.js",
                $"/js/im-angular/parts/ViewRawMessageEditorController.js"
        ];

        /// <summary>
        /// Repository screens in dependency-minded order. Managers come first, then modals, agent
        /// controllers and cards, then repository, entity-view, BPM and C4 scripts. Third-party
        /// pieces sit next to what uses them: jszip.min.js stays directly ahead of
        /// c4DiagramExport.js, and the c4InteractiveView part files come before
        /// c4InteractiveView.js. The two custom-field libraries close the list, so they are served
        /// only with the repository bundle.
        /// </summary>
        static string[] repositoryScripts =
        [
            // Manager translates controller calls (from http) to service calls, quicker to sync data

            // Manager - Repository
            $"js/gallerel/managers/RepositoryManagers.js",

            // Manager - EndPoints
            $"js/im-angular/managers/EndPointsManager.js",

            // Manager - Services
            $"js/im-angular/managers/ServicesManager.js",

            // Manager - Contracts
            $"js/im-angular/managers/ContractsManager.js",

            // Manager - Transport Contracts
            $"js/im-angular/managers/TransportContractsManager.js",

            // Manager - Custom Fields
            $"js/im-angular/managers/CustomFieldsManager.js",

            // Manager - CustomMetaData
            $"js/im-angular/managers/CustomMetaDataManager.js",

            // Shared component-type metadata bridges
            $"js/im-angular/managers/CustomMetaDataBridge.js",
            $"js/im-angular/managers/CustomMetaDataDefinitionBridge.js",

            $"js/im-angular/managers/CustomMetaDataDefinitionLoader.js",

            // Manager - SplitEditor
            $"js/im-angular/managers/SplitEditorManager.js",

            // Manager - Stylesheets
            $"js/im-angular/managers/StylesheetManager.js",

            // Manager - EditSystem
            $"js/im-angular/managers/EditSystemManager.js",

            // Manager - EditIntegration
            $"js/im-angular/managers/EditIntegrationManager.js",

            // Manager - EditService
            $"js/im-angular/managers/EditServiceManager.js",

            // Manager - EditContract
            $"js/im-angular/managers/EditContractManager.js",

            // Manager - Resources
            $"js/im-angular/managers/ResourcesManager.js",

            // Modals
            $"js/gallerel/modals/integrationModalController.js",
            $"js/gallerel/modals/systemModalController.js",
            $"js/gallerel/modals/domainModalController.js",
            $"js/gallerel/modals/messageTypeModalController.js",
            $"js/im-angular/modals/messageTypesByNameModalController.js",
            $"js/im-angular/modals/serviceModalController.js",
            $"js/im-angular/modals/endPointModalController.js",
            $"js/im-angular/modals/contractModalController.js",
            $"js/im-angular/modals/customFieldModalController.js",
            $"js/im-angular/modals/transportContractModalController.js",
            $"js/im-angular/modals/editSystemModalController.js",
            $"js/im-angular/modals/c4EditPropertiesModalController.js",
            $"js/im-angular/modals/editIntegrationModalController.js",
            $"js/im-angular/modals/editServiceModalController.js",
            $"js/im-angular/modals/editDomainModalController.js",
            $"js/im-angular/modals/editBPMModalController.js",
            $"js/im-angular/modals/editContractModalController.js",
            $"js/im-angular/modals/editRepositoryItemModalController.js",
            $"js/im-angular/modals/resourceModalController.js",

            $"js/gallerel/modals/categoryModalController.js",
            $"js/gallerel/modals/applicationModalController.js",
            $"js/im-angular/modals/logViewModalController.js",
            $"js/im-angular/modals/monitorViewModalController.js",
            $"js/im-angular/modals/c4DiagramSetsModalController.js",

            $"js/im-angular/modals/c4CustomMetaDataModalController.js",

            $"js/im-angular/modals/roleModalController.js",

            // Log Views
            $"js/im-angular/admin/logViewController.js",
            $"js/im-angular/admin/logViewsController.js",

            // Agent - Log Agent
            $"js/im-angular/admin/logAgentController.js",
            $"js/im-angular/admin/logAgentsController.js",

            $"js/im-angular/admin/logAgentHardDeleteModalController.js",
            $"js/im-angular/modals/logStatusCodesModalController.js",

            // Agent - Monitoring Agent
            $"js/im-angular/admin/monitorAgentController.js",
            $"js/im-angular/admin/monitorAgentsController.js",

            // Modals
            $"js/im-angular/modals/integrationLandscapeStatusModalController.js",

            // Cards
            $"js/gallerel/cards/servicesCardController.js",
            $"js/gallerel/cards/transportContractsCardController.js",
            $"js/gallerel/cards/contractsCardController.js",

            // Repository
            $"js/im-angular/repository/componentTypePickerService.js",
            $"js/im-angular/repository/repositoryController.js",
            $"js/im-angular/repository/contractController.js",
            $"js/im-angular/repository/contractsController.js",
            $"js/im-angular/repository/customFieldController.js",
            $"js/im-angular/repository/customFieldsController.js",
            // CustomMetaData
            $"js/im-angular/repository/customMetaDataController.js",
            $"js/im-angular/repository/customMetaDataEditorController.js",
            $"js/im-angular/repository/customMetaDataDefinitionController.js",
            $"js/im-angular/repository/customMetaDataViewController.js",
            $"js/im-angular/repository/customMetaDatasController.js",

            $"js/im-angular/repository/endPointController.js",
            $"js/im-angular/repository/endPointsController.js",
            $"js/im-angular/repository/integrationController.js",
            $"js/im-angular/repository/integrationsController.js",
            $"js/im-angular/repository/messageTypeController.js",
            $"js/im-angular/repository/messageTypesController.js",
            "js/gallerel/c4TypeOptions.js",

            $"js/im-angular/repository/serviceController.js",
            $"js/im-angular/repository/servicesController.js",
            $"js/im-angular/repository/systemsController.js",
            $"js/im-angular/repository/systemController.js",
            $"js/im-angular/repository/repositoryHardDeleteModalController.js",
            $"js/im-angular/repository/articlesController.js",
            $"js/im-angular/repository/documentationHealthController.js",
            $"js/im-angular/repository/articleNamingService.js",
            $"js/im-angular/repository/articleTemplateVariablesService.js",
            $"js/im-angular/repository/articleTokensService.js",
            $"js/im-angular/repository/articlePageContextService.js",
            $"js/im-angular/repository/articleApiCollectionsService.js",
            $"js/im-angular/repository/articleReservedTagsService.js",
            $"js/im-angular/repository/articleMacrosService.js",
            $"js/im-angular/repository/articleReferenceHealthService.js",
            $"js/im-angular/repository/articleRelationsService.js",
            $"js/im-angular/repository/articleCompositeService.js",
            $"js/im-angular/repository/articleCompareService.js",
            $"js/im-angular/repository/articleHistoryService.js",
            $"js/im-angular/repository/documentationCardController.js",
            $"js/im-angular/repository/articleController.js",
            // Map
            $"js/im-angular/repository/repositoryBaseItemPanelController.js",
            "js/im-angular/repository/mapDiagramGlyphAtlas.js",
            "js/im-angular/repository/mapDiagramWebGlRenderer.js",
            "js/im-angular/repository/mapDiagramInspectionLens.js",
            "js/im-angular/repository/dynamicEditModalController.js",
            "js/im-angular/repository/mapDiagramController.js",
            "js/im-angular/repository/mapsController.js",
            "js/im-angular/repository/mapController.js",
            "js/im-angular/shared/mapifyModalController.js",
            "js/im-angular/shared/mermaidModalController.js",

            // EntityView
            $"js/im-angular/shared/EntityViewRegistry.js",
            $"js/im-angular/shared/EntityViewFields.js",
            $"js/im-angular/shared/EntityViewLinks.js",
            $"js/im-angular/shared/entityViewModalController.js",
            // Domain
            $"js/im-angular/repository/domainController.js",
            $"js/im-angular/repository/domainsController.js",
            // BPM
            $"js/im-angular/repository/bpmController.js",
            $"js/im-angular/repository/c4DiagramSetSelectorService.js",
            $"js/im-angular/modals/c4GenerateFromBpmModalController.js",
            $"js/im-angular/repository/bpmsController.js",
            $"js/im-angular/repository/bpmDiagramController.js",
            $"js/im-angular/modals/selectServiceModalController.js",
            $"js/im-angular/modals/selectBPMModalController.js",

            $"js/im-angular/managers/ActiveDirectoryGroupsManager.js",
            "js/gallerel/c4DiagramHelpers.js",
            "js/gallerel/c4ImpactInbox.js",
            "js/gallerel/c4SetDetail.js",
            "js/gallerel/c4ImportWizard.js",
            "js/gallerel/c4Assistance.js",
            "js/gallerel/c4DiagramsList.js",
            "js/gallerel/c4ModelRules.js",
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
            "js/im-angular/repository/bizTalkRoutePickerService.js",
            "js/im-angular/repository/bizTalkRoutePickerModalController.js",
            "js/im-angular/repository/contentReplaceService.js",
            "js/im-angular/repository/findReplaceModalController.js",
            "js/im-angular/repository/bizTalkArticleRefreshService.js",
            "js/im-angular/repository/bizTalkRefreshOptionsModalController.js",
            "js/im-angular/repository/bizTalkEndPointArticleService.js",
            "js/im-angular/repository/bizTalkIntegrationArticleService.js",
            "js/im-angular/repository/bizTalkSystemArticleService.js",
            "js/gallerel/c4PanZoom.js",
            "js/im-angular/repository/c4diagramDetailController.js",
            "js/im-angular/repository/c4diagramDesignerController.js",
            "js/im-angular/repository/c4diagramViewController.js",
            "js/im-angular/repository/c4ArticleEditorController.js",
            "js/im-angular/repository/c4diagramCompareController.js",
            "js/im-angular/repository/c4dynamicInterchangeController.js",
            "js/im-angular/repository/componentTypesController.js",
            "js/im-angular/repository/componentTypeDetailController.js",
            "js/im-angular/modals/iconPickerModalController.js",

            // Snippets
            "js/im-angular/modals/createSnippetFromSelectionModalController.js",
            "js/im-angular/modals/snippetTagMergeModalController.js",
            "js/im-angular/modals/articleCompareModalController.js",
            "js/im-angular/shared/articleLinkPickerModalController.js",
            "js/im-angular/shared/articleBulkDocumentProfileModalController.js",
            "js/im-angular/shared/imagePickerModalController.js",
            "js/im-angular/admin/imageManagerController.js",

            // Custom Fields - only appears in repository section
            $"js/im-angular/libraries/im-customFieldsManager.js",
            $"js/im-angular/libraries/im-customValuesManager.js"
        ];

        /// <summary>
        /// Administration scripts. Each manager appears before the modals and controllers that
        /// follow it, and the assistant drawer's markdown and transcript helpers precede its
        /// directives and controller. FactoryExportHelper.js comes before every export controller,
        /// so anything they use from it at load time is already defined.
        /// </summary>
        static string[] adminScripts =
        [
            // Manager teanslates controller calls (from http) to service calls, quicker to sync data

            // Active Directory Group
            $"/js/im-angular/admin/activeDirectoryGroupController.js",

            // Manager - AlarmPlugins
            $"/js/im-angular/managers/AlarmPluginsManager.js",

            // Manager - ResourceAutoHealing
            $"/js/im-angular/managers/ResourceAutoHealingManager.js",

            // Manager - SearchFieldLink
            $"/js/im-angular/managers/SearchFieldLinkManager.js",

            // Manager - FilterGroups
            $"/js/im-angular/managers/FilterGroupsManager.js",

            // Manager - LogAuditCorrelation
            $"/js/im-angular/managers/LogAuditCorrelationManager.js",

            // Manager - SearchFieldExpressions
            $"/js/im-angular/managers/SearchFieldExpressionsManager.js",

            // Manager - DisplayFields
            $"/js/im-angular/managers/DisplayFieldsManager.js",

            // Manager - TimeIntervalForm
            $"/js/im-angular/managers/TimeIntervalFormManager.js",

            // Active Directory Group
            $"/js/im-angular/modals/activeDirectoryGroupModalController.js",
            $"/js/im-angular/modals/userModalController.js",

            // TimeInterval
            $"/js/im-angular/modals/timeIntervalModalController.js",

            // Alarm Queue Definition
            $"/js/im-angular/modals/alarmPluginModalController.js",

            // SearchFieldLink
            $"/js/im-angular/modals/searchFieldLinkModalController.js",

            // FilterGroup
            $"/js/im-angular/modals/filterGroupModalController.js",

            // LgAuditCorrelation
            $"/js/im-angular/modals/logAuditCorrelationModalController.js",

            // DisplayField
            $"/js/im-angular/modals/displayFieldModalController.js",

            // Admin
            $"/js/im-angular/admin/overviewController.js",

            // Alarm Queue Definition
            $"/js/im-angular/admin/alarmPluginController.js",
            $"/js/im-angular/admin/alarmPluginsController.js",

            // Applications
            $"/js/im-angular/admin/applicationController.js",
            $"/js/im-angular/admin/applicationsController.js",

            // Category
            $"/js/im-angular/admin/categoryController.js",
            $"/js/im-angular/admin/categoriesController.js",

            // External Instance
            $"/js/im-angular/admin/externalInstanceController.js",
            $"/js/im-angular/admin/externalInstancesController.js",

            // Log Database
            $"/js/im-angular/admin/logDatabaseVersionService.js",
            $"/js/im-angular/admin/logDatabaseController.js",
            $"/js/im-angular/admin/logDatabasesController.js",

            // System Parameters
            $"/js/im-angular/admin/systemParametersController.js",

            // AI Assistance (Overview admin tab)
            $"/js/im-angular/admin/aiSettingsController.js",

            // In-app assistance right-panel drawer
            $"/js/im-angular/assistant/assistantMarkdown.js",
            $"/js/im-angular/assistant/assistantTranscript.js",
            $"/js/im-angular/assistant/assistantDirectives.js",
            $"/js/im-angular/assistant/assistantController.js",

            // Manage License
            $"/js/im-angular/admin/manageLicenseController.js",

            // Download Agents
            $"/js/im-angular/admin/downloadAgentsController.js",

            // Monitor Views
            $"/js/im-angular/admin/monitorViewController.js",
            $"/js/im-angular/admin/monitorViewsController.js",

            // Roles
            $"/js/im-angular/admin/rolesController.js",
            $"/js/im-angular/admin/roleController.js",

            // Search Fields
            $"/js/im-angular/admin/searchFieldController.js",
            $"/js/im-angular/admin/searchFieldsController.js",

            // Display Fields
            $"/js/im-angular/admin/displayFieldConfigurationController.js",
            $"/js/im-angular/admin/displayFieldConfigurationsController.js",

            // Time Intervals
            $"/js/im-angular/admin/timeIntervalController.js",
            $"/js/im-angular/admin/timeIntervalsController.js",
            $"/js/im-angular/admin/timeIntervalConfigurationController.js",
            $"/js/im-angular/admin/timeIntervalConfigurationsController.js",

            // Tags in Administration
            $"/js/im-angular/admin/tagsController.js",

            // Users
            $"/js/im-angular/admin/usersController.js",
            $"/js/im-angular/admin/userController.js",

            // Notifications
            $"/js/im-angular/admin/userNotificationsController.js",
            $"/js/im-angular/admin/userNotificationController.js",

            // Active Directory Groups
            $"/js/im-angular/admin/activeDirectoryGroupsController.js",

            // Policies And Claims
            $"/js/im-angular/admin/policiesAndClaimsController.js",

            // Alarm Queues
            $"/js/im-angular/admin/alarmQueuesController.js",

            // Stylsheets
            $"/js/im-angular/admin/stylesheetController.js",
            $"/js/im-angular/admin/stylesheetsController.js",

            // Resources
            $"/js/im-angular/admin/resourceController.js",
            $"/js/im-angular/admin/resourcesController.js",

            // Export
            $"/js/im-angular/export/FactoryExportHelper.js",
            $"/js/im-angular/export/exportIntegrationsController.js",
            $"/js/im-angular/export/exportServicesController.js",
            $"/js/im-angular/export/exportContractsController.js",
            $"/js/im-angular/export/exportEndPointsController.js",
            $"/js/im-angular/export/exportMessageTypesController.js",
            $"/js/im-angular/export/exportSystemsController.js",
            $"/js/im-angular/export/exportCustomFieldsController.js",
            $"/js/im-angular/export/exportCustomMetaDatasController.js",
            // Articles export
            $"/js/im-angular/export/exportArticlesController.js",
            $"/js/im-angular/export/exportLogViewsController.js",
            $"/js/im-angular/export/exportRolesController.js",
            $"/js/im-angular/export/exportUsersController.js",

            // Import
            $"/js/im-angular/import/importController.js",

            // Port tasks
            $"/js/im-angular/admin/port/portUploadController.js",
            $"/js/im-angular/admin/port/portImportController.js",

            // Log Audit
            $"/js/im-angular/logAudit/logAuditController.js",
        ];

        /// <summary>
        /// jQuery core first, then toastr, fileDownload, floatThead and jQuery UI. The toastr path
        /// has .min written in, so it does not follow _useMin.
        /// </summary>
        static string[] jQueryFiles =
        [
            $"/lib/jquery/jquery{_useMin}.js",
            $"/lib/toastr.js/toastr.min.js",

            // File Download 
            $"/lib/jquery.fileDownload/jquery.fileDownload{_useMin}.js",

            // Floatthead
            $"/js/jquery.floatThead/jquery.floatThead{_useMin}.js",

            $"/lib/jqueryui/jquery-ui{_useMin}.js",
        ];

        /// <summary>
        /// Popper is listed before Bootstrap, because Bootstrap 4 tooltips and popovers rely on it.
        /// Moment precedes the date-range picker, which depends on it. vis-data precedes the
        /// timeline library that consumes it. EJ2 and D3 are always the pre-minified files,
        /// whatever _useMin holds.
        /// </summary>
        static string[] baseScripts =
        [
            // Popper.js is a tooltip and popover positioning engine for twitter bootstrap
            $"/lib/popper.js/umd/popper{_useMin}.js",

            // Bootstrap
            $"/lib/bootstrap/js/bootstrap{_useMin}.js",

            // JS Tree
            $"/js/jsTree/jstree{_useMin}.js",

            // Moment
            $"/lib/moment.js/moment{_useMin}.js",

            "/js/gallerel/Variables.js",

            // https://www.daterangepicker.com/
            $"/js/daterangepicker/daterangepicker{_useMin}.js",

            // Visual Timeline
            "/js/gallerel/vis-data/vis-data.min.js",
            $"/js/vis-timeline-graph2d/vis-timeline-graph2d{_useMin}.js",

            $"/js/base64/base64{_useMin}.js",

            $"/lib/javascript-detect-element-resize/detect-element-resize{_useMin}.js",

            // My Javascript scripts
            "/js/scripts/Scripts.js",

            // Summernote.js is a super simple WYSIWYG editor on Bootstrap
            $"/lib/summernote/summernote-bs4{_useMin}.js",

            // Mustache
            $"/lib/mustache.js/mustache{_useMin}.js",

            // EJ2
            "/js/ej2/ej2.min.js",

            // D3 Charting
            "/lib/d3/d3.min.js",
        ];

        /// <summary>
        /// Core editor first, then language modes (javascript, liquid, sql, xml, markdown), then
        /// add-ons grouped as edit, hints, display, dialog, scroll, search and fold.
        /// diff_match_patch.js is kept directly ahead of the merge add-on, which closes the list.
        /// </summary>
        static string[] CodeMirrorJsFiles =
        [
            $"/lib/codemirror/codemirror{_useMin}.js",

            $"/lib/codemirror/mode/javascript/javascript{_useMin}.js",

            $"/js/codemirror/mode/liquid/liquid{_useMin}.js",
            $"/lib/codemirror/mode/sql/sql{_useMin}.js",
            $"/lib/codemirror/mode/xml/xml{_useMin}.js",
            $"/lib/codemirror/mode/markdown/markdown{_useMin}.js",

            $"/lib/codemirror/addon/edit/matchbrackets{_useMin}.js",

            // Custom, show invisibles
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
            $"/lib/codemirror/addon/fold/xml-fold{_useMin}.js",

            "/lib/diff-match-patch/diff_match_patch.js",
            $"/lib/codemirror/addon/merge/merge{_useMin}.js"
        ];

        /// <summary>
        /// The toolkit core leads, and each plugin file follows it in the same concatenated output.
        /// </summary>
        static string[] JsPlumbtoolkit =
        [
            $"/js/jsPlumb/jsplumbtoolkit{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-drop{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-angular-1.x{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-editable-connectors{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-labels{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-print{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-search{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-testing{_useMin}.js",
            $"/js/jsPlumb/jsplumbtoolkit-undo-redo{_useMin}.js"
        ];

        // Bundles
        static string[] BaseStyles =
        [
            $"/css/themes/jstree-im/style{_useMin}.css",

            $"/css/jsplumbtoolKit/jsplumbtoolkit{_useMin}.css",
            $"/css/jsplumbtoolKit/jsplumbtoolkit-editable-connectors{_useMin}.css",

            $"/lib/angular-gridster/angular-gridster{_useMin}.css",
            $"/css/select/select{_useMin}.css",

            $"/lib/jqueryui/jquery-ui{_useMin}.css",

            // ng-table dependency
            "/css/ng-table/ng-table.css",

            $"/css/Chart/Chart{_useMin}.css",

            // Vis Timeline
            $"/css/vis-timeline-graph2d/vis-timeline-graph2d{_useMin}.css",
            "/css/gallerel/gallerel-vis-timeline-graph2d.css",

            // Angularjs slider
            $"/lib/angularjs-slider/rzslider{_useMin}.css",

            // Summernote.js is a super simple WYSIWYG editor on Bootstrap
            $"/lib/summernote/summernote-bs4{_useMin}.css",

            $"/css/gallerel/gallerel{_useMin}.css",
            "/css/gallerel/gallerel-xxl.css",

            // Toastr Notifications
            $"/lib/toastr.js/toastr{_useMin}.css",

            // Theme loaded by EJ2.

            // Original Fluent Theme
            "/css/ej2/styles/fluent.min.css",
        ];

        /// <summary>
        /// Style sheets for the editor: the core sheet, then the liquid mode, then add-on sheets
        /// matching the dialog, fullscreen, search-scrollbar, hint, fold and merge scripts in
        /// CodeMirrorJsFiles.
        /// </summary>
        static string[] CodeMirrorCSSFiles =
        [
            $"/lib/codemirror/codemirror{_useMin}.css",

            // Liquid editing
            $"/css/codemirror/mode/liquid/liquid{_useMin}.css",

            $"/lib/codemirror/addon/dialog/dialog{_useMin}.css",
            $"/lib/codemirror/addon/display/fullscreen{_useMin}.css",
            $"/lib/codemirror/addon/search/matchesonscrollbar{_useMin}.css",

            $"/lib/codemirror/addon/hint/show-hint{_useMin}.css",
            $"/lib/codemirror/addon/fold/foldgutter{_useMin}.css",
            $"/lib/codemirror/addon/merge/merge{_useMin}.css"
        ];

        /// <summary>
        /// Loads the base CSS.
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] styles) StylesBase()
        {
            // For style bundles, the tuple element named BundleJSFiles actually carries CSS paths;
            // the tuple names are reused as is.
            string[] arrBundleContent = BaseStyles;

            // Route gallerelstyle.css pairs with BaseStyles. In that order, later sheets win ties
            // of equal specificity, so the gallerel sheets override the vendor sheets above them,
            // and fluent.min.css, being last, wins over all of them.
            return (checkBundle("~/weboptimizer/css/gallerelstyle.css", arrBundleContent));
        }

        /// <summary>
        /// CodeMirror styles
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] styles) StylesCodeMirror()
        {
            // Editor style sheets, returned as the shared static array.
            string[] arrBundleContent = CodeMirrorCSSFiles;

            // Route codemirror.css is the style counterpart of the codemirror.js script route,
            // serving CodeMirrorCSSFiles in their listed order.
            return (checkBundle("~/weboptimizer/css/codemirror.css", arrBundleContent));
        }

        /// <summary>
        /// Handle Print CSS 
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] styles) StylesPrint()
        {
            // The print list has a single sheet, passed through unchanged.
            string[] arrBundleContent = StylePrintCSSFiles;

            // Route print.css serves the print sheet on its own route, separate from the base
            // styles.
            return (checkBundle("~/weboptimizer/css/print.css", arrBundleContent));
        }

        /// <summary>
        /// Single fixed path. It does not use _useMin, so it always points at the unminified
        /// print.css.
        /// </summary>
        static readonly string[] StylePrintCSSFiles = // HomeController
            [
               "/css/gallerel/print/print.css",
            ];

        /// <summary>
        /// Helper function
        /// </summary>
        /// <param name="strBundleName"></param>
        /// <param name="arrBundleContent"></param>
        static (string, string[]) checkBundle(string strBundleName, string[] arrBundleContent)
        {
            // Performs no check despite its name. It only packs route and files into a tuple, so
            // an empty or null array passes straight through. Example:
            // checkBundle("~/weboptimizer/css/print.css", StylePrintCSSFiles) returns
            // ("~/weboptimizer/css/print.css", ["/css/gallerel/print/print.css"]).
            return (strBundleName, arrBundleContent);
        }

        /// <summary>
        /// Adds the javascript bundle.
        /// </summary>
        /// <param name="pipeline">The pipeline.</param>
        /// <param name="route">The route.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="sourceFiles"></param>
        /// <returns></returns>
        public static IAsset AddJsBundle(this IAssetPipeline pipeline, string route, JsSettings settings, params string[] sourceFiles)
        {
            // The flag is read each time a bundle is registered. It controls only minification of
            // the concatenated output; whether the sources themselves point at .min files is fixed
            // separately by _useMin.
            if (settings.CodeSettings.MinifyCode)
            {
                // Registers the route with a UTF-8 JavaScript content type. Source files are
                // limited to the four extensions; "select.es5.js" passes because it ends in ".js".
                // The files are then joined in array order, the nosniff header tells browsers not
                // to guess a different content type, and the joined text is minified with the
                // caller's settings.
                return pipeline
                             .AddBundle(route, "text/javascript; charset=UTF-8", sourceFiles)
                             .EnforceFileExtensions(".js", ".jsx", ".es5", ".es6")
                             .Concatenate()
                             .AddResponseHeader("X-Content-Type-Options", "nosniff")
                             .MinifyJavaScript(settings);
            }

            // Same chain without the minify step, so the served file is the plain concatenation of
            // the sources in array order.
            return pipeline
                             .AddBundle(route, "text/javascript; charset=UTF-8", sourceFiles)
                             .EnforceFileExtensions(".js", ".jsx", ".es5", ".es6")
                             .Concatenate()
                             .AddResponseHeader("X-Content-Type-Options", "nosniff");
        }

        /// <summary>
        /// Plugins /js/scripts/pluginContentScripts.js
        /// </summary>
        /// <returns></returns>
        public static (string outputUrl, string[] scripts) GetPluginContentScripts()
        {
            // Unlike the other getters, this builds a new one-element array on every call instead
            // of returning a shared static field, so callers never share it.
            return checkBundle("~/weboptimizer/js/pluginContentScripts.js",
                new string[] { "/js/scripts/pluginContentScripts.js" });
        }
    }
}
