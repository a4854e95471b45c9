/*
 * Renders the two-step article editor modal as AngularJS markup, plus the picker and confirm
 * dialogs it opens, all inside one controller element so they share a single scope. The render
 * method runs top to bottom: it builds a JSON catalog of document macros and a feature flag,
 * writes the controller element carrying that JSON, then the modal with a metadata step and a
 * content step, then six picker or help modals and two confirm modals. Model.ModalId is the one
 * shared key: it becomes the modal id, the init argument, the form id with a "Form" suffix, and
 * the selector the dropdowns attach to. The controller, not this code, decides which step shows
 * and supplies every function the markup calls, such as canContinue(), canSave() and save().
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 1 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Net;

#line default
#line hidden
#line 2 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Web;

#line default
#line hidden
#line 3 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 4 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 5 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 6 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 7 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 8 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Net.Http;

#line default
#line hidden
#line 9 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#line 10 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 11 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System;

#line default
#line hidden
#line 12 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Security.Claims;

#line default
#line hidden
#line 13 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using System.Security.Principal;

#line default
#line hidden
#line 17 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#line 21 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#line 24 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#line 25 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line hidden
#line 196 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#line 200 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#line 202 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#line 203 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#line 204 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"

#line default
#line hidden
#line 205 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden

    /// <summary>
    /// The Identifier metadata ties this page type to the view path, which is how the view engine
    /// finds it when a partial with that path is requested.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_C4ArticleEditorModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__C4ArticleEditorModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardEditModal>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in document order. Each PartialAsync call is awaited before the next
        /// literal, so the nested partials appear exactly where they sit in the markup.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
#line 1 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"

   // A null model renders nothing at all, not even the controller element, so the caller must
   // always pass a StandardEditModal with a ModalId.
   if (Model != null) {

#line default
#line hidden
#line 16 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
 
        // Document macro catalog: rendered once per modal open as a JSON blob.
        string c4ArticleMacroDefinitionsJson =
            Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                documentMacros = DocumentMacroRegistry.GetAvailableDefinitions(),
                mapifyEnabled = Html.IsPartActive(GallerelFeatures.Mapify)
            });

#line default
#line hidden
#line 41 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
           // The controller element stays open until the very end of the method, so the picker and
           // confirm modals written after the main modal also live inside this controller's scope.
           // Their YesClick and NoClick expressions resolve against it for that reason.
           WriteLiteral("    <div ng-controller=\"c4ArticleEditorController\"");

#line default
#line hidden
            // Builds ng-init="init('<ModalId>')". For a ModalId of "EditArticle" the output is
            // init('EditArticle'). The id is placed inside a single-quoted script string, so it
            // must be a plain identifier without quotes.
            BeginWriteAttribute("ng-init", " ng-init=\"", 906, "\"", 938, 3);
            WriteAttributeValue("", 916, "init(\'", 916, 6, true);
#line 41 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
WriteAttributeValue("", 922, Model.ModalId, 922, 14, false);

#line default
#line hidden
            WriteAttributeValue("", 936, "\')", 936, 2, true);
            EndWriteAttribute();
            // Holds the macro catalog serialized above: documentMacros from the registry and a
            // boolean feature flag from Html.IsPartActive. The catalog is built on every render,
            // so a change to the registry or the flag shows up the next time this page renders.
            // Whatever AngularSafeJson returns is written inside a double-quoted attribute, so it
            // must not end that attribute early.
            WriteLiteral(" data-article-context=\"");
#line 41 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                                                                                               Write(Html.AngularSafeJson(c4ArticleMacroDefinitionsJson));

#line default
#line hidden
            WriteLiteral("\">\r\n");
            // The modal's element id is exactly ModalId. Code that shows or hides the modal by id
            // depends on this value matching.
            WriteLiteral("    <div class=\"modal\"");
            BeginWriteAttribute("id", " id=\"", 1029, "\"", 1048, 1);
#line 43 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
WriteAttributeValue("", 1034, Model.ModalId, 1034, 14, false);

#line default
#line hidden
            EndWriteAttribute();
            // The maximize toggle swaps between two mutually exclusive classes, driven by the
            // controller's modal.isMaximized. tabindex -1 lets the modal element receive focus
            // from script without joining the tab order.
            WriteLiteral("\r\n         ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscre" +
"en\': !modal.isMaximized }\"\r\n         tabindex=\"-1\"");
            // aria-labelledby uses the same ModalId value as the element id.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 1179, "\"", 1211, 1);
#line 45 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
WriteAttributeValue("", 1197, Model.ModalId, 1197, 14, false);

#line default
#line hidden
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"c4-article-editor-modal\">\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                ");
#line 47 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
            // The shared header partial receives the whole model, so it reads the same ModalId and
            // title as this page.
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
            WriteLiteral("\r\n                <div class=\"modal-body\">\r\n                    <div");
            // The form container id is ModalId followed by "Form", for example "EditArticleForm".
            // The dropdowns below point at this id through "#" + ModalId + "Form", so renaming the
            // suffix in one place breaks their placement.
            BeginWriteAttribute("id", " id=\"", 1486, "\"", 1511, 2);
#line 49 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
WriteAttributeValue("", 1491, Model.ModalId, 1491, 16, false);
            WriteAttributeValue("", 1507, "Form", 1507, 4, true);
            EndWriteAttribute();
            // ng-if="article" creates both steps only after the controller assigns article.
            // novalidate leaves validation to AngularJS, which records field state under
            // editorForms.c4ArticleEditorForm.
            WriteLiteral(" ng-form=\"editorForms.c4ArticleEditorForm\" novalidate ng-if=\"article\">\r\n\r\n");

            // Metadata step. The template button appears only when editorMode is 'create'. The
            // warning block lists each unresolved template variable with an input bound to
            // templateVariableValues[name]. The label expression prints the placeholder in braces:
            // a variable "author" shows as "{{ author }}". Title and slug each run an n-in-use
            // check that can be pending, which shows the spinner. The slug must also match
            // articleSlugPattern. Both fields are required and limited to 256 characters.
            WriteLiteral("                        <div ng-show=\"editorStep === \'metadata\'\" data-testid=\"c4ae-metadata-step\">\r\n                            <div class=\"mb-3\" ng-show=\"editorMode === \'create\'\">\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"openTemplatePicker()\" data-testid=\"c4ae-template-picker\">\r\n                                    <i class=\"far fa-fw fa-file-plus\"></i> Create From Template\r\n                                </button>\r\n                                <span class=\"ml-2 text-muted\" ng-if=\"templateSelection\">\r\n                                    <i class=\"far fa-fw fa-file-lines\"></i>\r\n                                    Using template: <strong>{{templateSelection.title}}</strong>\r\n                                </span>\r\n                                <div class=\"alert alert-warning py-2 mt-2 mb-0\" ng-if=\"templateUnresolvedVariables.length > 0\" data-testid=\"c4ae-template-unresolved\">\r\n                                    <div><i class=\"far fa-fw fa-triangle-exclam" +
"ation\"></i> Some template variables could not be resolved automatically.</div>\r\n                                    <div class=\"row mt-2\">\r\n                                        <div class=\"col-12 col-md-6 mb-2\" ng-repeat=\"variableName in templateUnresolvedVariables track by variableName\">\r\n                                            <label class=\"small mb-1\" for=\"c4ae-template-variable-{{$index}}\">{{ \'{{ \' + variableName + \' }}\' }}</label>\r\n                                            <input type=\"text\" id=\"c4ae-template-variable-{{$index}}\" class=\"form-control form-control-sm\" ng-model=\"templateVariableValues[variableName]\" placeholder=\"Enter value\" />\r\n                                        </div>\r\n                                    </div>\r\n                                    <div class=\"mt-2\">\r\n                                        <button type=\"button\" class=\"btn btn-sm btn-success\" ng-click=\"applyTemplateVariableValues()\">\r\n                                            <i class=\"far fa-fw fa-wand-mag" +
"ic-sparkles\"></i> Apply Variables\r\n                                        </button>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n\r\n                            <div class=\"form-group has-feedback-pending\">\r\n                                <label for=\"c4aeTitleInput\">Title *</label>\r\n                                <input type=\"text\" id=\"c4aeTitleInput\" name=\"c4aeTitle\" class=\"form-control\"\r\n                                       ng-model=\"article.Title\" ng-change=\"onTitleChanged()\"\r\n                                       n-in-use=\"nInUse\" n-maxlength=\"256\"\r\n                                       n-maxlength-text=\"Title length must be between 1 and 256 characters\"\r\n                                       required autocomplete=\"off\" data-testid=\"c4ae-title\" />\r\n                                <div class=\"invalid-feedback\"\r\n                                     ng-show=\"editorForms.c4ArticleEditorForm.c4aeTitle.$error.required && editorFor" +
"ms.c4ArticleEditorForm.c4aeTitle.$touched\">\r\n                                    Title is required\r\n                                </div>\r\n                                <div class=\"form-control-feedback-pending\"\r\n                                     ng-class=\"{\'form-control-feedback-pending-show\': editorForms.c4ArticleEditorForm.c4aeTitle.$pending}\">\r\n                                    <i class=\"far fa-spin fa-code-commit\"></i>\r\n                                </div>\r\n                                <div class=\"small text-black-50\">A unique title for this article.</div>\r\n                            </div>\r\n\r\n                            <div class=\"form-group has-feedback-pending\">\r\n                                <label for=\"c4aeSlugInput\">Slug *</label>\r\n                                <input type=\"text\" id=\"c4aeSlugInput\" name=\"c4aeSlug\" class=\"form-control\"\r\n                                       ng-model=\"article.Slug\" ng-change=\"onSlugChanged()\"\r\n                                       n-in-use=\"nSlug" +
"InUse\" n-pattern=\"articleSlugPattern\"\r\n                                       n-pattern-text=\"Slug must contain only lowercase letters, numbers, and hyphens\"\r\n                                       n-maxlength=\"256\" required autocomplete=\"off\" data-testid=\"c4ae-slug\" />\r\n                                <div class=\"invalid-feedback\"\r\n                                     ng-show=\"editorForms.c4ArticleEditorForm.c4aeSlug.$error.required && editorForms.c4ArticleEditorForm.c4aeSlug.$touched\">\r\n                                    Slug is required\r\n                                </div>\r\n                                <div class=\"form-control-feedback-pending\"\r\n                                     ng-class=\"{\'form-control-feedback-pending-show\': editorForms.c4ArticleEditorForm.c4aeSlug.$pending}\">\r\n                                    <i class=\"far fa-spin fa-code-commit\"></i>\r\n                                </div>\r\n                                <div class=\"small text-black-50\">Use a permanent URL-friendly identi" +
"fier with lowercase letters, numbers, and hyphens.</div>\r\n                            </div>\r\n\r\n                            <div class=\"form-group\">\r\n                                <label for=\"c4aeContentType\">Content Type</label>\r\n                                <ui-select id=\"c4aeContentType\" ng-model=\"article.ContentType\" theme=\"bootstrap\"");
            // append-to-parent becomes "#" + ModalId + "Form". For ModalId "EditArticle" the value
            // is "#EditArticleForm", the container written above.
            BeginWriteAttribute("append-to-parent", " append-to-parent=\"", 7130, "\"", 7170, 3);
            WriteAttributeValue("", 7149, "#", 7149, 1, true);
#line 127 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
WriteAttributeValue("", 7150, Model.ModalId, 7150, 16, false);

#line default
#line hidden
            WriteAttributeValue("", 7166, "Form", 7166, 4, true);
            EndWriteAttribute();
            // Content type is stored as a number: 0 shows as HTML and 1 as Markdown. The content
            // step tests article.ContentType with === against these same numbers, so the values
            // must stay numeric, not strings.
            WriteLiteral(">\r\n                                    <ui-select-match placeholder=\"Select Content Type\">\r\n                                        <div ng-if=\"$select.selected==0\" class=\"d-inline-block\"><i class=\"far fa-fw fa-code\"></i> HTML</div>\r\n                                        <div ng-if=\"$select.selected==1\" class=\"d-inline-block\"><i class=\"fa-brands fa-markdown fa-fw\"></i> Markdown</div>\r\n                                    </ui-select-match>\r\n                                    <ui-select-choices repeat=\"item in contentTypeValues\">\r\n                                        <div>\r\n                                            <span ng-if=\"item==0\"><i class=\"far fa-fw fa-code\"></i> HTML</span>\r\n                                            <span ng-if=\"item==1\"><i class=\"fa-brands fa-markdown fa-fw\"></i> Markdown</span>\r\n                                        </div>\r\n                                    </ui-select-choices>\r\n                                </ui-select>\r\n                                <div class=\"sma" +
"ll text-black-50\">Choose whether the content is authored as HTML or Markdown.</div>\r\n                            </div>\r\n\r\n                            ");
#line 142 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                       // The profile selector gets the "C4ae" prefix for its element ids and the
                       // bare ModalId as its AppendToParent value.
                       Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DocumentProfileSelector.cshtml", new DocumentProfileSelectorPart() { IdPrefix = "C4ae", AppendToParent = Model.ModalId }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n                            ");
#line 144 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                       // Tags bind to article.Tags. Their dropdown attaches to the same
                       // "#<ModalId>Form" container as the content-type select.
                       Write(await Html.PartialAsync("Parts/Tags", new TagsPart() { DisplayName = "Article", NgModel = "article.Tags", JSManager = "selectDirectorArticleTags", Id = "c4aeTags", AppendToParent = "#" + Model.ModalId + "Form" }));

#line default
#line hidden
            WriteLiteral("\r\n                        </div>\r\n\r\n");

            // Content step, shown only when editorStep is 'content'. ng-show keeps the metadata
            // inputs and their validation state in the DOM while this step is visible, so going
            // back loses nothing.
            WriteLiteral("                        <div ng-show=\"editorStep === \'content\'\" data-testid=\"c4ae-content-step\">\r\n                            ");
#line 148 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                       // The dangling-section resolver shares the "C4ae" prefix with the profile
                       // selector. Its unresolved state feeds hasUnresolvedDanglingContentParts()
                       // in the footer.
                       Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DanglingContentPartsResolver.cshtml", new DanglingContentPartsResolverPart() { IdPrefix = "C4ae" }));

#line default
#line hidden
            // When isProfileBasedArticle() is true, content is edited through the composite
            // workspace. The plain editors below are then excluded by their
            // !isProfileBasedArticle() conditions.
            WriteLiteral("\r\n                            <div ng-if=\"isProfileBasedArticle()\">\r\n                                <div class=\"mb-1 font-weight-bold\">Article Content</div>\r\n                                <div class=\"small text-black-50 mb-3\">Edit the content sections below. Snippet sections are managed by the Document Profile and are read-only here.</div>\r\n                                ");
#line 151 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                           Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml", new ProfileCompositeWorkspacePart() { IsCompositeModal = true }));

#line default
#line hidden
            // Exactly one of the two split editors exists at a time. Each is wrapped in ng-if on
            // ContentType 0 or 1, and ng-if removes the other from the DOM. This matters because
            // both bind article.Content and register under the same manager name,
            // splitEditorManager.
            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"mb-2 font-weight-bold\" ng-hide=\"isProfileBasedArticle()\">Content</div>\r\n                            <div ng-if=\"article.ContentType === 1 && !isProfileBasedArticle()\">\r\n                                ");
#line 154 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                           Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart() { NgModel = "article.Content", EditorType = "markdown", JSManager = "splitEditorManager", Inline = true }));

#line default
#line hidden
            // HTML editor for ContentType 0. Switching the type on the metadata step swaps the
            // editor instance but keeps the same article.Content text.
            WriteLiteral("\r\n                            </div>\r\n                            <div ng-if=\"article.ContentType === 0 && !isProfileBasedArticle()\">\r\n                                ");
#line 156 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
                           Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart() { NgModel = "article.Content", EditorType = "html", JSManager = "splitEditorManager", Inline = true }));

#line default
#line hidden
            // Shows editorError whenever the controller sets it. The footer status explains why a
            // button is disabled. On metadata, canContinue() false shows a single hint. On
            // content, a false canSave() shows the dangling-section hint if
            // hasUnresolvedDanglingContentParts() is true, and otherwise the empty-content hint.
            // Continue and Back only switch steps. Save calls save() and swaps its icon for a
            // spinner while editorBusy is set.
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n\r\n                        <div class=\"alert alert-danger py-2 mt-2 mb-0\" ng-if=\"editorError\" data-testid=\"c4ae-error\">\r\n                            <i class=\"fas fa-triangle-exclamation mr-1\"></i> {{editorError}}\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"modal-footer justify-content-between align-items-center\">\r\n                    <div class=\"small text-muted\" data-testid=\"c4ae-status\">\r\n                        <span ng-show=\"editorStep === \'metadata\' && !canContinue()\">Title and slug are required.</span>\r\n                        <span ng-show=\"editorStep === \'content\' && !canSave() && hasUnresolvedDanglingContentParts()\">Decide what happens to each listed content section to enable Save.</span>\r\n                        <span ng-show=\"editorStep === \'content\' && !canSave() && !hasUnresolvedDanglingContentParts()\">Add at least one character of content to enable Save.</spa" +
"n>\r\n                    </div>\r\n                    <div class=\"text-nowrap\">\r\n                        <button type=\"button\" class=\"btn btn-primary\" ng-click=\"modal.close()\" data-testid=\"c4ae-cancel\">\r\n                            <i class=\"fas fa-fw fa-xmark\"></i> Cancel\r\n                        </button>\r\n                        <button type=\"button\" class=\"btn btn-success\" ng-show=\"editorStep === \'metadata\'\"\r\n                                ng-disabled=\"!canContinue()\" ng-click=\"goToContent()\" data-testid=\"c4ae-next\">\r\n                            Continue to editor <i class=\"far fa-fw fa-arrow-right\"></i>\r\n                        </button>\r\n                        <button type=\"button\" class=\"btn btn-secondary\" ng-show=\"editorStep === \'content\'\"\r\n                                ng-click=\"goToMetadata()\" data-testid=\"c4ae-back\">\r\n                            <i class=\"far fa-fw fa-arrow-left\"></i> Back\r\n                        </button>\r\n                        <button type=\"button\" class=\"btn btn-success\" ng" +
"-show=\"editorStep === \'content\'\"\r\n                                ng-disabled=\"!canSave()\" ng-click=\"save()\" data-testid=\"c4ae-save\">\r\n                            <span ng-hide=\"editorBusy\"><i class=\"far fa-fw fa-floppy-disk\"></i></span>\r\n                            <span class=\"ng-hide\" ng-show=\"editorBusy\"><i class=\"far fa-fw fa-spin fa-code-commit\"></i></span> Save\r\n                        </button>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n");
            // The image picker sits outside the main modal but inside the controller element. Its
            // JSManager name is how the editor reaches it.
            WriteLiteral("    ");
#line 232 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal() { ModalId = "C4ArticleEditorImagePickerModal", Title = "Insert Image", JSManager = "imagePickerManager" }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n    ");
#line 234 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The article-link picker uses the shared link-picker partial.
   Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal() { ModalId = "C4ArticleEditorArticleLinkModal", Title = "Insert Article Link", JSManager = "articleLinkPickerManager" }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n    ");
#line 236 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The snippet picker reuses the article-link picker partial. Only its id, title and manager
   // name differ, so snippet behaviour comes from whatever registers as snippetPickerManager.
   Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal() { ModalId = "C4ArticleEditorSnippetModal", Title = "Insert Snippet", JSManager = "snippetPickerManager" }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n    ");
#line 238 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The icon picker follows the same id, title and manager pattern as the image picker.
   Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal() { ModalId = "C4ArticleEditorIconPickerModal", Title = "Insert Icon", JSManager = "iconPickerManager" }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n    ");
#line 240 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The macro help modal is exposed through the macroHelpModal scope expression instead of a
   // JSManager. It presumably lists the macro catalog passed in data-article-context.
   Write(await Html.PartialAsync("Modals/ArticleMacroHelpModal", new StandardViewModal() { ModalId = "C4ArticleEditorMacroHelpModal", Title = "Document Macro Help", ModalExpression = "macroHelpModal" }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n    ");
#line 242 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The template picker is a third use of the article-link picker partial. openTemplatePicker()
   // in the metadata step reaches it through templatePickerManager.
   Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal() { ModalId = "C4ArticleEditorTemplateModal", Title = "Choose Template", JSManager = "templatePickerManager" }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n");

            WriteLiteral("    ");
#line 248 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The profile-change confirm shows documentProfileChangeConfirm.message through AngularJS
   // interpolation, so the controller must fill that object before opening it. Yes and No call
   // back into the shared controller scope.
   Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
        {
            ConfirmModalId = "C4ArticleEditorConfirmProfileChange",
            AriaLabelledBy = "c4ArticleEditorConfirmProfileChange",
            Title = "Confirm Document Profile Change",
            Icon = "<i class=\"far fa-fw fa-triangle-exclamation\"></i>",
            Text = "{{documentProfileChangeConfirm.message}}",
            YesClick = "confirmDocumentProfileChange()",
            NoClick = "cancelDocumentProfileChange()"
        }));

#line default
#line hidden
            WriteLiteral("\r\n\r\n    ");
#line 260 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
   // The delete confirm shows danglingResolver.pendingDelete.partName inside bold text. The
   // message states the section text is discarded only when the article is saved, so cancelling
   // the editor after confirming keeps it.
   Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
        {
            ConfirmModalId = "C4ArticleEditorConfirmDanglingDelete",
            AriaLabelledBy = "c4ArticleEditorConfirmDanglingDelete",
            Title = "Confirm delete of content section",
            Icon = "<i class=\"fas fa-fw fa-trash-can\"></i>",
            Text = "Delete the text of section <strong>{{danglingResolver.pendingDelete.partName}}</strong>? It is discarded permanently when the Article is saved.",
            YesClick = "confirmDeleteDanglingContentPart()",
            NoClick = "cancelDeleteDanglingContentPart()"
        }));

#line default
#line hidden
            // Closes the controller element opened at the top, ending the scope that every modal
            // above relies on.
            WriteLiteral("\r\n    </div>\r\n");
#line 270 "D:\code\Gallerel\src\Gallerel.WebClientCore\Views\Shared\Admin\Repository\_C4ArticleEditorModal.cshtml"
}

#line default
#line hidden

        }
        #pragma warning restore 1998
        /// <summary>
        /// The Razor activator sets each injected property before the page renders. The private
        /// setters keep page code from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to the page model. Every PartialAsync call and the feature check behind
        /// the macro catalog go through it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardEditModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
