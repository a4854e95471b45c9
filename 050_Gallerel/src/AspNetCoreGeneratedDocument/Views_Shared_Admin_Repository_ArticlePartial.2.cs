/*
 * Renders the edit fragment for one repository article-like document: server-side markup for an
 * AngularJS form plus the dialogs, cards and footer it works with. ExecuteAsync first reads
 * display settings from ViewBag into locals with defaults. It packs them into a JSON context
 * written on the root element for client code. The same locals, above all the document type
 * number, then decide which dialogs, editor blocks and side cards are written. Type 0 gets
 * repository assignment dialogs and cards, type 3 the profile designer, type 2 a guidance card,
 * and any non-zero type a usage card; permission and feature checks prune further.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Html;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ModelBinding;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Routing;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 20 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 21 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 22 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 24 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 25 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Models.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 26 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 27 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 28 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 29 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Cards;

#line default
#line hidden
#nullable disable
#nullable restore
#line 31 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using MimeKit.Encodings;

#line default
#line hidden
#nullable disable
#nullable restore
#line 33 "/sources/Gallerel/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Markdig;

#line default
#line hidden
#nullable disable
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Panels.Footers;
    /// <summary>
    /// The Identifier metadata ties this class to the view path shown, which is how the view engine
    /// finds this page when that partial name is rendered.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/ArticlePartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository_ArticlePartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        /// <summary>
        /// Context of the tag helper element being built. It is set by the scope manager's Begin
        /// and replaced by End, so it only refers to the form element between that pair of calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Receives a tag helper attribute value captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute; here that is the empty value of novalidate.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Backing field for the lazily built scope manager; it stays null until the property below
        /// is first read.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // The manager is created on first use and reused afterwards. One instance
                // therefore keeps the stack of nested tag helper scopes, so each End matches the
                // most recent Begin.
                if (__backed__tagHelperScopeManager == null)
                {
                    // The two delegates let the manager redirect page output into a buffer while
                    // an element's child content is written, and restore it afterwards.
                    // StartTagHelperWritingScope and EndTagHelperWritingScope come from the
                    // RazorPage base class.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Form tag helper for the ArticleForm element. It is created by CreateTagHelper during
        /// ExecuteAsync and added to the execution context before the runner executes.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        /// <summary>
        /// Companion helper that writes, at the close of the form, content that other helpers
        /// queued for the end of the form.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the fragment strictly in statement order: locals from ViewBag, the root element
        /// with its JSON context, the dialogs, the main form inside a tag helper scope, a side
        /// column chosen by document type, and the save footer. Each awaited PartialAsync finishes
        /// writing before the next literal, so the output order matches the code order.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The pattern match yields 0 when the entry is missing, null or not a boxed int. A
            // boxed long 3, for example, fails the match and renders as type 0, the standard
            // Article layout. The result drives the layout: 0 gets repository dialogs and cards, 2
            // adds template guidance, and 3 gets the profile designer and loses the content type
            // selector and free-form editor.
            int articleDocumentType = ViewBag.ArticleDocumentType is int documentType ? documentType : 0;
            // The as-string cast turns a missing or non-string entry into null, and ?? then
            // substitutes the default, so articleDisplayName is never null. It is spliced into
            // many titles and texts. With "Snippet", the delete dialog reads "Are you sure you
            // want to Delete Snippet: ..." and the duplicate title becomes "Duplicate Snippet:
            // {{article.Title}}".
            string articleDisplayName = ViewBag.ArticleDisplayName as string ?? "Article";
            // Used once, as the action name of the footer's close link; with no ViewBag entry the
            // link targets the "Articles" action of the current controller.
            string articleListAction = ViewBag.ArticleListAction as string ?? "Articles";
            // Sent only to the client, as editAction in the JSON context; no server-side link is
            // built from it here.
            string articleEditAction = ViewBag.ArticleEditAction as string ?? "Article";
            // The as-int? cast gives a value only when the entry holds an int, otherwise null.
            // HasValue then decides three things: whether the "Initialized from template" notice
            // is written, whether the unresolved-variable inputs are written, and whether
            // templateReference in the JSON is an object or null.
            int? templateArticleId = ViewBag.TemplateArticleId as int?;
            // Defaults to empty, so when a template id is present but no title is given, the
            // template link is written with no visible text.
            string templateArticleTitle = ViewBag.TemplateArticleTitle as string ?? string.Empty;
            // Serialised with Newtonsoft defaults, so keys keep the casing written here and a
            // missing template gives "templateReference":null. Missing or mistyped collections
            // become empty arrays, so the client sees [] rather than null for unresolvedVariables,
            // documentProfileParts and macroDefinitions. The variableValues fields default to "".
            // reservedTagNames falls back to a semicolon-separated list. The last flag reuses the
            // feature check that gates the icon picker and the C4 card. Example: type 3 without a
            // template yields {"documentType":3,...,"templateReference":null,...}.
            var articleContextJson = Newtonsoft.Json.JsonConvert.SerializeObject(new
            {
                documentType = articleDocumentType,
                displayName = articleDisplayName,
                editAction = articleEditAction,
                documentsUrl = new Newtonsoft.Json.Linq.JRaw((string?)ViewBag.ArticleModel ?? "null"),
                unresolvedVariables = ViewBag.TemplateUnresolvedVariables as IReadOnlyList<string> ?? Array.Empty<string>(),
                templateReference = templateArticleId.HasValue
                    ? new
                    {
                        articleId = templateArticleId.Value,
                        title = templateArticleTitle
                    }
                    : null,
                documentProfileParts = ViewBag.TemplateContentParts as IEnumerable<Gallerel.Libraries.Model.Config.DocumentProfileContentPartSave> ?? Array.Empty<Gallerel.Libraries.Model.Config.DocumentProfileContentPartSave>(),
                macroDefinitions = ViewBag.DocumentMacroDefinitions as IEnumerable<object> ?? Array.Empty<object>(),
                variableValues = new
                {
                    customerName = (string?)ViewBag.customerName ?? string.Empty,
                    environmentName = (string?)ViewBag.environmentName ?? string.Empty,
                    productVersion = (string?)ViewBag.ProductVersionSystemParameter ?? string.Empty
                },
                reservedTagNames = (string?)ViewBag.ReservedArticleTagNamesSystemParameter ?? "Template;Default;System",
                mapifyProLicensed = Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify)
            });
            // This root div stays open until the last literal of ExecuteAsync. Every dialog, the
            // form, the side column and the footer are written inside it, beneath the element that
            // carries ng-init and data-article-context.
            WriteLiteral("<div");
            // The ng-init value is built from three pieces: the literal "init(", the result of
            // Html.JsonIdOrNull(), and the literal ")". The final argument 3 is that piece count,
            // and must change if a piece is added or removed.
            BeginWriteAttribute("ng-init", " ng-init=\"", 2260, "\"", 2296, 3);
            WriteAttributeValue("", 2270, "init(", 2270, 5, true);
#nullable restore
#line 131 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// This piece is passed with isLiteral false, so it goes through the page's value-writing path
// rather than being copied as a fixed literal. Whatever JsonIdOrNull returns becomes the single
// argument of init.
WriteAttributeValue("", 2275, Html.JsonIdOrNull(), 2275, 20, false);

#line default
#line hidden
#nullable disable
            // Closing parenthesis of the init call; EndWriteAttribute then writes the closing
            // quote of ng-init.
            WriteAttributeValue("", 2295, ")", 2295, 1, true);
            EndWriteAttribute();
            // Opens the attribute that carries the JSON context built above. Its closing quote is
            // written by the next literal, after the encoded JSON.
            WriteLiteral(" data-article-context=\"");
#nullable restore
#line 131 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                             // Write HTML-encodes the JSON, so its double quotes
                                                                                             // leave as &quot; and cannot end the attribute
                                                                                             // early; the browser decodes the entities, so
                                                                                             // reading data-article-context gives the JSON back
                                                                                             // unchanged. For example {"documentType":3} is
                                                                                             // emitted as {&quot;documentType&quot;:3}.
                                                                                             Write(articleContextJson);

#line default
#line hidden
#nullable disable

            // Closes the data-article-context value and the root div's start tag, so the attribute
            // holds exactly the encoded JSON written in between.
            WriteLiteral("\">\r\n\r\n    ");
#nullable restore
#line 133 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The text mixes two stages. articleDisplayName is fixed when the page is written, while
// {{article.Title}} is left for AngularJS to fill at runtime; the strong tag inside Text is markup
// the ConfirmModal partial receives as part of the string. Confirming calls deleteArticle() in the
// client scope.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = @"Are you sure you want to Delete " + articleDisplayName + ": <strong>{{article.Title}}</strong>? ", YesClick = "deleteArticle()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 135 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Built on the same pattern as the delete dialog, but with id ConfirmModalRestore and
// restoreArticle(). The two ids must differ because both dialogs sit in the page together.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = @"Are you sure you want to Restore " + articleDisplayName + ": <strong>{{article.Title}}</strong>?", YesClick = "restoreArticle()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            WriteLiteral("    ");
#nullable restore
#line 139 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The revision dialog gets CanRestore false for type 3, the same rule the non-zero-type History
// card applies near the end. Restore is therefore offered in neither place for those documents.
// The type 0 History card passes true directly, which agrees because 0 is not 3.
Write(await Html.PartialAsync("Modals/ArticleRevisionModal", new ArticleHistoryCard { CanRestore = articleDocumentType != 3 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 141 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The text reads history.restoreRequest.label and history.selected.RevisionNumber, and Yes calls
// history.confirmRestore(). This dialog therefore relies on a history object in the client scope,
// the same one the delete-revision dialog uses.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestoreRevision", AriaLabelledBy = "confirmModalRestoreRevision", Title = "Confirm intent to Restore a revision", Icon = "<i class=\"far fa-fw fa-rotate-left\"></i>", Text = "Restore <strong>{{history.restoreRequest.label}}</strong> from revision <strong>{{history.selected.RevisionNumber}}</strong>? Only the text is brought back: title, Document Profile, tags and links stay as they are. The current text is written as a new revision first, so this can be undone.", YesClick = "history.confirmRestore()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 143 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // The delete-revision dialog is written only when Html.IsAdministrator() is true. For other
     // users the element ConfirmModalDeleteRevision is absent from the page, not just hidden.
     if (Html.IsAdministrator())
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 143 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
 // Shares the history object with the restore dialog; here Yes calls history.confirmDelete() on
 // the selected revision.
 Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDeleteRevision", AriaLabelledBy = "confirmModalDeleteRevision", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete revision <strong>{{history.selected.RevisionNumber}}</strong>? The other revisions and the current text are not changed. This cannot be undone.", YesClick = "history.confirmDelete()" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 143 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                                                                                                                                                                                                                                    
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 146 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDocumentProfileChange", AriaLabelledBy = "confirmModalDocumentProfileChange", Title = "Confirm Document Profile Change", Icon = "<i class=\"far fa-fw fa-triangle-exclamation\"></i>", Text = "{{documentProfileChangeConfirm.message}}", YesClick = "confirmDocumentProfileChange()", NoClick = "cancelDocumentProfileChange()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 148 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The section name comes from danglingResolver.pendingDelete.partName at runtime. Yes and No are
// both wired to scope functions, matching the dangling content parts resolver written inside the
// form.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDanglingContentPartDelete", AriaLabelledBy = "confirmModalDanglingContentPartDelete", Title = "Confirm delete of content section", Icon = "<i class=\"fas fa-fw fa-trash-can\"></i>", Text = "Delete the text of section <strong>{{danglingResolver.pendingDelete.partName}}</strong>? It is discarded permanently when the Article is saved.", YesClick = "confirmDeleteDanglingContentPart()", NoClick = "cancelDeleteDanglingContentPart()" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 150 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// This dialog names its client object through ModalExpression (macroHelpModal) rather than through
// JSManager, as the workspace dialog header does further down.
Write(await Html.PartialAsync("Modals/ArticleMacroHelpModal", new StandardViewModal { ModalId = "ArticleMacroHelpModal", Title = "Document Macro Help", ModalExpression = "macroHelpModal" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 152 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// A blank dialog whose body is left to snippetPartPreviewManager. Only the id, title and manager
// name are fixed on the server.
Write(await Html.PartialAsync("Modals/BlankModal", new StandardViewModal { ModalId = "DocumentProfileSnippetPreviewModal", Title = "Snippet Preview", JSManager = "snippetPartPreviewManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 154 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The category, application and resource dialogs are written for every document type, while their
// cards in the side column are written only for type 0. Titles combine the server display name
// with the runtime {{article.Title}}.
Write(await Html.PartialAsync("Modals/CategoryModal", new StandardEditModal { ModalId = "EditModalCategories", Title = "Assign Categories to " + articleDisplayName + ": {{article.Title}}", JSManager = "categoriesManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 156 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Uses applicationsManager, the same manager name the Applications card passes, so the dialog and
// the card share client state.
Write(await Html.PartialAsync("Modals/ApplicationModal", new StandardEditModal { ModalId = "EditModalApplications", Title = "Assign Applications to " + articleDisplayName + ": {{article.Title}}", JSManager = "applicationsManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 158 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The title quotes the runtime title: for display name "Article" and title "Intro" it reads
// "Assign Resources to the Article 'Intro'".
Write(await Html.PartialAsync("Modals/ResourceModal", new StandardEditModal { ModalId = "EditModalResources", Title = "Assign Resources to the " + articleDisplayName + " '{{article.Title}}'", JSManager = "resourcesManager" }));

#line default
#line hidden
#nullable disable
    // The repository item dialogs are written only for Articles. The Article side column further
    // down is written under the same condition and uses the same JSManager names, so keep the two
    // conditions in step. ArtifactRenaming is turned off on each of these dialogs.
    if (articleDocumentType == 0)
    {
   // Each dialog in this block names a JSManager that the matching card in the type 0 side column
   // also uses, such as systemsManager with the Systems card. Renaming a manager on one side means
   // renaming it on the other.
   Write(await Html.PartialAsync("Modals/SystemModal", new StandardArtifactRenamingEditModal()
   {
       ModalId = "EditModalSystems",
       Icon = "<i class=\"far fa-fw fa-cube\"></i>",
       Title = "Assign Systems to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "systemsManager",
       ArtifactRenaming = false
   }));
   // Services dialog, paired with the Services card through servicesManager.
   Write(await Html.PartialAsync("Modals/ServiceModal", new StandardArtifactRenamingEditModal()
   {
       ModalId = "EditModalServices",
       Icon = "<i class=\"far fa-fw fa-gear\"></i>",
       Title = "Assign Services to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "servicesManager",
       ArtifactRenaming = false
   }));
   // Integrations dialog, paired with the Integrations card through integrationsManager.
   Write(await Html.PartialAsync("Modals/IntegrationModal", new StandardArtifactRenamingEditModal()
   {
       ModalId = "EditModalIntegrations",
       Icon = "<i class=\"far fa-fw fa-puzzle-piece\"></i>",
       Title = "Assign Integrations to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "integrationsManager",
       ArtifactRenaming = false
   }));
   // Contracts dialog, paired with the Contracts card through contractsManager.
   Write(await Html.PartialAsync("Modals/ContractModal", new StandardArtifactRenamingEditModal()
   {
       ModalId = "EditModalContracts",
       Icon = "<i class=\"far fa-fw fa-handshake\"></i>",
       Title = "Assign Contracts to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "contractsManager",
       ArtifactRenaming = false
   }));
   // Message types dialog, paired with the Message Types card through messageTypesManager.
   Write(await Html.PartialAsync("Modals/MessageTypeModal", new StandardArtifactRenamingEditModal()
   {
       ModalId = "EditModalMessageTypes",
       Icon = "<i class=\"far fa-fw fa-file\"></i>",
       Title = "Assign Message Types to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "messageTypesManager",
       ArtifactRenaming = false
   }));
   // End points dialog, paired with the End Points card through endPointsManager.
   Write(await Html.PartialAsync("Modals/EndPointModal", new StandardArtifactRenamingEditModal()
   {
       ModalId = "EditModalEndPoints",
       Icon = "<i class=\"far fa-fw fa-right-to-bracket\"></i>",
       Title = "Assign End Points to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "endPointsManager",
       ArtifactRenaming = false
   }));
   // Domains uses the plain StandardEditModal, so unlike the six dialogs above it has no
   // ArtifactRenaming property to set.
   Write(await Html.PartialAsync("Modals/DomainModal", new StandardEditModal()
   {
       ModalId = "EditModalDomains",
       Icon = "<i class=\"far fa-fw fa-user\"></i>",
       Title = "Assign Domains to the " + articleDisplayName + " '{{article.Title}}'",
       JSManager = "domainsManager"
   }));
    }
            WriteLiteral("\r\n\t\r\n    ");
#nullable restore
#line 160 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The title reads title and manager.repositoryItem.Name rather than article.Title, so it is filled
// from whatever those names resolve to in the dialog's client context.
Write(await Html.PartialAsync("Modals/CustomMetaDataAttachmentModal", new StandardEditModal { ModalId = "CustomMetaDataAttachmentModal", Title = "Editing Attachments for '{{title}}' on '{{manager.repositoryItem.Name}}'", JSManager = "customMetaDataManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 161 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Two dialogs share the SplitEditorModal partial with different ids. This one is driven by
// splitEditorManager, the same manager the content editors inside the form name.
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal { ModalId = "SplitEditorModal", Title = "Editing '{{splitEditor.title}}'", JSManager = "splitEditorManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 162 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The second copy, CmdSplitEditorModal, names customMetaDataManager instead. Both copies are in
// the page at once, so their ids must differ.
Write(await Html.PartialAsync("Modals/SplitEditorModal", new StandardEditModal { ModalId = "CmdSplitEditorModal", Title = "Editing '{{splitEditor.title}}' on '{{manager.repositoryItem.Name}}'", JSManager = "customMetaDataManager" }));

#line default
#line hidden
#nullable disable
            // The workspace dialog is written inline. Its ng-class tests
            // profileCompositeWorkspaceModal.isMaximized and its negation, so exactly one of
            // modal-fullscreen and modal-no-fullscreen is applied at any time.
            WriteLiteral(@"

    <div class=""modal"" id=""ProfileCompositeWorkspaceModal""
         ng-class=""{ 'modal-fullscreen': profileCompositeWorkspaceModal.isMaximized, 'modal-no-fullscreen': !profileCompositeWorkspaceModal.isMaximized }""
         tabindex=""-1"" role=""dialog"" aria-labelledby=""ProfileCompositeWorkspaceModal"">
        <div class=""modal-dialog modal-xl"">
            <div class=""modal-content"">
                ");
#nullable restore
#line 168 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
           // The header receives ModalExpression profileCompositeWorkspaceModal, the same client
           // object used by the dialog's ng-class and by its Close button.
           Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", new StandardViewModal { ModalId = "ProfileCompositeWorkspaceModal", Title = "Profile Article Workspace", ModalExpression = "profileCompositeWorkspaceModal" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                <div class=\"modal-body p-3 profile-composite-workspace-modal-body d-flex flex-column\">\r\n                    ");
#nullable restore
#line 170 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
               // The same workspace partial is written a second time inside the form, with
               // IsCompositeModal false. This flag is the only difference between the dialog copy
               // and the inline copy.
               Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml",   new ProfileCompositeWorkspacePart { IsCompositeModal = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                </div>
                <div class=""modal-footer"">
                    <button class=""btn btn-primary"" ng-click=""profileCompositeWorkspaceModal.close(true)""><i class=""fas fa-fw fa-times""></i> Close</button>
                </div>
            </div>
        </div>
    </div>

    ");
#nullable restore
#line 178 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Image picker for the editors. A second ImagePickerModal, with id CmdImagePickerModal and a
// dotted JSManager, is written further down for custom metadata.
Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal { ModalId = "ImagePickerModal", Title = "Insert Image", JSManager = "imagePickerManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 180 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The link picker partial is reused below, twice, for snippets and templates. Each copy has its
// own ModalId and JSManager, so all can coexist.
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal { ModalId = "ArticleLinkPickerModal", Title = "Insert Article Link", JSManager = "articleLinkPickerManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 182 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Same partial as the link picker, retitled for snippets and driven by snippetPickerManager.
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal { ModalId = "SnippetPickerModal", Title = "Insert Snippet", JSManager = "snippetPickerManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 184 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // The icon picker is written only when the feature checked by IsPartActive is on. The same
     // check sets the last flag in the JSON context and gates the C4 Relations card, so the flag
     // sent to the client matches whether these elements exist.
     if (Html.IsPartActive(GallerelFeatures.Mapify))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 184 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
 Write(await Html.PartialAsync("Modals/IconPickerModal", new StandardViewModal { ModalId = "ArticleIconPickerModal", Title = "Insert Icon", JSManager = "iconPickerManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 184 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                   
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 186 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Text carries the display name into the dialog. The same partial is reused below for
// NewSnippetModal with Text "Snippet", so the two differ by id, text, icon and manager.
Write(await Html.PartialAsync("Modals/CreateSnippetFromSelectionModal", new StandardEditModal { ModalId = "CreateSnippetFromSelectionModal", AriaLabelledBy = "createSnippetFromSelectionModal", Title = "Create Snippet from Selection", Text = articleDisplayName, Icon = "<i class=\"far fa-fw fa-scissors\"></i>", JSManager = "createSnippetFromSelectionManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 188 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // Written only for type 3 and only for users with ArticleAdd. The per-row "New Snippet"
     // button in the designer table is gated by the same permission check.
     if (articleDocumentType == 3 && Html.IsPermitted(PermissionObjectTypes.ArticleAdd, _scopedSettings.Settings))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 188 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
 Write(await Html.PartialAsync("Modals/CreateSnippetFromSelectionModal", new StandardEditModal { ModalId = "NewSnippetModal", AriaLabelledBy = "newSnippetModal", Title = "New Snippet", Text = "Snippet", Icon = "<i class=\"far fa-fw fa-puzzle-piece\"></i>", JSManager = "newSnippetManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 188 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                    
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 190 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
Write(await Html.PartialAsync("Modals/SnippetTagMergeModal", new StandardViewModal { ModalId = "SnippetTagMergeModal", AriaLabelledBy = "snippetTagMergeModal", Title = "Apply Snippet Tags", Text = articleDisplayName, Icon = "<i class=\"far fa-fw fa-tags\"></i>", JSManager = "snippetTagMergeManager" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 192 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // Duplicate requires ArticleAdd, and Copy as Template also requires type 0. Any non-zero type
     // with that permission gets only the Duplicate dialog.
     if (Html.IsPermitted(PermissionObjectTypes.ArticleAdd, _scopedSettings.Settings))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 192 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
 Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal { ModalId = "DuplicateModal", AriaLabelledBy = "duplicateModal", Title = "Duplicate " + articleDisplayName + ": {{article.Title}}", Text = articleDisplayName, Icon = "<i class=\"far fa-fw fa-clone\"></i>", JSManager = "duplicateManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 193 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
         // The nested check sits inside the permission block, so both conditions must hold for
         // CopyAsTemplateModal to be written.
         if (articleDocumentType == 0)
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 195 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
       // Reuses the duplicate partial with its own id and manager (copyAsTemplateManager), so it
       // does not collide with DuplicateModal; Text is "Template" instead of the display name.
       Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal { ModalId = "CopyAsTemplateModal", AriaLabelledBy = "copyAsTemplateModal", Title = "Copy as Template: {{article.Title}}", Text = "Template", Icon = "<i class=\"far fa-fw fa-book-blank\"></i>", JSManager = "copyAsTemplateManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 195 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                                                                                    
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 196 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 198 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// JSManager here is a dotted path, naming the cmdImagePicker member of customMetaDataManager
// rather than a top-level manager.
Write(await Html.PartialAsync("Modals/ImagePickerModal", new StandardViewModal { ModalId = "CmdImagePickerModal", Title = "Choose Image", JSManager = "customMetaDataManager.cmdImagePicker" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 199 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // Written under the same type 0 check as the "Create From Template" button further down; keep
     // the two conditions in step.
     if (articleDocumentType == 0)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 199 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
 Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal { ModalId = "TemplatePickerModal", Title = "Choose Template", JSManager = "templatePickerManager" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 199 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                                                                       
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 200 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// Name "article" matches the ModelName given to the footer panel, and DisplayName supplies the
// wording.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new IsDeletedPart { Name = "article", DisplayName = articleDisplayName }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
            // The notice starts with the class ng-hide, so it stays hidden until AngularJS
            // evaluates isShipped() and removes the class. Without it the notice would show before
            // the scope is ready. isShipped() also drives the footer's NgReadOnly.
            WriteLiteral("    <div ng-show=\"isShipped()\" class=\"alert alert-info ng-hide\" role=\"alert\" data-testid=\"shipped-document-notice\">\r\n        <div class=\"row\">\r\n            <div class=\"col alert-icon-col\">\r\n                <i class=\"far fa-fw fa-lock\"></i>\r\n            </div>\r\n            <div class=\"col\">\r\n                <strong>Shipped by Gallerel: clone to customize</strong>\r\n                <p class=\"m-0\">This ");
#nullable restore
#line 211 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                             // Write HTML-encodes the display name, so characters such as < or &
                             // in a ViewBag value appear as text.
                             Write(articleDisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral(" is part of Gallerel and is updated in place by upgrades, so it cannot be edited or deleted. Clone it to get your own, editable copy.</p>\r\n");
#nullable restore
#line 212 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                // The clone button is decided on the server: a user without create permission gets
                // no button at all, not a hidden one.
                if (Model.PermittedCreateOrModify.IsPermittedCreate)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <button type=\"button\" class=\"btn btn-success btn-sm mt-2\" ng-click=\"openCloneModal()\" data-testid=\"clone-to-customize\">\r\n                        <i class=\"fal fa-fw fa-clone\"></i> Clone to customize\r\n                    </button>\r\n");
#nullable restore
#line 215 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            </div>
        </div>
    </div>

    ");
#nullable restore
#line 219 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The message panel is bound to the apiCalls client object and starts in its loading state because
// InitLoading is true.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls", InitLoading = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 221 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // The template notice and the variable inputs are written only when a template id arrived
     // from ViewBag. The inputs are also hidden on the client unless the article is being added
     // and unresolved names remain.
     if (templateArticleId.HasValue)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"alert alert-info\" role=\"alert\">\r\n            <i class=\"far fa-fw fa-circle-info\"></i>\r\n            Initialized from template\r\n            <a");
            // The href is built from three pieces: Url.Action for the Template action of the
            // current controller, a literal "/", and the id. If Url.Action returns
            // "/Articles/Template" and the id is 17, the link is "/Articles/Template/17".
            BeginWriteAttribute("href", " href=\"", 16556, "\"", 16667, 3);
#nullable restore
#line 224 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The controller comes from the current route values, so the link targets the controller that
// rendered this page.
WriteAttributeValue("", 16563, Url.Action("Template", ViewContext.RouteData.Values["Controller"]?.ToString()), 16563, 79, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16642, "/", 16642, 1, true);
#nullable restore
#line 224 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// The id is written after the slash, so it becomes the last path segment rather than a query
// value.
WriteAttributeValue("", 16643, templateArticleId.Value, 16643, 24, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 224 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                              // Write encodes the title. With no title supplied,
                                              // the link has an empty body.
                                              Write(templateArticleTitle);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n        </div>\r\n");
            // Inputs repeat over templateVariables.unresolved with track by variableName, so the
            // names must be distinct; ngRepeat raises a duplicate-key error otherwise. Each input
            // writes templateVariables.values[name]. Ids come from $index, e.g.
            // template-variable-0, and the label's for matches. Apply calls
            // applyTemplateVariableValues().
            WriteLiteral("        <div class=\"alert alert-warning ng-hide\" role=\"alert\" ng-show=\"addArticle && templateVariables.unresolved.length > 0\">\r\n            <div>\r\n                <i class=\"far fa-fw fa-triangle-exclamation\"></i>\r\n                Some template variables could not be resolved automatically.\r\n            </div>\r\n            <div class=\"row mt-2\">\r\n                <div class=\"col-12 col-md-6 mb-2\" ng-repeat=\"variableName in templateVariables.unresolved track by variableName\">\r\n                    <label class=\"small mb-1\" for=\"{{ \'template-variable-\' + $index }}\" ng-bind=\"templateVariablePlaceholder(variableName)\"></label>\r\n                    <input type=\"text\" id=\"{{ \'template-variable-\' + $index }}\" class=\"form-control form-control-sm\" ng-model=\"templateVariables.values[variableName]\" placeholder=\"Enter value\" />\r\n                </div>\r\n            </div>\r\n            <div class=\"mt-2\">\r\n                <button type=\"button\" class=\"btn btn-sm btn-success\" ng-click=\"applyTemplateVariableValues()\">\r\n          " +
"          <i class=\"far fa-fw fa-wand-magic-sparkles\"></i> Apply Variables\r\n                </button>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 241 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 242 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
     // "Create From Template" is written only for type 0, and on the client it shows only while
     // addArticle is true.
     if (articleDocumentType == 0)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        <div class=""mb-3 ng-hide"" ng-show=""addArticle"">
            <button type=""button"" class=""btn btn-secondary"" ng-click=""openTemplatePicker()"">
                <i class=""far fa-fw fa-file-plus""></i> Create From Template
            </button>
        </div>
");
#nullable restore
#line 248 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
    }

#line default
#line hidden
#nullable disable
            // The row stays hidden until the article is available or being added; the footer's
            // NgShow uses the same expression.
            WriteLiteral("\r\n    <div class=\"row ng-hide\" ng-show=\"articleAvailable || addArticle\">\r\n        <div class=\"col-12 col-lg-8 col-xl-9 col-xxl-10\">\r\n            ");
            // Begin pushes a new execution context for the form element. The async lambda is the
            // element's child content: it does not run at this point, but later, when the content
            // is asked for after the helpers have run. The string argument is a unique id for this
            // element.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "b1229a0d3c08f292d71825ce58b45e67350fc04b2eefbba782fff080cef256b036540", async() => {
                // The Title field is required and limited to 256 characters through n-maxlength.
                // It also carries n-in-use with nInUse, whose $pending state shows the spinner.
                // The required message appears only when the field is not $focused.
                WriteLiteral("\r\n                <div class=\"card\">\r\n                    <div class=\"card-body\">\r\n                        <div class=\"form-group\">\r\n                            <label for=\"Title\">Title *</label>\r\n                            <input type=\"text\" id=\"Title\" name=\"Title\" ng-model=\"article.Title\" ng-change=\"onTitleChanged()\" class=\"form-control\" n-in-use=\"nInUse\" n-maxlength=\"256\" n-maxlength-text=\"Title length must be between 1 and 256 characters\" required ng-focus ");
#nullable restore
#line 255 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                                                                                       // The helper's result is written inside the open
                                                                                                                                                                                                                                                       // input tag, between ng-focus and "/>", so it must
                                                                                                                                                                                                                                                       // produce attribute text. The Slug input uses the
                                                                                                                                                                                                                                                       // same call.
                                                                                                                                                                                                                                                       Write(Html.InputNgDisabled(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n                            <div class=\"invalid-feedback\" ng-show=\"ArticleForm.Title.$error.required && !ArticleForm.Title.$focused\">\r\n                                Title is required\r\n                            </div>\r\n                            <div class=\"form-control-feedback-pending\" ng-class=\"{\'form-control-feedback-pending-show\': ArticleForm.Title.$pending}\">\r\n                                <i class=\"far fa-spin fa-code-commit\"></i>\r\n                            </div>\r\n                            <div class=\"small text-black-50\">The title for the ");
#nullable restore
#line 261 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                          Write(articleDisplayName);

#line default
#line hidden
#nullable disable
                // The Slug input has the same structure as Title, plus n-pattern with
                // articleSlugPattern. The help text allows lowercase letters, numbers and hyphens,
                // so "getting-started" fits and "Getting Started" does not. Its uniqueness
                // directive uses nSlugInUse.
                WriteLiteral("</div>\r\n                        </div>\r\n                        <div class=\"form-group\">\r\n                            <label for=\"Slug\">Slug *</label>\r\n                            <input type=\"text\" id=\"Slug\" name=\"Slug\" ng-model=\"article.Slug\" ng-change=\"onSlugChanged()\" class=\"form-control\" n-in-use=\"nSlugInUse\" n-pattern=\"articleSlugPattern\" n-pattern-text=\"Slug must contain only lowercase letters, numbers, and hyphens\" n-maxlength=\"256\" n-maxlength-text=\"Slug length must be between 1 and 256 characters\" required ng-focus ");
#nullable restore
#line 264 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                                                                                                                                                                                                                                Write(Html.InputNgDisabled(Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
                WriteLiteral(" />\r\n                            <div class=\"invalid-feedback\" ng-show=\"ArticleForm.Slug.$error.required && !ArticleForm.Slug.$focused\">\r\n                                Slug is required\r\n                            </div>\r\n                            <div class=\"form-control-feedback-pending\" ng-class=\"{\'form-control-feedback-pending-show\': ArticleForm.Slug.$pending}\">\r\n                                <i class=\"far fa-spin fa-code-commit\"></i>\r\n                            </div>\r\n                            <div class=\"small text-black-50\">Use a permanent URL-friendly identifier with lowercase letters, numbers, and hyphens.</div>\r\n                        </div>\r\n                        ");
#nullable restore
#line 269 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                   // Tags bind to article.ArticleTags through the selectDirectorArticleTags
                   // manager, with the display name used for wording.
                   Write(await Html.PartialAsync("Parts/Tags", new TagsPart { DisplayName = articleDisplayName, NgModel = "article.ArticleTags", JSManager = "selectDirectorArticleTags" }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n");
#nullable restore
#line 270 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                     // The Content Type selector is omitted for type 3. Its choices are the
                     // numbers 0 (HTML) and 1 (Markdown), which the editor block further down
                     // tests with === 0 and === 1.
                     if (articleDocumentType != 3)
                    {

#line default
#line hidden
#nullable disable
                WriteLiteral("                        <div class=\"form-group\">\r\n                            <label for=\"ContentType\">Content Type</label>\r\n\r\n                            <ui-select ng-model=\"article.ContentType\" theme=\"bootstrap\" spinner-enabled=\"true\" \r\n\t\t\t\t\t\t\t\t\t   spinner-class=\"far fa-spin fa-code-commit ui-select-spin\">\r\n                                <ui-select-match placeholder=\"Select Content Type\">\r\n                                    <div ng-if=\"$select.selected==0\" class=\"d-inline-block\"><i class=\"far fa-fw fa-code\"></i> HTML</div>\r\n                                    <div ng-if=\"$select.selected==1\" class=\"d-inline-block\"><i class=\"fa-brands fa-markdown fa-fw\"></i> Markdown</div>\r\n                                </ui-select-match>\r\n                                <ui-select-choices repeat=\"item in [0, 1]\">\r\n                                    <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item}}</sup></div>\r\n                                    <div>\r\n    " +
"                                    <span ng-if=\"item==0\">\r\n\t\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-code\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"\'HTML\' | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</span>\r\n                                        <span ng-if=\"item==1\">\r\n\t\t\t\t\t\t\t\t\t\t\t<i class=\"fa-brands fa-markdown fa-fw\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"\'Markdown\' | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</span>\r\n                                    </div>\r\n                                </ui-select-choices>\r\n                                <ui-select-no-choice class=\"d-none\">\r\n                                    Could not find any Content Type <span ng-show=\"$select.search!=\'\'\">like</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n                                </ui-select-no-choice>\r\n                            </ui-select>\r\n\t\t\t\t\t\t</div>\r\n");
#nullable restore
#line 292 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 294 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                     // The profile designer exists only for type 3. In the table, part kinds are
                     // numbers: 1 is Snippet, 0 is Content, 2 is Generated.
                     if (articleDocumentType == 3)
                    {

#line default
#line hidden
#nullable disable
                WriteLiteral(@"                        <div class=""card border-secondary mt-2 mb-3"">
                            <div class=""card-header"">
                                <div class=""d-flex justify-content-between align-items-start"">
                                    <div>
                                        <div class=""font-weight-bold""><i class=""far fa-fw fa-sliders""></i> Document Profile Structure</div>
                                        <div class=""small text-black-50 mt-1"">
                                            Order the sections of every Article that uses this profile. Snippet parts are fixed reusable content; Content parts are editable placeholders filled in per Article; Generated parts are filled in by a generator (BizTalk) and locked for users. Two Content parts cannot be adjacent.
                                        </div>
                                    </div>

                                    <div class=""btn-group btn-group-sm ml-3"">
                                        ");
                // The three add buttons call addSnippetPart, addContentPart and addGeneratedPart.
                // Row order is then changed by dragging rows in the table.
                WriteLiteral(@"<button type=""button"" class=""btn btn-success"" ng-click=""addSnippetPart()"">
                                            <i class=""fas fa-fw fa-plus""></i> Snippet Part
                                        </button>
                                        <button type=""button"" class=""btn btn-success"" ng-click=""addContentPart()"">
                                            <i class=""fas fa-fw fa-plus""></i> Content Part
                                        </button>
                                        <button type=""button"" class=""btn btn-success"" ng-click=""addGeneratedPart()"" data-testid=""add-generated-part"">
                                            <i class=""fas fa-fw fa-plus""></i> Generated Part
                                        </button>
                                    </div>
                                </div>
                            </div>
                            
                            <div class=""card-body"">

                                <div class=""a");
                // Shows documentProfileDesigner.error whenever it is set. The {{ }} interpolation
                // writes it as text, not markup.
                WriteLiteral(@"lert alert-warning py-2 ng-hide"" ng-show=""documentProfileDesigner.error"">
                                    <i class=""far fa-fw fa-triangle-exclamation""></i> {{documentProfileDesigner.error}}
                                </div>

");
                WriteLiteral(@"                                <div class=""alert alert-warning py-2 ng-hide"" ng-show=""getDuplicateSnippetPartsWarning()"">
                                    <i class=""far fa-fw fa-triangle-exclamation""></i> {{getDuplicateSnippetPartsWarning()}}
                                </div>

");
                // The contract box shows only when documentProfileDesigner.contract is set.
                // IsBinding switches between two lead-in spans, and exactly one of them is
                // visible.
                WriteLiteral(@"                                <div class=""alert alert-info py-2 ng-hide"" ng-show=""documentProfileDesigner.contract"" data-testid=""profile-contract"">
                                    <div>
                                        <i class=""far fa-fw fa-file-contract""></i>
                                        <strong>Generator contract:</strong> this profile is used by the {{documentProfileDesigner.contract.Generator}} generator as a <em>{{documentProfileDesigner.contract.ProfileKind}}</em>.
                                        <span ng-show=""documentProfileDesigner.contract.IsBinding"">Keep these parts:</span>
                                        <span ng-hide=""documentProfileDesigner.contract.IsBinding"">Recognised by its Generated parts; the generator offers it once the required parts are present:</span>
                                    </div>
                                    <ul class=""list-unstyled mb-0 mt-1 small"">
                                        <li ng-repeat=""item in getC");
                // Each checklist entry is styled from present and required. Present gives green
                // with a checked box; missing and required gives red; missing and optional gives
                // muted text plus the "will not be generated" note. Entries are tracked by key, so
                // keys must be unique.
                WriteLiteral(@"ontractChecklist() track by item.key"" data-testid=""contract-item"">
                                            <span ng-class=""{'text-success': item.present, 'text-danger': !item.present && item.required, 'text-muted': !item.present && !item.required}"">
                                                <i class=""far fa-fw"" ng-class=""item.present ? 'fa-square-check' : 'fa-square'""></i>
                                            </span>
                                            <code>{{item.key}}</code>
                                            <span class=""badge badge-warning text-dark"" ng-show=""item.required"">required</span>
                                            <span class=""badge badge-light border"" ng-show=""!item.required"">optional</span>
                                            {{item.title}}
                                            <span class=""text-muted"" ng-show=""!item.present && !item.required"">&mdash; removed: this section will not be generated</span>
                          ");
                // The empty message shows when parts has length 0. The header defines seven
                // columns (drag, type, name, snippet/section, main body, required, actions), and
                // each row must keep that count.
                WriteLiteral(@"              </li>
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
                                                <th class=""col-kind"" title=""Part type. Snippet rows use reusable content. Content rows are editable sections. Generated rows");
                WriteLiteral(@" are written by a generator."">Type</th>
                                                <th class=""col-name"" title=""Optional display label shown for the section."">Name</th>
                                                <th title=""Choose a snippet for Snippet rows, or the section a generator fills for Generated rows. Content rows intentionally leave this cell empty."">Snippet / Section</th>
                                                <th class=""col-main-body"" title=""The one Content part whose text is stored as the Article's Main Body. Snippet rows cannot be the Main Body."">Main Body</th>
                                                <th class=""col-required"" title=""A Required section is expected to carry content. Leaving it empty is a documentation health finding; it never blocks a save."">Required</th>
                                                <th class=""col-actions"" title=""Preview or remove this row."">Actions</th>
                                            </tr>
                           ");
                // ui-sortable reorders documentProfileDesigner.parts in place when a row is
                // dropped, then calls onDesignerPartOrderStop. Rows are tracked by $index, so
                // after a move AngularJS keys rows by position, not by part identity.
                WriteLiteral(@"             </thead>
                                        <tbody ui-sortable=""documentProfileDesignerSortableOptions"" ui-sortable-stop=""onDesignerPartOrderStop"" ng-model=""documentProfileDesigner.parts"">
                                            <tr ng-repeat=""part in documentProfileDesigner.parts track by $index"" class=""document-profile-part-row"">
                                                <td class=""align-middle"">
");
                // For kinds 0, 1 and 2, exactly one badge shows per row. The name placeholder
                // reads "Section name" for Content and "Optional label" otherwise. Editing the
                // name or snippet sets pristine false, which switches on was-validated through
                // ArticleForm's ng-class.
                WriteLiteral(@"                                                    <div class=""document-profile-sort-handle"" title=""Drag to change order"">
                                                        <i class=""far fa-fw fa-grip-lines""></i>
                                                    </div>
                                                </td>
                                                <td class=""align-middle"">
                                                    <span class=""badge badge-success"" ng-show=""part.kind === 1""><i class=""far fa-fw fa-puzzle-piece""></i> Snippet</span>
                                                    <span class=""badge badge-secondary"" ng-show=""part.kind === 0""><i class=""far fa-fw fa-pen-to-square""></i> Content</span>
                                                    <span class=""badge badge-warning text-dark"" ng-show=""part.kind === 2"" title=""Filled in by a generator; locked for users""><i class=""far fa-fw fa-gears""></i> Generated</span>
                                           " +
                    "     </td>\r\n                                                <td class=\"align-middle\">\r\n                                                    <input type=\"text\" id=\"ProfilePartName-{{$index}}\" class=\"form-control form-control-sm\" ng-model=\"part.name\" ng-change=\"pristine = false\" placeholder=\"{{part.kind === 0 ? \'Section name\' : \'Optional label\'}}\" />\r\n                                                </td>\r\n                                                <td class=\"align-middle\" ng-show=\"part.kind === 1\">\r\n                                                    <ui-select id=\"ProfilePartSnippet-{{$index}}\" ng-model=\"part.snippetArticleId\" ng-change=\"pristine = false\" uis-open-close=\"onDesignerSnippetSelectToggled(isOpen)\" theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\" append-to-body=\"true\">\r\n                                                        <ui-select-match placeholder=\"Select Snippet\">\r\n                                                            <span ng-bind=");
                // The snippet select stores only item.id in part.snippetArticleId, with the filter
                // matching on name. The generated select stores item.key in part.sectionKey,
                // groups entries by profileKind and calls onGeneratedSectionChanged(part). Both
                // append their lists to the body, so they can extend beyond the scrolling table.
                WriteLiteral(@"""getSnippetOptionName($select.selected)""></span>
                                                        </ui-select-match>
                                                        <ui-select-choices repeat=""item.id as item in documentProfileDesigner.snippetOptions | filter: { name: $select.search }"">
                                                            <span ng-bind-html=""item.name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                                        </ui-select-choices>
                                                    </ui-select>
                                                </td>
                                                <td class=""align-middle"" ng-show=""part.kind === 2"">
                                                    <ui-select id=""ProfilePartSection-{{$index}}"" ng-model=""part.sectionKey"" ng-change=""onGeneratedSectionChanged(part)"" theme=""bootstrap"" append-to-body=""true"">
                                            " +
                    "            <ui-select-match placeholder=\"Select section\">\r\n                                                            <span ng-bind=\"getGeneratedSectionLabel($select.selected)\"></span>\r\n                                                        </ui-select-match>\r\n                                                        <ui-select-choices repeat=\"item.key as item in documentProfileDesigner.generatedSections | filter: $select.search\" group-by=\"\'profileKind\'\">\r\n                                                            <div><span ng-bind-html=\"item.title | highlightHtmlSafe: $select.search\"></span> <code class=\"small\">{{item.key}}</code></div>\r\n                                                            <div class=\"small text-muted ui-select-longwords\" ng-bind=\"item.description\"></div>\r\n                                                        </ui-select-choices>\r\n                                                    </ui-select>\r\n                                                    <div class=\"small text-muted mt-1");
                // The empty cell shown for kind 0 keeps rows aligned: for each kind, exactly one
                // of the three snippet/section cells is visible. The Main Body radios share the
                // name ProfilePartMasterContentPart, so the browser keeps at most one checked;
                // setMasterContentPart(part) updates the model. Required appears only on Content
                // rows.
                WriteLiteral(@" ng-hide"" ng-show=""getGeneratedSectionDescription(part)"" ng-bind=""getGeneratedSectionDescription(part)""></div>
                                                    <details class=""small mt-1 ng-hide"" ng-show=""getGeneratedSectionSample(part)"">
                                                        <summary class=""text-muted"">Sample of the generated text</summary>
                                                        <pre class=""small mb-0 mt-1 p-1 bg-light border rounded"" ng-bind=""getGeneratedSectionSample(part)""></pre>
                                                    </details>
                                                </td>
                                                <td class=""align-middle"" ng-show=""part.kind === 0""></td>
                                                <td class=""align-middle"">
                                                    <div class=""custom-control custom-radio"" ng-if=""part.kind === 0"">
                                                        <input class=""cust" +
                    "om-control-input\" type=\"radio\" name=\"ProfilePartMasterContentPart\" id=\"ProfilePartMaster-{{$index}}\"\r\n                                                               ng-model=\"part.isMasterContentPart\" ng-value=\"true\" ng-change=\"setMasterContentPart(part)\" />\r\n                                                        <label class=\"custom-control-label small\" for=\"ProfilePartMaster-{{$index}}\" title=\"Store this section\'s text as the Article\'s Main Body\">\r\n                                                            <span ng-show=\"part.isMasterContentPart\"><i class=\"far fa-fw fa-star\"></i> Main Body</span>\r\n                                                            <span class=\"text-muted\" ng-hide=\"part.isMasterContentPart\">Make Main Body</span>\r\n                                                        </label>\r\n                                                    </div>\r\n                                                </td>\r\n                                                <td class=\"align-middle\">\r\n                " +
                    "                                    <div class=\"custom-control custom-checkbox\" ng-if=\"part.kind === 0\">\r\n                                                        <input class=\"custom-control-input\" type=\"checkbox\" id=\"ProfilePartRequired-{{$index}}\" ng-model=\"part.isRequired\" ng-change=\"pristine = false\" />\r\n                                                        <label class=\"custom-control-label small\" for=\"ProfilePartRequired-{{$index}}\" title=\"Expect this section to carry content; an empty one is reported as a documentation health finding\">Required</label>\r\n                                                    </div>\r\n                                                </td>\r\n                                                <td class=\"align-middle text-nowrap\">\r\n                                                    <div class=\"d-flex justify-content-end align-items-center\">\r\n");
#nullable restore
#line 400 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                         // The create button is decided on the server:
                                                         // without ArticleAdd it is not written. On the
                                                         // client it appears only on Snippet rows, where it
                                                         // calls createSnippetForPart with the part and the
                                                         // click event.
                                                         if (Html.IsPermitted(PermissionObjectTypes.ArticleAdd, _scopedSettings.Settings))
                                                        {

#line default
#line hidden
                WriteLiteral(@"                                                            <button type=""button"" class=""btn btn-success btn-sm mr-1""
                                                                    ng-show=""part.kind === 1""
                                                                    ng-click=""createSnippetForPart(part, $event)""
                                                                    title=""Create a new Snippet and select it in this part""
                                                                    aria-label=""New Snippet"">
                                                                <i class=""fas fa-fw fa-plus""></i>
                                                            </button>
");
#nullable restore
#line 409 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                        }

#line default
#line hidden
                // Preview stays disabled until the row has a snippetArticleId; with id 0 or none
                // selected, the button cannot be clicked.
                WriteLiteral(@"                                                        <button type=""button"" class=""btn btn-secondary btn-sm mr-1""
                                                                ng-show=""part.kind === 1""
                                                                ng-disabled=""!part.snippetArticleId""
                                                                ng-click=""openDocumentProfileSnippetPreview(part)""
                                                                title=""Preview snippet content""
                                                                aria-label=""Preview snippet content"">
                                                            <i class=""far fa-fw fa-eye""></i>
                                                        </button>
");
#nullable restore
#line 418 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                         // The edit link is written only with ArticleEdit.
                                                         // Without both permissions, Snippet rows keep only
                                                         // preview and remove.
                                                         if (Html.IsPermitted(PermissionObjectTypes.ArticleEdit, _scopedSettings.Settings))
                                                        {

#line default
#line hidden
#nullable disable
                // Shows only on Snippet rows and only when getSnippetEditHref(part) returns
                // something truthy. ng-href, rather than href, avoids a link with an unfilled
                // expression, and target _blank opens a new tab.
                WriteLiteral(@"                                                            <a class=""btn btn-secondary btn-sm mr-1""
                                                               ng-show=""part.kind === 1 && getSnippetEditHref(part)""
                                                               ng-href=""{{getSnippetEditHref(part)}}""
                                                               target=""_blank""
                                                               title=""Edit the Snippet (new tab)""
                                                               aria-label=""Edit the Snippet"">
                                                                <i class=""far fa-fw fa-pen-to-square""></i>
                                                            </a>
");
#nullable restore
#line 427 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                        }

#line default
#line hidden
                // The 31px span shows on non-snippet rows and takes up horizontal space, so their
                // remove buttons line up with those on snippet rows. Remove passes $index, the
                // row's current position.
                WriteLiteral(@"                                                        <span class=""d-inline-block mr-1"" style=""width:31px;"" ng-show=""part.kind !== 1""></span>
                                                        <button type=""button"" class=""btn btn-danger btn-sm"" ng-click=""removeDesignerPart($index)"" title=""Remove part"" aria-label=""Remove part"">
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
#nullable restore
#line 438 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
                WriteLiteral("                        ");
#nullable restore
#line 439 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                   // The profile selector is written for every document type, inside the form, so
                   // its inputs belong to ArticleForm.
                   Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DocumentProfileSelector.cshtml", new DocumentProfileSelectorPart()));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                        ");
#nullable restore
#line 440 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                   // The resolver is also written for every type. Its client state feeds the
                   // footer's save-disable expression for types other than 3.
                   Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_DanglingContentPartsResolver.cshtml", new DanglingContentPartsResolverPart()));

#line default
#line hidden
#nullable disable
                // This area is shown by isProfileBasedArticle(), and the free-form editor block
                // below uses the same call to hide itself. Where both exist, at most one of the
                // two is visible.
                WriteLiteral(@"
                        <div class=""mt-2 mb-3 ng-hide"" ng-show=""isProfileBasedArticle()"">
                            <label class=""mb-1"">Article Content</label>
                            <div class=""small text-black-50 mb-3"">Edit the content sections below. Snippet sections are managed by the Document Profile and are read-only here.</div>
                            ");
#nullable restore
#line 443 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                       // This is the inline copy of the workspace; the dialog copy at the top of
                       // the page differs only by IsCompositeModal.
                       Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/_ProfileCompositeWorkspace.cshtml",   new ProfileCompositeWorkspacePart { IsCompositeModal = false }));

#line default
#line hidden
#nullable disable
                // Reference health shows only for a saved article (not adding, with an ArticleId)
                // whose check reported warnings. Each count line appears only when its number is
                // above zero.
                WriteLiteral(@"
                        </div>

                        <div class=""alert alert-warning mt-3 mb-0 ng-hide""
                             ng-show=""!addArticle && article.ArticleId && referenceHealth.hasWarnings"">
                            <div>
                                <i class=""far fa-fw fa-triangle-exclamation""></i>
                                <strong>Documentation health warning:</strong>
                                This content references linked assets or documents that are missing, deleted, or mismatched.
                            </div>
                            <div class=""small mt-2"" ng-show=""referenceHealth.missing > 0"">
                                <strong>{{referenceHealth.missing}}</strong> reference(s) are not found.
                            </div>
                            <div class=""small"" ng-show=""referenceHealth.deleted > 0"">
                                <strong>{{referenceHealth.deleted}}</strong> reference(s) target deleted items.
             ");
                // A per-kind badge appears only for counts above zero. Items are tracked by kind,
                // ':' and token, so one token under two kinds, such as image:logo and file:logo,
                // stays two rows. An item with an href renders as a link, otherwise as plain text.
                WriteLiteral(@"               </div>
                            <div class=""small"" ng-show=""referenceHealth.typeMismatch > 0"">
                                <strong>{{referenceHealth.typeMismatch}}</strong> reference(s) target the wrong item type.
                            </div>

                            <div class=""small mt-2"">
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.snippet > 0"">Snippets: {{referenceHealth.byKind.snippet}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.article > 0"">Articles: {{referenceHealth.byKind.article}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.image > 0"">Images: {{referenceHealth.byKind.image}}</span>
                                <span class=""badge badge-secondary mr-1"" ng-show=""referenceHealth.byKind.file > 0"">Files: {{referenceHealth.byKind.file}}</span>
                        " +
                    "        <span class=\"badge badge-secondary mr-1\" ng-show=\"referenceHealth.byKind.icon > 0\">Icons: {{referenceHealth.byKind.icon}}</span>\r\n                            </div>\r\n\r\n                            <div class=\"mt-2\" ng-show=\"referenceHealth.warningItems.length > 0\">\r\n                                <div class=\"small font-weight-bold\">Linked content issues</div>\r\n                                <ul class=\"mb-0 pl-3 small\">\r\n                                    <li ng-repeat=\"item in referenceHealth.warningItems track by (item.kind + \':\' + item.token)\">\r\n                                        <a ng-if=\"item.href\" ng-href=\"{{item.href}}\">{{item.displayToken}}</a>\r\n                                        <span ng-if=\"!item.href\">{{item.displayToken}}</span>\r\n                                        <span class=\"text-muted\"> ({{item.kindLabel}} {{item.statusLabel}})</span>\r\n                                    </li>\r\n                                </ul>\r\n                            </div>\r\n                   " +
                    "     </div>\r\n\r\n");
#nullable restore
#line 481 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                         // The free-form editor is omitted for type 3. Inside it, ng-if removes
                         // the unused editor from the DOM, so only one textarea with id
                         // ArticleContent exists at a time, although both partial calls set that
                         // id.
                         if (articleDocumentType != 3)
                        {

#line default
#line hidden
                WriteLiteral(@"                        <div class=""form-group pb-5 ng-hide"" ng-hide=""isProfileBasedArticle()"">
                            <label class=""mb-3"" for=""ArticleContent"">Content</label>
                            <div ng-if=""article.ContentType === 1 && !isProfileBasedArticle()"">
                                ");
#nullable restore
#line 485 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                           // Markdown editor for ContentType 1. ReadOnly is fixed on the server
                           // from Model.PermittedCreateOrModify.
                           Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart { NgModel = "parent.article.Content", EditorType = "markdown", JSManager = "splitEditorManager", TextareaAttributes = "id='ArticleContent'", ReadOnly = Html.ReadOnly(Model.PermittedCreateOrModify) }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                            </div>
                            <div ng-if=""article.ContentType === 0 && !isProfileBasedArticle()"">
                                ");
#nullable restore
#line 487 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                           // HTML editor for ContentType 0. Both editors bind
                           // parent.article.Content, so switching the type keeps the same text in
                           // the model.
                           Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart { NgModel = "parent.article.Content", EditorType = "html", JSManager = "splitEditorManager", TextareaAttributes = "id='ArticleContent'", ReadOnly = Html.ReadOnly(Model.PermittedCreateOrModify) }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n");
#nullable restore
#line 490 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                        }

#line default
#line hidden
#nullable disable
                // The custom metadata card shows when customMetaDataManager.showCard is truthy.
                // The Edit and Preview tabs both call the manager with the preview tab's selector
                // and 'article', the same name given to the preview partial below.
                WriteLiteral(@"                        <div class=""small text-black-50"">
                            <i>Fields marked with * are mandatory</i>
                        </div>
                    </div>
                </div>
                <div class=""card mt-3 ng-hide"" ng-show=""customMetaDataManager.showCard"">
                    <div class=""card-header border-bottom-0"">
                        <span><i class=""far fa-fw fa-tags""></i> Custom Metadata</span>
                    </div>
                    <div class=""card-header"">
                        <nav>
							<div class=""nav nav-tabs card-header-tabs card-header-no-widescreen"">
								<a class=""nav-item nav-link active"" data-toggle=""tab"" 
									href=""#article-edit-tab""
									ng-click=""customMetaDataManager.showCustomMetaDataEdit('#article-preview-tab','article')"" >
									<i class=""fas fa-fw fa-edit""></i> Edit
								</a>
								<a class=""nav-item nav-link"" data-toggle=""tab"" 
									ng-click=""customMetaDataManager.showCustomMetaDataPrevi");
                WriteLiteral("ew(\'#article-preview-tab\',\'article\')\" \r\n\t\t\t\t\t\t\t\t\thref=\"#article-preview-tab\"><i class=\"far fa-fw fa-eye\"></i> Preview</a>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</nav>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"card-body mt-3\">\r\n\t\t\t\t\t\t<div class=\"tab-content\">\r\n\t\t\t\t\t\t\t<div id=\"article-edit-tab\" class=\"tab-pane active\">\r\n\t\t\t\t\t\t\t\t");
#nullable restore
#line 528 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                           // ParentNameId comes from ViewData["Action"] through a string cast: a
                           // missing entry gives null, and a non-string value throws. The editor
                           // gets its own permission object, with create and modify both true and
                           // empty ng-show expressions, independent of
                           // Model.PermittedCreateOrModify.
                           Write(await Html.PartialAsync("Repository/CustomMetaDatas/_EditorDynamic", new CustomMetaDatasEditorViewModel { ParentNameId = (string?)ViewData["Action"], CurrentRepositoryType = CustomMetaDataRepositoryTypes.Articles, PermittedCreateOrModify = new PermittedCreateOrModify { NgShowCreate = "", IsPermittedCreate = true, NgShowModify = "", IsPermittedModify = true } }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div id=\"article-preview-tab\" class=\"tab-pane\">\r\n\t\t\t\t\t\t\t\t");
#nullable restore
#line 531 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                           // The preview reads the client object named "article", with runtime
                           // rules shown and overview mode on.
                           Write(await Html.PartialAsync("Log/CustomMetaDatas", new CustomMetaDataViewItemModel("article", showRuntimeRules: true, isInOverview: true)));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n            ");
            }
            );
            // Both form helpers and all attributes must be added to the context before RunAsync,
            // because the runner only works with what the context holds when it runs.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Attributes are added in markup order: id, name and class, then novalidate, then
            // ng-class. Their HtmlString values are written as given. The id and name ArticleForm
            // are what field expressions such as ArticleForm.Title.$error refer to.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // An empty writing scope is opened and closed at once, so the buffer holds an empty
            // value.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            // Minimized style writes the attribute as bare novalidate, so the browser's own
            // validation stays out of the way of the AngularJS checks.
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            // Runs the form helpers, which may change the element's attributes and content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // When no helper replaced the content, SetOutputContentAsync runs the child lambda to
            // fill it. Without this step, the form would be written with none of its fields.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element into the page at this point in the output.
            Write(__tagHelperExecutionContext.Output);
            // End pops the scope opened by Begin and returns the enclosing context, if any. Begin
            // and End must stay paired.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // Closes the main column div that was opened just before the form.
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 542 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
         // The type 0 side column. Its cards bind article collections and receive
         // Model.PermittedCreateOrModify, so editing assignments follows the same permissions as
         // the form.
         if (articleDocumentType == 0)
        {

#line default
#line hidden
            WriteLiteral("        <div class=\"col-12 col-lg-4 col-xl-3 col-xxl-2 n-card-container mt-3 mt-lg-0\">\r\n                ");
#nullable restore
#line 544 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
           // The "What you can change" card is written in both side columns, so each layout starts
           // with it.
           Write(await Html.PartialAsync("Cards/WhatYouCanChangeCard", new WhatYouCanChangeCard { Title = "What you can change", DisplayName = articleDisplayName }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 545 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
           // NgShow "true" keeps the card always visible. The categoriesManager name is shared
           // with the EditModalCategories dialog written near the top.
           Write(await Html.PartialAsync("Cards/CategoriesCard", new StandardEditCard { Title = "Categories", NgShow = "true", JSManager = "categoriesManager", NgModel = "article.Categories", PermittedCreateOrModify = Model.PermittedCreateOrModify }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                ");
#nullable restore
#line 547 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
           Write(await Html.PartialAsync("Cards/ApplicationsCard", new StandardEditCard { Title = "Applications", NgShow = "true", JSManager = "applicationsManager", NgModel = "article.Applications", PermittedCreateOrModify = Model.PermittedCreateOrModify }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n                ");
#nullable restore
#line 549 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
           // The Resources card is a ResourceEditCard with its own icon markup, passed as a raw
           // string.
           Write(await Html.PartialAsync("Cards/ResourcesCard", new ResourceEditCard { Title = "Resources", NgShow = "true", JSManager = "resourcesManager", NgModel = "article.Resources", PermittedCreateOrModify = Model.PermittedCreateOrModify, Icon = @"<i class='far fa-fw fa-lightbulb-on'></i>" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("                ");
           // Systems uses RepositoryEditCard. Services and Contracts below use
           // RepositoryHasSystemEditCard, and the other repository cards stay on
           // RepositoryEditCard.
           Write(await Html.PartialAsync("Cards/SystemsCard", new RepositoryEditCard()
           {
               Title = "Systems",
               NgShow = "true",
               JSManager = "systemsManager",
               NgModel = "article.Systems",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n                ");
           // Services card, sharing servicesManager with EditModalServices.
           Write(await Html.PartialAsync("Cards/ServicesCard", new RepositoryHasSystemEditCard()
           {
               Title = "Services",
               NgShow = "true",
               JSManager = "servicesManager",
               NgModel = "article.Services",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n                ");
           Write(await Html.PartialAsync("Cards/IntegrationsCard", new RepositoryEditCard()
           {
               Title = "Integrations",
               NgShow = "true",
               JSManager = "integrationsManager",
               NgModel = "article.Integrations",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n                ");
           // Contracts card, sharing contractsManager with EditModalContracts.
           Write(await Html.PartialAsync("Cards/ContractsCard", new RepositoryHasSystemEditCard()
           {
               Title = "Contracts",
               NgShow = "true",
               JSManager = "contractsManager",
               NgModel = "article.Contracts",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n                ");
           Write(await Html.PartialAsync("Cards/MessageTypesCard", new RepositoryEditCard()
           {
               Title = "Message Types",
               NgShow = "true",
               JSManager = "messageTypesManager",
               NgModel = "article.MessageTypes",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n                ");
           Write(await Html.PartialAsync("Cards/EndPointsCard", new RepositoryEditCard()
           {
               Title = "End Points",
               NgShow = "true",
               JSManager = "endPointsManager",
               NgModel = "article.EndPoints",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n                ");
           // Domains card, sharing domainsManager with EditModalDomains.
           Write(await Html.PartialAsync("Cards/DomainsCard", new RepositoryEditCard()
           {
               Title = "Domains",
               NgShow = "true",
               JSManager = "domainsManager",
               NgModel = "article.Domains",
               PermittedCreateOrModify = Model.PermittedCreateOrModify
           }));
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 551 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                 // The same feature check that gates the icon picker dialog and sets the JSON
                 // flag.
                 if (Html.IsPartActive(GallerelFeatures.Mapify))
                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 553 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
               // The C4 card gets only a title and the model articleC4Relations, with no
               // JSManager.
               Write(await Html.PartialAsync("Cards/C4UsageCard", new RepositoryEditCard { Title = "C4 Relations", NgModel = "articleC4Relations" }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 553 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                                                                           
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                ");
#nullable restore
#line 555 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
           // History shows only for saved articles. CanRestore is true here, which agrees with the
           // revision dialog's rule because this column is written only for type 0.
           Write(await Html.PartialAsync("Cards/ArticleHistoryCard", new ArticleHistoryCard { Title = "History", NgShow = "!addArticle && article.ArticleId", DisplayName = articleDisplayName, CanRestore = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 557 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 559 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
         // The column for every non-zero type. It holds the "What you can change", Usage and
         // History cards, plus the guidance card for type 2.
         if (articleDocumentType != 0)
        {

#line default
#line hidden
            WriteLiteral("        <div class=\"col-12 col-lg-4 col-xl-3 col-xxl-2 n-card-container\">\r\n            ");
#nullable restore
#line 561 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
       Write(await Html.PartialAsync("Cards/WhatYouCanChangeCard", new WhatYouCanChangeCard { Title = "What you can change", DisplayName = articleDisplayName }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            <div class=""card mb-3"">
                <div class=""card-header"">
                    <span><i class=""far fa-fw fa-diagram-project""></i> Usage</span>
                </div>
                <div class=""card-body small"">
                    <p class=""mb-2"">Only standard Articles are linked to Resources, Categories, and Applications. This ");
#nullable restore
#line 565 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                                     // Write encodes the display name inside the
                                                                                                     // explanatory sentence.
                                                                                                     Write(articleDisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral(" is tracked by where it is used.</p>\r\n                    <p class=\"mb-2\" ng-show=\"addArticle || !article.ArticleId\">Save this ");
#nullable restore
#line 566 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
                                                                                Write(articleDisplayName);

#line default
#line hidden
#nullable disable
            // The list shows for saved items that have references and is tracked by articleId, so
            // each referencing article id appears once. The "No usages found" line shows for saved
            // items with an empty list.
            WriteLiteral(@" to start tracking usage.</p>
                    <ul class=""mb-0 pl-3"" ng-show=""!addArticle && article.ArticleId && relationships.referencedBy.length > 0"">
                        <li ng-repeat=""usage in relationships.referencedBy track by usage.articleId"">
                            <i ng-class=""getUsageItemIconClass(usage)""></i>
                            <a ng-href=""{{usage.href}}"">{{usage.title}}</a>
                            <span class=""small text-muted"">({{usage.typeLabel}}<span ng-if=""usage.relationLabel""> &middot; {{usage.relationLabel}}</span>)</span>
                        </li>
                    </ul>
                    <p class=""mb-0"" ng-show=""!addArticle && article.ArticleId && relationships.referencedBy.length === 0"">No usages found yet in Articles, Snippets, Templates, or Document Profiles.</p>
                </div>
            </div>

");
#nullable restore
#line 578 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
             // Template guidance is written only for type 2.
             if (articleDocumentType == 2)
            {

#line default
#line hidden
            // The {nds} entries use single braces, so AngularJS leaves them as plain text.
            WriteLiteral(@"            <div class=""card mb-3"">
                <div class=""card-header"">
                    <span><i class=""far fa-fw fa-lightbulb""></i> Template Guidance</span>
                </div>
                <div class=""card-body small"">
                    <p class=""mb-2"">Templates are starting points and are not bound to Resources, Categories, Applications, or C4 nodes.</p>
                    <p class=""mb-2"">A Template may use a Document Profile: the profile supplies the structure, and the text you write in each section here becomes the starter text of every Article created from this Template.</p>
                    <p class=""mb-2"">Without a profile, use reusable snippets for composition:</p>
                    <ul class=""mb-2 pl-3"">
                        <li><code>{nds}/std-header</code></li>
                        <li><code>{nds}/std-footer</code></li>
                        <li><code>{nds}/std-next-step</code></li>
                        <li><code>{nds}/std-related-topics</code></li>
");
            // ng-non-bindable and the &#123;/&#125; entities together keep the double-brace
            // examples from being interpolated by AngularJS, so they show up as literal text.
            WriteLiteral("                    </ul>\r\n                    <p class=\"mb-2\" ng-non-bindable>Template variables such as <code>&#123;&#123; CurrentYear &#125;&#125;</code>, <code>&#123;&#123; CurrentDate &#125;&#125;</code> and <code>&#123;&#123; Resource.Name &#125;&#125;</code> are filled in once, when an Article is created from this Template.</p>\r\n                    <p class=\"mb-0\" ng-non-bindable>Document macros such as <code>&#123;&#123; article.title &#125;&#125;</code> and <code>&#123;&#123; article.updated &#125;&#125;</code> are resolved every time the Article is rendered; open Macro help for the full list.</p>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 597 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
            }

#line default
#line hidden
            WriteLiteral("\r\n            ");
#nullable restore
#line 599 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
       // CanRestore is false for type 3, the same rule applied to the revision dialog near the
       // top.
       Write(await Html.PartialAsync("Cards/ArticleHistoryCard", new ArticleHistoryCard { Title = "History", NgShow = "!addArticle && article.ArticleId", DisplayName = articleDisplayName, CanRestore = articleDocumentType != 3 }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n");
#nullable restore
#line 601 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n\r\n    ");
#nullable restore
#line 604 "/sources/Gallerel/Gallerel.WebClientCore/Views/Shared/Admin/Repository/ArticlePartial.cshtml"
// CloseLink goes to articleListAction on the current controller, so with the defaults it targets
// the Articles action. For type 3, save stays disabled until isDesignerValid() is true and the
// actions align right. For other types, the guard makes the expression falsy when
// hasUnresolvedDanglingContentParts is absent. NgReadOnly isShipped() matches the shipped notice.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestoreAccessPanel", 
        new SaveAndCloseWithDeleteAndRestoreAccessPanel { CloseLink = Url.Action(articleListAction, ViewContext.RouteData.Values["Controller"]?.ToString()), ModelName = "article", NgIsAdd = "addArticle", NgShow = "articleAvailable || addArticle", NgMissing = @"!articleAvailable && !addArticle", IsPermitedModify = Html.IsPermitted(PermissionObjectTypes.ArticleEdit, _scopedSettings.Settings), IsPermitedCreate = Html.IsPermitted(PermissionObjectTypes.ArticleAdd, _scopedSettings.Settings), PermittedCreateOrModify = Model.PermittedCreateOrModify, InsideCard = false, NgReadOnly = "isShipped()", NgDisableSave = articleDocumentType == 3 ? "!isDesignerValid()" : "hasUnresolvedDanglingContentParts && hasUnresolvedDanglingContentParts()", ActionsRightAligned = articleDocumentType == 3 }));

#line default
#line hidden
#nullable disable
            // Closes the root div opened with ng-init, ending the fragment.
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Supplies Settings to each Html.IsPermitted call in the page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Used for the template link and the footer close link, both built from the current
        /// controller's route value.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Typed to the page model; it renders every partial and runs the permission, feature and
        /// input-state helpers.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; }
        /// <summary>
        /// One runner per page instance, used for the single form element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// The static attribute objects are shared by all instances of this page. Their HtmlString
        /// values are written exactly as given.
        /// </summary>
        static global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("ArticleForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        static global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("ArticleForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        static global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Adds was-validated once pristine is false; designer inputs set pristine false when
        /// edited.
        /// </summary>
        static global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
    }
}
#pragma warning restore 1591
