/*
 * Renders the admin list page for one article document type, using ViewBag values with fallbacks
 * for the type number, display names and edit action. It builds URLs against the current
 * controller, checks the ArticleTemplateManager permission, and serializes a context object into a
 * data attribute read by the client-side articlesController. It then writes modals, a title bar
 * with an icon and create controls, and the list partial, all inside that controller's element.
 * Type 0 with permission gets template and profile picker modals plus a split Add button, other
 * types with permission get a plain Add link, and without permission no create control appears.
 */
#line hidden
#pragma warning disable 0219, 1998
namespace AspNetCoreGeneratedDocument
{
    using Microsoft.CSharp.RuntimeBinder;
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.Extensions.Configuration;
    using Newtonsoft.Json;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.ProductKeysCore;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Controllers;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Services;
    
    // The identifier ties this class to the Admin Articles view path that the framework resolves
    // when that view is requested.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Articles.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Admin_Articles : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    #nullable disable
    {
        /// <summary>
        /// Its Settings value is the scope passed to the permission check that decides canCreate.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute] public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }

        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "Admin/Articles.cshtml"
  
	// A missing or non-int ViewBag value falls back to 0, which selects overview mode below; for
	// example, ArticleDocumentType = 3 stays 3, and an unset value gives 0.
	var articleDocumentType = ViewBag.ArticleDocumentType as int? ?? 0;
	var articleDisplayName = ViewBag.ArticleDisplayName as string ?? "Article";
	var articleDisplayNamePlural = ViewBag.ArticleDisplayNamePlural as string ?? "Articles";
	// This action name is used both for the Add link URL and, unchanged, as baseUrl in the client
	// context, so the client receives an action name rather than a full URL.
	var articleEditAction = ViewBag.ArticleEditAction as string ?? "Article";

    // Resolve the correct icon for the selected type at render time.
    var articleTypeIconClass = Gallerel.WebClientCore.Helpers.ArticleDocumentTypeInfo.IconClass(articleDocumentType);

	// Without a Controller route value the URLs are built against "Repository".
	var CurrentController = this.ViewContext.RouteData.Values["Controller"]?.ToString() ?? "Repository";
	var addItemUrl = Html.GetUrl(Url, CurrentController, articleEditAction);
	// The overview URL always targets the "Article" action on the same controller, whatever type
	// is being listed.
	var articleOverviewUrl = Html.GetUrl(Url, CurrentController, "Article");

	// Overview mode means no specific type was chosen, including the fallback case.
	bool isArticleOverview = articleDocumentType == 0;
	// This one check gates both the picker modals and every create button further down.
	bool canCreate = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.ArticleTemplateManager, _scopedSettings.Settings);

	ViewBag.Title = "Admin - " + articleDisplayNamePlural;
	Layout = "~/Views/Shared/_Layout.cshtml";

    // Property names become the JSON keys the client reads; with all defaults the result is
    // {"articleDocumentType":0,"articleDisplayName":"Article","baseUrl":"Article","articleOverviewUrl":...}.
    var articleContextObj = new {
        articleDocumentType = articleDocumentType,
        articleDisplayName = articleDisplayName,
        baseUrl = articleEditAction,
        articleOverviewUrl = articleOverviewUrl
    };
    var articleContextJson = Newtonsoft.Json.JsonConvert.SerializeObject(articleContextObj);

#line default
#line hidden
#nullable disable
            // This element wraps the whole page so every binding and ng-click below runs in the
            // articlesController scope; it is closed by the last write.
            WriteLiteral("<div ng-controller=\"articlesController\" data-article-context=\"");
#nullable restore
#line 37 "Admin/Articles.cshtml"
                                                                // Write HTML-encodes the JSON, so its double quotes
                                                                // become &quot; and cannot close the attribute
                                                                // early. The browser decodes them again when the
                                                                // client reads data-article-context.
                                                                Write(articleContextJson);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n\r\n");
#nullable restore
#line 40 "Admin/Articles.cshtml"
	
	// Same condition as the split Add button, whose dropdown items open these two pickers; the
	// modals are not rendered anywhere else.
	if (isArticleOverview && canCreate)
	{
// Both pickers reuse one partial, told apart only by ModalId and by the JSManager name the client
// uses to drive each one.
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal
                    {
                        ModalId = "CreateFromTemplatePickerModal",
                        Title = "Choose Template",
                        JSManager = "createFromTemplatePickerManager"
                    }));
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal
                    {
                        ModalId = "CreateFromProfilePickerModal",
                        Title = "Choose Document Profile",
                        JSManager = "createFromProfilePickerManager"
                    }));
	}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line 56 "Admin/Articles.cshtml"
