/*
 * Renders the documentation-article table as HTML carrying AngularJS bindings: the server decides
 * once per request which modals, filters, columns and actions a user gets, and the browser scope
 * fills in rows, counts and selections. ExecuteAsync first reads ViewBag entries into locals and
 * computes permission flags, then writes the confirmation modals, the hard-delete blocker alert,
 * the filter bar, the table header with its bulk menu, the row template and the empty-result
 * panel. Those locals and the injected settings drive every later branch. A modal id or manager
 * name written at the top must match the one a bulk or row action names further down, so both
 * sides sit behind the same conditions.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
#nullable restore
#line 1 "/Views/_ViewImports.cshtml"
using System;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/Views/_ViewImports.cshtml"
using System.Linq;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/Views/_ViewImports.cshtml"
using System.Collections.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
    
    #line 1 "/Views/_ViewImports.cshtml"
using System.Threading.Tasks;

#line default
#line hidden
#nullable disable
    
    #line 5 "/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
    
    #line 6 "/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable disable
    
    #line 2 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
    
    #line 3 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    
    #line 4 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
    
    #line 5 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
#nullable disable
    
    #line 6 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Models.Panels;

#line default
#line hidden
#nullable disable
    
    #line 7 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
    
    #line 8 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Models.Parts.Tables;

#line default
#line hidden
#nullable disable
    
    #line 9 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
    
    #line 10 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
    
    #line 11 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
    
    #line 12 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Services;

#line default
#line hidden
#nullable disable
    
    #line 13 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable

    #line default
    #line hidden
    /// <summary>
    /// The Identifier metadata maps this class to the view path, so a caller that renders the
    /// partial by that path reaches this class. The model is dynamic and never read: every input
    /// comes from ViewBag, the injected settings and the HTML and URL helpers.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadata("Identifier", "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Shared_Admin_Repository_ArticlesPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup strictly top to bottom. Each awaited PartialAsync inserts a sub-view's
        /// HTML at that point, so output order is call order. The flags set at the start are
        /// computed once and reused by every branch below, which keeps the modals, header cells and
        /// row cells consistent with each other.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"

                  // Only a boxed int is taken as the document type. A missing entry, null or any
                  // other type falls back to 0, and every later comparison against
                  // ArticleDocumentType members uses that number.
                  int articleDocumentType = ViewBag.ArticleDocumentType is int documentType ? documentType : 0;
                  // The fallbacks apply only when the entry is missing or is not a string. Any
                  // string that is present is used as given in titles, prompts, filter captions
                  // and pagination text.
                  string articleDisplayName = ViewBag.ArticleDisplayName as string ?? "Article";
                  string articleDisplayNamePlural = ViewBag.ArticleDisplayNamePlural as string ?? "Articles";
                  // The edit action name feeds the tag modal's item links and both forms of the
                  // row Edit link. The read action name feeds the row View link. Each is combined
                  // with a controller and an id placeholder that the browser fills in.
                  string articleEditAction = ViewBag.ArticleEditAction as string ?? "Article";
                  string articleReadAction = ViewBag.ArticleReadAction as string ?? "Article";
                  // Points at the Article action of whichever controller serves this view. Row
                  // links later append ?templateId= or ?profileId= to it. It is built even when
                  // canCreate is false, but it is only written out under canCreate.
                  string addArticleUrl = HtmlExtensions.GetUrl(Html, Url, HtmlExtensions.CurrentController(Html), "Article");
                  // Controls the Duplicate and Copy as Template modals and the row links that
                  // create a new document from an existing one, including Compare, which sits
                  // inside the same block.
                  bool canCreate = HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Create, _scopedSettings.Settings);
                  // True only for the All and Article listings. When it is false, neither the bulk
                  // document-profile modal nor its bulk action is emitted, so the action can never
                  // open a modal that is missing.
                  bool canUseDocumentProfiles = articleDocumentType == (int)ArticleDocumentType.All || articleDocumentType == (int)ArticleDocumentType.Article;

                  // Needs both the helper's CanRegenerateFromBizTalk check and an All or
                  // BizTalkError listing. The regenerate modal, the route picker, the bulk
                  // regenerate action and the row refresh and edit-selection links all depend on
                  // this one flag.
                  bool canRegenerate = HtmlExtensions.CanRegenerateFromBizTalk(Html) && (articleDocumentType == (int)ArticleDocumentType.All || articleDocumentType == (int)ArticleDocumentType.BizTalkError);


#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 12 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
 // Everything up to the matching close brace is emitted only for users with update permission on
 // the repository. Delete, restore, tag management, purge, bulk results and document profiles all
 // need their modals on the page before a row or bulk action can open them.
 if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Update, _scopedSettings.Settings))
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// The {{selectedArticle.Title}} fragment is left for AngularJS to interpolate against the scope,
// so the prompt names whichever row was picked last. YesClick is an Angular expression that runs
// deleteArticle() when the user confirms.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
        {
            ConfirmModalId = "ConfirmModalDelete",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Delete",
            Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
            Text = "Are you sure you want to Delete " + articleDisplayName + ": <strong>{{selectedArticle.Title}}</strong>?",
            YesClick = "deleteArticle()"
        }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 24 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Same shape as the delete prompt, with its own id, so the row actions can open the restore prompt
// separately. On confirm it calls restoreArticle().
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
        {
            ConfirmModalId = "ConfirmModalRestore",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Restore",
            Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
            Text = "Are you sure you want to Restore " + articleDisplayName + ": <strong>{{selectedArticle.Title}}</strong>?",
            YesClick = "restoreArticle()"
        }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 34 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Supplies the modals behind the bulk menu. It gets both the singular and the plural display name
// so its wording matches this listing's document type.
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart(articleDisplayName, articleDisplayNamePlural)));

#line default
#line hidden
#nullable disable

#nullable restore
#line 35 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// The Manager name matches the BatchManageTags("manageTags") bulk action in the header, and
// selectDirectorTags is the same director the tag filter and the row tag buttons use. ItemHref
// concatenates the edit URL with "/{{item.id}}". For example, /Admin/Article becomes
// /Admin/Article/{{item.id}}, and Angular then fills in the id per item. If Url.Action returns
// null, the concatenation still gives "/{{item.id}}".
Write(await Html.PartialAsync("Modals/_ManageTagsModal", new ManageTagsModal()
        {
            EntityNamePlural = articleDisplayNamePlural,
            Manager = "manageTags",
            SelectDirector = "selectDirectorTags",
            ItemHref = Url.Action(articleEditAction, HtmlExtensions.CurrentController(Html)) + "/{{item.id}}"
        }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 42 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
         // The purge modal is admin-only, and so are the bulk and row purge actions that open it.
         if (HtmlExtensions.IsAdministrator(Html))
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// YesDisabled keeps the confirm button off while the mode is 'keep' and keepNewest is not a
// positive number. A value of 0, empty or undefined makes !(keepNewest > 0) true and disables it,
// while 3 enables it. In any other mode this expression never disables the button.
Write(await Html.PartialAsync("Modals/ArticlePurgeRevisionsModal", new ConfirmModal()
            {
                ConfirmModalId = "ArticlePurgeRevisionsModal",
                AriaLabelledBy = "articlePurgeRevisionsModal",
                Title = "Purge revisions",
                Icon = "<i class=\"far fa-fw fa-clock-rotate-left\"></i>",
                Text = "Remove the history of <strong>{{purgeRevisionsSubject()}}</strong>:",
                YesClick = "runPurgeRevisions()",
                YesDisabled = "purgeRevisions.mode === 'keep' && !(purgeRevisions.keepNewest > 0)"
            }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 55 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 56 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Emitted for every update-permitted user. It has no title or text of its own because the bulk
// operations fill in their per-item outcome at run time.
Write(await Html.PartialAsync("Modals/ArticleBulkResultModal", new ConfirmModal()
        {
            ConfirmModalId = "ArticleBulkResultModal",
            AriaLabelledBy = "articleBulkResultModal",
            Icon = "<i class=\"far fa-fw fa-list-check\"></i>"
        }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 62 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
         // Emitted under the same canUseDocumentProfiles flag as the Apply Document Profile bulk
         // action, so the action always has its modal.
         if (canUseDocumentProfiles)
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 64 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// The icon is the Menu document type's icon class, the same one used on the bulk action, so the
// menu entry and the modal look alike. bulkDocumentProfileManager is the scope object that drives
// the modal.
Write(await Html.PartialAsync("Modals/ArticleBulkDocumentProfileModal", new StandardViewModal()
            {
                ModalId = "ArticleBulkDocumentProfileModal",
                Title = "Apply Document Profile to the selected " + articleDisplayNamePlural,
                Icon = "<i class=\"" + ArticleDocumentTypeInfo.IconClass(ArticleDocumentType.Menu) + "\"></i>",
                JSManager = "bulkDocumentProfileManager"
            }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 71 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 72 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 73 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
     // The update permission is checked a second time here. This block holds the permanent-delete
     // prompts and the regenerate tools, which have further admin or listing conditions inside.
     if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Update, _scopedSettings.Settings))
    {
        

#line default
#line hidden
#nullable disable
#nullable restore
#line 75 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
         // Both the prompt and the row action that opens it are limited to administrators, so a
         // non-admin never gets a hard-delete button pointing at a missing modal.
         if (HtmlExtensions.IsAdministrator(Html))
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 77 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Its id is the HardDeleteModalId handed to the row actions for admins. The text refers to the
// blocker list above the table, which is the admin-only alert rendered under the same
// administrator check.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
            {
                ConfirmModalId = "ConfirmModalHardDelete",
                AriaLabelledBy = "confirmModal",
                Title = "Confirm intent to permanently Delete",
                Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
                Text = "Are you sure you want to permanently Delete " + articleDisplayName + ": <strong>{{selectedArticle.Title}}</strong>?<br/>" + "This operation can not be undone. It is refused while live documents still include, are " + "composed from, or use this item; those are listed above the table.",
                YesClick = "hardDeleteArticle()"
            }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 88 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 89 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
         // The bulk permanent-delete prompt is admin-only, matching the bulk menu, which only
         // receives a hard-delete id when the user is an administrator.
         if (HtmlExtensions.IsAdministrator(Html))
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 91 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
            {
                ConfirmModalId = "ConfirmModalBulkHardDelete",
                AriaLabelledBy = "confirmModalBulkHardDelete",
                Title = "Confirm intent to permanently Delete",
                Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>",
                Text = "Permanently delete <strong>{{hardDelete.targets.length}}</strong> deleted " + AngularSafeHtml.Counted("hardDelete.targets.length", articleDisplayName, articleDisplayNamePlural) + "? Their sections, links and revisions are removed too. This operation can not be " + "undone. A document that live documents still include, are composed from, or use " + "is refused; the result lists those documents.",
                YesClick = "hardDelete.run()"
            }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 103 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 104 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
         // Gates the bulk regenerate prompt and the route picker together, because the row Edit
         // selection link that opens the picker is emitted under the same flag.
         if (canRegenerate)
        {

#line default
#line hidden
#nullable disable
#nullable restore
#line 106 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// The count in the prompt uses countRegenerable(), the same expression as the bulk action's label
// and visibility. The number the user confirms therefore matches the number shown in the menu.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal()
            {
                ConfirmModalId = "ConfirmModalBulkRegenerate",
                AriaLabelledBy = "confirmModalBulkRegenerate",
                Title = "Regenerate from BizTalk",
                Icon = "<i class=\"far fa-fw fa-arrows-rotate\"></i>",
                Text = "Regenerate <strong>{{countRegenerable()}}</strong> selected BizTalk-generated " + articleDisplayNamePlural + " from BizTalk? " + "Only their generated sections are written, and only where BizTalk changed; titles, " + "links, tags and your own sections stay as they are. Documents of several Log " + "Agents run once per Log Agent.",
                YesClick = "runBulkRegenerate()"
            }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 114 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Rendered with no model. The row Edit selection link is emitted only under canRegenerate, so the
// picker it opens is always on the page.
Write(await Html.PartialAsync("Modals/Repository/BizTalkRoutePickerModal"));

#line default
#line hidden
#nullable disable

#nullable restore
#line 115 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 116 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 117 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Emitted for every user, whatever their permissions. It serves both the row Compare link and the
// bulk Compare (2) action through compareManager.
Write(await Html.PartialAsync("Modals/ArticleCompareModal", new StandardViewModal()
    {
        ModalId = "ArticleCompareModal",
        Title = "Compare",
        Icon = "<i class=\"far fa-fw fa-code-compare\"></i>",
        JSManager = "compareManager"
    }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 125 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
 // The duplicate modal is needed by the row Duplicate link, which is also limited to users who can
 // create.
 if (canCreate)
{

#line default
#line hidden
#nullable disable
#nullable restore
#line 127 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
    {
        ModalId = "DuplicateModal",
        AriaLabelledBy = "duplicateModal",
        Title = "Duplicate " + articleDisplayName + ": {{selectedArticle.Title}}",
        Text = articleDisplayName,
        Icon = "<i class=\"far fa-fw fa-clone\"></i>",
        JSManager = "duplicateManager"
    }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 135 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
     // Copy as Template is offered only in the All listing, and the row link that opens it checks
     // the same condition together with canCreate.
     if (articleDocumentType == (int)ArticleDocumentType.All)
    {

#line default
#line hidden
#nullable disable
#nullable restore
#line 137 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Reuses the duplicate partial with its own id, caption and manager, so copying as a template runs
// through copyAsTemplateManager instead of duplicateManager.
Write(await Html.PartialAsync("Modals/DuplicateModal", new StandardEditModal()
    {
        ModalId = "CopyAsTemplateModal",
        AriaLabelledBy = "copyAsTemplateModal",
        Title = "Copy as Template: {{selectedArticle.Title}}",
        Text = "Template",
        Icon = "<i class=\"far fa-fw fa-book-blank\"></i>",
        JSManager = "copyAsTemplateManager"
    }));

#line default
#line hidden
#nullable disable

#nullable restore
#line 145 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 146 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
}

#line default
#line hidden
#nullable disable

#nullable restore
#line 147 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Shows the outcome of one-off API calls through the apiCalls manager. Messages from loading the
// table go to the separate tableData panel below.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel()
{
    JSManager = "apiCalls"
}));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n");
#nullable restore
#line 151 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
 // Only administrators can hard delete, so only they get the list of live documents that blocked a
 // hard delete.
 if (HtmlExtensions.IsAdministrator(Html))
{

#line default
#line hidden
#nullable disable
            // The ng-hide class keeps the alert hidden until AngularJS evaluates ng-show. It
            // appears only while hardDeleteBlockers has entries, and the close button empties that
            // list to hide it again.
            WriteLiteral(@"    <div class=""alert alert-warning alert-dismissible ng-hide"" ng-show=""hardDeleteBlockers.length > 0"" data-testid=""hard-delete-blockers"">
        <div class=""row"">
            <div class=""col alert-icon-col"">
                <i class=""far fa-fw fa-link""></i>
            </div>
            <div class=""col"">
                <strong>Still used by live documents</strong>
                <p class=""m-0"">Soft delete or edit these first, then try again:</p>
                <ul class=""mb-0"">
                    <li ng-repeat=""blocker in hardDeleteBlockers track by $index"">
                        <a");
            // The link is built from the Article action on the Repository controller with an empty
            // id, followed by /{{blocker.Code}}. It uses the blocker's Code, not an ArticleId, and
            // ignores the listing's own read action, so it always opens in the repository reader
            // in a new tab.
            BeginWriteAttribute("href", " href=\"", 10529, "\"", 10606, 2);
            WriteAttributeValue("", 10536, 
#nullable restore
#line 163 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                         Url.Action("Article", "Repository", new {@id = ""})

#line default
#line hidden
#nullable disable
            , 10536, 53, false);
            WriteAttributeValue("", 10589, "/{{blocker.Code}}", 10589, 17, true);
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">{{blocker.Title}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a> &mdash; {{blocker.Message}}\r\n                    </li>\r\n                </ul>\r\n            </div>\r\n        </div>\r\n        <button type=\"button\" class=\"close\" ng-click=\"hardDeleteBlockers = []\">\r\n            <span>&times;</span>\r\n        </button>\r\n    </div>\r\n");
#nullable restore
#line 171 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
}

#line default
#line hidden
#nullable disable

            // Each filter control below binds into the same filters scope object, so the table
            // sees one combined set of criteria.
            WriteLiteral("\r\n<div class=\"n-filter-container bg-dark rounded-top\">\r\n    <div class=\"n-filter-bar\">\r\n        <div class=\"n-filter-grid\">\r\n            <div class=\"n-filter-item n-filter-text\">\r\n                ");
#nullable restore
#line 176 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
           // The free-text filter binds to the filters object as a whole. The part decides which
           // property inside it receives the text.
           Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart(){ NgModel = "filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"n-filter-item\">\r\n                ");
#nullable restore
#line 179 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
           // Shares selectDirectorTags with the tag modal and the row tag buttons. IsMultiple
           // allows several tags at once.
           Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart(){ NgModel = "filters", SelectDirector = "selectDirectorTags", IsMultiple = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 183 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
             
#line default
#line hidden
#nullable disable
            // Both selects store item.Value in the filters object and show item.Name. allow-clear
            // lets the user reset a filter to "any". The option lists come from the
            // generationSourceOptions and generationRunOptions scope arrays, and the no-choice
            // text appears when the run list is empty.
            WriteLiteral("            <div class=\"n-filter-item\" data-testid=\"filter-articles-generated-by\">\r\n                <ui-select ng-model=\"filters.generationSource\" theme=\"bootstrap\">\r\n                    <ui-select-match placeholder=\"Generated by anyone\" allow-clear=\"true\">\r\n                        {{$select.selected.Name}}\r\n                    </ui-select-match>\r\n                    <ui-select-choices repeat=\"item.Value as item in generationSourceOptions | filter: $select.search\">\r\n                        <span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n                    </ui-select-choices>\r\n                </ui-select>\r\n                <div class=\"small text-white-50\">Filter by Generated by</div>\r\n            </div>\r\n            <div class=\"n-filter-item\" data-testid=\"filter-articles-generation-run\">\r\n                <ui-select ng-model=\"filters.generationRun\" theme=\"bootstrap\">\r\n                    <ui-select-match placeholder=\"Any generation run\" allow-clear=\"true\">{{$select.selected.Name}}</ui-select-match>\r\n                    <ui-select-choices repeat=\"item.Value as item in generationRunOptions | filter: $select.search\">\r\n                        <span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n                    </ui-select-choices>\r\n                    <ui-select-no-choice>\r\n                        <div class=\"px-2 small text-muted\">No generator has written ");
#nullable restore
#line 203 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                                                                      Write(articleDisplayNamePlural);

#line default
#line hidden
#nullable disable
            WriteLiteral(" yet.</div>\r\n                    </ui-select-no-choice>\r\n                </ui-select>\r\n                <div class=\"small text-white-50\">");
#nullable restore
#line 206 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                             Write(articleDisplayNamePlural);

#line default
#line hidden
#nullable disable
            WriteLiteral(" one generation run created or changed</div>\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n");
#nullable restore
#line 209 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                 

#line default
#line hidden
#nullable disable
            // The checkbox sets filters.hideShipped, and the lock icon beside the caption turns to
            // the warning colour while the filter is on. This gives a visible hint that rows are
            // being left out.
            WriteLiteral("                <div class=\"custom-control custom-checkbox custom-secondary-checkbox-dark\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\" id=\"HideShippedDocuments\" ng-model=\"filters.hideShipped\">\r\n                    <label class=\"custom-control-label\" for=\"HideShippedDocuments\">\r\n                        Hide shipped documents\r\n                    </label>\r\n                </div>\r\n                <div class=\"small text-white-50\">\r\n                    <span ng-class=\"{\'text-warning\':filters.hideShipped}\">\r\n                        <i class=\"far fa-lock\"></i>\r\n                    </span> Leave out ");
#nullable restore
#line 217 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                Write(articleDisplayNamePlural);

#line default
#line hidden
#nullable disable
            WriteLiteral(" shipped by Gallerel\r\n                </div>\r\n            </div>\r\n            <div class=\"n-filter-item n-filter-auto\">\r\n                ");
#nullable restore
#line 220 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
           // filters.includeDeleted also switches on the deleted-status header cell and the
           // matching row cell, so the column appears and disappears as a whole.
           Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart(){ NgModel = "filters", DisplayName = articleDisplayNamePlural}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n\t\t\t");
#nullable restore
#line 222 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
           // Limited to the Articles custom-metadata repository type and bound to
           // filters.customMetaDatas. The header and row parts of the same family add the matching
           // table columns.
           Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart() { NgModel = "filters.customMetaDatas", RepositoryTypes = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.Articles}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n");
#nullable restore
#line 226 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// numberOfItems is the variable that both the table wrapper and the no-results panel read, so
// loading messages, the table and the empty state all follow one count.
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel()
{
    JSManager = "tableData",
    ShowLoadingNumberOfItemsVariable = "numberOfItems"
}));

#line default
#line hidden
#nullable disable

            // The table stays hidden until numberOfItems is above zero. For example, a count of 0
            // leaves only the no-results panel visible. ng-table drives sorting and paging through
            // tableParams and a custom pager template.
            WriteLiteral("\r\n\r\n<div class=\"ng-hide\" ng-show=\"numberOfItems > 0\">\r\n    <div class=\"table-responsive\">\r\n        <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n            <thead>\r\n\t\t\t\t<tr>\r\n\t\t\t\t\t");
#nullable restore
#line 237 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               // Text is empty and the column is sortable by IsDeleted. NgIf ties the header to
               // filters.includeDeleted, the same condition as the row's status cell.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {
          Sortable = "IsDeleted",
          Text = "",
          Title = "Is Deleted",
          NgIf = "filters.includeDeleted"          
          }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 244 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               // Sorts by Title. IsNameWithChangedCreated lets this header cover the name column,
               // which also shows change and creation details.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {
          IsNameWithChangedCreated = true,
          Sortable = "Title",
          Text = "Title",
          Title = "Title"	  
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 251 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {          
          Text = "Tags",
          Title = "Tags"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 255 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {
          Text = "Content Type",
          Title = "Content Type",
          Class = "d-none d-sm-table-cell text-left align-top text-nowrap"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 259 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {
          Sortable = "ChangedBy",
          Text = "Last Changed By",
          Title = "Last Changed By",
          Class = "d-none d-sm-table-cell text-left align-top text-nowrap"         
          }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t");
#nullable restore
#line 264 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               // Not sortable, because the count comes from the revisionCounts map in the scope
               // and not from a field on the row.
               Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {
          Text = "Revisions",
          Title = "How many revisions the history holds; each one is the text as it was before a change",
          Class = "d-none d-md-table-cell text-left align-top text-nowrap"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\t\t\t\t\t");
#nullable restore
#line 269 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               // The header half of the custom-metadata columns, with IsHeader set. The row half
               // receives the article instead.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { IsHeader = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\t\t\t\t\t\r\n");
#nullable restore
#line 272 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                     // The bulk-action header cell uses the same update check as the row checkbox,
                     // so only users who can select rows get the bulk menu.
                     if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Update, _scopedSettings.Settings))
                    {
                        // Tag management comes first, and it names the same manageTags manager as
                        // the tag modal above.
                        var withSelected = new List<WithSelectedAction> { WithSelectedAction.BatchManageTags("manageTags") };
                        // Delete and restore run through the batch manager. A hard-delete id is
                        // passed only for administrators and null otherwise. Shipped documents are
                        // marked protected, with the reason shown to the user.
                        withSelected.AddRange(WithSelectedAction.BatchDeleteRestore(
                            "batch",
                            deleteLabel: "Delete",
                            restoreLabel: "Restore",
                            hardDeleteModalId: HtmlExtensions.IsAdministrator(Html) ? "hardDelete" : null,
                            hardDeleteShipProtected: true,
                            shipProtectedReason: "Shipped by Gallerel: can't be deleted."));
                        // Admin-only, like the purge modal it opens. The label shows how many rows
                        // are checked.
                        if (HtmlExtensions.IsAdministrator(Html))
                            withSelected.Add(new WithSelectedAction { Group = WithSelectedGroup.Destructive, Label = "Purge revisions ({{multiCheck.numChecked}})", IconClass = "far fa-fw fa-clock-rotate-left", NgClick = "openPurgeRevisions()", CssClass = "text-danger" });
                        // Shown only while batch.count(false) is above zero, and guarded by the
                        // same canUseDocumentProfiles flag as its modal.
                        if (canUseDocumentProfiles)
                            withSelected.Add(new WithSelectedAction { Group = WithSelectedGroup.Destructive, Label = "Apply Document Profile ({{batch.count(false)}})", IconClass = ArticleDocumentTypeInfo.IconClass(ArticleDocumentType.Menu), NgClick = "openBulkDocumentProfile()", NgShow = "batch.count(false)>0", CssClass = "text-danger" });
                        // No Group is set, so this action lands in the default group. Its label
                        // and visibility both use countRegenerable(), for example "Regenerate from
                        // BizTalk (3)" when three selected rows qualify, and it is hidden when
                        // none do.
                        if (canRegenerate)
                            withSelected.Add(new WithSelectedAction { Label = "Regenerate from BizTalk ({{countRegenerable()}})", IconClass = "far fa-fw fa-arrows-rotate", NgClick = "confirmBulk('ConfirmModalBulkRegenerate')", NgShow = "countRegenerable()>0" });
                        // Export has no condition beyond the update permission that encloses this
                        // list.
                        withSelected.Add(new WithSelectedAction { Label = "Export", IconClass = "far fa-fw fa-file-zipper", NgClick = "bulkExport()" });
                        // Visible only when exactly two rows are checked. One or three checked
                        // rows hide it, because a comparison needs a pair.
                        withSelected.Add(new WithSelectedAction { Label = "Compare (2)", IconClass = "far fa-fw fa-code-compare", NgClick = "openCompareSelected()", NgShow = "multiCheck.numChecked === 2" });
                        #line default
                        #line hidden
#nullable disable
            WriteLiteral("                        <th class=\"text-right\">\r\n                            ");
#nullable restore
#line 291 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                       // The completed list goes to the header partial, which renders the bulk
                       // menu from it.
                       Write(await Html.PartialAsync(
                                  "Parts/Tables/_WithSelectedHeader",
                                  new WithSelectedPart { Actions = withSelected }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </th>\r\n");
#nullable restore
#line 294 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // track by ArticleId needs every row to have a distinct id, because AngularJS raises a
            // duplicate-key error otherwise. Rows with IsDeleted true get the deleted class. The
            // status cell uses the same filters.includeDeleted condition as its header.
            WriteLiteral(@"				</tr>
			</thead>
			<tbody>
                <tr ng-repeat=""article in $data track by article.ArticleId"" ng-class=""{'deleted':(article.IsDeleted == true)}"">
                    <td ng-if=""filters.includeDeleted"" class=""table-col-deleted"">
                        <span class=""badge badge-danger"" ng-show=""article.IsDeleted"" title=""This Article is deleted"">
                            <i class=""fal fa-fw fa-trash-can""></i> Deleted
                        </span>
                        <span class=""badge badge-success"" ng-show=""!article.IsDeleted"" title=""This Article is available"">
                            <i class=""far fa-fw fa-check""></i> Available
                        </span>
                    </td>
                    <td class=""table-col-break-all"">
                        ");
#nullable restore
#line 305 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                   // In an interpolated string each {{ becomes {, so the four braces give the
                   // literal Angular binding {{article.Title}} for the browser to fill in. The
                   // edit permission and the edit action name are passed so the helper can decide
                   // how the title links.
                   Write(HtmlExtensions.NameViewEditUrl(Html, Url, _scopedSettings.Settings, PermissionObjectTypes.Site_ArticleRepository_Update, "article", null, $"{{{{article.Title}}}}", null, articleEditAction, false, false, false, null, true, "tableParams", null, false, null, true));

#line default
#line hidden
#nullable disable
            // isShipped(article) is the same predicate passed to the row actions as Protected, so
            // a row with this badge also has its delete actions blocked.
            WriteLiteral(@"
                        <span class=""badge badge-secondary ml-1 ng-hide"" ng-show=""isShipped(article)"" data-testid=""shipped-badge"" title=""Shipped by Gallerel: read and clone only, never edited or deleted. Upgrades update it in place."">
                            <i class=""far fa-fw fa-lock""></i> Shipped
                        </span>
                    </td>
                    <td>
                        ");
#nullable restore
#line 311 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                   // Each row's tags go through selectDirectorTags, the director the tag filter
                   // uses.
                   Write(await Html.PartialAsync("Parts/Filters/TagButton", new TagsPart() {NgModel = "article.Tags", JSManager = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable
            // ContentType 0 shows the HTML icon and 1 the Markdown icon. Any other value shows no
            // icon. The revision badge is hidden when the count is 0 or missing.
            WriteLiteral(@"
                    </td>
                    <td class=""d-none d-sm-table-cell"">
                        <div ng-if=""article.ContentType==0"" class=""d-inline-block"" title=""HTML""><i class=""far fa-fw fa-code""></i></div>
                        <div ng-if=""article.ContentType==1"" class=""d-inline-block"" title=""Markdown""><i class=""fa-brands fa-markdown fa-fw""></i></div>
                    </td>
                    <td class=""d-none d-sm-table-cell"">
                        {{article.ChangedBy}}
                    </td>
                    <td class=""d-none d-md-table-cell"" data-testid=""article-revision-count"">
                        <span class=""badge badge-light"" ng-show=""revisionCounts[article.ArticleId]"" title=""Revisions in the history""><i class=""far fa-fw fa-clock-rotate-left""></i> {{revisionCounts[article.ArticleId]}}</span>
                    </td>
					");
#nullable restore
#line 325 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
               // The row half of the custom-metadata columns, bound to the row's article object.
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFiltersTablePart", new CustomMetaDataFilterPart { NgModel = "article" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 326 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                     // The action cell needs only read permission, while the header's bulk cell
                     // needs update permission. The View link always goes to the Repository
                     // controller's read action, with "/{{article.ArticleId}}" appended.
                     if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Read, _scopedSettings.Settings))
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                        <td class=""table-col-action text-right align-middle"">
                            <button class=""btn btn-primary btn-xs dropdown-toggle"" data-boundary=""window"" data-toggle=""dropdown"">Action</button>
                            <div class=""dropdown-menu dropdown-menu-right"">
                                <a class=""dropdown-item""");
            BeginWriteAttribute("href", " href=\"", 23135, "\"", 23208, 2);
            WriteAttributeValue("", 23142, 
#nullable restore
#line 331 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                   Url.Action(articleReadAction, "Repository")

#line default
#line hidden
#nullable disable
            , 23142, 44, false);
            WriteAttributeValue("", 23186, "/{{article.ArticleId}}", 23186, 22, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <i class=\"far fa-fw fa-eye\"></i> View\r\n                                </a>\r\n");
#nullable restore
#line 334 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                 // The Edit link depends on the area. In the administration area
                                 // it is the edit action on Admin followed by the id. Elsewhere it
                                 // is the Repository URL for an empty action, then "/", the edit
                                 // action name, the id and "/Edit". With the edit action
                                 // "Article", that gives .../Article/{{article.ArticleId}}/Edit.
                                 if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Update, _scopedSettings.Settings))
                                {
                                    if (HtmlExtensions.IsAdministrationArea(Html))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 23708, "\"", 23776, 2);
            WriteAttributeValue("", 23715, 
#nullable restore
#line 337 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                 Url.Action(articleEditAction, "Admin")

#line default
#line hidden
#nullable disable
            , 23715, 39, false);
            WriteAttributeValue("", 23754, "/{{article.ArticleId}}", 23754, 22, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n");
#nullable restore
#line 339 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 24103, "\"", 24185, 4);
            WriteAttributeValue("", 24110, 
#nullable restore
#line 344 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                 Url.Action("", "Repository")

#line default
#line hidden
#nullable disable
            , 24110, 29, false);
            WriteAttributeValue("", 24139, "/", 24139, 1, true);
            WriteAttributeValue("", 24140, 
#nullable restore
#line 344 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                           articleEditAction

#line default
#line hidden
#nullable disable
            , 24140, 18, false);
            WriteAttributeValue("", 24158, "/{{article.ArticleId}}/Edit", 24158, 27, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-pen-to-square\"></i> Edit\r\n                                        </a>\r\n");
#nullable restore
#line 346 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 347 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// The single-row export button sits inside the update check, alongside the bulk Export action.
Write(await Html.PartialAsync("Export/ExportButton", new ExportButtonPart("article", true)));

#line default
#line hidden
#nullable disable

#nullable restore
#line 347 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                                                                          
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 350 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                 // Every create-style row link, Compare included, exists only for
                                 // users who can create. Each one that starts from the row is
                                 // hidden on deleted rows.
                                 if (canCreate)
                                {

#line default
#line hidden
#nullable disable
#nullable restore
#line 352 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                     // In the Article listing the row becomes a template, so for
                                     // row 42 the link is addArticleUrl?templateId=42. In the Menu
                                     // listing the row is a profile, giving ?profileId=42. Other
                                     // listings get neither link.
                                     if (articleDocumentType == (int)ArticleDocumentType.Article)
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\" ng-show=\"article.IsDeleted==false\"");
            BeginWriteAttribute("href", " href=\"", 24995, "\"", 25049, 2);
            WriteAttributeValue("", 25002, 
#nullable restore
#line 353 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                                                                                         addArticleUrl

#line default
#line hidden
#nullable disable
            , 25002, 14, false);
            WriteAttributeValue("", 25016, "?templateId={{article.ArticleId}}", 25016, 33, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-file-plus\"></i> Create Article From Template\r\n                                        </a>\r\n");
#nullable restore
#line 355 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }
                                    else if (articleDocumentType == (int)ArticleDocumentType.Menu)
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item\" ng-show=\"article.IsDeleted==false\"");
            BeginWriteAttribute("href", " href=\"", 25532, "\"", 25585, 2);
            WriteAttributeValue("", 25539, 
#nullable restore
#line 356 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                                                                                         addArticleUrl

#line default
#line hidden
#nullable disable
            , 25539, 14, false);
            WriteAttributeValue("", 25553, "?profileId={{article.ArticleId}}", 25553, 32, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <i class=\"far fa-fw fa-file-plus\"></i> Add Article using this Profile\r\n                                        </a>\r\n");
#nullable restore
#line 358 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }
                                    if (canCreate)
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"article.IsDeleted==false\" ng-click=\"duplicateSelectedArticle(article)\">\r\n                                            <i class=\"fal fa-fw fa-clone\"></i> Duplicate\r\n                                        </a>\r\n");
#nullable restore
#line 362 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            // Opens the compare modal for this row, against another document or one of its
            // revisions. Its test id carries the ArticleId so each row's entry can be told apart.
            WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link\" ng-click=\"openCompare(article)\" title=\"This document side by side with another document or one of its revisions\" data-testid=\"article-row-compare-{{article.ArticleId}}\">\r\n                                        <i class=\"far fa-fw fa-code-compare\"></i> Compare...\r\n                                    </a>\r\n");
#nullable restore
#line 365 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                     // Matches the condition under which the Copy as Template
                                     // modal is emitted, so the link never opens a missing modal.
                                     if (canCreate && articleDocumentType == (int)ArticleDocumentType.All)
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"dropdown-item dropdown-item-link\" ng-show=\"article.IsDeleted==false\" ng-click=\"copySelectedArticleAsTemplate(article)\">\r\n                                            <i class=\"far fa-fw fa-book-blank\"></i> Copy as Template\r\n                                        </a>\r\n");
#nullable restore
#line 368 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 371 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                 // Menu listings get no download links. The composed mode gives
                                 // the reader's view and the raw mode the stored text. The
                                 // extension label reads .html for ContentType 0 and .md for
                                 // anything else, so a value of 2 is labelled .md even though it
                                 // shows no icon.
                                 if (articleDocumentType != (int)ArticleDocumentType.Menu)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                    <div class=""dropdown-divider""></div>
                                    <a class=""dropdown-item dropdown-item-link""");
            BeginWriteAttribute("href", " href=\"", 27909, "\"", 28004, 2);
            WriteAttributeValue("", 27916, 
#nullable restore
#line 373 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                                                                               Url.Action("DownloadArticleMarkdown", "Repository")

#line default
#line hidden
#nullable disable
            , 27916, 52, false);
            WriteAttributeValue("", 27968, "/{{article.ArticleId}}?mode=composed", 27968, 36, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                       title=""The document as a reader sees it: sections assembled, snippets inlined, macros resolved, links absolute.""
                                       data-testid=""article-download-{{article.ArticleId}}"">
                                        <i class=""far fa-fw fa-download""></i> Download ({{article.ContentType == 0 ? '.html' : '.md'}})
                                    </a>
                                    <a class=""dropdown-item dropdown-item-link""");
            BeginWriteAttribute("href", " href=\"", 28512, "\"", 28602, 2);
            WriteAttributeValue("", 28519, 
#nullable restore
#line 377 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                                                                               Url.Action("DownloadArticleMarkdown", "Repository")

#line default
#line hidden
#nullable disable
            , 28519, 52, false);
            WriteAttributeValue("", 28571, "/{{article.ArticleId}}?mode=raw", 28571, 31, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                       title=""The stored text with every token as written."">
                                        <i class=""far fa-fw fa-file-code""></i> Download RAW ({{article.ContentType == 0 ? '.html' : '.md'}})
                                    </a>
");
#nullable restore
#line 380 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 382 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                 // Both links follow canRegenerate and are then filtered per row:
                                 // isRegenerable(article) shows Refresh and its divider, and
                                 // canEditBizTalkSelection(article) shows Edit selection, which
                                 // opens the route picker emitted above under the same flag.
                                 if (canRegenerate)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <div class=\"dropdown-divider\" ng-show=\"isRegenerable(article)\"></div>\r\n                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"isRegenerable(article)\" ng-click=\"refreshFromBizTalk(article)\"\r\n                                       title=\"Regenerate the generated sections of this document from BizTalk. Only what changed in BizTalk is written; your own sections, the title, links and tags stay.\"\r\n                                       data-testid=\"article-row-biztalk-refresh-{{article.ArticleId}}\">\r\n                                        <i class=\"far fa-fw fa-arrows-rotate\"></i> Refresh from BizTalk\r\n                                    </a>\r\n");
            WriteLiteral("                                    <a class=\"dropdown-item dropdown-item-link\" ng-show=\"canEditBizTalkSelection(article)\" ng-click=\"editBizTalkSelection(article)\"\r\n                                       title=\"Change the BizTalk routes this Article documents: the route picker opens with every route it holds, Update saves them and regenerates the Article.\"\r\n                                       data-testid=\"article-row-biztalk-edit-selection-{{article.ArticleId}}\">\r\n                                        <i class=\"far fa-fw fa-route\"></i> Edit selection\r\n                                    </a>\r\n");
#nullable restore
#line 387 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div class=\"dropdown-divider\"></div>\r\n                                ");
#nullable restore
#line 389 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                           // Added to every row the reader can see, keyed by the "Article" type
                           // and the row's ArticleId expression.
                           Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", 
                                      new MapifyMermaidDropdownMenuPart("Article", "article.ArticleId")
                                    ));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 393 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                     // Delete, restore and, for administrators, permanent delete.
                                     // The hard-delete id is the one the admin-only prompt above
                                     // was given, and shipped rows are blocked through
                                     // isShipped(article).
                                     if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Update, _scopedSettings.Settings))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <div class=\"dropdown-divider\"></div>\r\n");
#nullable restore
#line 396 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                     Write(await Html.PartialAsync("Parts/Tables/_RowActions",
                                               new RowActionsPart("article")
                                               {
                                                   Protected = "isShipped(article)",
                                                   ProtectedReason = "Shipped by Gallerel: can't be deleted.",
                                                   HardDeleteModalId = HtmlExtensions.IsAdministrator(Html) ? "ConfirmModalHardDelete" : null
                                               }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 403 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 404 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                     // Visible only when the row's revision count is above zero. A
                                     // count of 0 or a missing entry hides it, and the label
                                     // repeats the count.
                                     if (HtmlExtensions.IsAdministrator(Html))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                                    <a class=""dropdown-item dropdown-item-link text-danger"" ng-show=""revisionCounts[article.ArticleId] > 0""
                                       ng-click=""openPurgeRevisions(article)"" data-testid=""article-purge-revisions-{{article.ArticleId}}"">
                                        <i class=""far fa-fw fa-clock-rotate-left""></i> Purge Revisions ({{revisionCounts[article.ArticleId]}})
                                    </a>
");
#nullable restore
#line 408 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </div>\r\n");
#nullable restore
#line 410 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                             // The checkbox reports the row's ArticleId to the selection state
                             // that the bulk menu counts.
                             if (HtmlExtensions.IsPermitted(Html, PermissionObjectTypes.Site_ArticleRepository_Update, _scopedSettings.Settings))
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <span class=\"d-inline-block align-middle\">\r\n                                    ");
#nullable restore
#line 412 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                               Write(await Html.PartialAsync("Parts/Tables/_WithSelectedRowCheckbox",
                                          new WithSelectedRowPart { Row = "article", RowId = "article.ArticleId" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </span>\r\n");
#nullable restore
#line 414 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                            }

#line default
#line hidden
#nullable disable
            WriteLiteral("                        </td>\r\n");
#nullable restore
#line 416 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                </tr>
            </tbody>
        </table>
    </div>
    ");
#nullable restore
#line 420 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Uses both display names, so the footer counts items with the wording of this listing.
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart(articleDisplayName, articleDisplayNamePlural)));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
</div>

");
#nullable restore
#line 423 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
// Reads the same numberOfItems and tableData names as the message panel and the table wrapper, so
// the empty-state panel shows exactly when the table is hidden.
Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart(){ NgModel = "tableData", DisplayName = articleDisplayNamePlural, Id = "articles", NumberOfItems = "numberOfItems"}));

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
                /// <summary>
                /// Its Settings value is passed to every IsPermitted call on the page. This is how
                /// one request's settings decide which modals, columns and actions a user gets.
                /// </summary>
                [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        #nullable restore
#line 4 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        public ScopedSettings _scopedSettings { get; private set; } = default!;

        #line default
        #line hidden
        #nullable disable

                [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        #nullable restore
#line 5 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;

        #line default
        #line hidden
        #nullable disable

                /// <summary>
                /// Builds every server-side link on the page: the read, edit, download and blocker
                /// URLs and the tag modal's item links.
                /// </summary>
                [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        #nullable restore
#line 6 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        public IUrlHelper Url { get; private set; } = default!;

        #line default
        #line hidden
        #nullable disable

                [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        #nullable restore
#line 7 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        public IViewComponentHelper Component { get; private set; } = default!;

        #line default
        #line hidden
        #nullable disable

                [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        #nullable restore
#line 8 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        public IJsonHelper Json { get; private set; } = default!;

        #line default
        #line hidden
        #nullable disable

                /// <summary>
                /// Renders each sub-view through PartialAsync and is passed to every HtmlExtensions
                /// check, such as permissions, the administrator test and the area test.
                /// </summary>
                [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInject]
        #nullable restore
#line 1 "/Views/Shared/Admin/Repository/ArticlesPartial.cshtml"
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;

        #line default
        #line hidden
        #nullable disable
    }
}
#pragma warning restore 1591
