/*
 * Renders one integration's landscape page inside a single AngularJS controller element, whose
 * ng-init hands the client an object holding the integration id, name, container id, diagram JSON
 * and three flags. The Mapify feature flag and the C4 permission are computed once at the start of
 * ExecuteAsync and reused both inside that object and to decide which toolbar buttons exist. Other
 * permission checks run inline against the injected scoped settings wherever markup depends on
 * them. Output is written strictly in document order, and the outer div closes only at the very
 * end, so the modal, toolbar, tab partial and inline script all sit inside the controller's scope.
 */
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using WebOptimizer.Taghelpers;
    #line 1 "/Views/_ViewImports.cshtml"
    using Gallerel.WebClientCore;
    
    #line default
    #line hidden
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using WebOptimizer.Taghelpers;

    #line 3 "/Views/_ViewImports.cshtml"
    using Gallerel.WebClientCore.Extensions;
    
    #line default
    #line hidden

    #line 1 "/Views/Repository/IntegrationLandscape.cshtml"
    using System.Net;
    
    #line default
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc.Razor;
    
    #line 1 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.Libraries.Model;
    
    #line default
    #line hidden

    #line 2 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.Libraries.Model.Config;
    
    #line default
    #line hidden

    #line 3 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.Libraries.Model.Config.Interfaces;
    
    #line default
    #line hidden

    #line 4 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.Libraries.Model.Config.Permissions;
    
    #line default
    #line hidden

    #line 5 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.Libraries.Core.Extensions;
    
    #line default
    #line hidden

    #line 6 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.WebClientCore.Extensions;
    
    #line default
    #line hidden

    #line 7 "/Views/Repository/IntegrationLandscape.cshtml"
    using Gallerel.WebClientCore.Helpers;
    
    #line default
    #line hidden

    #line 8 "/Views/Repository/IntegrationLandscape.cshtml"
    using Newtonsoft.Json;
    
    #line default
    #line hidden
    using Gallerel.WebClientCore.Models.Parts;
    #nullable restore
    /// <summary>
    /// The page expects a model whose Integration and JsPlumbJson are set, and a bool in
    /// ViewBag.UseContracts; casting a missing ViewBag entry to bool throws during rendering.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/IntegrationLandscape.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Repository_IntegrationLandscape : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.IntegrationLandscapeViewModel>
    #nullable disable
    {
        /// <summary>
        /// Static and immutable, so one instance serves every render; the leading tilde is resolved
        /// by the URL resolution helper attached to the same tag.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("src", new global::Microsoft.AspNetCore.Html.HtmlString("~/weboptimizer/js/jsplumbtoolkit.js"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Used twice: registered as a tag helper attribute so it appears in the output, and
        /// assigned to the MVC script helper's Type property.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag currently being processed; Begin replaces it and End
        /// restores the enclosing one, so each tag must be closed with End before the next begins.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs every helper that has been added to the current context, in the order they were
        /// added.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use, with writing-scope callbacks so that a tag's body is captured into
        /// a buffer instead of going straight into the page stream.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Helper instances are reassigned for each tag that uses them, so these fields only hold
        /// the most recent tag's helpers.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 10 "/Views/Repository/IntegrationLandscape.cshtml"
  
    // Read by the layout, which renders around this page's output.
    ViewBag.Title = "Landscape";

    // The Scripts section defined further down is written wherever this layout renders it, not at
    // the point where it is defined.
    Layout = "~/Views/Shared/_Layout.cshtml";

    // Computed once and used twice: as the hasMapify flag in the ng-init object and in the
    // condition for the C4 button.
    bool hasMapify = Html.IsPartActive(GallerelFeatures.Mapify);
    // Only matters together with hasMapify; on its own it never changes the output.
    bool canCreateC4 = Html.IsPermitted(PermissionObjectTypes.C4MonitorView, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable

            // This div opens here and is closed only by the last write of the method.
            WriteLiteral("\r\n\r\n<div ng-controller=\"integrationLandscapeTabController as LandscapeController\"");
            // The ng-init value is built from 27 pieces. For integration 42 named Orders, it reads
            // roughly: preinit = { inData: {integrationId: 42, name: 'Orders',
            // container:'landscape_42', jsPlumbJson: <json> } , useContracts: true, hasMapify:
            // false, monitorPermission: true }.
            BeginWriteAttribute("ng-init", " ng-init=\"", 573, "\"", 1165, 27);
            WriteAttributeValue("", 583, "preinit", 583, 7, true);
            WriteAttributeValue(" ", 590, "=", 591, 2, true);
            WriteAttributeValue(" ", 592, "{", 593, 2, true);
            WriteAttributeValue(" ", 594, "inData:", 595, 8, true);
            WriteAttributeValue(" ", 602, "{integrationId:", 603, 16, true);
#nullable restore
#line 25 "/Views/Repository/IntegrationLandscape.cshtml"
            // Written unquoted, so it becomes a numeric literal in the expression; as a
            // non-literal value it is HTML-attribute encoded.
            WriteAttributeValue(" ", 618, Model.Integration.IntegrationId, 619, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 651, ",", 651, 1, true);
            WriteAttributeValue(" ", 652, "name:", 653, 6, true);
            WriteAttributeValue(" ", 658, "'", 659, 2, true);
            // The name is wrapped in a helper result, so it is written as raw text rather than
            // encoded, and the only escaping inside the single-quoted JavaScript string is
            // whatever JsonSafe produces.
            WriteAttributeValue("", 660, new global::Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                // Redirects writes into the attribute's writer; the matching PopWriter must run so
                // that later output returns to the page.
                PushWriter(__razor_attribute_value_writer);
#nullable restore
#line 25 "/Views/Repository/IntegrationLandscape.cshtml"
                // The cast makes Name resolve as the member seen through StandardItem.
                WriteLiteral(Html.JsonSafe(((StandardItem)Model.Integration).Name));

#line default
#line hidden
#nullable disable
                PopWriter();
            }
            ), 660, 63, false);
            WriteAttributeValue("", 723, "',", 723, 2, true);
            WriteAttributeValue(" ", 725, "container:'", 726, 12, true);
