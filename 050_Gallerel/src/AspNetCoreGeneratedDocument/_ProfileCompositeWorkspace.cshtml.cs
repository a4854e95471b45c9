/*
 * Renders the composite article workspace as one Razor page typed to
 * ProfileCompositeWorkspacePart, writing AngularJS markup that a client-side controller drives
 * through scope names such as compositeEditor. ExecuteAsync first derives a few server-side
 * values: the modal flag, the id prefix, icon classes, the snippet route, the permission check and
 * the split-pane API name. It then writes the markup strictly top to bottom: the tabs, the find
 * bar, and a split pane with the editor or raw source on one side and the preview on the other.
 * The row loop over sections runs in the browser, so every server value here is the same for every
 * section row.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#line 1 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel;

#line default
#line hidden
#line 1 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 2 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 3 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#line 4 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#line 5 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 6 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 7 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 8 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#line 9 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Controllers;

#line default
#line hidden
#line 10 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 11 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#line 12 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 13 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 14 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 15 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 16 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Authorization;

#line default
#line hidden
#line 17 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 18 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 19 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line 20 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#line 21 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#line 22 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#line 24 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Builder;

#line default
#line hidden
#line 25 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Hosting;

#line default
#line hidden
#line 26 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#line 27 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#line 28 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#line 29 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
#line 30 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.Extensions.Logging;

#line default
#line hidden
#line 31 "C:\build\src\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
    
    #nullable restore
    /// <summary>
    /// The page model is ProfileCompositeWorkspacePart, so Model and Html are typed to it; the
    /// attributes tie the class to its view path and let .NET hot reload replace the type rather
    /// than patch it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__ProfileCompositeWorkspace : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.ProfileCompositeWorkspacePart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Output is a single forward stream, so the order of WriteLiteral, Write and attribute
        /// calls is the order of the markup; moving a call moves its HTML.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            
            #line 2 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
  
    // A null Model gives false here and an empty prefix below, so the page falls back to the
    // inline, non-modal variant.
    var isCompositeModal = Model?.IsCompositeModal ?? false;
    var idPrefix = Model?.IdPrefix ?? string.Empty;
    var articleIconClass = ArticleDocumentTypeInfo.IconClass(ArticleDocumentType.Article);
    var snippetIconClass = ArticleDocumentTypeInfo.IconClass(ArticleDocumentType.Snippet);
    var snippetRoute = $"{Url.Action("", "Repository")}/{ArticleDocumentTypeInfo.RouteName(ArticleDocumentType.Snippet)}";
    // Rendering cannot go on without Settings, because the permission check needs them; a missing
    // value aborts the page with this exception instead of passing null along.
    var settings = _scopedSettings.Settings ?? throw new InvalidOperationException("The current request has no Settings.");
    var canModifyArticles = Html.IsPermitted(PermissionObjectTypes.ModifyArticles, settings);
    var splitApi = isCompositeModal
        ? "compositeEditor.splitFullscreen"
        : "compositeEditor.split";

#line default
#line hidden
            
            #nullable restore
            // The loading note carries ng-hide so it stays hidden until ng-show turns it on. The
            // tabs only switch compositeEditor.activeTab, and preventDefault stops href="#" from
            // navigating.
            WriteLiteral(@"
<div class=""text-muted small mb-2 ng-hide"" ng-show=""compositeEditor.loading"">
    <i class=""far fa-spin fa-code-commit""></i> Loading composition...
</div>

<div class=""d-flex align-items-center justify-content-between mb-2"">
    <nav class=""mb-0"">
        <div class=""nav nav-tabs card-header-tabs card-header-no-widescreen"">
            <a class=""nav-item nav-link""
               ng-class=""{'active': compositeEditor.activeTab === 'editor'}""
               href=""#""
               ng-click=""$event.preventDefault(); compositeEditor.activeTab = 'editor'"">
                <i class=""far fa-fw fa-pen-to-square""></i> Editor
            </a>
            <a class=""nav-item nav-link""
               ng-class=""{'active': compositeEditor.activeTab === 'raw'}""
               href=""#""
               ng-click=""$event.preventDefault(); compositeEditor.activeTab = 'raw'"">
                <i class=""far fa-fw fa-code""></i> Raw
            </a>
        </div>
    </nav>
    <div class=""ml-2 text-nowrap"">
    " +
                "    ");
#line 35 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
     // NgClick is built from splitApi; for the inline page it becomes
     // compositeEditor.split.toggleOrientation().
     Write(await Html.PartialAsync("Parts/_SplitOrientationButton", new SplitOrientationButtonPart() { CssClass = "btn-sm mr-2", NgClick = splitApi + ".toggleOrientation()" }));

#line default
#line hidden
            #nullable disable
            WriteLiteral(@"
");
#line 36 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
            // Only the inline page offers the fullscreen button; the modal copy never shows a
            // button that would open itself again.
            if (!isCompositeModal)
            {
#line default
#line hidden
                WriteLiteral(@"            <button type=""button""
                    class=""btn btn-sm btn-secondary""
                    title=""Toggle fullscreen""
                    aria-label=""Open the workspace in fullscreen""
                    ng-click=""openCompositeWorkspaceFullscreen()"">
                <i class=""fas fa-fw fa-expand""></i>
            </button>
");
#line 44 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
            }

#line default
#line hidden
            WriteLiteral("    </div>\r\n</div>\r\n\r\n");
            // The ng-init wraps the find bar, so compositeFindCanReplace is set on the scope that
            // the find bar inside this div reads.
            WriteLiteral("<div ng-init=\"compositeFindCanReplace = ");
#line 48 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
                          // Writes the bare word true or false, so AngularJS reads a boolean
                          // literal rather than a string.
                          Write(canModifyArticles ? "true" : "false");

#line default
#line hidden
            #nullable disable
            WriteLiteral("\">\r\n    ");
#line 49 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
     // The Scope text tells the user what the search covers: the content sections.
     Write(await Html.PartialAsync("Parts/_EditorFindBar", new EditorFindBarPart { Session = "compositeFind", Scope = "the content sections" }));

#line default
#line hidden
            #nullable disable
            // The class attribute is split around an optional modifier; the modifier carries its
            // own leading space. A modal page gets "profile-composite-workspace border rounded
            // overflow-hidden profile-composite-workspace-modal".
            WriteLiteral("\r\n</div>\r\n<div class=\"profile-composite-workspace border rounded overflow-hidden");
#line 51 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
                                                                        Write(isCompositeModal ? " profile-composite-workspace-modal" : string.Empty);

#line default
#line hidden
            #nullable disable
            // The raw tab adds a workspace class. The split-pane settings use fixed storage keys
            // and a default ratio of 0.5, and the inline and modal copies pass identical keys.
            WriteLiteral("\" ng-class=\"{'profile-composite-workspace-raw': compositeEditor.activeTab === 'raw'}\"\r\n     n-split-pane=\"{ ratioKey: \'gallerel-profile-workspace-ratio\', horizontalKey: \'gallerel-profile-workspace-horizontal\', defaultRatio: 0.5 }\"");
            BeginWriteAttribute("n-split-api", " n-split-api=\"", 4748, "\"", 4771, 1);
#line 53 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
WriteAttributeValue("", 4762, splitApi, 4762, 9, false);

#line default
#line hidden
            #nullable disable
            EndWriteAttribute();
            // The rows are keyed by position with track by $index, which tolerates duplicate block
            // values. block.kind picks the layout: 0 is an editable content section, 2 is a
            // generator-written section and 1 is a profile snippet. The health warning only
            // informs the user; the text itself states that saving still goes ahead.
            WriteLiteral(@">
    <div class=""n-split-sized profile-composite-workspace-pane bg-white"" ng-class=""{'profile-composite-workspace-pane-raw': compositeEditor.activeTab === 'raw'}"">
        <div class=""p-2"" ng-show=""compositeEditor.activeTab === 'editor'"" ng-keydown=""onCompositeFindKey($event)"">
            <div class=""alert alert-warning py-2 mb-2 small ng-hide"" ng-show=""emptyRequiredPartNames().length > 0"">
                <i class=""far fa-fw fa-triangle-exclamation""></i>
                <strong>Documentation health warning:</strong> required section(s) without content: {{emptyRequiredPartNames().join(', ')}}. Saving is still allowed.
            </div>
            <div ng-repeat=""block in compositeEditor.parts track by $index"" class=""mb-2"">
                <details ng-if=""block.kind === 0"" class=""border rounded p-1 bg-white"" open>
                    <summary class=""d-flex align-items-center justify-content-between font-weight-bold text-dark small profile-composite-workspace-summary"" ng-click=""followCompositePart(");
            // The summary click passes the row index and event to followCompositePart, as does
            // every other interactive element in a row, so any interaction reports which section
            // is active.
            WriteLiteral(@"$index, $event)"">
                        <span>
                            <i class=""far fa-fw fa-pen-to-square text-success""></i> {{block.name || 'Content'}}
                            <span class=""badge badge-warning ml-1"" ng-if=""block.isRequired"" title=""The profile expects this section to carry content; leaving it empty is a documentation health finding, it never blocks a save."">Required</span>
                        </span>
");
            // The ownership label follows a fixed order. A system-owned document shows "Your
            // notes"; otherwise an unshipped document shows "Editable" and a shipped one
            // "Read-only". The main-body part shows "Main Body" instead. The isShipped &&
            // isShipped() guard keeps this from calling a function the scope may not define.
            WriteLiteral("                        <span class=\"small text-muted\" ng-if=\"!block.isMasterContentPart\"><span ng-show=\"isSystemOwnedDocument()\"><i class=\"far fa-fw fa-pen-to-square\"></i> Your notes</span><span ng-hide=\"isSystemOwnedDocument() || (isShipped && isShipped())\">Editable</span><span ng-show=\"!isSystemOwnedDocument() && isShipped && isShipped()\"><i class=\"far fa-fw fa-lock\"></i> Read-only</span></span>\r\n                        <span class=\"small text-muted\" ng-if=\"block.isMasterContentPart\" title=\"This part is the Article\'s Main Body\"><i class=\"far fa-fw fa-star\"></i> Main Body</span>\r\n                    </summary>\r\n                    <div class=\"mt-2 profile-composite-part\">\r\n");
            WriteLiteral("                        <div class=\"btn-toolbar mb-1\" role=\"toolbar\" aria-label=\"Insert content into this section\">\r\n");
            // The insert toolbar is only for non-HTML sections (contentType other than 0) that are
            // not shipped; each picker button also needs its manager on the scope, so a missing
            // manager just drops that button.
            WriteLiteral("                            <div class=\"btn-group btn-group-sm\" ng-if=\"block.contentType !== 0 && !(isShipped && isShipped())\">\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-if=\"imagePickerManager\" ng-click=\"insertCompositePartImage(block, $event)\" title=\"Insert Image from Library\" aria-label=\"Insert Image from Library\"><i class=\"far fa-fw fa-images\"></i></button>\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-if=\"imagePickerManager\" ng-click=\"insertCompositePartFile(block, $event)\" title=\"Insert File from Library\" aria-label=\"Insert File from Library\"><i class=\"far fa-fw fa-folder-open\"></i></button>\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-if=\"articleLinkPickerManager\" ng-click=\"insertCompositePartArticleLink(block, $event)\" title=\"Insert Article Link\" aria-label=\"Insert Article Link\"><i");
            BeginWriteAttribute("class", " class=\"", 7708, "\"", 7733, 1);
#line 87 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
WriteAttributeValue("", 7716, articleIconClass, 7716, 17, false);

#line default
#line hidden
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("></i></button>\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-if=\"snippetPickerManager\" ng-click=\"insertCompositePartSnippet(block, $event)\" title=\"Insert Snippet\" aria-label=\"Insert Snippet\"><i");
            BeginWriteAttribute("class", " class=\"", 7965, "\"", 7990, 1);
#line 88 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
WriteAttributeValue("", 7973, snippetIconClass, 7973, 17, false);

#line default
#line hidden
            #nullable disable
            EndWriteAttribute();
            // The macro help group depends only on openMacroHelp existing, so it shows even when
            // the insert buttons are hidden.
            WriteLiteral("></i></button>\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-if=\"iconPickerManager\" ng-click=\"insertCompositePartIcon(block, $event)\" title=\"Insert Icon\" aria-label=\"Insert Icon\"><i class=\"far fa-fw fa-icons\"></i></button>\r\n                            </div>\r\n                            <div class=\"btn-group btn-group-sm ml-auto\" ng-if=\"openMacroHelp\">\r\n                                <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"openMacroHelp()\" title=\"Document Macro Help\" aria-label=\"Document Macro Help\"><i class=\"far fa-fw fa-circle-info\"></i></button>\r\n                            </div>\r\n                        </div>\r\n");
            // HTML sections (contentType 0) get a rich editor instead of the Markdown textarea.
            // The data index attribute lets client code and tests find a section's editor by
            // position.
            WriteLiteral("                        <div ng-if=\"block.contentType === 0\" data-testid=\"composite-part-html\" data-composite-part-html-index=\"{{$index}}\" ng-click=\"followCompositePart($index, $event)\">\r\n                            ");
#line 95 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
                       // NgRepeatIdExpr gives each repeated editor a distinct instance by row
                       // index, and ReadOnlyExpression reuses the same shipped guard as the
                       // Markdown textarea, so both editor kinds lock together.
                       Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart
                            {
                                JSManager = "compositeSectionEditorManager",
                                NgModel = "block.content",
                                EditorType = "html",
                                EditorSize = "small",
                                Inline = true,
                                NgRepeatIdExpr = "$index",
                                ReadOnlyExpression = "isShipped && isShipped()"
                            }));

#line default
#line hidden
            #nullable disable
            WriteLiteral("\r\n                        </div>\r\n                        <textarea ng-if=\"block.contentType !== 0\" class=\"form-control\" rows=\"7\"");
            // The id is the server prefix followed by a pattern that AngularJS fills in. With an
            // empty prefix, row 2 becomes CompositePart-2; a prefix keeps two copies on one page
            // from sharing ids.
            BeginWriteAttribute("id", " id=\"", 14269, "\"", 14309, 2);
#line 107 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
WriteAttributeValue("", 14274, idPrefix, 14274, 11, false);

#line default
#line hidden
            #nullable disable
            // This piece is literal text, so the braces stay intact for AngularJS to replace with
            // the row index.
            WriteAttributeValue("", 14285, "CompositePart-{{$index}}", 14285, 24, true);
            EndWriteAttribute();
            // Focus, click and keyup all call followCompositePart, so moving the caret by keyboard
            // also updates the followed section. Edits go through ng-change to
            // onCompositePartContentChanged.
            WriteLiteral(@" data-composite-part-index=""{{$index}}"" ng-model=""block.content"" ng-readonly=""isShipped && isShipped()"" ng-change=""onCompositePartContentChanged()"" ng-focus=""followCompositePart($index, $event)"" ng-click=""followCompositePart($index, $event)"" ng-keyup=""followCompositePart($index, $event)"" placeholder=""Enter Markdown content for this section""></textarea>
                    </div>
                </details>
                <details ng-if=""block.kind === 2"" class=""border rounded p-1 bg-light"" data-testid=""generated-part"">
                    <summary class=""d-flex align-items-center justify-content-between text-muted small py-1 profile-composite-workspace-summary"" ng-click=""followCompositePart($index, $event)"">
                        <span><i class=""far fa-fw fa-gears""></i> {{block.name || block.sectionKey || 'Generated'}}</span>
                        <span class=""small text-nowrap"" title=""{{generatedFromTitle(block)}}""><i class=""far fa-fw fa-lock""></i> {{generatedFromLabel()}}<span ng-show=""block.contentChanged""> &middot; updated {{block.contentChanged | utcToLocal:'YYYY-MM-DD HH:mm'}}</span></span>
                    </summary>
                    <div class=""mt-1 small text-muted"">
                        <strong>Why can't I edit this?</strong> This section (<code>{{block.sectionKey}}</code>) is written by the generator and replaced on every run; regenerate the document to update it. Your own text belongs in the Content sections.
                    </div>
                    <div class=""mt-1"">
                        <textarea class=""form-control form-control-sm"" rows=""3"" ng-model=""block.generatedBody"" readonly ng-click=""followCompositePart($index, $event)"" placeholder=""Not generated yet. The generator fills this section in.""></textarea>
                    </div>
                </details>
                <details ng-if=""block.kind === 1"" class=""border rounded p-1 bg-light"">
                    <summary class=""d-flex align-items-center justify-content-between text-muted small py-1 profile-composite-workspace-summary"" ng-click=""followCompositePart($index, $event)"">
                        <span><i class=""far fa-fw fa-puzzle-piece""></i> {{block.name || block.snippetTitle || 'Snippet'}}</span>
                        <span class=""small text-nowrap"">
                            Profile-managed
                            <a class=""item-link ml-1"" ng-show=""block.snippetArticleId""");
            // The view link is built from the server-side snippet route plus the client-side
            // snippet id; ng-show hides it until the block has a snippetArticleId.
            BeginWriteAttribute("ng-href", " ng-href=\"", 12234, "\"", 12284, 2);
#line 144 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
WriteAttributeValue("", 12244, snippetRoute, 12244, 13, false);

#line default
#line hidden
            #nullable disable
            WriteAttributeValue("", 12257, "/{{block.snippetArticleId}}", 12257, 27, true);
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\" title=\"Open the Snippet in the reader (new tab)\" aria-label=\"Open the Snippet in the reader\"><i class=\"far fa-fw fa-eye\"></i></a>\r\n");
#line 145 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
                            // The edit link is left out of the markup altogether when the user may
                            // not modify articles, rather than just hidden on the client.
                            if (canModifyArticles)
                            {
#line default
#line hidden
                WriteLiteral("                                <a class=\"item-link ml-1\" ng-show=\"block.snippetArticleId\"");
                BeginWriteAttribute("ng-href", " ng-href=\"", 12607, "\"", 12662, 2);
#line 147 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
WriteAttributeValue("", 12617, snippetRoute, 12617, 13, false);

#line default
#line hidden
                // Same base as the view link, with /Edit added after the id.
                WriteAttributeValue("", 12630, "/{{block.snippetArticleId}}/Edit", 12630, 32, true);
                EndWriteAttribute();
                WriteLiteral(" target=\"_blank\" title=\"Edit the Snippet (new tab)\" aria-label=\"Edit the Snippet\"><i class=\"far fa-fw fa-pen\"></i></a>\r\n");
#line 148 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
                            }

#line default
#line hidden
            // Snippet content is read-only. block.rawLoading switches between the loading note and
            // the textarea, so only one of them shows at a time.
            WriteLiteral(@"                        </span>
                    </summary>
                    <div class=""mt-1 small text-muted"">
                        <i class=""far fa-fw fa-lock""></i> This section is provided by the Document Profile and cannot be edited here.
                    </div>
                    <div class=""mt-1 ng-hide"" ng-show=""block.rawLoading"">
                        <span class=""small text-muted""><i class=""far fa-spin fa-code-commit""></i> Loading snippet content...</span>
                    </div>
                    <div class=""mt-1"" ng-hide=""block.rawLoading"">
                        <textarea class=""form-control form-control-sm"" rows=""3"" ng-model=""block.readOnlyContent"" readonly ng-click=""followCompositePart($index, $event)""></textarea>
                    </div>
                </details>
            </div>
        </div>

        <div class=""p-2 h-100"" ng-show=""compositeEditor.activeTab === 'raw'"">
            <div class=""font-weight-bold small mb-2""><i class=""far fa-fw fa-code""");
            // The raw tab shows compositeEditor.previewSource read-only, so changes can only be
            // made in the editor tab.
            WriteLiteral(@"></i> Raw composed source</div>
            <textarea class=""form-control h-100 profile-composite-workspace-raw-source"" rows=""24"" ng-model=""compositeEditor.previewSource"" readonly></textarea>
        </div>
    </div>

");
            // The preview takes whatever space is left after the sized pane. Its loading note
            // shows only while a preview is loading and no HTML exists yet, so a refresh keeps
            // showing the previous preview.
            WriteLiteral(@"    <div class=""n-split-rest profile-composite-workspace-pane profile-composite-preview-pane bg-white"">
        <div class=""p-2 ng-hide"" ng-show=""compositeEditor.previewLoading && !compositeEditor.previewHtml"">
            <span class=""small text-muted""><i class=""far fa-spin fa-code-commit""></i> Rendering preview...</span>
        </div>
        <div class=""p-2 article-text""");
            // The ng-bind-html expression depends on the modal flag, so it is written from a
            // server value.
            BeginWriteAttribute("ng-bind-html", " ng-bind-html=\"", 21274, "\"", 21382, 1);
#line 167 "C:\build\src\WebClientCore\Views\Shared\Admin\Repository\_ProfileCompositeWorkspace.cshtml"
// The modal copy binds to its own preview field, so the inline and fullscreen previews do not
// overwrite each other.
WriteAttributeValue("", 21289, isCompositeModal ? "compositeEditor.previewHtmlFullscreen" : "compositeEditor.previewHtml", 21289, 93, false);

#line default
#line hidden
            #nullable disable
            EndWriteAttribute();
            WriteLiteral("></div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.ProfileCompositeWorkspacePart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
