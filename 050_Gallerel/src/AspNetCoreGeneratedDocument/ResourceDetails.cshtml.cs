/*
 * Renders the page of knowledge articles linked to one monitored resource as HTML, writing markup
 * and attributes into the response in document order. It reads the model's Resource with its
 * MonitorAgent, optional Category and optional Application. It also reads ViewBag entries for ids,
 * the article list, the administrator flag, the unauthorized flag and the AI-chat flag. An
 * AngularJS controller takes over in the browser: init receives the first article, resource and
 * monitor view ids, and every related-article row calls loadArticle with the same resource and
 * view ids, so article content, title and dates are filled in client-side. An empty article list
 * yields either a warning with relation cards or an unauthorized notice; otherwise the article
 * card, metadata and related-article table are shown. The chn helper builds the tooltip text used
 * on every relation card and link.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Gallerel.WebClientCore.Extensions;

namespace AspNetCoreGeneratedDocument;

/// <summary>
/// The Identifier metadata ties this page class to its view path so the view engine can find it;
/// the second attribute lets hot reload swap in a new type when its metadata changes. The page is
/// strongly typed to ResourceDetailViewModel, which is why Model.Resource is reachable below.
/// </summary>
[global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Monitor/ResourceDetails.cshtml")]
[global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
internal sealed class Views_Monitor_ResourceDetails : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Gallerel.WebClientCore.Models.ResourceDetailViewModel>
{
    #pragma warning disable 1998
    /// <summary>
    /// Produces the whole page body in one pass, awaiting the partials inline, so output order
    /// equals document order; the layout set below is rendered around this body afterwards.
    /// </summary>
    public override async global::System.Threading.Tasks.Task ExecuteAsync()
    {
            // Title and Layout must be set before the body is finished, because the layout reads
            // them when it wraps this page.
            ViewBag.Title = "Articles";
            Layout = "~/Views/Shared/_Layout.cshtml";

// Opens the root element bound to resourceDetailsController; every ng-* directive below is
// evaluated in that controller's scope.
WriteLiteral("\r\n<div ng-controller=\"resourceDetailsController\"");
// Builds ng-init="init(first, resource, view)" from seven pieces, alternating literal text
// (written as is) with ViewBag values (encoded); e.g. FirstArticleId 12, ResourceId 3 and
// MonitorViewId 7 give init(12, 3, 7).
BeginWriteAttribute("ng-init", "\r\n    ng-init=\"", 620, "\"", 709, 7);
WriteAttributeValue("", 635, "init(", 635, 5, true);
WriteAttributeValue("", 640, ViewBag.FirstArticleId, 640, 23, false);
WriteAttributeValue("", 663, ",", 663, 1, true);
WriteAttributeValue(" ", 664, ViewBag.ResourceId, 665, 19, false);
WriteAttributeValue("", 684, ",", 684, 1, true);
WriteAttributeValue(" ", 685, ViewBag.MonitorViewId, 686, 22, false);
WriteAttributeValue("", 708, ")", 708, 1, true);
EndWriteAttribute();
// The first button group carries the ng-hide class, so it stays hidden until AngularJS compiles
// the page and articleAvailable or addArticle becomes truthy; this avoids a flash of the Save
// button before the controller runs.
WriteLiteral(@">

    <div class=""page-title-flex"">
        <div class=""page-title"">
            <i class=""fal fa-fw fa-newspaper""></i> Articles
            <div class=""small"">Articles linked to Resource</div>
        </div>


        <div class=""page-btn-toolbar"" n-compact-toolbar>
            <div class=""btn-group ng-hide"" ng-show=""articleAvailable || addArticle"">
                <a class=""btn btn-primary""");
// A single-value attribute: the framework leaves out the whole href when that value is null or
// false, otherwise writes the encoded URL.
BeginWriteAttribute("href", " href=\"", 1117, "\"", 1178, 1);
WriteAttributeValue("", 1124, Url.Action("Article", "Repository", new { id = "" }), 1124, 54, false);
EndWriteAttribute();
// Save stays disabled while the form is pristine or a name check is still pending, both as
// reported by the controller scope.
WriteLiteral(" title=\"Add Article\"><i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add Article</span></a>\r\n                <button ng-disabled=\"pristine === true || nameCheckPending\" class=\"btn btn-success\" ng-click=\"save()\" title=\"Save\"><i class=\"fa fa-check\"></i><span class=\"n-btn-label\"> Save</span></button>\r\n            </div>\r\n\r\n");
            // Administrator-only toolbar; the ViewBag value must be a bool here, since the dynamic
            // condition cannot be evaluated on a missing entry.
            if (ViewBag.currentUserIsAdministrator)
            {
WriteLiteral(@"                <div class=""btn-group"">
                    <button class=""btn btn-primary dropdown-toggle"" data-toggle=""dropdown"" title=""Create new linked Article"">
                        <i class=""fas fa-fw fa-plus""></i><span class=""n-btn-label""> Create new linked Article</span>
                    </button>
                    <div class=""dropdown-menu dropdown-menu-right"">
                        <div class=""dropdown-header dropdown-header-inline-separator"">
                            <div class=""dropdown-header-container"">
                                CREATE NEW ARTICLE
                            </div>
                        </div>
                        <a class=""dropdown-item dropdown-item-link""");
// Link target is the Repository URL plus a literal path and the resource id, e.g. resource 3 gives
// {Repository URL}/Article/add?resourceId=3; it opens in a new tab so this page stays loaded.
BeginWriteAttribute("href", " href=\"", 2305, "\"", 2384, 3);
WriteAttributeValue("", 2312, Url.Action("", "Repository"), 2312, 29, false);
WriteAttributeValue("", 2341, "/Article/add?resourceId=", 2341, 24, true);
WriteAttributeValue("", 2365, ViewBag.ResourceId, 2365, 19, false);
EndWriteAttribute();
WriteLiteral(" target=\"_blank\"><i class=\"far fa-fw fa-lightbulb-on\"></i> Link with Resource <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n");
                         // Category and Application are optional on a resource, so each link that
                         // dereferences them is guarded; MonitorAgent is used unguarded everywhere
                         // and must always be present.
                         if (Model.Resource.Category != null)
                        {
WriteLiteral("                            <a class=\"dropdown-item dropdown-item-link\"");
BeginWriteAttribute("href", "\r\n                               href=\"", 2690, "\"", 2818, 4);
WriteAttributeValue("", 2729, Url.Action("", "Repository"), 2729, 29, false);
WriteAttributeValue("", 2758, "/Article/add?categoryId=", 2758, 24, true);
WriteAttributeValue("", 2782, Model.Resource.Category.CategoryId, 2782, 35, false);
WriteAttributeValue(" ", 2817, "", 2818, 1, true);
EndWriteAttribute();
WriteLiteral("\r\n                               target=\"_blank\"><i class=\"far fa-fw fa-folder\"></i> Link with Category <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n");
                        }
                         // Same pattern as the category link, keyed by ApplicationId instead.
                         if (Model.Resource.Application != null)
                        {
WriteLiteral("                            <a class=\"dropdown-item dropdown-item-link\"");
BeginWriteAttribute("href", "\r\n                               href=\"", 3182, "\"", 3318, 3);
WriteAttributeValue("", 3221, Url.Action("", "Repository"), 3221, 29, false);
WriteAttributeValue("", 3250, "/Article/add?applicationId=", 3250, 27, true);
WriteAttributeValue("", 3277, Model.Resource.Application.ApplicationId, 3277, 41, false);
EndWriteAttribute();
WriteLiteral("\r\n                               target=\"_blank\"><i class=\"far fa-fw fa-box-open\"></i> Link with Application <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n");
                        }
WriteLiteral(@"                    </div>
                </div>
");
                // Comparing with true lets a missing EnableMcpChat entry hide the AI button
                // instead of failing; clicking it only calls generateWithAi() in the controller
                // scope.
                if (ViewBag.EnableMcpChat == true && ViewBag.currentUserIsAdministrator == true)
                {
WriteLiteral("                    <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"generateWithAi()\" data-testid=\"resource-generate-ai-btn\" title=\"Let the AI assistant write an Article for this Resource\"><i class=\"far fa-fw fa-robot\"></i><span class=\"n-btn-label\"> Generate with AI</span></button>\r\n");
                }
// Edit Resource points at the Admin Resource action followed by /id, e.g. {Admin Resource URL}/3.
WriteLiteral("                <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 4183, "\"", 4242, 3);
WriteAttributeValue("", 4190, Url.Action("Resource", "Admin"), 4190, 32, false);
WriteAttributeValue("", 4222, "/", 4222, 1, true);
WriteAttributeValue("", 4223, ViewBag.ResourceId, 4223, 19, false);
EndWriteAttribute();
WriteLiteral(" title=\"Edit Resource\"><i class=\"fa fa-fw fa-lightbulb-on\"></i><span class=\"n-btn-label\"> Edit Resource</span></a>\r\n");
WriteLiteral("                <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 4401, "\"", 4445, 1);
WriteAttributeValue("", 4408, Url.Action("Articles", "Repository"), 4408, 37, false);
EndWriteAttribute();
WriteLiteral(" title=\"Articles\"><i class=\"fal fa-fw fa-newspaper\"></i><span class=\"n-btn-label\"> Articles</span></a>\r\n");
            }
WriteLiteral("        </div>\r\n\r\n    </div>\r\n    <hr />\r\n\r\n");
     // The cast fixes the dynamic ViewBag value to a list so Enumerable.Count can bind;
     // ViewBag.Articles must always be set, as a null list would make Count throw. The same list
     // drives the related-articles loop below.
     if (Enumerable.Count((List<Gallerel.Libraries.Model.Config.Article>)ViewBag.Articles) == 0)
    {
WriteLiteral("        <div class=\"mb-5\">\r\n");
            // With no articles there are two cases: the user may see articles and none exist
            // (warning plus relation cards), or the user lacks permission (notice only).
            // ArticlesUnauthorized must be a bool whenever the list is empty.
            if (!ViewBag.ArticlesUnauthorized)
            {
WriteLiteral(@"                <div class=""alert alert-warning"">
                    <div class=""row"">
                        <div class=""col alert-icon-col"">
                            <i class=""far fa-exclamation""></i>
                        </div>
                        <div class=""col"">
                            <strong> No Articles found</strong><br />
                            <span>There is no Article linked to this Resource</span>
                        </div>
                    </div>
                </div>
                <div class=""card mb-3"">
                    <div class=""card-header pb-0"">
                        <div class=""card-deck card-deck-sm"">
                            <div class=""card mb-2"">
                                <div class=""card-body p-2 d-flex flex-column""");
// Tooltip is chn's "Resource: description" text, or just "Resource" when the description is blank,
// passed through AngularSafeAttribute before being written.
BeginWriteAttribute("title", " title=\"", 5611, "\"", 5696, 1);
WriteAttributeValue("", 5619, Html.AngularSafeAttribute(chn("Resource", Model.Resource.Description)), 5619, 77, false);
EndWriteAttribute();
WriteLiteral(">\r\n                                    <div><i class=\"far fa-fw fa-lightbulb-on\"></i> ");
                                                                            // Names are written through AngularSafe rather than
                                                                            // raw, like every model string the page shows.
                                                                            Write(Html.AngularSafe(Model.Resource.Name));
WriteLiteral("</div>\r\n");
                                    // Only administrators get the inline Add Article shortcut
                                    // inside each relation card.
                                    if (ViewBag.currentUserIsAdministrator)
                                    {
WriteLiteral(@"                                        <div class=""small mt-auto pt-3"">
                                            <a");
BeginWriteAttribute("href", " href=\"", 6066, "\"", 6145, 3);
WriteAttributeValue("", 6073, Url.Action("", "Repository"), 6073, 29, false);
WriteAttributeValue("", 6102, "/Article/add?resourceId=", 6102, 24, true);
WriteAttributeValue("", 6126, ViewBag.ResourceId, 6126, 19, false);
EndWriteAttribute();
WriteLiteral(@"
                                               target=""_blank"" class=""btn-xs btn-success"">
                                                <i class=""fa fa-circle-plus""></i> Add Article
                                            </a> and link to this Resource
                                        </div>
");
                                    }
// Agent card has no admin shortcut, unlike the resource, category and application cards.
WriteLiteral("                                </div>\r\n                            </div>\r\n                            <div class=\"card mb-2\">\r\n                                <div class=\"card-body p-2\"");
BeginWriteAttribute("title", " title=\"", 6685, "\"", 6791, 1);
WriteAttributeValue("", 6693, Html.AngularSafeAttribute(chn("Monitoring Agent", Model.Resource.MonitorAgent.Description)), 6693, 98, false);
EndWriteAttribute();
WriteLiteral("><i class=\"far fa-fw fa-monitor-waveform\"></i> ");
                                                                                                                       Write(Html.AngularSafe(Model.Resource.MonitorAgent.Name));
// Bootstrap line break that exists only from the sm up to below the xl breakpoint, so at those
// widths the resource and agent cards sit on their own row and the category and application cards
// wrap below them.
WriteLiteral("</div>\r\n                            </div>\r\n                            <div class=\"w-100 d-none d-sm-block d-xl-none\"></div>\r\n\r\n");
                             if (Model.Resource.Category != null)
                            {
WriteLiteral("                                <div class=\"card mb-2\"");
BeginWriteAttribute("title", " title=\"", 7171, "\"", 7265, 1);
WriteAttributeValue("", 7179, Html.AngularSafeAttribute(chn("Category", Model.Resource.Category.Description)), 7179, 86, false);
EndWriteAttribute();
WriteLiteral(">\r\n                                    <div class=\"card-body p-2 d-flex flex-column\">\r\n                                        <div><i class=\"far fa-fw fa-folder\"></i> ");
                                                                           Write(Html.AngularSafe(Model.Resource.Category.Name));
WriteLiteral("</div>\r\n");
                                        if (ViewBag.currentUserIsAdministrator)
                                        {
WriteLiteral("                                            <div class=\"small mt-auto pt-3\">\r\n                                                <a");
// Category variant of the add link, e.g. category 5 gives {Repository
// URL}/Article/add?categoryId=5; the text tells the admin the article will reach every resource in
// that category.
BeginWriteAttribute("href", " href=\"", 7742, "\"", 7837, 3);
WriteAttributeValue("", 7749, Url.Action("", "Repository"), 7749, 29, false);
WriteAttributeValue("", 7778, "/Article/add?categoryId=", 7778, 24, true);
WriteAttributeValue("", 7802, Model.Resource.Category.CategoryId, 7802, 35, false);
EndWriteAttribute();
WriteLiteral(@"
                                                   target=""_blank"" class=""btn-xs btn-success"">
                                                    <i class=""fa fa-circle-plus""></i> Add Article
                                                </a> and link to Resources that have this Category
                                            </div>
");
                                        }
WriteLiteral("                                    </div>\r\n                                </div>\r\n");
                            }
WriteLiteral("\r\n");
                             if (Model.Resource.Application != null)
                            {
WriteLiteral("                                <div class=\"card mb-2\"");
BeginWriteAttribute("title", " title=\"", 8502, "\"", 8602, 1);
WriteAttributeValue("", 8510, Html.AngularSafeAttribute(chn("Application", Model.Resource.Application.Description)), 8510, 92, false);
EndWriteAttribute();
WriteLiteral(">\r\n                                    <div class=\"card-body p-2 d-flex flex-column\">\r\n                                        <div><i class=\"far fa-fw fa-box-open\"></i> ");
                                                                            Write(Html.AngularSafe(Model.Resource.Application.Name));
WriteLiteral("</div>\r\n");
                                        if (ViewBag.currentUserIsAdministrator)
                                        {
WriteLiteral("                                            <div class=\"small mt-auto pt-3\">\r\n                                                <a");
// Application variant, e.g. application 9 gives {Repository URL}/Article/add?applicationId=9.
BeginWriteAttribute("href", " href=\"", 9084, "\"", 9188, 3);
WriteAttributeValue("", 9091, Url.Action("", "Repository"), 9091, 29, false);
WriteAttributeValue("", 9120, "/Article/add?applicationId=", 9120, 27, true);
WriteAttributeValue("", 9147, Model.Resource.Application.ApplicationId, 9147, 41, false);
EndWriteAttribute();
WriteLiteral(@"
                                                   target=""_blank"" class=""btn-xs btn-success"">
                                                    <i class=""fa fa-circle-plus""></i> Add Article
                                                </a> and link to Resources that belong to this Application
                                            </div>
");
                                        }
WriteLiteral("                                    </div>\r\n                                </div>\r\n");
                            }
WriteLiteral("                        </div>\r\n                    </div>\r\n                </div>\r\n");
            }
            else
            {
// Replaces both the warning and the relation cards, so an unauthorized user sees no resource,
// category or application details here.
WriteLiteral("                <h3><i class=\"far fa-exclamation\"></i> Unauthorized to view Articles</h3>\r\n                <p>You are unauthorized to view Articles linked to this Resource in this Monitor View</p>\r\n");
            }
WriteLiteral("        </div>\r\n");
    }
    else
    {
// Print-only rules that hide everything outside #wrapper and #content-wrapper and pin the article
// card container over the full viewport, hiding its toolbars; the Print button's window.print()
// therefore outputs only the article.
WriteLiteral("        <div class=\"row\">\r\n            <style>\r\n                ");
WriteLiteral(@"@media print {
                    body > *:not(#wrapper) {
                        display: none !important;
                    }

                    body > #wrapper > *:not(#content-wrapper) {
                        display: none !important;
                    }

                    .article-card-container {
                        z-index: 999999999999999 !important;
                        background-color: white !important;
                        position: fixed !important;
                        width: 100vw !important;
                        height: 100vh !important;
                        display: block !important;
                        margin: 0 !important;
                        padding: 15px !important;
                        top: 0 !important;
                        left: 0 !important;
                        right: 0 !important;
                        bottom: 0 !important;
                        max-width: none !important;
                        max-height: ");
WriteLiteral("none !important;\r\n                    }\r\n\r\n                    .article-card > .card-header > .page-title-flex > .page-btn-toolbar {\r\n                        display: none !important;\r\n                    }\r\n                }\r\n            </style>\r\n            <div class=\"col-xs-12 col-sm-12 col-md-9 col-lg-9 article-card-container\">\r\n                ");
           // Message panel rendered inline before the article card, so any messages it shows sit
           // above the article; InitLoading is false.
           Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel() { JSManager = "apiCalls", InitLoading = false }));
WriteLiteral("\r\n\r\n                ");
// Placeholder card with ng-hide="true": it shows "Loading..." only before AngularJS compiles the
// page, then is hidden for good. The real card starts with the ng-hide class and appears once
// articleId is not null.
WriteLiteral(@"<div class=""card mb-3"" ng-hide=""true"">
                    <div class=""card-header pb-0"">
                        <div class=""page-title"">
                            <h3 class=""mb-1"">Loading...</h3>
                            <small class=""text-black-50"">...</small>
                        </div>
                    </div>
                    <div class=""card-body"">
                        <div class=""article-text"">
                            <i class=""fas fa-fw fa-code-commit fa-spin""></i> Loading Article...
                        </div>
                    </div>
                </div>

                <div class=""card mb-3 ng-hide article-card"" ng-show=""articleId!=null"">
                    <div class=""card-header pb-0"">
                        <div class=""page-title-flex"">
                            <div class=""page-title"">
                                <h3 class=""mb-1"">{{articleTitle}}</h3>
                                <small class=""text-black-50"">
                                    <i class=""fal fa-calendar""></i>
                                    <span ng-bind-html=""lastUpdated""></span><span class=""ng-hide"" ng-show=""timeToRead!=''"">, <i class=""fal fa-clock""></i> {{timeToRead}}</span>
                                </small>
                            </div>
                            <div class=""page-btn-toolbar"" n-compact-toolbar>
                                <a class=""btn btn-primary btn-sm"" ng-disabled=""articleLoading"" target=""_blank""");
// The path tail is AngularJS interpolation filled in the browser, e.g. articleRoute R and
// articleId 12 give {Repository URL}/R/12 in a new tab.
BeginWriteAttribute("href", " href=\"", 13306, "\"", 13373, 2);
WriteAttributeValue("", 13313, Url.Action("", "Repository"), 13313, 29, false);
WriteAttributeValue("", 13342, "/{{articleRoute}}/{{articleId}}", 13342, 31, true);
EndWriteAttribute();
WriteLiteral(@" title=""View (opens in a new tab)"">
                                    <i class=""far fa-fw fa-eye""></i><span class=""n-btn-label""> View <sup><i class=""far fa-arrow-up-right-from-square""></i></sup></span>
                                </a>
                            </div>
");
WriteLiteral("                            <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n                                ");
                           // Buttons get the entity name "Article" and the expression string
                           // "+articleId", where the leading + makes the id numeric when evaluated
                           // in JavaScript; size and disabled state match the neighbouring buttons
                           // so all are disabled while articleLoading.
                           Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart("Article", "+articleId") { ButtonClass = "btn-sm", NgDisabled = "articleLoading" }));
WriteLiteral(@"
                            </div>
                            <div class=""page-btn-toolbar"" n-compact-toolbar>
                                <button type=""button"" class=""btn btn-primary btn-sm"" ng-disabled=""articleLoading"" onclick=""window.print();"" title=""Print"">
                                    <i class=""far fa-fw fa-print""></i><span class=""n-btn-label""> Print</span>
                                </button>
                            </div>
                            <div class=""page-btn-toolbar"" n-compact-toolbar>
                                <div class=""btn-group"">
                                    <button type=""button"" class=""btn btn-secondary btn-sm dropdown-toggle"" ng-disabled=""articleLoading"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false"" title=""Download this document as markdown, with this Resource as its context."">
                                        <i class=""far fa-fw fa-download""></i><span class=""n-btn-label""> Download</span>
                                    </button>
                                    <div class=""dropdown-menu dropdown-menu-right"">
                                        <a class=""dropdown-item dropdown-item-link""");
// ng-href is used so the browser never requests the URL while it still contains the {{ }}
// placeholders; composed mode sends resourceId and monitorViewId because the tooltip promises
// macros resolved for this resource.
BeginWriteAttribute("ng-href", " ng-href=\"", 15510, "\"", 15661, 2);
WriteAttributeValue("", 15520, Url.Action("DownloadArticleMarkdown", "Repository"), 15520, 52, false);
WriteAttributeValue("", 15572, "?id={{articleId}}&mode=composed&resourceId={{resourceId}}&monitorViewId={{monitorViewId}}", 15572, 89, true);
EndWriteAttribute();
WriteLiteral(@" title=""The document as shown here: sections assembled, snippets inlined, macros resolved for this Resource, links absolute."">
                                            <i class=""far fa-fw fa-file-lines""></i> Markdown (as shown)
                                        </a>
                                        <a class=""dropdown-item dropdown-item-link""");
// Raw mode needs only the article id, as the stored text does not depend on the resource context.
BeginWriteAttribute("ng-href", " ng-href=\"", 16024, "\"", 16112, 2);
WriteAttributeValue("", 16034, Url.Action("DownloadArticleMarkdown", "Repository"), 16034, 52, false);
WriteAttributeValue("", 16086, "?id={{articleId}}&mode=raw", 16086, 26, true);
EndWriteAttribute();
WriteLiteral(" title=\"The stored text with every token as written.\">\r\n                                            <i class=\"far fa-fw fa-file-code\"></i> RAW markdown\r\n                                        </a>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n");
                             // Edit is admin-only and reuses the View path with /Edit appended,
                             // e.g. {Repository URL}/R/12/Edit.
                             if (ViewBag.currentUserIsAdministrator)
                            {
WriteLiteral("                                <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n                                    <a class=\"btn btn-primary btn-sm\"");
BeginWriteAttribute("href", "\r\n                                       href=\"", 16684, "\"", 16796, 2);
WriteAttributeValue("", 16731, Url.Action("", "Repository"), 16731, 29, false);
WriteAttributeValue("", 16760, "/{{articleRoute}}/{{articleId}}/Edit", 16760, 36, true);
EndWriteAttribute();
WriteLiteral(" title=\"Edit\">\r\n                                        <i class=\"far fa-fw fa-pen-to-square\"></i><span class=\"n-btn-label\"> Edit</span>\r\n                                    </a>\r\n                                </div>\r\n");
                            }
// The two bodies swap on articleContent: the spinner shows while it is falsy, then the content
// replaces it through ng-bind-html; #articleText is the element the print rules expose.
WriteLiteral(@"                        </div>
                    </div>

                    <div class=""card-body article-text"" ng-show=""!articleContent"">
                        <i class=""fas fa-fw fa-code-commit fa-spin""></i> Loading Article...
                    </div>
                    <div class=""card-body ng-hide article-text"" id=""articleText"" ng-show=""articleContent"" ng-bind-html=""articleContent""></div>
                </div>

");
// Collapsible metadata card, open on load because of the "show" class; its visibility follows
// articleError and noCustomMetaDataFound in the scope.
WriteLiteral(@"                <div class=""card my-3"" ng-show=""!articleError"" ng-hide=""noCustomMetaDataFound"">
                    <div class=""card-header clickable"" data-target=""card"" data-toggle=""collapse"">
                        <div class=""card-title mb-0"">
                            <div class=""float-right accordion-icon collapseClosed ml-2"">
                                <i class=""fa fa-chevron-right fa-fw fa-w-10""></i>
                            </div>
                            <div class=""float-right accordion-icon collapseOpened ml-2"">
                                <i class=""fa fa-chevron-down fa-fw fa-w-10""></i>
                            </div>
                            <i class=""far fa-fw fa-tags""></i> Custom Metadata
                        </div>
                    </div>
                    <div class=""collapse show"">
                        ");
                   // Metadata partial is rendered for the "article" entity with the two flags
                   // given here.
                   Write(await Html.PartialAsync("Log/CustomMetaDatas", new Gallerel.WebClientCore.Models.CustomMetaDataViewItemModel("article", false, true)));
WriteLiteral(@"
                    </div>
                </div>

            </div>

            <div class=""col-sm-12 col-lg-3 col-xs-12 col-md-3"">
                <div class=""card list-edit mb-3"">
                    <div class=""card-header"">
                        <h6><i class=""fad fa-fw fa-diagram-venn""></i> Related Articles</h6>
                    </div>
                    <table class=""table table-hover mb-0"">
");
                         // One table row per article from the same list counted above; the order
                         // is the list's order.
                         foreach (Gallerel.Libraries.Model.Config.Article article in ViewBag.Articles)
                        {
WriteLiteral("                            <tr class=\"item-link\"");
// Clicking a row calls loadArticle(articleId, resourceId, monitorViewId); e.g. article 15 with
// resource 3 and view 7 gives loadArticle(15, 3, 7), with line breaks that JavaScript ignores, so
// switching articles keeps the same resource context.
BeginWriteAttribute("ng-click", "\r\n                                ng-click=\"", 19235, "\"", 19396, 7);
WriteAttributeValue("", 19279, "loadArticle(", 19279, 12, true);
WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t", 19291, article.ArticleId, 19302, 18, false);
WriteAttributeValue("", 19320, ",", 19320, 1, true);
WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t", 19321, ViewBag.ResourceId, 19332, 19, false);
WriteAttributeValue("", 19351, ",", 19351, 1, true);
WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t\t", 19352, ViewBag.MonitorViewId, 19363, 22, false);
WriteAttributeValue("\r\n\t\t\t\t\t\t\t\t", 19385, ")", 19395, 11, true);
EndWriteAttribute();
// Builds {'bg-secondary':15==articleId}, highlighting the row whose id matches the article
// currently loaded in scope.
BeginWriteAttribute("ng-class", "\r\n                                ng-class=\"", 19397, "\"", 19489, 3);
WriteAttributeValue("", 19441, "{'bg-secondary':", 19441, 16, true);
WriteAttributeValue("", 19457, article.ArticleId, 19457, 20, false);
WriteAttributeValue("", 19477, "==articleId}", 19477, 12, true);
EndWriteAttribute();
WriteLiteral(">\r\n                                <td>\r\n");
WriteLiteral("                                    <i");
// Icon class and tooltip both come from the article's DocumentType through
// ArticleDocumentTypeInfo, so the two always describe the same type.
BeginWriteAttribute("class", " class=\"", 19831, "\"", 19926, 1);
WriteAttributeValue("", 19839, Gallerel.WebClientCore.Helpers.ArticleDocumentTypeInfo.IconClass(article.DocumentType), 19839, 87, false);
EndWriteAttribute();
BeginWriteAttribute("title", " title=\"", 19927, "\"", 20024, 1);
WriteAttributeValue("", 19935, Gallerel.WebClientCore.Helpers.ArticleDocumentTypeInfo.DisplayName(article.DocumentType), 19935, 89, false);
EndWriteAttribute();
WriteLiteral("></i> ");
                                                                                                   Write(Html.AngularSafe(article.Title));
WriteLiteral("\r\n                                </td>\r\n                                <td style=\"width:100px;\">\r\n                                    <div class=\"fa-fw d-inline-block\">\r\n                                        <i");
BeginWriteAttribute("class", " class=\"", 20277, "\"", 20356, 1);
// Each relation flag must be set, because .Value on a null flag throws; a false flag yields an
// empty class, so the fixed-width slot stays but shows no icon, keeping the three columns aligned.
WriteAttributeValue("", 20285, article.IsRelatedByResource.Value ? "far fa-fw fa-lightbulb-on" : "", 20285, 71, false);
EndWriteAttribute();
WriteLiteral("\r\n                                           title=\"This article is related by Resource\"></i>\r\n                                    </div>\r\n                                    <div class=\"fa-fw d-inline-block\">\r\n                                        <i");
BeginWriteAttribute("class", " class=\"", 20610, "\"", 20683, 1);
WriteAttributeValue("", 20618, article.IsRelatedByCategory.Value ? "far fa-fw fa-folder" : "", 20618, 65, false);
EndWriteAttribute();
WriteLiteral("\r\n                                           title=\"This article is related by Category\"></i>\r\n                                    </div>\r\n                                    <div class=\"fa-fw d-inline-block\">\r\n                                        <i");
BeginWriteAttribute("class", " class=\"", 20937, "\"", 21015, 1);
WriteAttributeValue("", 20945, article.IsRelatedByApplication.Value ? "far fa-fw fa-box-open" : "", 20945, 70, false);
EndWriteAttribute();
WriteLiteral("\r\n                                           title=\"This article is related by Application\"></i>\r\n                                    </div>\r\n                                </td>\r\n                            </tr>\r\n");
                        }
// Side card of navigation links back into the monitor view, each filtered by one relation of this
// resource.
WriteLiteral(@"                    </table>
                </div>

                <div class=""card mb-3"">
                    <div class=""card-body"">
                        You are viewing articles related to
                        <span");
BeginWriteAttribute("title", " title=\"", 21491, "\"", 21581, 1);
WriteAttributeValue("", 21499, Html.AngularSafeAttribute(chn("Resource name", Model.Resource.Description)), 21499, 82, false);
EndWriteAttribute();
WriteLiteral("><i class=\"fa-fw far fa-lightbulb-on\"></i> ");
Write(Html.AngularSafe(Model.Resource.Name));
WriteLiteral("</span>. Use the buttons below to view other resources.\r\n                        <a class=\"btn btn-light text-nowrap btn-block mt-2 text-left\"");
BeginWriteAttribute("title", " title=\"", 21805, "\"", 21911, 1);
WriteAttributeValue("", 21813, Html.AngularSafeAttribute(chn("Monitoring Agent", Model.Resource.MonitorAgent.Description)), 21813, 98, false);
EndWriteAttribute();
// Url.Action with only an action name takes the controller from the current route; the name is
// URL-encoded, so "Web Agent 1" becomes Web+Agent+1, and the id is appended, e.g. {MonitorView
// URL}/7?monitorAgent=Web+Agent+1&monitorAgentId=4.
BeginWriteAttribute("href", "\r\n                           href=\"", 21912, "\"", 22128, 7);
WriteAttributeValue("", 21947, Url.Action("MonitorView"), 21947, 26, false);
WriteAttributeValue("", 21973, "/", 21973, 1, true);
WriteAttributeValue("", 21974, ViewBag.MonitorViewId, 21974, 24, false);
WriteAttributeValue("", 21998, "?monitorAgent=", 21998, 14, true);
WriteAttributeValue("", 22012, System.Net.WebUtility.UrlEncode(Model.Resource.MonitorAgent.Name), 22012, 55, false);
WriteAttributeValue("", 22067, "&monitorAgentId=", 22067, 16, true);
WriteAttributeValue("", 22083, Model.Resource.MonitorAgent.MonitorAgentId, 22083, 45, false);
EndWriteAttribute();
WriteLiteral(">\r\n                            <i class=\"far fa-fw fa-monitor-waveform\"></i>\r\n                            <span class=\"text-wrap break-word word-wrap\">");
                                                                   Write(Html.AngularSafe(Model.Resource.MonitorAgent.Name));
WriteLiteral("</span>\r\n                        </a>\r\n\r\n");
                         // Category filter link is shown only when a category exists, built the
                         // same way with category and categoryId.
                         if (Model.Resource.Category != null)
                        {
WriteLiteral("                            <a class=\"btn btn-light text-nowrap btn-block mt-2 text-left\"");
BeginWriteAttribute("title", " title=\"", 22551, "\"", 22645, 1);
WriteAttributeValue("", 22559, Html.AngularSafeAttribute(chn("Category", Model.Resource.Category.Description)), 22559, 86, false);
EndWriteAttribute();
BeginWriteAttribute("href", "\r\n                               href=\"", 22646, "\"", 22846, 7);
WriteAttributeValue("", 22685, Url.Action("MonitorView"), 22685, 26, false);
WriteAttributeValue("", 22711, "/", 22711, 1, true);
WriteAttributeValue("", 22712, ViewBag.MonitorViewId, 22712, 24, false);
WriteAttributeValue("", 22736, "?category=", 22736, 10, true);
WriteAttributeValue("", 22746, System.Net.WebUtility.UrlEncode(Model.Resource.Category.Name), 22746, 51, false);
WriteAttributeValue("", 22797, "&categoryId=", 22797, 12, true);
WriteAttributeValue("", 22809, Model.Resource.Category.CategoryId, 22809, 37, false);
EndWriteAttribute();
WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-folder\"></i>\r\n                                <span class=\"text-wrap break-word word-wrap\">");
                                                                       Write(Html.AngularSafe(Model.Resource.Category.Name));
WriteLiteral("</span>\r\n                            </a>\r\n");
                        }
WriteLiteral("\r\n");
                         // Application filter link is built the same way with application and
                         // applicationId.
                         if (Model.Resource.Application != null)
                        {
WriteLiteral("                            <a class=\"btn btn-light text-nowrap btn-block mt-2 text-left\"");
BeginWriteAttribute("title", " title=\"", 23297, "\"", 23397, 1);
WriteAttributeValue("", 23305, Html.AngularSafeAttribute(chn("Application", Model.Resource.Application.Description)), 23305, 92, false);
EndWriteAttribute();
BeginWriteAttribute("href", "\r\n                               href=\"", 23398, "\"", 23613, 7);
WriteAttributeValue("", 23437, Url.Action("MonitorView"), 23437, 26, false);
WriteAttributeValue("", 23463, "/", 23463, 1, true);
WriteAttributeValue("", 23464, ViewBag.MonitorViewId, 23464, 24, false);
WriteAttributeValue("", 23488, "?application=", 23488, 13, true);
WriteAttributeValue("", 23501, System.Net.WebUtility.UrlEncode(Model.Resource.Application.Name), 23501, 54, false);
WriteAttributeValue("", 23555, "&applicationId=", 23555, 15, true);
WriteAttributeValue("", 23570, Model.Resource.Application.ApplicationId, 23570, 43, false);
EndWriteAttribute();
WriteLiteral(">\r\n                                <i class=\"far fa-fw fa-box-open\"></i>\r\n                                <span class=\"text-wrap break-word word-wrap\">");
                                                                       Write(Html.AngularSafe(Model.Resource.Application.Name));
WriteLiteral("</span>\r\n                            </a>\r\n");
                        }
WriteLiteral("                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n");
    }
// Close is written after both branches, so it appears whether or not articles exist, and returns
// to {Monitor MonitorView URL}/7 for view 7.
WriteLiteral("    <div class=\"card mb-3\">\r\n        <div class=\"card-body p-2 text-right\">\r\n            <a class=\"btn btn-primary\"");
BeginWriteAttribute("href", " href=\"", 24095, "\"", 24162, 3);
WriteAttributeValue("", 24102, Url.Action("MonitorView", "Monitor"), 24102, 37, false);
WriteAttributeValue("", 24139, "/", 24139, 1, true);
WriteAttributeValue("", 24140, ViewBag.MonitorViewId, 24140, 22, false);
EndWriteAttribute();
WriteLiteral("><i class=\"fas fa-fw fa-xmark\"></i> Close</a>\r\n        </div>\r\n    </div>\r\n</div>\r\n\r\n\r\n\r\n\r\n\r\n");
    }
    #pragma warning restore 1998
    /// <summary>
    /// These properties are filled by the page activator from dependency injection before
    /// ExecuteAsync runs; default! only satisfies nullable analysis until then. Url and Html are
    /// the helpers used throughout the markup above.
    /// </summary>
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
    public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
    public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
    public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
    public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
    public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
    [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
    public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<global::Gallerel.WebClientCore.Models.ResourceDetailViewModel> Html { get; private set; } = default!;
    /// <summary>
    /// Builds tooltip text from a label and an optional description: chn("Category", "  Linux hosts
    /// ") returns "Category: Linux hosts", while chn("Category", null), an empty string or only
    /// spaces return just "Category".
    /// </summary>
    internal static string chn(string type, string description)
    {
        // Null, empty and whitespace-only descriptions are treated the same, so no tooltip ever
        // ends in a bare colon.
        if (!string.IsNullOrWhiteSpace(description))
        {
            // Only the description is trimmed; the label is used exactly as passed.
            return $@"{type}: {description.Trim()}";
        }

        return type;
    }
}