#nullable restore
#line 26 "/Views/Repository/IntegrationLandscape.cshtml"
            // For integration 42 this yields landscape_42, placed inside the quotes opened by the
            // preceding piece.
            WriteAttributeValue("", 737, string.Format("landscape_{0}", Model.Integration.IntegrationId), 737, 66, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 803, "',", 803, 2, true);
            WriteAttributeValue(" ", 805, "jsPlumbJson:", 806, 13, true);
            WriteAttributeValue(" ", 818, new global::Microsoft.AspNetCore.Mvc.Razor.HelperResult(async(__razor_attribute_value_writer) => {
                PushWriter(__razor_attribute_value_writer);
#nullable restore
#line 27 "/Views/Repository/IntegrationLandscape.cshtml"
                // Also written raw through a helper result, and unquoted, so the output of
                // AttributeJson is embedded directly as an object expression.
                WriteLiteral(AngularSafeHtml.AttributeJson(Model.JsPlumbJson));

#line default
#line hidden
#nullable disable
                PopWriter();
            }
            ), 819, 74, false);
            WriteAttributeValue(" ", 893, "}", 894, 2, true);
            WriteAttributeValue(" ", 895, ",", 896, 2, true);
            WriteAttributeValue(" ", 897, "useContracts:", 898, 14, true);
#nullable restore
#line 28 "/Views/Repository/IntegrationLandscape.cshtml"
            // Unboxes the ViewBag value; a missing or non-bool entry throws here rather than
            // producing false.
            WriteAttributeValue(" ", 911, Html.JsonTrueFalse((bool)ViewBag.UseContracts), 912, 47, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 959, ",", 959, 1, true);
            WriteAttributeValue(" ", 960, "hasMapify:", 961, 11, true);
#nullable restore
#line 29 "/Views/Repository/IntegrationLandscape.cshtml"
            WriteAttributeValue(" ", 971, Html.JsonTrueFalse(hasMapify), 972, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1002, ",", 1002, 1, true);
            WriteAttributeValue(" ", 1003, "monitorPermission:", 1004, 19, true);
