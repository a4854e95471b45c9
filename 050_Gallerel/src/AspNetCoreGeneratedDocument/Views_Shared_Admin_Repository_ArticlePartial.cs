/*
 * Renders the admin edit page for one document, whose type (Article, Template or Document Profile)
 * comes from ViewBag and decides which dialogs, form sections and side cards are written.
 * ExecuteAsync first gathers ViewBag values into one JSON object that is placed on the root
 * element for the AngularJS controller started by ng-init. It then writes every dialog, the
 * notices, the form wrapped by the form tag helpers, the side column and the save footer, in that
 * order. Permission checks on the server decide which controls exist at all, and ng-show or
 * ng-hide expressions on the client decide which of those are visible.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using System.Net.Http;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using System.Security.Claims;
    using System.Security.Principal;
    using System.Collections;
    using System.Collections.Concurrent;
    using System.Security.Cryptography.X509Certificates;
    using System.Linq.Expressions;
    using System.Runtime.Loader;
    using Microsoft.AspNetCore;
    using Microsoft.AspNetCore.Authentication;
    using Microsoft.AspNetCore.Authentication.Cookies;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Routing;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.AspNetCore.Mvc.Formatters;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.Logging;
    using Microsoft.Net.Http.Headers;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Gallerel;
    using LazyCache;
    using Gallerel.Libraries.Core.Helpers;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.Libraries.Model.Helpers;
    using Gallerel.Libraries.Models.Generic;
    using Gallerel.Libraries.ProductKeysCore;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.SecretManagement;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Cards;
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Panels.Footers;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Helpers;
    using Microsoft.Extensions.Hosting;
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Extensions.Caching.Memory;
    using Gallerel.Libraries.Authorization.Policies;
    /// <summary>
    /// The Identifier metadata ties this page class to the ArticlePartial.cshtml path, which is the
    /// name a view or partial lookup uses to find it.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ArticlePartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ArticlePartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<RepositoryItemViewModel>
    {
        /// <summary>
        /// The current tag helper execution context. Begin on the scope manager replaces it and End
        /// restores the outer one, so it only refers to the form while the form tag is being
        /// processed.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives the text captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute. For novalidate nothing is written between the two calls, so
        /// the attribute is later added without any content.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use and then reused. It is handed the page's own
        /// StartTagHelperWritingScope and EndTagHelperWritingScope, so anything written inside a
        /// tag helper body goes to a buffer instead of straight into the page output.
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
        /// Both helpers are created fresh for the single form tag and attached to the same
        /// execution context before the runner processes it.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole page in document order. Each awaited PartialAsync completes before the
        /// next literal, so every partial appears exactly where it is called. Server conditions
        /// choose which blocks are written, while the Angular expressions inside the literals pass
        /// through untouched for the browser to evaluate.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
    // This number selects the page variant. Every check below compares it with a DocumentPageType
    // value cast to int, so a missing or non-int ViewBag entry falls back to 0 and behaves exactly
    // like an explicit 0.
    var articleDocumentType = ViewBag.ArticleDocumentType as int? ?? 0; // Default to Article
    var articleDisplayName = ViewBag.ArticleDisplayName as string ?? "Article"; // Default to Article
    var articleListAction = ViewBag.ArticleListAction as string ?? "Articles"; // Default to Articles
    var articleEditAction = ViewBag.ArticleEditAction as string ?? "Article"; // Default to Article
    // Document Profiles never get revision restore, whatever the user's permissions; for other
    // types the ViewArticle permission decides. This one flag feeds the revision dialog and both
    // History cards, so all three always agree.
    bool canRestoreRevision = articleDocumentType != (int)DocumentPageType.DocumentProfile && Html.IsPermitted(PermissionObjectTypes.ViewArticle, _scopedSettings.Settings);
    // A template id means the item is being created from a template. It adds templateSource to the
    // init object and also writes the linked banner further down. The title fallback keeps that
    // link text empty rather than null.
    var templateArticleId = ViewBag.TemplateArticleId as int?;
    var templateArticleTitle = ViewBag.TemplateArticleTitle as string ?? string.Empty;
    // Everything the client controller needs at start-up, in one object. Each ViewBag lookup falls
    // back to an empty array, empty dictionary or empty string, so the JSON keeps the same shape
    // even for a new item whose ViewBag holds none of these entries.
    var articleInit = new
    {
        documentType = articleDocumentType,
        displayName = articleDisplayName,
        editAction = articleEditAction,
        area = Html.CurrentController(),
        model = new JRaw((string)ViewBag.ArticleModel ?? "null"),
        templateUnresolvedVariables = (IReadOnlyList<string>)(ViewBag.TemplateUnresolvedVariables as IReadOnlyList<string> ?? Array.Empty<string>()),
        templateSource = templateArticleId.HasValue ? new { id = templateArticleId.Value, title = templateArticleTitle } : null,
        templateContentParts = (IEnumerable<DocumentProfileContentPartSave>)(ViewBag.TemplateContentParts as IEnumerable<DocumentProfileContentPartSave> ?? Array.Empty<DocumentProfileContentPartSave>()),
        documentMacros = (IEnumerable<object>)(ViewBag.DocumentMacroDefinitions as IEnumerable<object> ?? Array.Empty<object>()),
        macroContext = new
        {
            customername = (string)ViewBag.customerName ?? string.Empty,
            environmentname = (string)ViewBag.environmentName ?? string.Empty,
            productVersion = (string)ViewBag.ProductVersion ?? string.Empty,
            subjectValues = ViewBag.ArticleSubjectValues as IReadOnlyDictionary<string, string> ?? new Dictionary<string, string>()
        },
        reservedTagNames = (string)ViewBag.ReservedArticleTagNamesSystemParameter ?? "Template;Default;System",
        mapifyEnabled = Html.IsPartActive(GallerelFeatures.Mapify)
    };
    // Newtonsoft writes each anonymous property under its declared name, writes a null
    // templateSource as null instead of leaving it out, and copies the JRaw text as it is.
    var articleInitJson = Newtonsoft.Json.JsonConvert.SerializeObject(articleInit);

            // Html.JsonIdOrNull() becomes the argument of init(). The much larger init object is
            // carried in data-article-context instead of inside the expression, and
            // AngularSafeJson is applied to it before it is written into the attribute.
            WriteLiteral("<div ng-init=\"init(");
                       Write(Html.JsonIdOrNull());
            WriteLiteral(")\" data-article-context=\"");
                                                                            Write(Html.AngularSafeJson(articleInitJson));
            WriteLiteral("\">\r\n\r\n    ");
// Dialog texts mix two kinds of value. articleDisplayName is inserted on the server, while
// {{article.Title}} and the YesClick expression are left for Angular to evaluate against the
// controller scope when the dialog is shown.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
{
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = "Are you sure you want to Delete " + articleDisplayName + ": <strong>{{article.Title}}</strong>? ",
    YesClick = "deleteArticle()"
}));
            WriteLiteral("\r\n\r\n    ");
// The restore dialog for a deleted item is the counterpart of the delete dialog above. Both are
// always written, so which one a user can reach depends only on the page script.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
{
    ConfirmModalId = "ConfirmModalRestore",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Restore",
    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
    Text = "Are you sure you want to Restore " + articleDisplayName + ": <strong>{{article.Title}}</strong>?",
    YesClick = "restoreArticle()"
}));
            WriteLiteral("\r\n\r\n");
            WriteLiteral("    ");
// CanClone follows the same rule as restore: it is never allowed for Document Profiles, and
// otherwise the DupliceraArticle permission decides. DisplayName lets the dialog name the current
// document type.
Write(await Html.PartialAsync("Modals/ArticleRevisionModal", new ArticleHistoryCard()
{
  CanRestore = canRestoreRevision,
  CanClone = articleDocumentType != (int)DocumentPageType.DocumentProfile && Html.IsPermitted(PermissionObjectTypes.DupliceraArticle, _scopedSettings.Settings),
  DisplayName = articleDisplayName
}));
            WriteLiteral("\r\n\r\n");
            WriteLiteral("    ");
Write(await Html.PartialAsync("Modals/ArticleCompareModal", new StandardViewModal()
{
  ModalId = "ArticleCompareModal",
  Title = "Compare",
  Icon = "<i class=\"far fa-fw fa-code-compare\"></i>",
  JSManager = "compareManager"
}));
            WriteLiteral("\r\n\r\n    ");
// Always written. The label and revision number come from the client's history object, and the
// text states that only the body text is restored, while title, profile, tags and links stay as
// they are.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
{
  ConfirmModalId = "ConfirmModalRestoreRevision",
  AriaLabelledBy = "confirmModalRestoreRevision",
  Title = "Confirm intent to Restore a revision",
  Icon = "<i class=\"far fa-fw fa-rotate-left\"></i>",
  Text = "Restore <strong>{{history.restoreRequest.label}}</strong> from revision <strong>{{history.selected.RevisionNumber}}</strong>? Only the text is brought back: title, Document Profile, tags and links stay as they are. The current text is written as a new revision first, so this can be undone.",
  YesClick = "history.confirmRestore()"
}));
            WriteLiteral("\r\n\r\n");
    // Only administrators get the revision delete dialog. For any other user it is absent from the
    // page entirely, not just hidden.
    if (Html.IsAdministrator())
    {
   Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
   {
       ConfirmModalId = "ConfirmModalDeleteRevision",
       AriaLabelledBy = "confirmModalDeleteRevision",
       Title = "Confirm intent to Delete",
       Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
       Text = "Are you sure you want to Delete revision <strong>{{history.selected.RevisionNumber}}</strong>? The other revisions and the current text are not changed. This cannot be undone.",
       YesClick = "history.confirmDelete()"
   }));
    }
            WriteLiteral("\r\n    ");
// Unlike the dialogs above, this one also sets NoClick, so declining runs
// cancelDocumentProfileChange() instead of only closing. The message comes entirely from
// documentProfileChangeConfirm on the client.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
{
  ConfirmModalId = "ConfirmModalDocumentProfileChange",
  AriaLabelledBy = "confirmModalDocumentProfileChange",
  Title = "Confirm Document Profile Change",
  Icon = "<i class=\"far fa-fw fa-triangle-exclamation\"></i>",
  Text = "{{documentProfileChangeConfirm.message}}",
  YesClick = "confirmDocumentProfileChange()",
  NoClick = "cancelDocumentProfileChange()"
}));
            WriteLiteral("\r\n\r\n    ");
// The text tells the user that the section text is dropped only when the Article is saved. Both
// answers call back into the controller, the same way the profile change dialog above does.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
{
  ConfirmModalId = "ConfirmModalDanglingContentPartDelete",
  AriaLabelledBy = "confirmModalDanglingContentPartDelete",
  Title = "Confirm delete of content section",
  Icon = "<i class=\"fas fa-fw fa-trash-can\"></i>",
  Text = "Delete the text of section <strong>{{danglingResolver.pendingDelete.partName}}</strong>? It is discarded permanently when the Article is saved.",
  YesClick = "confirmDeleteDanglingContentPart()",
  NoClick = "cancelDeleteDanglingContentPart()"
}));
            WriteLiteral("\r\n\r\n    ");
// This dialog is bound through ModalExpression to the macroHelpModal scope object, not through a
// JSManager name.
Write(await Html.PartialAsync("Modals/ArticleMacroHelpModal", new StandardViewModal()
{
  ModalId = "ArticleMacroHelpModal",
  Title = "Document Macro Help",
  ModalExpression = "macroHelpModal"
}));
            WriteLiteral("\r\n\r\n    ");
// A generic blank dialog whose content is supplied by snippetPartPreviewManager; the partial
// itself only provides the frame, id and title.
Write(await Html.PartialAsync("Modals/BlankModal", new StandardViewModal()
{
  ModalId = "DocumentProfileSnippetPreviewModal",
  Title = "Snippet Preview",
  JSManager = "snippetPartPreviewManager"
}));
            WriteLiteral("\r\n\r\n    ");
// The category, application and resource dialogs are written for every document type, even though
// their cards appear only in the Article side column.
Write(await Html.PartialAsync("Modals/CategoryModal", new StandardEditModal()
{
  ModalId = "EditModalCategories",
  Title = "Assign Categories to " + articleDisplayName + ": {{article.Title}}",
  JSManager = "categoriesManager"
}));
            WriteLiteral("\r\n\r\n    ");
Write(await Html.PartialAsync("Modals/ApplicationModal", new StandardEditModal()
{
  ModalId = "EditModalApplications",
  Title = "Assign Applications to " + articleDisplayName + ": {{article.Title}}",
  JSManager = "applicationsManager"
}));
            WriteLiteral("\r\n\r\n    ");
Write(await Html.PartialAsync("Modals/ResourceModal", new StandardEditModal()
{
  ModalId = "EditModalResources",
  Title = "Assign Resources to the " + articleDisplayName + " '{{article.Title}}'",
  JSManager = "resourcesManager"
}));
            WriteLiteral("\r\n\r\n");
            WriteLiteral("\t\r\n    ");
// Edits attachments of custom metadata. Its title reads manager.repositoryItem.Name, so it relies
// on whatever object customMetaDataManager exposes under that name on the client.
Write(await Html.PartialAsync("Modals/CustomMetaDataAttachmentModal", new StandardEditModal()
{
  ModalId = "CustomMetaDataAttachmentModal",
  Title = "Editing Attachments for '{{title}}' on '{{manager.repositoryItem.Name}}'",
  JSManager = "customMetaDataManager"
}));
            WriteLiteral("\r\n    ");
// The same split-editor partial is written twice under different ids. SplitEditorModal uses
// splitEditorManager, the manager the main content editors below also name. CmdSplitEditorModal is
// driven by customMetaDataManager. Both titles bind splitEditor.title.
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal()
{
  ModalId = "SplitEditorModal",
  Title = "Editing '{{splitEditor.title}}'",
  JSManager = "splitEditorManager"
}));
            WriteLiteral("\r\n    ");
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal()
{
  ModalId = "CmdSplitEditorModal",
  Title = "Editing '{{splitEditor.title}}' on '{{manager.repositoryItem.Name}}'",
  JSManager = "customMetaDataManager"
}));
            // This dialog is written by hand because its body is the profile workspace. ng-class
            // switches between the full-screen and normal classes using
            // profileCompositeWorkspaceModal.isMaximized, and the Close button passes true to
            // close().
            WriteLiteral(@"

    <div class=""modal"" id=""ProfileCompositeWorkspaceModal""
         ng-class=""{ 'modal-fullscreen': profileCompositeWorkspaceModal.isMaximized, 'modal-no-fullscreen': !profileCompositeWorkspaceModal.isMaximized }""
         tabindex=""-1"" role=""dialog"" aria-labelledby=""ProfileCompositeWorkspaceModal"">
        <div class=""modal-dialog modal-xl"">
            <div class=""modal-content"">
                ");
           // Only the header comes from a partial. ModalExpression points it at the same
           // profileCompositeWorkspaceModal object that the ng-class and the Close button use.
           Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", new StandardViewModal()
{
  ModalId = "ProfileCompositeWorkspaceModal",
  Title = "Profile Article Workspace",
  ModalExpression = "profileCompositeWorkspaceModal"
}));
            WriteLiteral("\r\n                <div class=\"modal-body p-3 profile-composite-workspace-modal-body d-flex flex-column\">\r\n                    ");
               // The same workspace partial is rendered again inside the form for profile-based
               // Articles. IsCompositeModal is what tells the dialog copy apart from the inline
               // one.
               Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml", new ProfileCompositeWorkspacePart()
               {
                   IsCompositeModal = true
               }));
            WriteLiteral("\r\n                </div>\r\n                <div class=\"modal-footer\">\r\n                    <button class=\"btn btn-primary\" ng-click=\"profileCompositeWorkspaceModal.close(true)\"><i class=\"fas fa-fw fa-xmark\"></i> Close</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal()
{
  ModalId = "ImagePickerModal",
  Title = "Insert Image",
  JSManager = "imagePickerManager"
}));
            WriteLiteral("\r\n\r\n    ");
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal()
{
  ModalId = "ArticleLinkPickerModal",
  Title = "Insert Article Link",
  JSManager = "articleLinkPickerManager"
}));
            WriteLiteral("\r\n\r\n    ");
// Reuses the article link picker partial for snippets; only the id, title and manager differ from
// the link picker above.
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal()
{
  ModalId = "SnippetPickerModal",
  Title = "Insert Snippet",
  JSManager = "snippetPickerManager"
}));
            WriteLiteral("\r\n\r\n");
    // The icon picker is written only when the feature part is active, which matches the
    // mapifyEnabled flag in the init object.
    if (Html.IsPartActive(GallerelFeatures.Mapify))
    {
   Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal()
   {
       ModalId = "ArticleIconPickerModal",
       Title = "Insert Icon",
       JSManager = "iconPickerManager"
   }));
    }
            WriteLiteral("\r\n    ");
// Always written. Text carries the display name of the document the selection is taken from.
Write(await Html.PartialAsync("Modals/CreateSnippetFromSelectionModal", new StandardEditModal()
{
  ModalId = "CreateSnippetFromSelectionModal",
  AriaLabelledBy = "createSnippetFromSelectionModal",
  Title = "Create Snippet from Selection",
  Text = articleDisplayName,
  Icon = "<i class=\"far fa-fw fa-scissors\"></i>",
  JSManager = "createSnippetFromSelectionManager"
}));
            WriteLiteral("\r\n\r\n");
    // A second instance of the same partial, for creating a snippet from scratch. It is written
    // only on Document Profile pages for users with DupliceraArticle. The New Snippet button in
    // the designer rows needs the same permission and only exists on profile pages, so the button
    // and this dialog appear together.
    if (articleDocumentType == (int)DocumentPageType.DocumentProfile && Html.IsPermitted(PermissionObjectTypes.DupliceraArticle, _scopedSettings.Settings))
    {
   Write(await Html.PartialAsync("Modals/CreateSnippetFromSelectionModal", new StandardEditModal()
   {
       ModalId = "NewSnippetModal",
       AriaLabelledBy = "newSnippetModal",
       Title = "New Snippet",
       Text = "Snippet",
       Icon = "<i class=\"far fa-fw fa-puzzle-piece\"></i>",
       JSManager = "newSnippetManager"
   }));
    }
            WriteLiteral("\r\n    ");
Write(await Html.PartialAsync("Modals/SnippetTagMergeModal", new StandardViewModal()
{
  ModalId = "SnippetTagMergeModal",
  AriaLabelledBy = "snippetTagMergeModal",
  Title = "Apply Snippet Tags",
  Text = articleDisplayName,
  Icon = "<i class=\"far fa-fw fa-hashtag\"></i>",
  JSManager = "snippetTagMergeManager"
}));
            WriteLiteral("\r\n\r\n");
    // Every duplication dialog requires DupliceraArticle. Within that, plain duplicate is written
    // for all types, clone-from-revision for all types except Document Profiles, and
    // copy-as-template only for Articles. For example, a Template page viewed by a permitted user
    // gets DuplicateModal and DuplicateFromRevisionModal but not CopyAsTemplateModal.
    if (Html.IsPermitted(PermissionObjectTypes.DupliceraArticle, _scopedSettings.Settings))
    {
   Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
   {
       ModalId = "DuplicateModal",
       AriaLabelledBy = "duplicateModal",
       Title = "Duplicate " + articleDisplayName + ": {{article.Title}}",
       Text = articleDisplayName,
       Icon = "<i class=\"far fa-fw fa-clone\"></i>",
       JSManager = "duplicateManager"
   }));
        if (articleDocumentType != (int)DocumentPageType.DocumentProfile)
        {
       // BodyPartial adds the revision-specific options to the shared duplicate dialog, and the
       // title reads the revision number from duplicateContext.revision.
       Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
       {
           ModalId = "DuplicateFromRevisionModal",
           AriaLabelledBy = "duplicateFromRevisionModal",
           Title = "Clone " + articleDisplayName + " from Revision {{duplicateContext.revision.RevisionNumber}}: {{article.Title}}",
           Text = articleDisplayName,
           Icon = "<i class=\"far fa-fw fa-clone\"></i>",
           JSManager = "duplicateFromRevisionManager",
           BodyPartial = "Parts/_ArticleDuplicateFromRevisionOptions"
       }));
        }
         if (articleDocumentType == (int)DocumentPageType.Article)
        {
       Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
       {
           ModalId = "CopyAsTemplateModal",
           AriaLabelledBy = "copyAsTemplateModal",
           Title = "Copy as Template: {{article.Title}}",
           Text = "Template",
           Icon = "<i class=\"far fa-fw fa-book-blank\"></i>",
           JSManager = "copyAsTemplateManager"
       }));
        }
    }
            WriteLiteral("\r\n    ");
// JSManager here is a nested path, so this picker is driven by the cmdImagePicker object held by
// customMetaDataManager rather than by a top-level scope manager.
Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal()
{
  ModalId = "CmdImagePickerModal",
  Title = "Choose Image",
  JSManager = "customMetaDataManager.cmdImagePicker"
}));
            WriteLiteral("\r\n");
    // The template picker is written only for Articles. It pairs with the Create From Template
    // button further down, which is written under the same condition.
    if (articleDocumentType == (int)DocumentPageType.Article)
    {
   Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal()
   {
       ModalId = "TemplatePickerModal",
       Title = "Choose Template",
       JSManager = "templatePickerManager"
   }));
    }
            WriteLiteral("\r\n    ");
// Name "article" is the scope model name the deleted notice refers to, and DisplayName supplies
// the type wording.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new IsDeletedPart()
{
  Name = "article",
  DisplayName = articleDisplayName
}));
            WriteLiteral("\r\n\r\n");
            // The shipped notice is always written and shown by isShipped() on the client. Only
            // the clone button inside it depends on the server, through
            // Model.PermittedCreateOrModify.IsPermittedCreate. The ng-hide class keeps the notice
            // hidden until Angular evaluates ng-show.
            WriteLiteral(@"    <div ng-show=""isShipped()"" class=""alert alert-info ng-hide"" role=""alert"" data-testid=""shipped-document-notice"">
        <div class=""row"">
            <div class=""col alert-icon-col"">
                <i class=""far fa-fw fa-lock""></i>
            </div>
            <div class=""col"">
                <strong>Shipped by Gallerel: clone to customize</strong>
                <p class=""m-0"">This ");
                             Write(articleDisplayName);
            WriteLiteral(" is part of Gallerel and is updated in place by upgrades, so it cannot be edited or deleted. Clone it to get your own, editable copy.</p>\r\n");
                if (Model.PermittedCreateOrModify.IsPermittedCreate)
                {
            WriteLiteral("                    <button type=\"button\" class=\"btn btn-success btn-sm mt-2\" ng-click=\"openCloneModal()\" data-testid=\"clone-to-customize\">\r\n                        <i class=\"fal fa-fw fa-clone\"></i> Clone to customize\r\n                    </button>\r\n");
                }
            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
// The message panel is tied to the apiCalls manager, and InitLoading is set so it starts out in
// its loading state.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
{
  JSManager = "apiCalls",
  InitLoading = true
}));
            WriteLiteral("\r\n\r\n");
    // Only a page opened from a template gets the source banner and the unresolved-variables form.
    // Both are skipped entirely when no template id was passed.
    if (templateArticleId.HasValue)
    {
            WriteLiteral("        <div class=\"alert alert-info\" role=\"alert\">\r\n            <i class=\"far fa-fw fa-circle-info\"></i>\r\n            Initialized from template\r\n            <a");
            // The href is built from three values: the Template action URL for the current
            // controller, a slash, and the template id. For example, an action URL of
            // /Docs/Template and id 12 give /Docs/Template/12.
            BeginWriteAttribute("href", " href=\"", 22169, "\"", 22250, 3);
            WriteAttributeValue("", 22176, 
                                                Url.Action("Template", Html.CurrentController())
, 22176, 49, false);
            WriteAttributeValue("", 22225, "/", 22225, 1, true);
            WriteAttributeValue("", 22226, 
                                                                                                              templateArticleId.Value
, 22226, 24, false);
            EndWriteAttribute();
            WriteLiteral(">");
                                                                                                                                                     Write(templateArticleTitle);
            WriteLiteral(@"</a>
        </div>
");
            // Shown only while adding and only when unresolved names exist. Each input binds
            // templateVariables.values under its variable name, and $index keeps the ids unique.
            // For example, the list ["CustomerName","Region"] gives inputs template-variable-0 and
            // template-variable-1.
            WriteLiteral(@"        <div class=""alert alert-warning ng-hide"" role=""alert"" ng-show=""addArticle && templateVariables.unresolved.length > 0"">
            <div>
                <i class=""far fa-fw fa-triangle-exclamation""></i>
                Some template variables could not be resolved automatically.
            </div>
            <div class=""row mt-2"">
                <div class=""col-12 col-md-6 mb-2"" ng-repeat=""variableName in templateVariables.unresolved track by variableName"">
                    <label class=""small mb-1"" for=""{{ 'template-variable-' + $index }}"" ng-bind=""templateVariablePlaceholder(variableName)""></label>
                    <input type=""text"" id=""{{ 'template-variable-' + $index }}"" class=""form-control form-control-sm"" ng-model=""templateVariables.values[variableName]"" placeholder=""Enter value"" />
                </div>
            </div>
            <div class=""mt-2"">
                <button type=""button"" class=""btn btn-sm btn-success"" ng-click=""applyTemplateVariableValues()"">
          ");
            WriteLiteral("          <i class=\"far fa-fw fa-wand-magic-sparkles\"></i> Apply Variables\r\n                </button>\r\n            </div>\r\n        </div>\r\n");
    }
     // Only Articles offer Create From Template, and only while a new item is being added.
     if (articleDocumentType == (int)DocumentPageType.Article)
    {
            WriteLiteral("        <div class=\"mb-3 ng-hide\" ng-show=\"addArticle\">\r\n            <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"openTemplatePicker()\">\r\n                <i class=\"far fa-fw fa-file-plus\"></i> Create From Template\r\n            </button>\r\n        </div>\r\n");
    }
            // The whole editing area stays hidden until the item has loaded or the page is in add
            // mode. The footer below uses the same expression.
            WriteLiteral(@"
    <div class=""row ng-hide"" ng-show=""articleAvailable || addArticle"">
        <div class=""col-12 col-lg-8 col-xl-9 col-xxl-10"">
            ");
            // Starts the form tag helper scope. The lambda holds the form body. It is not written
            // at this point; it runs when the tag helpers or SetOutputContentAsync ask for the
            // child content, and its output is written through Output further down.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "12783e8b8bd2740a37862cc0b4c850d024a4c47d2b919ab4124b1bdea1bf192a44471", async() => {
                WriteLiteral(@"
                <div class=""card"">
                    <div class=""card-body"">
                        <div class=""form-group"">
                            <label for=""Title"">Title *</label>
                            <input type=""text"" id=""Title"" name=""Title"" ng-model=""article.Title"" ng-change=""onTitleChanged()"" class=""form-control"" n-in-use=""nInUse"" n-maxlength=""256"" n-maxlength-text=""Title length must be between 1 and 256 characters"" required ng-focus ");
                                                                                                                                                                                                                                                                                                                                                                                                                    // InputNgDisabled receives the page permissions and
                                                                                                                                                                                                                                                                                                                                                                                                                    // the isShipped() expression, and its result is
                                                                                                                                                                                                                                                                                                                                                                                                                    // written inside the input tag. The Slug input gets
                                                                                                                                                                                                                                                                                                                                                                                                                    // the same call.
                                                                                                                                                                                                                                                                                                                                                                                                                    Write(Html.InputNgDisabled(Model.PermittedCreateOrModify, "isShipped()"));
                // The required message stays hidden while the field has focus, because of the
                // $focused check that the ng-focus attribute supports.
                WriteLiteral(@" />
                            <div class=""invalid-feedback"" ng-show=""ArticleForm.Title.$error.required && !ArticleForm.Title.$focused"">
                                Title is required
                            </div>
                            <div class=""form-control-feedback-pending"" ng-class=""{'form-control-feedback-pending-show': ArticleForm.Title.$pending}"">
                                <i class=""far fa-spin fa-code-commit""></i>
                            </div>
                            <div class=""small text-black-50"">The title for the ");
                                                                            Write(articleDisplayName);
                WriteLiteral(@"</div>
                        </div>
                        <div class=""form-group"">
                            <label for=""Slug"">Slug *</label>
                            <input type=""text"" id=""Slug"" name=""Slug"" ng-model=""article.Slug"" ng-change=""onSlugChanged()"" class=""form-control"" n-in-use=""nSlugInUse"" n-pattern=""articleSlugPattern"" n-pattern-text=""Slug must contain only lowercase letters, numbers, and hyphens"" n-maxlength=""256"" n-maxlength-text=""Slug length must be between 1 and 256 characters"" required ng-focus ");
                                                                                                                                                                                                                                                                                                                                                                                                      // The Slug input uses the same helper call as Title.
                                                                                                                                                                                                                                                                                                                                                                                                      // Its pattern comes from articleSlugPattern on the
                                                                                                                                                                                                                                                                                                                                                                                                      // scope, not from a literal in the markup.
                                                                                                                                                                                                                                                                                                                                                                                                      Write(Html.InputNgDisabled(Model.PermittedCreateOrModify, "isShipped()"));
                WriteLiteral(@" />
                            <div class=""invalid-feedback"" ng-show=""ArticleForm.Slug.$error.required && !ArticleForm.Slug.$focused"">
                                Slug is required
                            </div>
                            <div class=""form-control-feedback-pending"" ng-class=""{'form-control-feedback-pending-show': ArticleForm.Slug.$pending}"">
                                <i class=""far fa-spin fa-code-commit""></i>
                            </div>
                            <div class=""small text-black-50"">Use a permanent URL-friendly identifier with lowercase letters, numbers, and hyphens.</div>
                        </div>
                        ");
                   // The tags editor is disabled only by isShipped(); unlike Title and Slug, no
                   // permission value is passed to it.
                   Write(await Html.PartialAsync("Parts/Tags", new TagsPart()
                   {
                       DisplayName = articleDisplayName,
                       NgModel = "article.Tags",
                       JSManager = "selectDirectorTags",
                       NgDisabled = "isShipped()"
                   }));
                WriteLiteral("\r\n");
                    // Document Profiles have no content type. 0 means HTML and 1 means Markdown,
                    // and these are the same numbers the editor blocks below test with
                    // article.ContentType === 0 or === 1.
                    if (articleDocumentType != (int)DocumentPageType.DocumentProfile)
                    {
                WriteLiteral("                        <div class=\"form-group\">\r\n                            <label for=\"ContentType\">Content Type</label>\r\n\r\n                            <ui-select ng-model=\"article.ContentType\" theme=\"bootstrap\" spinner-enabled=\"true\" \r\n\t\t\t\t\t\t\t\t\t   spinner-class=\"far fa-spin fa-code-commit ui-select-spin\">\r\n                                <ui-select-match placeholder=\"Select Content Type\">\r\n                                    <div ng-if=\"$select.selected==0\" class=\"d-inline-block\"><i class=\"far fa-fw fa-code\"></i> HTML</div>\r\n                                    <div ng-if=\"$select.selected==1\" class=\"d-inline-block\"><i class=\"fa-brands fa-markdown fa-fw\"></i> Markdown</div>\r\n                                </ui-select-match>\r\n                                <ui-select-choices repeat=\"item in [0, 1]\">\r\n                                    <div>\r\n                                        <span ng-if=\"item==0\">\r\n\t\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-code\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"'HTML' | highlightHtmlSa");
                WriteLiteral("fe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</span>\r\n                                        <span ng-if=\"item==1\">\r\n\t\t\t\t\t\t\t\t\t\t\t<i class=\"fa-brands fa-markdown fa-fw\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"'Markdown' | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</span>\r\n                                    </div>\r\n                                </ui-select-choices>\r\n                                <ui-select-no-choice class=\"d-none\">\r\n                                    Could not find any Content Type <span ng-show=\"$select.search!=''\">like</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n                                </ui-select-no-choice>\r\n                            </ui-select>\r\n\t\t\t\t\t\t</div>\r\n");
                    }
                     // Part kinds are numbered 0 Content, 1 Snippet and 2 Generated. Every badge,
                     // source cell, radio button and checkbox in the rows below tests part.kind
                     // against these numbers.
                     if (articleDocumentType == (int)DocumentPageType.DocumentProfile)
                    {
                WriteLiteral(@"                        <div class=""card border-secondary mt-2 mb-3"">
                            <div class=""card-header"">
                                <div class=""d-flex justify-content-between align-items-start"">
                                    <div>
                                        <div class=""font-weight-bold""><i class=""far fa-fw fa-sliders""></i> Document Profile Structure</div>
                                        <div class=""small text-black-50 mt-1"">
                                            Order the sections of every Article that uses this profile. Snippet parts are fixed reusable content; Content parts are editable placeholders filled in per Article; Generated parts are filled in by a generator (BizTalk) and locked for users. Two Content parts cannot be adjacent.
                                        </div>
                                    </div>

");
                // The add buttons are hidden on shipped profiles, which are also locked against
                // reordering, renaming and removal further down.
                WriteLiteral("                                    <div class=\"btn-group btn-group-sm ml-3\" ng-hide=\"isShipped()\" data-testid=\"profile-add-parts\">\r\n                                        <button type=\"button\" class=\"btn btn-success\" ng-click=\"addSnippetPart()\">\r\n                                            <i class=\"fas fa-fw fa-plus\"></i> Snippet Part\r\n                                        </button>\r\n                                        <button type=\"button\" class=\"btn btn-success\" ng-click=\"addContentPart()\">\r\n                                            <i class=\"fas fa-fw fa-plus\"></i> Content Part\r\n                                        </button>\r\n                                        <button type=\"button\" class=\"btn btn-success\" ng-click=\"addGeneratedPart()\" data-testid=\"add-generated-part\">\r\n                                            <i class=\"fas fa-fw fa-plus\"></i> Generated Part\r\n                                        </button>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n  ");
                WriteLiteral(@"                          
                            <div class=""card-body"">

                                <div class=""alert alert-warning py-2 ng-hide"" ng-show=""documentProfileDesigner.error"">
                                    <i class=""far fa-fw fa-triangle-exclamation""></i> {{documentProfileDesigner.error}}
                                </div>

");
                WriteLiteral("                                <div class=\"alert alert-warning py-2 ng-hide\" ng-show=\"getDuplicateSnippetPartsWarning()\">\r\n                                    <i class=\"far fa-fw fa-triangle-exclamation\"></i> {{getDuplicateSnippetPartsWarning()}}\r\n                                </div>\r\n\r\n");
                // Each checklist item is coloured by two flags: present shows green, missing and
                // required shows red, and missing and optional shows muted with a note that the
                // section will not be generated.
                WriteLiteral("                                <div class=\"alert alert-info py-2 ng-hide\" ng-show=\"documentProfileDesigner.contract\" data-testid=\"profile-contract\">\r\n                                    <div>\r\n                                        <i class=\"far fa-fw fa-file-contract\"></i>\r\n                                        <strong>Generator contract:</strong> this profile is used by the {{documentProfileDesigner.contract.Generator}} generator as a <em>{{documentProfileDesigner.contract.ProfileKind}}</em>.\r\n                                        <span ng-show=\"documentProfileDesigner.contract.IsBinding\">Keep these parts:</span>\r\n                                        <span ng-hide=\"documentProfileDesigner.contract.IsBinding\">Recognised by its Generated parts; the generator offers it once the required parts are present:</span>\r\n                                    </div>\r\n                                    <ul class=\"list-unstyled mb-0 mt-1 small\">\r\n                                        <li ng-repeat=\"item in getC");
                WriteLiteral(@"ontractChecklist() track by item.key"" data-testid=""contract-item"">
                                            <span ng-class=""{'text-success': item.present, 'text-danger': !item.present && item.required, 'text-muted': !item.present && !item.required}"">
                                                <span class=""ng-hide"" ng-show=""item.present""><i class=""far fa-fw fa-square-check""></i></span><span class=""ng-hide"" ng-show=""!item.present""><i class=""far fa-fw fa-square""></i></span>
                                            </span>
                                            <code>{{item.key}}</code>
                                            <span class=""badge badge-warning text-dark"" ng-show=""item.required"">required</span>
                                            <span class=""badge badge-light border"" ng-show=""!item.required"">optional</span>
                                            {{item.title}}
                                            <span class=""text-muted"" ng-show=""!item.present && !ite");
                // The empty-state hint appears only when documentProfileDesigner.parts has no
                // entries.
                WriteLiteral(@"m.required"">&mdash; removed: this section will not be generated</span>
                                        </li>
                                    </ul>
                                </div>

                                <div class=""text-muted small mb-2 ng-hide"" ng-show=""documentProfileDesigner.parts.length === 0"">
                                    No parts yet. Add a Snippet part or a Content part to get started.
                                </div>

                                <div class=""table-responsive"">
                                    <table class=""table table-sm table-hover border-bottom mb-0 document-profile-parts-table"">
                                        <thead class=""thead-light"">
                                            <tr>
                                                <th class=""col-drag"" title=""Drag rows to reorder profile parts.""><i class=""far fa-fw fa-grip-lines""></i></th>
                       ");
                WriteLiteral(@"                         <th class=""col-kind"" title=""Part type. Snippet rows use reusable content. Content rows are editable sections. Generated rows are written by a generator."">Type</th>
                                                <th class=""col-name"" title=""Optional display label shown for the section."">Name</th>
                                                <th class=""col-source"" title=""Choose a snippet for Snippet rows, or the section a generator fills for Generated rows. Content rows intentionally leave this cell empty."">Snippet / Section</th>
                                                <th class=""col-main-body"" title=""The one Content part whose text is stored as the Article's Main Body. Snippet rows cannot be the Main Body."">Main Body</th>
                                                <th class=""col-required"" title=""A Required section is expected to carry content. Leaving it empty is a documentation health finding; it never blocks a save.""");
                // ui-sortable reorders documentProfileDesigner.parts in place when a row is
                // dropped, and onDesignerPartOrderStop runs after that. Rows are tracked by
                // $index, so after a move Angular matches rows to items by position.
                WriteLiteral(@">Required</th>
                                                <th class=""col-actions"" title=""Preview or remove this row."">Actions</th>
                                            </tr>
                                        </thead>
                                        <tbody ui-sortable=""documentProfileDesignerSortableOptions"" ui-sortable-stop=""onDesignerPartOrderStop"" ng-model=""documentProfileDesigner.parts"">
                                            <tr ng-repeat=""part in documentProfileDesigner.parts track by $index"" class=""document-profile-part-row"">
                                                <td class=""align-middle"">
");
                // The drag handle is hidden on shipped profiles, so rows there cannot be picked
                // up.
                WriteLiteral(@"                                                    <div class=""document-profile-sort-handle"" title=""Drag to change order"" ng-hide=""isShipped()"">
                                                        <i class=""far fa-fw fa-grip-lines""></i>
                                                    </div>
                                                </td>
                                                <td class=""align-middle"">
                                                    <span class=""badge badge-success"" ng-show=""part.kind === 1""><i class=""far fa-fw fa-puzzle-piece""></i> Snippet</span>
                                                    <span class=""badge badge-secondary"" ng-show=""part.kind === 0""><i class=""far fa-fw fa-pen-to-square""></i> Content</span>
                                                    <span class=""badge badge-warning text-dark"" ng-show=""part.kind === 2"" title=""Filled in by a generator; locked for users""><i class=""far fa-fw fa-gears""></i> Generated</span>
     ");
                // Editing a name sets pristine to false, which turns on the form's was-validated
                // class through the ng-class attribute on the form.
                WriteLiteral(@"                                           </td>
                                                <td class=""align-middle"">
                                                    <input type=""text"" id=""ProfilePartName-{{$index}}"" class=""form-control form-control-sm document-profile-part-name"" ng-model=""part.name"" ng-change=""pristine = false"" ng-disabled=""isShipped()"" placeholder=""{{part.kind === 0 ? 'Section name' : 'Optional label'}}"" />
                                                </td>
                                                <td class=""align-middle col-source"" ng-show=""part.kind === 1"">
                                                    <ui-select id=""ProfilePartSnippet-{{$index}}"" ng-model=""part.snippetArticleId"" ng-change=""pristine = false"" ng-disabled=""isShipped()"" uis-open-close=""onDesignerSnippetSelectToggled(isOpen)"" theme=""bootstrap"" spinner-enabled=""true"" spinner-class=""far fa-spin fa-code-commit ui-select-spin"" append-to-body=""true"">
                       ");
                // The repeat item.id as item means the model stores only the snippet id, and the
                // search filter matches on name alone.
                WriteLiteral(@"                                 <ui-select-match placeholder=""Select Snippet"">
                                                            <div class=""d-flex justify-content-between align-items-center w-100 n-flex-gap-2"" ng-if=""$select.selected"">
                                                                <span class=""text-truncate"" ng-bind=""$select.selected.name""></span>
                                                                <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{$select.selected.slug ? $select.selected.slug + ', ' : ''}}Id: {{$select.selected.id}}</sup>
                                                            </div>
                                                        </ui-select-match>
                                                        <ui-select-choices repeat=""item.id as item in documentProfileDesigner.snippetOptions | filter: { name: $select.search }"">
                                                            <div class=""d-flex justify-content-between align-items-center w-100 n-flex-gap");
                WriteLiteral(@"-2"">
                                                                <span class=""text-truncate"" ng-bind-html=""item.name | highlightHtmlSafe: $select.search"" ng-attr-title=""{{item.name}}""></span>
                                                                <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{item.slug ? item.slug + ', ' : ''}}Id: {{item.id}}</sup>
                                                            </div>
                                                        </ui-select-choices>
                                                    </ui-select>
                                                </td>
                                                <td class=""align-middle col-source"" ng-show=""part.kind === 2"">
                                                    <ui-select id=""ProfilePartSection-{{$index}}"" ng-model=""part.sectionKey"" ng-change=""onGeneratedSectionChanged(part)"" ng-disabled=""isShipped()"" theme=""bootstrap"" append-to-body=""true"">
                       ");
                // Generated section choices are grouped by profileKind, and the model stores only
                // the section key. Picking one calls onGeneratedSectionChanged(part) instead of
                // only clearing pristine.
                WriteLiteral(@"                                 <ui-select-match placeholder=""Select section"">
                                                            <span ng-bind=""getGeneratedSectionLabel($select.selected)""></span>
                                                        </ui-select-match>
                                                        <ui-select-choices repeat=""item.key as item in documentProfileDesigner.generatedSections | filter: $select.search"" group-by=""'profileKind'"">
                                                            <div><span ng-bind-html=""item.title | highlightHtmlSafe: $select.search""></span> <code class=""small"">{{item.key}}</code></div>
                                                            <div class=""small text-muted ui-select-longwords"" ng-bind=""item.description""></div>
                                                        </ui-select-choices>
                                                    </ui-select>
                                                    <div class=""");
                // The description and the sample are shown only when their getters return a value
                // for the part's current section.
                WriteLiteral(@"small text-muted mt-1 ng-hide"" ng-show=""getGeneratedSectionDescription(part)"" ng-bind=""getGeneratedSectionDescription(part)""></div>
                                                    <details class=""small mt-1 ng-hide"" ng-show=""getGeneratedSectionSample(part)"">
                                                        <summary class=""text-muted"">Sample of the generated text</summary>
                                                        <pre class=""small mb-0 mt-1 p-1 bg-light border rounded"" ng-bind=""getGeneratedSectionSample(part)""></pre>
                                                    </details>
                                                </td>
                                                <td class=""align-middle col-source"" ng-show=""part.kind === 0""></td>
                                                <td class=""align-middle"">
                                                    <div class=""custom-control custom-radio"" ng-if=""part.kind === 0"">
                                          ");
                // Every Main Body radio shares one name, so the browser keeps only one checked on
                // screen. Each radio binds only its own part's flag, and
                // setMasterContentPart(part) is called when one is chosen.
                WriteLiteral(@"              <input class=""custom-control-input"" type=""radio"" name=""ProfilePartMasterContentPart"" id=""ProfilePartMaster-{{$index}}""
                                                               ng-model=""part.isMasterContentPart"" ng-value=""true"" ng-change=""setMasterContentPart(part)"" ng-disabled=""isShipped()"" />
                                                        <label class=""custom-control-label small"" for=""ProfilePartMaster-{{$index}}"" title=""Store this section's text as the Article's Main Body"">
                                                            <span ng-show=""part.isMasterContentPart""><i class=""far fa-fw fa-star""></i> Main Body</span>
                                                            <span class=""text-muted"" ng-hide=""part.isMasterContentPart"">Make Main Body</span>
                                                        </label>
                                                    </div>
                                                </td>
                                 ");
                // Only Content parts carry a Required flag. As the column title states, an empty
                // required section is reported as a health finding and never blocks a save.
                WriteLiteral(@"               <td class=""align-middle"">
                                                    <div class=""custom-control custom-checkbox"" ng-if=""part.kind === 0"">
                                                        <input class=""custom-control-input"" type=""checkbox"" id=""ProfilePartRequired-{{$index}}"" ng-model=""part.isRequired"" ng-change=""pristine = false"" ng-disabled=""isShipped()"" />
                                                        <label class=""custom-control-label small"" for=""ProfilePartRequired-{{$index}}"" title=""Expect this section to carry content; an empty one is reported as a documentation health finding"">Required</label>
                                                    </div>
                                                </td>
                                                <td class=""align-middle text-nowrap"">
                                                    <div class=""d-flex justify-content-end align-items-center"">
");
                                                       // The New Snippet button is written only for users
                                                       // with DupliceraArticle and is then shown only on
                                                       // Snippet rows of profiles that are not shipped.
                                                       if (Html.IsPermitted(PermissionObjectTypes.DupliceraArticle, _scopedSettings.Settings))
                                                       {
                WriteLiteral(@"                                                            <button type=""button"" class=""btn btn-success btn-sm mr-1""
                                                                    ng-show=""part.kind === 1 && !isShipped()""
                                                                    ng-click=""createSnippetForPart(part, $event)""
                                                                    title=""Create a new Snippet and select it in this part""
                                                                    aria-label=""New Snippet"">
                                                                <i class=""fas fa-fw fa-plus""></i>
                                                            </button>
");
                                                        }
                // Preview stays disabled until the row has a snippet selected.
                WriteLiteral(@"                                                        <button type=""button"" class=""btn btn-secondary btn-sm mr-1""
                                                                ng-show=""part.kind === 1""
                                                                ng-disabled=""!part.snippetArticleId""
                                                                ng-click=""openDocumentProfileSnippetPreview(part)""
                                                                title=""Preview snippet content""
                                                                aria-label=""Preview snippet content"">
                                                            <i class=""far fa-fw fa-eye""></i>
                                                        </button>
");
                                                        // The edit link is written only for users with
                                                        // ViewArticle and is shown only when
                                                        // getSnippetEditHref(part) returns a value. It opens
                                                        // in a new tab.
                                                        if (Html.IsPermitted(PermissionObjectTypes.ViewArticle, _scopedSettings.Settings))
                                                        {
                WriteLiteral(@"                                                            <a class=""btn btn-secondary btn-sm mr-1""
                                                               ng-show=""part.kind === 1 && getSnippetEditHref(part)""
                                                               ng-href=""{{getSnippetEditHref(part)}}""
                                                               target=""_blank""
                                                               title=""Edit the Snippet (new tab)""
                                                               aria-label=""Edit the Snippet"">
                                                                <i class=""far fa-fw fa-pen-to-square""></i>
                                                            </a>
");
                                                        }
                // A fixed 31px spacer stands in for the snippet buttons on other kinds, so the
                // remove buttons line up down the column.
                WriteLiteral(@"                                                        <span class=""d-inline-block mr-1"" style=""width:31px;"" ng-show=""part.kind !== 1""></span>
                                                        <button type=""button"" class=""btn btn-danger btn-sm"" ng-hide=""isShipped()"" ng-click=""removeDesignerPart($index)"" title=""Remove part"" aria-label=""Remove part"">
                                                            <i class=""far fa-fw fa-trash-can""></i>
                                                        </button>
                                                    </div>
                                                </td>
                                            </tr>
                                        </tbody>
                                    </table>
                                </div>
                            </div>
                        </div>
");
                    }
                WriteLiteral("                        ");
                   // The profile selector and the dangling-part resolver are written for every
                   // document type, and their own markup decides what shows.
                   Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DocumentProfileSelector.cshtml", new DocumentProfileSelectorPart()));
                WriteLiteral("\r\n                        ");
                   Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DanglingContentPartsResolver.cshtml", new DanglingContentPartsResolverPart()));
                // Profile-based Articles edit their text here, section by section. The plain
                // Content editor below is hidden in that case by the opposite
                // isProfileBasedArticle() check.
                WriteLiteral(@"
                        <div class=""mt-2 mb-3 ng-hide"" ng-show=""isProfileBasedArticle()"">
                            <label class=""mb-1"">Article Content</label>
                            <div class=""small text-black-50 mb-3"">Edit the content sections below. Snippet sections are managed by the Document Profile and are read-only here.</div>
                            ");
                       Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml", new ProfileCompositeWorkspacePart()
                       {
                           IsCompositeModal = false
                       }));
                // Shown only for a saved item that has warnings or unused definitions. When
                // hasWarnings is true, the wording about broken references takes priority over the
                // wording about unused definitions.
                WriteLiteral(@"
                        </div>

                        <div class=""alert alert-warning mt-3 mb-0 ng-hide""
                             ng-show=""!addArticle && article.ArticleId && (referenceHealth.hasWarnings || referenceHealth.hasUnused)"">
                            <div>
                                <i class=""far fa-fw fa-triangle-exclamation""></i>
                                <strong>Documentation health warning:</strong>
                                <span ng-show=""referenceHealth.hasWarnings"">This content references linked assets or documents that are missing, deleted, or mismatched.</span>
                                <span ng-show=""!referenceHealth.hasWarnings"">This content has unused link definitions that point at missing, deleted, or mismatched items.</span>
                            </div>
                            <div class=""small mt-2"" ng-show=""referenceHealth.missing > 0"">
                                <strong>{{referenceHealth.missing}}</strong> reference(s) are ");
                WriteLiteral(@"not found.
                            </div>
                            <div class=""small"" ng-show=""referenceHealth.deleted > 0"">
                                <strong>{{referenceHealth.deleted}}</strong> reference(s) target deleted items.
                            </div>
                            <div class=""small"" ng-show=""referenceHealth.typeMismatch > 0"">
                                <strong>{{referenceHealth.typeMismatch}}</strong> reference(s) target the wrong item type.
                            </div>

                            <div class=""small mt-2"">
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.snippet > 0"">Snippets: {{referenceHealth.byKind.snippet}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.article > 0"">Articles: {{referenceHealth.byKind.article}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenc");
                // The kind counters each appear only when above zero. For example, two missing
                // images and one deleted file show just the Images and Files badges.
                WriteLiteral(@"eHealth.byKind.image > 0"">Images: {{referenceHealth.byKind.image}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.file > 0"">Files: {{referenceHealth.byKind.file}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.icon > 0"">Icons: {{referenceHealth.byKind.icon}}</span>
                            </div>

                            <div class=""mt-2"" ng-show=""referenceHealth.warningItems.length > 0"">
                                <div class=""small font-weight-bold"">Linked content issues</div>
                                <ul class=""mb-0 pl-3 small"">
                                    <li ng-repeat=""item in referenceHealth.warningItems track by (item.kind + ':' + item.token)"">
                                        <a ng-if=""item.href"" ng-href=""{{item.href}}"">{{item.displayToken}}</a>
                                        <span ng-if=""!item.href"">{{item.displayToken}}<");
                WriteLiteral(@"/span>
                                        <span class=""text-muted""> ({{item.kindLabel}} {{item.statusLabel}})</span>
                                    </li>
                                </ul>
                            </div>

                            <div class=""mt-2"" ng-show=""referenceHealth.unusedItems.length > 0"">
                                <div class=""small font-weight-bold"">Unused link definitions</div>
                                <div class=""small"">Defined as <code>[label]: target</code> but never used in the text, so readers do not see them. Remove the line or use the label.</div>
                                <ul class=""mb-0 pl-3 small"">
                                    <li ng-repeat=""item in referenceHealth.unusedItems track by (item.kind + ':' + item.token)"">
                                        <span>{{item.displayToken}}</span>
                                        <span class=""text-muted""> ({{item.kindLabel}} {{item.statusLabel}}, unused)</span>
    ");
                WriteLiteral("                                </li>\r\n                                </ul>\r\n                            </div>\r\n                        </div>\r\n\r\n");
                        // The plain Content editors are written for every type except Document
                        // Profiles. ng-if keeps only the editor matching article.ContentType in
                        // the page at a time, and both editors use the same model path and
                        // manager.
                        if (articleDocumentType != (int)DocumentPageType.DocumentProfile)
                        {
                WriteLiteral(@"                        <div class=""form-group pb-5 ng-hide"" ng-hide=""isProfileBasedArticle()"">
                            <label class=""mb-3"" for=""ArticleContent"">Content</label>
                            <div ng-if=""article.ContentType === 1 && !isProfileBasedArticle()"">
                                ");
                           // Markdown editor for ContentType 1. ReadOnly comes from the server
                           // permission, and ReadOnlyExpression adds the client-side shipped check
                           // on top of it.
                           Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart()
                                {
                                    NgModel = "parent.article.Content",
                                    EditorType = "markdown",
                                    JSManager = "splitEditorManager",
                                    TextareaAttributes = "id='ArticleContent'",
                                    ReadOnly = Html.ReadOnly(Model.PermittedCreateOrModify),
                                    ReadOnlyExpression = "isShipped()"
                                }));
                WriteLiteral(@"
                            </div>
                            <div ng-if=""article.ContentType === 0 && !isProfileBasedArticle()"">
                                ");
                           // HTML editor for ContentType 0. It has the same settings as the
                           // Markdown one and differs only in EditorType.
                           Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart()
                                {
                                    NgModel = "parent.article.Content",
                                    EditorType = "html",
                                    JSManager = "splitEditorManager",
                                    TextareaAttributes = "id='ArticleContent'",
                                    ReadOnly = Html.ReadOnly(Model.PermittedCreateOrModify),
                                    ReadOnlyExpression = "isShipped()"
                                }));
                WriteLiteral(@"
                            </div>
                        </div>
");
                        }
                // The custom metadata card is shown only when customMetaDataManager.showCard is
                // set. Each tab link passes the preview tab selector and the "article" name to its
                // manager call.
                WriteLiteral("                        <div class=\"small text-black-50\">\r\n                            <i>Fields marked with * are mandatory</i>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"card mt-3 ng-hide\" ng-show=\"customMetaDataManager.showCard\">\r\n                    <div class=\"card-header border-bottom-0\">\r\n                        <span><i class=\"far fa-fw fa-tags\"></i> Custom Metadata</span>\r\n                    </div>\r\n                    <div class=\"card-header\">\r\n                        <nav>\r\n\t\t\t\t\t\t\t<div class=\"nav nav-tabs card-header-tabs card-header-no-widescreen\">\r\n\t\t\t\t\t\t\t\t<a class=\"nav-item nav-link active\" data-toggle=\"tab\" \r\n\t\t\t\t\t\t\t\t\thref=\"#article-edit-tab\"\r\n\t\t\t\t\t\t\t\t\tng-click=\"customMetaDataManager.showCustomMetaDataEdit('#article-preview-tab','article')\" >\r\n\t\t\t\t\t\t\t\t\t<i class=\"fas fa-fw fa-pen-to-square\"></i> Edit\r\n\t\t\t\t\t\t\t\t</a>\r\n\t\t\t\t\t\t\t\t<a class=\"nav-item nav-link\" data-toggle=\"tab\" \r\n\t\t\t\t\t\t\t\t\tng-click=\"customMetaData");
                WriteLiteral("Manager.showCustomMetaDataPreview(\'#article-preview-tab\',\'article\')\" \r\n");
                WriteLiteral("\t\t\t\t\t\t\t\t\thref=\"#article-preview-tab\"><i class=\"far fa-fw fa-eye\"></i> Preview</a>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</nav>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"card-body mt-3\">\r\n\t\t\t\t\t\t<div class=\"tab-content\">\r\n\t\t\t\t\t\t\t<div id=\"article-edit-tab\" class=\"tab-pane active\">\r\n\t\t\t\t\t\t\t\t");
                           // ParentNameId is read from ViewData["Action"], and the editor is given
                           // create and modify flags that are set here directly rather than taken
                           // from Model.
                           Write(await Html.PartialAsync("Repository/CustomMetaDatas/_EditorDynamic", new CustomMetaDatasEditorViewModel()
								{
								    ParentNameId = (string)ViewData["Action"],
								    CurrentRepositoryType = CustomMetaDataRepositoryTypes.Article,
								    PermittedCreateOrModify = new PermittedCreateOrModify()
									{
										NgShowCreate = string.Empty,
										IsPermittedCreate = true,
										NgShowModify = string.Empty,
										IsPermittedModify = true
									}
								}));
                WriteLiteral("\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div id=\"article-preview-tab\" class=\"tab-pane\">\r\n\t\t\t\t\t\t\t\t");
                           // The preview tab renders the metadata of "article" through the log
                           // view partial.
                           Write(await Html.PartialAsync("Log/CustomMetaDatas", new CustomMetaDataViewItemModel("article", true, true)));
                WriteLiteral("\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n            ");
            }
            );
            // The helpers are added in this order to one context, and the runner processes them
            // together when RunAsync is called.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // id and name ArticleForm matter because AngularJS publishes the form controller under
            // that name, which is what the ArticleForm.Title and ArticleForm.Slug expressions
            // above read.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // Nothing is written between these two calls, so novalidate gets no value, and the
            // Minimized style writes it bare. This turns off the browser's own validation so the
            // Angular directives handle it.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // was-validated is applied only once pristine is false, which is what the designer
            // inputs set when they change.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            // The runner lets each helper process the tag. If none of them replaced the content,
            // the buffered form body is then produced by SetOutputContentAsync.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End restores the outer context. Without it, any later tag helper would see the
            // form's context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n");
         // The Article side column holds the relation cards. Each card's JSManager matches a
         // dialog written above under the same Article-only condition, and every card receives the
         // page's create and modify permissions.
         if (articleDocumentType == (int)DocumentPageType.Article)
        {
            WriteLiteral("        <div class=\"col-12 col-lg-4 col-xl-3 col-xxl-2 n-card-container mt-3 mt-lg-0\">\r\n                ");
           Write(await Html.PartialAsync("Cards/WhatYouCanChangeCard", new WhatYouCanChangeCard()
            {
                Title = "What you can change",
                DisplayName = articleDisplayName
            }));
            WriteLiteral("\r\n                ");
           Write(await Html.PartialAsync("Cards/CategoriesCard", new StandardEditCard()
           {
               Title = "Categories",
               NgShow = "true",
               JSManager = "categoriesManager",
               NgModel = "article.Categories",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n\r\n                ");
           Write(await Html.PartialAsync("Cards/ApplicationsCard", new StandardEditCard()
           {
               Title = "Applications",
               NgShow = "true",
               JSManager = "applicationsManager",
               NgModel = "article.Applications",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n\r\n                ");
           Write(await Html.PartialAsync("Cards/ResourcesCard", new ResourceEditCard()
           {
               Title = "Resources",
               NgShow = "true",
               JSManager = "resourcesManager",
               NgModel = "article.Resources",
               PermittedCreateOrModify = Model.PermittedCreateOrModify,
               Icon = "<i class='far fa-fw fa-lightbulb-on'></i>"
           }));
            WriteLiteral("\r\n\r\n");
            WriteLiteral("\r\n\r\n");
                if (Html.IsPartActive(GallerelFeatures.Mapify))
                {
               // The C4 relations card is written only when the feature part is active, and it
               // binds articleC4Relations instead of a field of article.
               Write(await Html.PartialAsync("Cards/C4UsageCard", new RepositoryEditCard()
               {
                   Title = "C4 Relations",
                   NgModel = "articleC4Relations"
               }));
                }
            WriteLiteral("\r\n                ");
           // History is shown only for saved items. CanRestore is the same flag the revision
           // dialog received.
           Write(await Html.PartialAsync("Cards/ArticleHistoryCard", new ArticleHistoryCard()
           {
               Title = "History",
               NgShow = "!addArticle && article.ArticleId",
               DisplayName = articleDisplayName,
               CanRestore = canRestoreRevision
           }));
            WriteLiteral("\r\n        </div>\r\n");
        }
            WriteLiteral("\r\n");
         // Templates and Document Profiles get a usage card instead of relation cards, followed by
         // the same History card as Articles.
         if (articleDocumentType != (int)DocumentPageType.Article)
        {
            WriteLiteral("        <div class=\"col-12 col-lg-4 col-xl-3 col-xxl-2 n-card-container\">\r\n            ");
           Write(await Html.PartialAsync("Cards/WhatYouCanChangeCard", new WhatYouCanChangeCard()
            {
                Title = "What you can change",
                DisplayName = articleDisplayName
            }));
            WriteLiteral(@"
            <div class=""card mb-3"">
                <div class=""card-header"">
                    <span><i class=""far fa-fw fa-diagram-project""></i> Usage</span>
                </div>
                <div class=""card-body small"">
                    <p class=""mb-2"">Only standard Articles are linked to Resources, Categories, Applications and Repository items. This ");
                                                                                                                                     Write(articleDisplayName);
            WriteLiteral(" is tracked by where it is used.</p>\r\n                    <p class=\"mb-2\" ng-show=\"addArticle || !article.ArticleId\">Save this ");
                                                                                             Write(articleDisplayName);
            // Usage rows are keyed by articleId, so a list containing the same articleId twice
            // makes ngRepeat raise a duplicate-key error instead of rendering.
            WriteLiteral(" to start tracking usage.</p>\r\n                    <ul class=\"mb-0 pl-3\" ng-show=\"!addArticle && article.ArticleId && relationships.referencedBy.length > 0\">\r\n                        <li ng-repeat=\"usage in relationships.referencedBy track by usage.articleId\">\r\n                            <i ng-class=\"getUsageItemIconClass(usage)\"></i>\r\n                            <a ng-href=\"{{usage.href}}\">{{usage.title}}</a>\r\n                            <span class=\"small text-muted\">({{usage.typeLabel}}<span ng-if=\"usage.relationLabel\"> &middot; {{usage.relationLabel}}</span>)</span>\r\n                        </li>\r\n                    </ul>\r\n                    <p class=\"mb-0\" ng-show=\"!addArticle && article.ArticleId && relationships.referencedBy.length === 0\">No usages found yet in Articles, Snippets, Templates, or Document Profiles.</p>\r\n                </div>\r\n            </div>\r\n\r\n");
             // The guidance card is written only for Templates.
             if (articleDocumentType == (int)DocumentPageType.Template)
            {
            WriteLiteral(@"            <div class=""card mb-3"">
                <div class=""card-header"">
                    <span><i class=""far fa-fw fa-lightbulb""></i> Template Guidance</span>
                </div>
                <div class=""card-body small"">
                    <p class=""mb-2"">Templates are starting points and are not bound to Resources, Categories, Applications, Repository items, or C4 nodes.</p>
                    <p class=""mb-2"">A Template may use a Document Profile: the profile supplies the structure, and the text you write in each section here becomes the starter text of every Article created from this Template.</p>
                    <p class=""mb-2"">Without a profile, use reusable snippets for composition:</p>
                    <ul class=""mb-2 pl-3"">
                        <li><code>{nds}/std-header</code></li>
                        <li><code>{nds}/std-footer</code></li>
                        <li><code>{nds}/std-next-step</code></li>
                        <li><code>{nds}/std-related-to");
            // ng-non-bindable, together with the brace entities, keeps the example macros as
            // literal text so Angular does not try to interpolate them.
            WriteLiteral("pics</code></li>\r\n                    </ul>\r\n                    <p class=\"mb-2\" ng-non-bindable>Template variables such as <code>&#123;&#123; CurrentYear &#125;&#125;</code> and <code>&#123;&#123; CurrentDate &#125;&#125;</code> are filled in once, when an Article is created from this Template.</p>\r\n                    <p class=\"mb-0\" ng-non-bindable>Document macros such as <code>&#123;&#123; article.title &#125;&#125;</code> and <code>&#123;&#123; entity.name &#125;&#125;</code> are resolved every time the Article is rendered, for the item it is read for; open Macro help for the full list and where each one applies.</p>\r\n                </div>\r\n            </div>\r\n");
            }
            WriteLiteral("\r\n            ");
           Write(await Html.PartialAsync("Cards/ArticleHistoryCard", new ArticleHistoryCard()
           {
               Title = "History",
               NgShow = "!addArticle && article.ArticleId",
               DisplayName = articleDisplayName,
               CanRestore = canRestoreRevision
           }));
            WriteLiteral("\r\n        </div>\r\n");
        }
            WriteLiteral("    </div>\r\n\r\n    ");
// The footer links back to the list action of the current controller. Modify access comes from
// ViewArticle, create access from DupliceraArticle, and isShipped() makes the footer read-only.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestoreAccessPanel", new SaveAndCloseWithDeleteAndRestoreAccessPanel()
{
  CloseLink = Url.Action(articleListAction, Html.CurrentController()),
  ModelName = "article",
  NgIsAdd = "addArticle",
  NgShow = "articleAvailable || addArticle",
  NgMissing = "!articleAvailable && !addArticle",
  IsPermitedModify = Html.IsPermitted(PermissionObjectTypes.ViewArticle, _scopedSettings.Settings),
  IsPermitedCreate = Html.IsPermitted(PermissionObjectTypes.DupliceraArticle, _scopedSettings.Settings),
  PermittedCreateOrModify = Model.PermittedCreateOrModify,
  InsideCard = false,
  NgReadOnly = "isShipped()",
  NgDisableSave = articleDocumentType == (int)DocumentPageType.DocumentProfile ? "!isDesignerValid()" : "hasUnresolvedDanglingContentParts && hasUnresolvedDanglingContentParts()",
  ActionsRightAligned = articleDocumentType == (int)DocumentPageType.DocumentProfile
}));
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected properties are set before ExecuteAsync runs. _scopedSettings.Settings is
        /// passed to every IsPermitted call on this page.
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<RepositoryItemViewModel> Html { get; private set; }
        /// <summary>
        /// One runner per page instance, used only for the single form tag.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// The static attributes never change between renders, so one shared instance of each is
        /// reused every time the page is rendered.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("ArticleForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("ArticleForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