// Always rendered, because the Copy API URL button targets #CopySearchUrl for every type and
// permission; the {{apiURL}} and {{apiURL2}} values and the ShowFilter expression are resolved in
// the browser by the controller scope, not on the server.
Write(await Html.PartialAsync("Modals/CopyValueAdvancedModal", new Gallerel.WebClientCore.Models.Modals.CopyValueModal
       {
           // Create URL
           ModalId = "CopySearchUrl",
           AriaLabelledBy = "copySearchUrlModal",
           Title = "Copy API URL",
           Text = "Use the URI link in your preferred reporting tool to import the JSON data.",
           Label = "URL - Current resultset",
           Value = "{{apiURL}}",
           ShowFilter = "filters.filter != ''",
           Filter = "<b>Note:</b> " + articleDisplayNamePlural + " are filtered by '{{filters.filter}}'",

           // View URL
           ConfirmModalId2 = "CopySearchUrl",
           AriaLabelledBy2 = "copySearchUrlModal",
           Title2 = "Copy API URL",
           Text2 = "Use the URI link in your preferred reporting tool to import the JSON data.",
           Label2 = "URL - Complete resultset", //View URL
           Value2 = "{{apiURL2}}"
       }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
    <div class=""page-title-flex"">
        <div class=""page-title"">
            <i");
            // The icon class from ArticleDocumentTypeInfo is written as the value of this class
            // attribute.
            BeginWriteAttribute("class", " class=\"", 3363, "\"", 3392, 1);
#nullable restore
#line 74 "Admin/Articles.cshtml"
WriteAttributeValue("", 3371, articleTypeIconClass, 3371, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> ");
#nullable restore
#line 74 "Admin/Articles.cshtml"
                                  // Write HTML-encodes the display name, so a name containing
                                  // markup is shown as text.
                                  Write(articleDisplayNamePlural);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"small\">Select a ");
#nullable restore
#line 75 "Admin/Articles.cshtml"
                                Write(articleDisplayName);

#line default
#line hidden
#nullable disable
            // The button's data-target must match the ModalId given to the copy modal above.
            WriteLiteral(@" to manage</div>
        </div>
        <div class=""page-btn-toolbar"">
            <button class=""btn btn-primary"" data-toggle=""modal"" data-target=""#CopySearchUrl""><i class=""fal fa-copy""></i> Copy API URL</button>
");
#nullable restore
#line 78 "Admin/Articles.cshtml"
             // Three outcomes: overview with permission gets the split button, any other type with
             // permission gets a plain link, and no permission gets neither.
             if (canCreate && isArticleOverview)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                <div class=""btn-group"">
                    <a class=""btn btn-success""");
            BeginWriteAttribute("href", " href=\"", 3855, "\"", 3873, 1);
#nullable restore
#line 81 "Admin/Articles.cshtml"
// The Add link goes to the configured edit action for this type on the current controller.
WriteAttributeValue("", 3862, addItemUrl, 3862, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fa fa-plus\"></i> Add ");
#nullable restore
#line 81 "Admin/Articles.cshtml"
                                                                                                 Write(articleDisplayName);

#line default
#line hidden
#nullable disable
            // These ng-click handlers open the CreateFromTemplatePickerModal and
            // CreateFromProfilePickerModal rendered above; the dropdown only exists in overview
            // mode, matching where those modals are written.
            WriteLiteral(@"</a>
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
#nullable restore
#line 89 "Admin/Articles.cshtml"
            }
            else if (canCreate)
            {

#line default
#line hidden
#nullable disable
            // Specific types get a single Add link with no dropdown, since their picker modals
            // were never rendered.
            WriteLiteral("                <a class=\"btn btn-success\"");
            BeginWriteAttribute("href", " href=\"", 5029, "\"", 5047, 1);
#nullable restore
#line 91 "Admin/Articles.cshtml"
WriteAttributeValue("", 5036, addItemUrl, 5036, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"fa fa-plus\"></i> Add ");
#nullable restore
#line 91 "Admin/Articles.cshtml"
                                                                                                 Write(articleDisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</a>\r\n");
#nullable restore
#line 92 "Admin/Articles.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n    </div>\r\n    <hr />\r\n    ");
#nullable restore
#line 96 "Admin/Articles.cshtml"
// The list partial is passed no model of its own, so it uses this page's ViewData, including the
// ViewBag values read at the top.
Write(await Html.PartialAsync("Admin/Repository/ArticlesPartial"));

#line default
#line hidden
#nullable disable
            // Closes the articlesController element opened before the context attribute.
            WriteLiteral("\r\n\r\n</div>");
        }
    }
}
#pragma warning restore 1591
