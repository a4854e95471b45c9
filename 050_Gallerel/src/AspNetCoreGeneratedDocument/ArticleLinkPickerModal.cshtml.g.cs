#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts.Tables;
#line (1,2)-(9,1) "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"

    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/ArticleLinkPickerModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_ArticleLinkPickerModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardViewModal>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div class=\"modal\"");
            BeginWriteAttribute("id", " id=\"", 83, "\"", 102, 1);
            WriteAttributeValue("", 88, 
#nullable restore
#line 3 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
           Model.ModalId

#line default
#line hidden
#nullable disable
            , 88, 14, false);
            EndWriteAttribute();
            WriteLiteral(" style=\"display:none;\"\r\n     ng-controller=\"articleLinkPickerModalController\"");
            BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 180, "\"", 269, 6);
            WriteAttributeValue("", 196, 
#nullable restore
#line 4 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                        Model.JSManager

#line default
#line hidden
#nullable disable
            , 196, 18, false);
            WriteAttributeValue("", 214, ".setModal(init(\'", 214, 16, true);
            WriteAttributeValue("", 230, 
#nullable restore
#line 4 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                                                       Model.ModalId

#line default
#line hidden
#nullable disable
            , 230, 16, false);
            WriteAttributeValue("", 246, "\',", 246, 2, true);
            WriteAttributeValue("", 248, 
#nullable restore
#line 4 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                                                                 Model.JSManager

#line default
#line hidden
#nullable disable
            , 248, 18, false);
            WriteAttributeValue("", 266, "));", 266, 3, true);
            EndWriteAttribute();
            WriteLiteral("\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     tabindex=\"-1\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 392, "\"", 424, 1);
            WriteAttributeValue("", 410, 
#nullable restore
#line 6 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                                    Model.ModalId

#line default
#line hidden
#nullable disable
            , 410, 14, false);
            EndWriteAttribute();
            WriteLiteral("\r\n     data-testid=\"article-link-picker-modal\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 9 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            <div class=""modal-body"">
                <div class=""card"">
                    <div class=""card-header p-0"">
                        <div class=""p-3 bg-dark"">
                            <div class=""row"">
                                <div class=""col-12 col-sm-6 col-lg-4"">
                                    <input type=""text""
                                           class=""form-control""");
            BeginWriteAttribute("id", "\r\n                                           id=\"", 1043, "\"", 1114, 2);
            WriteAttributeValue("", 1092, 
#nullable restore
#line 17 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                                                        Model.ModalId

#line default
#line hidden
#nullable disable
            , 1092, 16, false);
            WriteAttributeValue("", 1108, "Search", 1108, 6, true);
            EndWriteAttribute();
            WriteLiteral(@"
                                           ng-model=""filters.filter""
                                           ng-model-options=""{ debounce: 400 }""
                                           placeholder=""Filter the result""
                                           data-testid=""article-link-picker-search""
                                           n-reset-field />
                                    <div class=""small text-white-50"">Type characters to filter and narrow the result set</div>
                                </div>
                                <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                    ");
#nullable restore
#line 26 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                               Write(await Html.PartialAsync("Parts/Filters/Tag", new TagPart() {NgModel = "filters", SelectDirector="selectDirectorArticleTags", IsMultiple=true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                </div>\r\n                                ");
#nullable restore
#line 29 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                           Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataFilters", new CustomMetaDataFilterPart(){ NgModel = "filters.customMetaDatas", RepositoryTypes = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.Environment, NgManager = "articleLinkPickerCustomMetaDataFilter", FilterIdSuffix = Model.ModalId, ButtonClass = "col-12 col-lg-3 mt-2 mt-lg-0"}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                            </div>
                        </div>
                    </div>
                    <div class=""card-body p-0"">
                        ");
#nullable restore
#line 34 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                   Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel() {JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "tableParams.total()"}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                        <div class=""alert alert-secondary m-3 ng-hide"" ng-show=""tableDataLoaded && tableParams.total() === 0"">
                            <i class=""far fa-folder-open""></i> No {{documentDisplayNamePlural.toLowerCase()}} matched the current filter.
                        </div>
                        <div class=""ng-hide pb-2"" ng-show=""tableParams.total() > 0"">
                            <div class=""table-responsive"">
                                <table ng-table=""tableParams"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                    <thead>
                                        <tr>
                                            ");
#nullable restore
#line 42 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new TableThPart() {Sortable = "Title", Text = "Title", Title = "Title", NgTable = "tableParams"}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                            <th>Slug</th>
                                            <th>Tags</th>
                                            <th style=""width: 80px;""></th>
                                        </tr>
                                    </thead>
                                    <tbody>
                                        <tr ng-repeat=""article in $data""
                                            ng-click=""selectArticle(article)""
                                            ng-class=""{ 'table-primary': selectedArticle && selectedArticle.ArticleId === article.ArticleId, 'text-muted': !article.CanInsert }""
                                            style=""cursor: pointer;""
                                            data-testid=""article-link-picker-item-{{article.ArticleId}}"">
                                            <td>
                                                <div>
                                                    {{article.Title || ('Unti");
            WriteLiteral(@"tled ' + documentDisplayName.toLowerCase())}}
                                                    <span class=""badge badge-secondary ml-1"" ng-if=""article.IsCurrent"" title=""The {{documentDisplayName}} you are editing cannot link to itself"" data-testid=""article-link-picker-current"">This {{documentDisplayName}}</span>
                                                </div>
                                            </td>
                                            <td>
                                                <span ng-if=""article.Slug"">{{article.Slug}}</span>
                                                <span ng-if=""!article.Slug && article.ArticleId"">{{article.ArticleId}}</span>
                                                <span ng-if=""!article.Slug && !article.ArticleId"" class=""text-danger"">Missing token value</span>
                                            </td>
                                            <td>
                                                <span ng-repeat=""tag in ar");
            WriteLiteral(@"ticle.Tags"" class=""badge badge-secondary mr-1"">{{tag.Name}}</span>
                                            </td>
                                            <td class=""text-right"">
                                                <button type=""button""
                                                        class=""btn btn-success btn-sm""
                                                        ng-disabled=""!article.CanInsert""
                                                        ng-click=""useArticle(article, $event)""
                                                                data-testid=""article-link-picker-use-{{article.ArticleId}}"">
                                                    <i class=""fas fa-fw fa-check""></i> Use
                                                </button>
                                            </td>
                                        </tr>
                                    </tbody>
                                </table>
                            ");
            WriteLiteral("</div>\r\n                            <div class=\"pl-2\">\r\n                                ");
#nullable restore
#line 101 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                           Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Article") {Margin = "mt-1 mb-1", NgModel = "pagination", NgTable = "tableParams"}));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                            </div>
                        </div>
                    </div>
                </div>
            </div>
            <div class=""modal-footer flex-wrap"">
                <div class=""form-group mb-0 mr-3 flex-fill ng-hide"" ng-show=""showDisplayTextOverride && selectedArticle && selectedArticle.CanInsert"">
                    <label");
            BeginWriteAttribute("for", " for=\"", 8526, "\"", 8559, 2);
            WriteAttributeValue("", 8532, 
#nullable restore
#line 107 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                       Model.ModalId

#line default
#line hidden
#nullable disable
            , 8532, 16, false);
            WriteAttributeValue("", 8548, "DisplayText", 8548, 11, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"small font-weight-bold mb-1\">Display Text</label>\r\n                    <input type=\"text\"\r\n                           class=\"form-control form-control-sm\"");
            BeginWriteAttribute("id", "\r\n                           id=\"", 8722, "\"", 8782, 2);
            WriteAttributeValue("", 8755, 
#nullable restore
#line 109 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleLinkPickerModal.cshtml"
                                        Model.ModalId

#line default
#line hidden
#nullable disable
            , 8755, 16, false);
            WriteAttributeValue("", 8771, "DisplayText", 8771, 11, true);
            EndWriteAttribute();
            WriteLiteral(@"
                           ng-model=""displayTextOverride""
                           placeholder=""Defaults to the article title""
                           data-testid=""article-link-picker-display-text"" />
                    <small class=""form-text text-muted"">The stored link resolves by slug even if you override the visible text.</small>
                </div>
                <div class=""btn-group ml-auto"">
                    <button type=""button""
                            class=""btn btn-success""
                            ng-disabled=""!selectedArticle || !selectedArticle.CanInsert""
                            ng-click=""insertSelectedArticle()""
                            data-testid=""article-link-picker-insert-btn"">
                        <i class=""fas fa-fw fa-check""></i> {{insertButtonText}}
                    </button>
                    <button type=""button"" class=""btn btn-primary"" ng-click=""cancelModal()"">
                        <i class=""fas fa-fw fa-xmark""></i> Close
       ");
            WriteLiteral("             </button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardViewModal> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