#nullable restore
#line 30 "/Views/Repository/IntegrationLandscape.cshtml"
            // Unlike hasMapify, this permission is evaluated inline and not stored; the ternary
            // yields the bare JavaScript literals true or false.
            WriteAttributeValue(" ", 1022, Html.IsPermitted(PermissionObjectTypes.MonitorViewLog, _scopedSettings.Settings) ? "true" : "false", 1023, 140, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 1163, "}", 1164, 2, true);
            // Closes the quote and completes the ng-init attribute before the tag's closing
            // bracket is written.
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    ");
#nullable restore
#line 32 "/Views/Repository/IntegrationLandscape.cshtml"
// Awaited so that the modal's markup lands at this exact point in the output, configured with the
// ViewFullIntegrationModal id and the viewFullIntegrationModalManager name.
Write(await Html.PartialAsync("Modals/BlankModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal() { ModalId = "ViewFullIntegrationModal", JSManager = "viewFullIntegrationModalManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 34 "/Views/Repository/IntegrationLandscape.cshtml"
     // Only users who can view integrations but cannot edit the monitor log get the hidden element
     // that sets disableBeforeUnload in scope. With view allowed and edit-log denied it is
     // written; if edit-log is allowed or view is denied, it is not.
     if (!Html.IsPermitted(PermissionObjectTypes.MonitorEditLog, _scopedSettings.Settings) &&
    Html.IsPermitted(PermissionObjectTypes.IntegrationView, _scopedSettings.Settings))
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"hidden\" ng-init=\"disableBeforeUnload = true;\"></div>\r\n");
#nullable restore
#line 37 "/Views/Repository/IntegrationLandscape.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Static toolbar markup; the ui-select search box is shown only while toggleSearchBar
            // is truthy and lists $search.values filtered by the typed text.
            WriteLiteral(@"    <div class=""page-title-flex"">
        <div class=""page-title"">
            <i class=""far fa-map""></i> Landscape
            <div class=""small"" title=""A picture is worth a thousand words"">Design the overall structure and data flow in the Landscape</div>
        </div>
        <div class=""page-btn-toolbar"">
            <div ng-cloak class=""btn-group"" ng-show=""toggleSearchBar"" style=""min-width:150px; max-width:300px;"">
                <ui-select class=""w-100"" ng-model=""$search.model"" theme=""bootstrap"" spinner-enabled=""true"" spinner-class=""far fa-spin fa-code-commit ui-select-spin"">
                    <ui-select-match placeholder=""Search..."" allow-clear=""true"">{{$select.selected.name}}</ui-select-match>
                    <ui-select-choices repeat=""item in $search.values | filter: $select.search"">
                        <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.id}}</sup></div>
                        <div>
                    ");
            WriteLiteral(@"        <span ng-bind-html=""item.name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                        </div>
                    </ui-select-choices>
                    <ui-select-no-choice class=""d-none"">
                        Could not find any result <span ng-show=""$select.search!=''"">matching</span> <span class=""ui-select-highlight"">{{$select.search}}</span>
                    </ui-select-no-choice>
                </ui-select>
            </div>
");
            // Flips toggleSearchBar, which swaps the plain magnifier icon for the slashed one
            // while the search box is open.
            WriteLiteral("            <div class=\"btn btn-primary\" ng-click=\"toggleSearchBar=!toggleSearchBar\">\r\n                <span ng-show=\"!toggleSearchBar\"><i class=\"far fa-fw fa-magnifying-glass\"></i></span>\r\n                <span ng-show=\"toggleSearchBar\" ng-cloak");
            // No value pieces follow, so this writes an empty class attribute.
            BeginWriteAttribute("class", " class=\"", 2960, "\"", 2968, 0);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <span class=\"fa-layers fa-fw\">\r\n                        <i class=\"far fa-fw fa-magnifying-glass\"></i>\r\n                        <i class=\"far fa-fw fa-slash\" style=\"color:#504e4d !important;\" data-fa-transform=\"down-1 left-1\"></i>\r\n                        <i class=\"far fa-fw fa-slash\"></i>\r\n                    </span>\r\n                </span>\r\n            </div>\r\n            ");
