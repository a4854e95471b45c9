/*
 * Renders the admin list page for one kind of documentation article and wires it to a client-side
 * articlesController. It reads the article type, display names and edit action from ViewBag,
 * falling back to defaults when they are missing. It checks the article-repository permission
 * once, and that result, together with whether the type is the general overview, decides which
 * create controls and picker modals appear. Shared settings for the client script are serialized
 * into a data attribute on the root element. The list itself, the copy-URL modal and the
 * find/replace modal are rendered by partial views.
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
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.Libraries.Authorization;
using Microsoft.AspNetCore.Mvc.TagHelpers;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Modals;
using Gallerel.WebClientCore.Helpers;
using Newtonsoft.Json;
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Articles.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Articles : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
    // A ViewBag value that is missing or not an int falls back to type 0; the names and edit
    // action fall back to "Article", "Articles" and "Article".
    int articleDocumentType = ViewBag.ArticleDocumentType is int documentType ? documentType : 0;
    string articleDisplayName = ViewBag.ArticleDisplayName as string ?? "Article";
    string articleDisplayNamePlural = ViewBag.ArticleDisplayNamePlural as string ?? "Articles";
    string articleEditAction = ViewBag.ArticleEditAction as string ?? "Article";

    var articleTypeIconClass = ArticleDocumentTypeInfo.IconClass(articleDocumentType);

    var controllerName = Html.CurrentController();

    // addItemUrl targets the type-specific edit action, while articleOverviewUrl always targets
    // "Article"; with the default edit action the two URLs are the same.
    var addItemUrl = Html.GetUrl(Url, controllerName, articleEditAction);
    var articleOverviewUrl = Html.GetUrl(Url, controllerName, "Article");

    // Type 0 is the general article list, and it is the only type that offers creation from a
    // template or document profile.
    bool isArticleOverview = articleDocumentType == 0;
    // This single permission result gates both picker modals and every Add control below.
    bool canCreate = Html.IsPermitted(PermissionObjectTypes.ArticleRepository, _scopedSettings.Settings);

    ViewBag.Title = Html.IsAdministrationArea() ? "Admin - " + articleDisplayNamePlural : articleDisplayNamePlural;
    // The indefinite article is chosen from the display name's first letter only: "Article" gives
    // "an", "Template" gives "a".
    string articleIndefinite = "AEIOUaeiou".IndexOf(articleDisplayName[0]) >= 0 ? "an" : "a";
    
    Layout = "~/Views/Shared/_Layout.cshtml";
    // The client script gets the type, names, edit action, area and a URL from this one JSON
    // object. Note that addUrl is the overview URL, not addItemUrl. It passes through
    // AngularSafeJson before going into the attribute.
    string serializedArticleContext = JsonConvert.SerializeObject(new { documentType = articleDocumentType, displayName = articleDisplayName, editAction = articleEditAction, area = controllerName, addUrl = articleOverviewUrl });

            WriteLiteral("<div ng-controller=\"articlesController\" data-article-context=\"");
Write(Html.AngularSafeJson(serializedArticleContext));
            WriteLiteral("\">\r\n\r\n");
    
    if (isArticleOverview && canCreate)
    {
// Both pickers reuse one partial and differ only in ModalId, Title and JSManager; they are
// rendered under the same condition as the dropdown that opens them.
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal() { ModalId = "CreateFromTemplatePickerModal", Title = "Choose Template", JSManager = "createFromTemplatePickerManager" }));
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal() { ModalId = "CreateFromProfilePickerModal", Title = "Choose Document Profile", JSManager = "createFromProfilePickerManager" }));
    }

            WriteLiteral("\r\n    ");
Write(await Html.PartialAsync("Modals/CopyValueAdvancedModal", new CopyValueModal() { ModalId = "CopySearchUrl",
    AriaLabelledBy = "copySearchUrlModal",
    Title = "Copy API URL",
    Text = "Use the URI link in your preferred reporting tool to import the JSON data.",
    Label = "URL - Current resultset",
    Value = "{{apiURL}}",
    ShowFilter = "filters.filter != ''",
    Filter = "<b>Note:</b> " + articleDisplayNamePlural + " are filtered by '{{filters.filter}}'",
    
    ConfirmModalId2 = "CopySearchUrl",
    AriaLabelledBy2 = "copySearchUrlModal",
    Title2 = "Copy API URL",
    Text2 = "Use the URI link in your preferred reporting tool to import the JSON data.",
    Label2 = "URL - Complete resultset",
    Value2 = "{{apiURL2}}",
    
}));

            WriteLiteral("\r\n");
            WriteLiteral("    ");
// The title bar and list below carry ng-attr-inert bound to bizTalkRegenerating, so they become
// inert while that flag is true.
Write(await Html.PartialAsync("Parts/BizTalkRegeneratingPart"));

            WriteLiteral("\r\n");
            WriteLiteral("    <div class=\"page-title-flex\" ng-attr-inert=\"{{bizTalkRegenerating ? \'inert\' : undefined}}\">\r\n        <div class=\"page-title\">\r\n            <i");
            BeginWriteAttribute("class", " class=\"", 3826, "\"", 3855, 1);
WriteAttributeValue("", 3834, articleTypeIconClass, 3834, 21, false);
            EndWriteAttribute();
            WriteLiteral("></i> ");
                                                            Write(articleDisplayNamePlural);
            WriteLiteral("\r\n            <div class=\"small\">Select ");
                                Write(articleIndefinite);
            WriteLiteral(" ");
                                                       Write(articleDisplayName);
            WriteLiteral(" to manage</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n            <button class=\"btn btn-primary\" data-toggle=\"modal\" data-target=\"#CopySearchUrl\" title=\"Copy API URL\"><i class=\"fal fa-copy\"></i><span class=\"n-btn-label\"> Copy API URL</span></button>\r\n            ");
       Write(await Html.PartialAsync("Parts/_FindReplaceButton"));
            WriteLiteral("\r\n");
              
                // Three outcomes: overview type with permission gets a split Add button with
                // template and profile options; any other type with permission gets a plain Add
                // link; without permission no create control is written. The single & gives the
                // same result as && here.
                if (canCreate & isArticleOverview)
                {
            WriteLiteral(@"                <div class=""btn-group"">
                    <a class=""btn btn-success""");
            BeginWriteAttribute("href", " href=\"", 4473, "\"", 4491, 1);
WriteAttributeValue("", 4480, addItemUrl, 4480, 11, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 4492, "\"", 4523, 2);
            WriteAttributeValue("", 4500, "Add", 4500, 3, true);
WriteAttributeValue(" ", 4503, articleDisplayName, 4504, 19, false);
            EndWriteAttribute();
            WriteLiteral("><i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add ");
                                                                                            Write(articleDisplayName);
            WriteLiteral(@"</span></a>
                    <button type=""button"" class=""btn btn-success dropdown-toggle dropdown-toggle-split"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"">
                        <span class=""sr-only"">Toggle Dropdown</span>
                    </button>
                    <div class=""dropdown-menu dropdown-menu-right"">
                        <a class=""dropdown-item dropdown-item-link"" ng-click=""openCreateFromTemplatePicker()"" title=""Start the new Article from a Template's content"">
                            <i class=""far fa-fw fa-book-blank""></i> From Template&hellip;
                        </a>
                        <a class=""dropdown-item dropdown-item-link"" ng-click=""openCreateFromProfilePicker()"" title=""Compose the new Article from a Document Profile's sections"">
                            <i class=""far fa-fw fa-book-sparkles""></i> With Document Profile&hellip;
                        </a>
                    </div>
                </div>
");
                }
                else if (canCreate)
                {
            // Plain Add link for non-overview types, pointing at the type-specific edit action.
            WriteLiteral("                <a class=\"btn btn-success\"");
            BeginWriteAttribute("href", " href=\"", 5712, "\"", 5730, 1);
WriteAttributeValue("", 5719, addItemUrl, 5719, 11, false);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5731, "\"", 5762, 2);
            WriteAttributeValue("", 5739, "Add", 5739, 3, true);
WriteAttributeValue(" ", 5742, articleDisplayName, 5743, 19, false);
            EndWriteAttribute();
            WriteLiteral("><i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add ");
                                                                                            Write(articleDisplayName);
            WriteLiteral("</span></a>\r\n");
                }

            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n");
            WriteLiteral("    <div ng-attr-inert=\"{{bizTalkRegenerating ? \'inert\' : undefined}}\">\r\n        ");
   // The article table comes from this partial and sits inside its own inert-bound wrapper.
   Write(await Html.PartialAsync("Admin/Repository/ArticlesPartial"));
            WriteLiteral("\r\n    </div>\r\n\r\n</div>\r\n");
 // Written after the controller's root div closes; it belongs with the _FindReplaceButton rendered
 // in the toolbar.
 Write(await Html.PartialAsync("Modals/Repository/_FindReplaceModal"));
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
