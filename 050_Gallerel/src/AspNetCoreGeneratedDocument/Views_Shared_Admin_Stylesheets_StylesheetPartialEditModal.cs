/*
 * Writes the static markup for a full-screen dialog that edits one stylesheet. The left column
 * holds two textareas, one for the template and one for sample input data, behind a tab strip
 * whose labels depend on the template type. The right column holds a preview pane and two hidden
 * error alerts, and the footer holds confirm, undo and cancel buttons. Nothing is computed on the
 * server: AngularJS expressions and handlers (stylesheet, settingsPristine, fnSaveStylesheetModal,
 * fnStylesheetUndoChangesModal, fnModalToggleTab) and Bootstrap data attributes are written
 * verbatim and come alive in the browser. The element ids are what client script looks up, so
 * renaming one breaks the page.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor.TagHelpers;
    using global::Gallerel;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    #line hidden
    /// <summary>
    /// The Identifier value is the view path the view engine matches, so callers rendering this
    /// partial by that path get this class.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Stylesheets/StylesheetPartialEditModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Stylesheets_StylesheetPartialEditModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the literal chunks in document order and contains no await, so it completes
        /// synchronously. The async-without-await warning is silenced around it.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // {{stylesheet.Name}} reaches the browser as raw braces and is filled by Angular from
            // the enclosing scope. The close button only dismisses the dialog, so discarding edits
            // depends on whatever runs when it closes.
            WriteLiteral("<div class=\"modal fade modal-fullscreen\" id=\"EditStylesheetModal\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"exampleModalLabel\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header\">\r\n                <h5 class=\"modal-title\" id=\"exampleModalLabel\">\r\n                    Edit: {{stylesheet.Name}}\r\n                </h5>\r\n                <a class=\"float-right clickable\" ng-click=\"fnStylesheetUndoChangesModal()\" title=\"Undo all changes to stylesheet\">\r\n                    <i class=\"fas fa-arrow-rotate-left\"></i>\r\n                </a>\r\n                <button type=\"button\" class=\"close\" data-dismiss=\"modal\" title=\"Cancel all unsaved changes\" aria-label=\"Close\">\r\n                    <span ><i class=\"fas fa-xmark\"></i> </span>\r\n                </button>\r\n            </div>\r\n            <div class=\"modal-body\">\r\n                <div class=\"row\">\r\n");
            WriteLiteral("                    <div class=\"col-6\">\r\n                        <ul class=\"nav nav-tabs\" id=\"myTab\" role=\"tablist\">\r\n");
            // Liquid and Json tabs render only when TemplateType is strictly 1. A string "1" would
            // not match, and neither tab set would appear.
            WriteLiteral("                            <li class=\"nav-item\" ng-if=\"stylesheet.TemplateType === 1\">\r\n                                <a class=\"nav-link active bg-dark-active\" id=\"stylesheet-tab\" data-toggle=\"tab\" href=\"#preview-stylesheet-tab\" ng-click=\"fnModalToggleTab(\'preview-stylesheet-tab\')\" role=\"tab\" aria-selected=\"true\">\r\n                                    <i class=\"far fa-fw fa-code\"></i> Liquid\r\n                                </a>\r\n                            </li>\r\n                            <li class=\"nav-item\" ng-if=\"stylesheet.TemplateType === 1\">\r\n                                <a class=\"nav-link bg-dark-active\" id=\"input-data-tab\" data-toggle=\"tab\" href=\"#preview-input-data-tab\" ng-click=\"fnModalToggleTab(\'preview-input-data-tab\')\" role=\"tab\" aria-selected=\"false\">\r\n                                     Json\r\n                                </a>\r\n                            </li>\r\n");
            // XSLT and XML tabs use the same hrefs and pane ids as the Liquid pair, so the two
            // panes serve both types and only the labels differ. A TemplateType other than 0 or 1
            // leaves the tab strip empty while the panes still render.
            WriteLiteral("                            <li class=\"nav-item\" ng-if=\"stylesheet.TemplateType === 0\">\r\n                                <a class=\"nav-link active bg-dark-active\" id=\"XSLT-tab\" data-toggle=\"tab\" href=\"#preview-stylesheet-tab\" ng-click=\"fnModalToggleTab(\'preview-stylesheet-tab\')\" role=\"tab\" aria-selected=\"true\">\r\n                                    <i class=\"far fa-fw fa-code\"></i> XSLT\r\n                                </a>\r\n                            </li>\r\n                            <li class=\"nav-item\" ng-if=\"stylesheet.TemplateType === 0\">\r\n                                <a class=\"nav-link bg-dark-active\" id=\"XML-tab\" data-toggle=\"tab\" href=\"#preview-input-data-tab\" ng-click=\"fnModalToggleTab(\'preview-input-data-tab\')\" role=\"tab\" aria-controls=\"profile\" aria-selected=\"false\">\r\n                                    XML\r\n                                </a>\r\n                            </li>\r\n                        </ul>\r\n");
            // The input-data pane starts with d-none as well as without show/active. Bootstrap tab
            // switching only moves those classes and does not remove d-none, so this pane stays
            // hidden until script removes it; the tabs call fnModalToggleTab with the pane id for
            // that.
            WriteLiteral("                        <div class=\"tab-pane fade show active bg-dark-active\" id=\"preview-stylesheet-tab\" role=\"tabpanel\" aria-labelledby=\"preview-stylesheet-tab\">\r\n                            <div style=\"max-height:950px; overflow: auto;\">\r\n                                <textarea class=\"form-control\" id=\"previewStylesheet\" rows=\"20\"></textarea>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"tab-pane fade d-none\" id=\"preview-input-data-tab\" role=\"tabpanel\" aria-labelledby=\"review-input-data-tab\">\r\n                            <div style=\"max-height:950px; overflow: auto;\">\r\n                                <textarea class=\"form-control\" id=\"previewInputData\" rows=\"20\"></textarea>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n");
            WriteLiteral("                    <div class=\"col-6\">\r\n                        <ul class=\"nav nav-tabs\" id=\"myTab\" role=\"tablist\">\r\n                            <li class=\"nav-item \">\r\n                                <a class=\"nav-link active bg-dark-active\" id=\"OutputPreview-tab\" data-toggle=\"tab\" href=\"#output-preview-tab\" role=\"tab\" aria-selected=\"true\">\r\n                                    <i class=\"fas fa-eye\"></i> Preview\r\n                                </a>\r\n                            </li>\r\n                        </ul>\r\n                        <div class=\"tab-pane fade show active bg-dark-active\" id=\"output-preview-tab\" role=\"tabpanel\" aria-labelledby=\"output-preview-tab\">\r\n");
            // Both alerts start hidden with d-none, one per template type. Showing the right one
            // on a failed preview is left to client code, keyed by these ids.
            WriteLiteral("                            <div id=\"previewOutputXSLTErrorModal\" class=\"d-none mt-1  alert alert-dismissible alert-danger\">\r\n                                <strong>Invalid Input</strong> Please enter valid XSLT/XML syntax.\r\n                            </div>\r\n                            <div id=\"previewOutputLiquidErrorModal\" class=\"d-none mt-1 alert alert-dismissible alert-danger\">\r\n                                <strong>Invalid Input</strong> Please enter valid Liquid/Json syntax.\r\n                            </div>\r\n");
            // The Confirm buttons carry a plain disabled attribute so they can't be clicked before
            // Angular compiles the page; after that, ng-disabled ties them to settingsPristine.
            // Both buttons also have data-dismiss="modal", so the dialog closes whether
            // fnSaveStylesheetModal receives false or true.
            WriteLiteral("                            <div id=\"previewOutputModal\" class=\"mt-1\" style=\"overflow-y: scroll; max-height: 950px;\">\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            <div class=\"modal-footer\">\r\n                <div class=\"btn-group\">\r\n                    <button ng-disabled=\"settingsPristine === true\" class=\"btn btn-success\" ng-click=\"fnSaveStylesheetModal(false)\" disabled=\"disabled\" data-dismiss=\"modal\">\r\n                        <i class=\"fas fa-fw fa-check\"></i> Confirm\r\n                    </button>\r\n                    <button ng-disabled=\"settingsPristine === true\" class=\"btn btn-success\" ng-click=\"fnSaveStylesheetModal(true)\" disabled=\"disabled\" data-dismiss=\"modal\">\r\n                        <i class=\"fas fa-fw fa-check\"></i> Confirm and close\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-primary\" ng-click=\"fnStylesheetUndoChangesModal()\">\r\n                 ");
            // Cancel only dismisses through Bootstrap and calls no scope function. Undo, by
            // contrast, calls the same handler as the header's undo link.
            WriteLiteral("       <i class=\"fas fa-arrow-rotate-left\"></i>  Undo\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-primary\" data-dismiss=\"modal\">\r\n                            <i class=\"fa fa-xmark\"></i> Cancel\r\n                        </button>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled from the request's services when the page is activated,
        /// before ExecuteAsync runs.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