#nullable restore
#line 75 "/Views/Repository/IntegrationLandscape.cshtml"
       // The id is passed as a string, alongside the fixed label Integration.
       Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new MapifyMermaidButtonsPart("Integration", Model.Integration.IntegrationId.ToString())));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 76 "/Views/Repository/IntegrationLandscape.cshtml"
            // Uses the non-short-circuit & operator, but both operands are plain bools computed
            // earlier, so the result matches &&; the C4 button appears only when both are true.
            if (hasMapify & canCreateC4)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button class=\"btn btn-success\" ng-click=\"openCreateFromLandscape()\" data-testid=\"create-from-landscape-btn\" title=\"Create a C4 Diagram from this Integration Landscape\">\r\n                    <span class=\"fa-layers fa-fw mr-1\" aria-hidden=\"true\">\r\n                        <i class=\"far fa-chart-diagram\"></i>\r\n                        <i class=\"fas fa-plus text-dark\" data-fa-transform=\"shrink-8 down-6 right-6\"></i>\r\n                    </span>\r\n                    Add C4 Diagrams\r\n                </button>\r\n");
#nullable restore
#line 83 "/Views/Repository/IntegrationLandscape.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The view button passes the numeric id straight to showFullIntegration.
            WriteLiteral("            <div class=\"btn-group\">\r\n                <button class=\"btn btn-primary\" title=\"View Integration\"");
            BeginWriteAttribute("ng-click", "\r\n                        ng-click=\"", 4924, "\"", 5013, 3);
            WriteAttributeValue("", 4960, "showFullIntegration(", 4960, 20, true);
#nullable restore
#line 86 "/Views/Repository/IntegrationLandscape.cshtml"
            WriteAttributeValue("", 4980, Model.Integration.IntegrationId, 4980, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5012, ")", 5012, 1, true);
            EndWriteAttribute();
            WriteLiteral(@">
                    <i class=""far fa-fw fa-eye""></i> View<span class=""d-md-none d-lg-inline""> Integration</span>
                </button>
");
#nullable restore
#line 89 "/Views/Repository/IntegrationLandscape.cshtml"
                // Quick Edit is rendered only with IntegrationEdit permission; for id 42 the click
                // calls editIntegrationManager.editIntegration({IntegrationId: 42}).
                if (Html.IsPermitted(PermissionObjectTypes.IntegrationEdit, _scopedSettings.Settings))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <button class=\"btn btn-primary\" title=\"Edit this Integration\"");
            BeginWriteAttribute("ng-click", "\r\n                            ng-click=\"", 5421, "\"", 5550, 3);
            WriteAttributeValue("", 5461, "editIntegrationManager.editIntegration({IntegrationId:", 5461, 54, true);
#nullable restore
#line 92 "/Views/Repository/IntegrationLandscape.cshtml"
            WriteAttributeValue(" ", 5515, Model.Integration.IntegrationId, 5516, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5548, "})", 5548, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <i class=\"far fa-fw fa-pen-to-square\"></i> Quick Edit\r\n                    </button>\r\n");
#nullable restore
#line 95 "/Views/Repository/IntegrationLandscape.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"btn btn-primary\"");
            BeginWriteAttribute("href", "\r\n                   href=\"", 5725, "\"", 5838, 1);
