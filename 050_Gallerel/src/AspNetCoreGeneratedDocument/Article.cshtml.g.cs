#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Gallerel.WebClientCore.Extensions;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Article.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdate]
    internal sealed class Views_Admin_Article : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.RepositoryItemViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            int articleDocumentType = ViewBag.ArticleDocumentType is int _documentType ? _documentType : 0;
            string articleDisplayName = ViewBag.ArticleDisplayName as string ?? "Article";
            string articleEditAction = ViewBag.ArticleEditAction as string ?? "Article";
            string articleReadAction = ViewBag.ArticleReadAction as string ?? "Article";
            Model.PermittedCreateOrModify = Html.IsPermittedCreateOrModify(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Article, "addArticle", "articleAvailable");

            ViewBag.Title = "Admin - " + articleDisplayName;
            Layout = "~/Views/Shared/_Layout.cshtml";
            var _iconClass = Gallerel.WebClientCore.Helpers.ArticleDocumentTypeInfo.IconClass(articleDocumentType);
            var _showRefreshFromBizTalk = Html.CanRegenerateFromBizTalk()
                && (articleDocumentType == Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.ArticleDocumentType
                    || articleDocumentType == 1);

            WriteLiteral("\r\n");
            WriteLiteral("<div ng-controller=\"articleController\">\r\n    ");
            Write(ViewBag.Breadcrumb);
            WriteLiteral("\r\n    <div class=\"page-title-flex\">\r\n        <div class=\"page-title\">\r\n            <i");
            BeginWriteAttribute("class", " class=\"", 1647, "\"", 1676, 1);
            WriteAttributeValue("", 1655, _iconClass, 1655, 21, false);
            EndWriteAttribute();
            WriteLiteral("></i> ");
            Write(articleDisplayName);
            WriteLiteral("\r\n            <div class=\"small\">Create or edit ");
            Write(articleDisplayName);
            WriteLiteral("</div>\r\n        </div>\r\n        <div class=\"page-btn-toolbar\" n-compact-toolbar>\r\n");

            if (articleDocumentType != Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.ArticleDocumentType)
            {
                var _mapifyMermaid = new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart("Article", "article.ArticleId") { NgIf = "!addArticle && article && article.ArticleId" };
                Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", _mapifyMermaid));
            }

            WriteLiteral("            <div class=\"btn-group\">\r\n                <a class=\"btn btn-primary\" ng-if=\"!addArticle\"");
            BeginWriteAttribute("href", " href=\"", 2311, "\"", 2375, 2);
            WriteAttributeValue("", 2318, Url.Action(articleReadAction, "Repository"), 2318, 43, false);
            WriteAttributeValue("", 2361, "/{{articleId}}", 2361, 14, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"View\">\r\n                    <i class=\"far fa-fw fa-eye\"></i><span class=\"n-btn-label\"> View</span>\r\n                </a>\r\n            </div>\r\n");

            if (_showRefreshFromBizTalk)
            {
                var _refreshOptionsToggle = new Gallerel.WebClientCore.Models.Parts.BizTalkRefreshOptionsTogglePart { NgDisabled = "pristine === false || bizTalkCalls.apiState == bizTalkCalls.enumState.Loading", TestIdPrefix = "article-editor" };

                WriteLiteral("                <div class=\"btn-group ng-hide\" ng-show=\"isBizTalkGenerated()\">\r\n                    <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"refreshFromBizTalk()\" ng-disabled=\"pristine === false || bizTalkCalls.apiState == bizTalkCalls.enumState.Loading\"\r\n                            title=\"{{pristine === false ? \'Save or discard your changes first.\' : \'Regenerate the generated sections of this document from BizTalk. Only what changed in BizTalk is written; your own sections, the title, links and tags stay.\'}}\"\r\n                            data-testid=\"article-editor-biztalk-refresh\">\r\n                        <i class=\"far fa-fw fa-arrows-rotate\"></i><span class=\"n-btn-label\"> Refresh from BizTalk</span>\r\n                    </button>\r\n                    ");
                Write(await Html.PartialAsync("Parts/_BizTalkRefreshOptionsToggle", _refreshOptionsToggle));
                WriteLiteral("\r\n");
                if (articleDocumentType == Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.ArticleDocumentType)
                {
                    WriteLiteral("                        <button type=\"button\" class=\"btn btn-success ng-hide\" ng-show=\"isBizTalkIntegrationArticle()\" ng-click=\"editBizTalkSelection()\" ng-disabled=\"pristine === false || bizTalkCalls.apiState == bizTalkCalls.enumState.Loading\"\r\n                                title=\"{{pristine === false ? \'Save or discard your changes first.\' : \'Change which BizTalk routes this Integration Article documents, then regenerate it.\'}}\"\r\n                                data-testid=\"article-editor-biztalk-edit-selection\">\r\n                            <i class=\"far fa-fw fa-pen-to-square\"></i><span class=\"n-btn-label\"> Edit selection&hellip;</span>\r\n                        </button>\r\n");
                }
                WriteLiteral("                </div>\r\n");
            }

            WriteLiteral("            <div class=\"btn-group ng-hide\" ");
            Write(Model.PermittedCreateOrModify.NgShowCreatedOrModify);
            WriteLiteral(">\r\n");

            if (Model.PermittedCreateOrModify.IsPermittedCreate)
            {
                var _currentController1 = Html.CurrentController();
                string _url = Html.GetUrl(Url, _currentController1, "Article");

                if (articleDocumentType == Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.DocumentProfileDocumentType)
                {
                    WriteLiteral("                        <a class=\"btn btn-success\" ng-if=\"!addArticle\"");
                    BeginWriteAttribute("href", " href=\"", 5207, "\"", 5252, 2);
                    WriteAttributeValue("", 5214, _url, 5214, 14, false);
                    WriteAttributeValue("", 5228, "?profileId={{articleId}}", 5228, 24, true);
                    EndWriteAttribute();
                    WriteLiteral(" title=\"Start a new Article composed from this Document Profile\">\r\n                            <i class=\"fas fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Add Article using this Profile</span>\r\n                        </a>\r\n");
                }
                else if (articleDocumentType == Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.TemplateDocumentType)
                {
                    WriteLiteral("                        <a class=\"btn btn-success\" ng-if=\"!addArticle\"");
                    BeginWriteAttribute("href", " href=\"", 5713, "\"", 5759, 2);
                    WriteAttributeValue("", 5720, _url, 5720, 14, false);
                    WriteAttributeValue("", 5734, "?templateId={{articleId}}", 5734, 25, true);
                    EndWriteAttribute();
                    WriteLiteral(" title=\"Start a new Article from this Template\">\r\n                            <i class=\"fas fa-fw fa-plus\"></i><span class=\"n-btn-label\"> Create Article from this Template</span>\r\n                        </a>\r\n");
                }

                WriteLiteral("                    <a class=\"btn btn-primary\" ng-if=\"!addArticle\"");
                BeginWriteAttribute("href", "\r\n                       href=\"", 6061, "\"", 6144, 1);
                WriteAttributeValue("", 6092, Html.GetUrl(Url, _currentController1, articleEditAction), 6092, 52, false);
                EndWriteAttribute();
                BeginWriteAttribute("title", " title=\"", 6145, "\"", 6176, 2);
                WriteAttributeValue("", 6153, "Add", 6153, 3, true);
                WriteAttributeValue(" ", 6156, articleDisplayName, 6157, 19, false);
                EndWriteAttribute();
                WriteLiteral(">\r\n                        <i class=\"fa fa-plus\"></i><span class=\"n-btn-label\"> Add ");
                Write(articleDisplayName);
                WriteLiteral("</span>\r\n                    </a>\r\n");

                if (articleDocumentType == Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.ArticleDocumentType)
                {
                    WriteLiteral("                        <div class=\"btn-group\" ng-if=\"!addArticle\">\r\n                            <button ng-disabled=\"pristine === false\" class=\"btn btn-success\" ng-click=\"openCloneModal()\" title=\"Clone\">\r\n                                <i class=\"fal fa-fw fa-clone\"></i><span class=\"n-btn-label\"> Clone</span>\r\n                            </button>\r\n                            <button type=\"button\" ng-disabled=\"pristine === false\" class=\"btn btn-success dropdown-toggle dropdown-toggle-split\" data-toggle=\"dropdown\" aria-haspopup=\"true\" aria-expanded=\"false\">\r\n                                <span class=\"sr-only\">Toggle Dropdown</span>\r\n                            </button>\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item dropdown-item-link\" ng-click=\"openCopyAsTemplateModal()\" title=\"Copy this Article as a new Template; the Article itself is left as it is\">\r\n                                    <i class=\"far fa-fw fa-book-blank\"></i> Copy as Template\r\n                                </a>\r\n                            </div>\r\n                        </div>\r\n");
                }
                else
                {
                    WriteLiteral("                        <button ng-disabled=\"pristine === false\" ng-if=\"!addArticle\" class=\"btn btn-success\" ng-click=\"openCloneModal()\" title=\"Clone\">\r\n                            <i class=\"fal fa-fw fa-clone\"></i><span class=\"n-btn-label\"> Clone</span>\r\n                        </button>\r\n");
                }
            }

            WriteLiteral("                ");
            Write(await Html.PartialAsync("Export/ExportButton", new Gallerel.WebClientCore.Models.Parts.ExportButtonPart("article", true)));
            WriteLiteral("\r\n");

            if (Model.PermittedCreateOrModify.IsPermittedCreateOrModify)
            {
                WriteLiteral("                    <button ng-disabled=\"pristine === true || (isDocumentProfileEditMode() && !isDesignerValid()) || (hasUnresolvedDanglingContentParts && hasUnresolvedDanglingContentParts()) || nameCheckPending\" class=\"btn btn-success\"\r\n                            ng-click=\"save()\" ng-hide=\"isShipped()\" ");
                Write(Html.InputNgIf(Model.PermittedCreateOrModify));
                WriteLiteral(" title=\"Save\">\r\n                        <i class=\"fas fa-fw fa-check\"></i><span class=\"n-btn-label\"> Save</span>\r\n                    </button>\r\n");
            }

            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n");

            if (_showRefreshFromBizTalk)
            {
                var _apiMessagePanel = new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager = "bizTalkCalls" };
                var _resultModal = new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ArticleBulkResultModal", AriaLabelledBy = "articleBulkResultModal", Icon = "<i class=\"far fa-fw fa-arrows-rotate\"></i>" };
                var _refreshOptionsModal = new Gallerel.WebClientCore.Models.Modals.StandardViewModal { ModalId = "BizTalkRefreshOptionsModal", Title = "Refresh from BizTalk with other options", Icon = "<i class=\"far fa-fw fa-sliders\"></i>", JSManager = "bizTalkRefreshOptionsManager" };

                Write(await Html.PartialAsync("Panels/ApiMessagePanel", _apiMessagePanel));
                Write(await Html.PartialAsync("Modals/ArticleBulkResultModal", _resultModal));
                Write(await Html.PartialAsync("Modals/Repository/_BizTalkRefreshOptionsModal", _refreshOptionsModal));

                if (articleDocumentType == Gallerel.Libraries.Model.Config.Documents.DocumentArticleType.ArticleDocumentType)
                {
                    Write(await Html.PartialAsync("Modals/Repository/BizTalkRoutePickerModal"));
                }

                Write(await Html.PartialAsync("Parts/BizTalkRegeneratingPart"));
            }

            WriteLiteral("    ");
            Write(await Html.PartialAsync("~/Views/Shared/Admin/Repository/ArticlePartial.cshtml"));
            WriteLiteral("\r\n\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.RepositoryItemViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