#nullable restore
#line 97 "/Views/Repository/IntegrationLandscape.cshtml"
            // The link target comes from routing for the Integration action on the Repository
            // controller, with the integration id as the id route value.
            WriteAttributeValue("", 5752, Url.Action("Integration", "Repository", new { id = Model.Integration.IntegrationId }), 5752, 86, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"
                   target=""_self"">
                    <i class=""far fa-puzzle-piece""></i> Go to<span class=""d-md-none d-lg-inline""> Integration</span>
                </a>
");
#nullable restore
#line 100 "/Views/Repository/IntegrationLandscape.cshtml"
                // IntegrationEdit is checked again here rather than reused from the earlier check.
                // The disabled Save is shown while disableSaveBtn is true. The active Save starts
                // with ng-hide, so it stays hidden until Angular evaluates its ng-show.
                if (Html.IsPermitted(PermissionObjectTypes.IntegrationEdit, _scopedSettings.Settings))
                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <span ng-show=""disableSaveBtn"" class=""d-inline-block"" tabindex=""0"" data-toggle=""tooltip"" title=""Unable to save because one or more systems are empty"">
                        <button style=""border-top-left-radius:0; border-bottom-left-radius:0; height:100%;"" disabled class=""btn btn-success""><i class=""fal fa-fw fa-floppy-disk""></i> Save</button>
                    </span>
                    <button ng-show=""!disableSaveBtn"" class=""btn btn-success ng-hide"" ng-click=""save()""><i class=""fal fa-fw fa-floppy-disk""></i> Save</button>
");
#nullable restore
#line 105 "/Views/Repository/IntegrationLandscape.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            </div>
        </div>
    </div>
");
            // The body runs when the layout renders the Scripts section; Razor throws if a defined
            // section is never rendered by the layout.
            DefineSection("Scripts", async() => {
                WriteLiteral("\r\n        ");
                // Opens a scope for a script tag with an empty body; the string argument is a
                // unique key for this tag.
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "01d1cda4ed47b2c5f93b2497f5577f9e2a3160abdae852815b3b53ac074698e119637", async() => {
                }
                );
                // Both the URL resolution helper and the WebOptimizer script helper are attached,
                // and the src is added as a plain HTML attribute so they can read or rewrite it
                // from the output.
                __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
                __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
                __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
                __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
                __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
                await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                // When no helper has replaced the content, the tag's own body, which is empty
                // here, is rendered.
                if (!__tagHelperExecutionContext.Output.IsContentModified)
                {
                    await __tagHelperExecutionContext.SetOutputContentAsync();
                }
                Write(__tagHelperExecutionContext.Output);
                // Restores the enclosing context; skipping this would leave later tags nested
                // under this one.
                __tagHelperExecutionContext = __tagHelperScopeManager.End();
                WriteLiteral("\r\n    ");
            }
            );
            WriteLiteral("    ");
#nullable restore
#line 109 "/Views/Repository/IntegrationLandscape.cshtml"
// Rendered inside the controller div after the toolbar, so the tab's markup shares the
// controller's scope.
Write(await Html.PartialAsync("Repository/Integrations/Tabs/IntegrationLandscapeTab"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
            // Shrinks the sticky footer to 30px and pads the content wrapper by the same amount so
            // the bottom of the page is not covered.
            WriteLiteral(@"<style>
        .sticky-footer {
            height: 30px !important;
        }

        .sticky-footer .copyright {
            padding: 0 !important;
        }

        #content-wrapper {
            padding-bottom: calc(1rem + 30px) !important;
        }
    </style>

    ");
            // Inline script tag, processed by both script helpers attached below.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "01d1cda4ed47b2c5f93b2497f5577f9e2a3160abdae852815b3b53ac074698e121661", async() => {
                // Polls every millisecond until jQuery exists, then stops polling and, on DOM
                // ready, shows the no-positions modal. localStorage stores strings, so a stored
                // "1" still matches the loose == 1 comparison.
                WriteLiteral(@"
        (function() {
            var tid = setInterval(function() {
                if (typeof jQuery != ""undefined"") {
                    clearInterval(tid);
                    jQuery(function() {
                        // show the modal during the entire loading process
                        if (localStorage.landscape_noPositionsFoundModal == 1) {
                            $(""#landscape_noPositionsFoundModal"").modal('show');
                        }
                    });
                }
            }, 1);
        })();
    ");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Copies the static type value onto the MVC helper before it runs; the attribute is
            // also registered so it is emitted.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_1.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the controller div opened at the start of the method.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Its Settings are passed to every IsPermitted call on this page, so all permission
        /// decisions use the same scoped settings.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to the page's view model; the permission, feature, JSON and partial helpers used
        /// above are all called through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.IntegrationLandscapeViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
