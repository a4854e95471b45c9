#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Gallerel.WebClientCore.Extensions;

    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Admin/Tags.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Admin_Tags  : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            #nullable restore
#line (1, 2) - (1, 12) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
ViewBag.Title = "Tags";

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (3,1)-(13,1) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"

Layout = "~/Views/Shared/_Layout.cshtml";


#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n<div class=\"page-title-flex\">\r\n    <div class=\"page-title\">\r\n        <i class=\"far fa-fw fa-hashtag\"></i> Tags\r\n        <div class=\"small\">Manage Tags</div>\r\n    </div>\r\n</div>\r\n<hr />\r\n<div ng-controller=\"tagsController\">\r\n\r\n    ");
#nullable restore
#line (18,6)-(18,810) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = @"Confirm intent to Delete", Icon = @"<i class=""far fa-fw fa-trash-can""></i>", Text = @"Are you sure you want to Delete Tag: <strong>{{selectedTag.Name}}</strong>?", YesClick = @"deleteTag()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (20,6)-(20,819) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = @"Confirm intent to Restore", Icon = @"<i class=""far fa-fw fa-trash-can-arrow-up""></i>", Text = @"Are you sure you want to Restore Tag: <strong>{{selectedTag.Name}}</strong>?", YesClick = @"restoreTag()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (22,6)-(22,860) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalClear", AriaLabelledBy = "confirmModal", Title = @"Confirm intent to Clear", Icon = @"<i class=""far fa-fw fa-empty-set""></i>", Text = @"Are you sure you want to clear all associations for Tag: <strong>{{selectedTag.Name}}</strong>?<br/>This Tag will be removed from every item that carries it. The Tag itself stays. This cannot be undone.", YesClick = @"clearTag()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (24,6)-(24,1113) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal { ConfirmModalId = "ConfirmModalHardDelete", AriaLabelledBy = "confirmModal", Title = @"Confirm intent to permanently Delete", Icon = @"<i class=""far fa-fw fa-trash-xmark""></i>", Text = @"Are you sure you want to permanently Delete Tag: <strong>{{selectedTag.Name}}</strong>?<br/>This operation cannot be undone.", YesClick = @"hardDeleteTag()" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (26,6)-(26,537) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        <div class=\"n-filter-bar\">\r\n            <div class=\"n-filter-grid\">\r\n                <div class=\"n-filter-item n-filter-text\">\r\n                    ");
#nullable restore
#line (31,22)-(31,660) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart { NgModel = "filters" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n                <div class=\"n-filter-item n-filter-auto\">\r\n                    ");
#nullable restore
#line (33,22)-(33,527) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart { NgModel = "filters", DisplayName = "Tags" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line (38,6)-(38,579) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" data-ng-show=\"numberOfItems > 0\">\r\n        <div class=\"table-responsive\">\r\n            <table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0\" template-pagination=\"custom-ng-table/pager.html\">\r\n                <thead>\r\n\t\t\t\t    <tr>\r\n\t\t\t\t\t    ");
#nullable restore
#line (45,23)-(47,10) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf = "filters.includeDeleted" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (48,23)-(48,128) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { IsNameWithChangedCreated = true }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\t\t\t\t\t    ");
#nullable restore
#line (49,23)-(49,122) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TableTh", new Gallerel.WebClientCore.Models.Parts.Tables.TableThPart { Sortable = "", Text = "Used In", Title = "Used In" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n\r\n\t\t\t\t\t\t<th></th>\r\n\t\t\t\t    </tr>\r\n\t\t\t    </thead>\r\n                \r\n                <tbody>\r\n                    <tr ng-repeat=\"tag in $data track by tag.TagId\">\r\n                        <td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n                            <span class=\"badge badge-danger\" ng-show=\"tag.IsDeleted\" title=\"This Tag is deleted\">\r\n                                <i class=\"fal fa-fw fa-trash-can\"></i> Deleted\r\n                            </span>\r\n                            <span class=\"badge badge-success\" ng-show=\"!tag.IsDeleted\" title=\"This Tag is available\">\r\n                                <i class=\"far fa-fw fa-check\"></i> Available\r\n                            </span>\r\n                        </td>\r\n                        <td>\r\n                            <div ng-show=\"!editing[tag.TagId]\">\r\n                                <div class=\"btn btn-light align-middle btn-xxxs\" ng-click=\"startEditing(tag)\" title=\"Edit\"><i class=\"fal fa-fw fa-pen\"></i></div>\r\n                ");
                WriteLiteral("                <span class=\"align-middle\">{{tag.Name}}</span>\r\n                            </div>\r\n                            <div ng-show=\"editing[tag.TagId]\">\r\n                                <input style=\"height:27.78px; max-width:calc(100% - 150px); width:400px;\"\r\n                                       type=\"text\" class=\"form-control d-inline-block align-middle\" ng-model=\"tag.Name\" />\r\n\r\n                                <div class=\"btn-group align-middle\">\r\n                                    <div class=\"btn btn-success btn-xs\" ng-click=\"stopEditing(tag,false)\"><i class=\"far fa-check\"></i> Save</div>\r\n                                    <div class=\"btn btn-danger btn-xs\" ng-click=\"stopEditing(tag,true)\"><i class=\"far fa-xmark\"></i> Cancel</div>\r\n                                </div>\r\n                            </div>\r\n                            ");
#nullable restore
#line (84,29)-(84,85) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(Html.CreatedChangedSort("tag", "tableParams"));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                        </td>\r\n                        <td>\r\n                            <span ng-repeat=\"usage in tag.Usage | limitTo: (limits[tag.TagId]||defaultLimits) as results\">\r\n                                <br ng-show=\"!$first && tag.Usage[$index-1].ItemType != usage.ItemType\" />\r\n                                <a");
            BeginWriteAttribute("ng-href", " ng-href=\"", 7212, "\"", 7331, 6);
            WriteAttributeValue("", 7222, "{{ConfigItemTypeHelper.getEditUrl(usage.ItemType,", 7222, 49, true);
            WriteAttributeValue(" ", 7271, "usage.Id,", 7272, 10, true);
            WriteAttributeValue(" ", 7281, "\'", 7282, 2, true);
#nullable restore
#line (92,114)-(92,145) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
WriteAttributeValue("", 7283, Url.Action("", "Admin"), 7283, 24, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7307, "\',", 7307, 2, true);
            WriteAttributeValue(" ", 7309, "usage.DocumentType)}}", 7310, 22, true);
            EndWriteAttribute();
            WriteLiteral("\r\n                                   target=\"_self\"\r\n                                   title=\"{{usage.Description}}\"\r\n                                   class=\"badge\" ng-class=\"getBadgeClass(usage.Name)\">\r\n                                    <span title=\"{{ConfigItemTypeHelper.getDisplayName(usage.ItemType, usage.DocumentType)}}\"\r\n                                          ng-bind-html=\"ConfigItemTypeHelper.getIcon(usage.ItemType, usage.DocumentType)\"></span>\r\n                                    {{usage.Name}}\r\n                                </a>\r\n                            </span>\r\n                            <span class=\"badge badge-primary item-link\"\r\n                                  ng-show=\"tag.Usage.length > defaultLimits\"\r\n                                  ng-click=\"limits[tag.TagId]=(limits[tag.TagId]==tag.Usage.length) ? defaultLimits : tag.Usage.length\">\r\n                                <span ng-show=\"limits[tag.TagId]==tag.Usage.length\">less <i class=\"far fa-fw fa-chevron-up\"></i></span>\r\n                                <span ng-show=\"limits[tag.TagId]!=tag.Usage.length\">more <i class=\"far fa-fw fa-chevron-down\"></i></span>\r\n                            </span>\r\n                        </td>\r\n                        <td class=\"table-col-action text-right align-middle\">\r\n                            <button class=\"btn btn-primary btn-xs dropdown-toggle\" data-boundary=\"window\" data-toggle=\"dropdown\">\r\n                                Action\r\n                            </button>\r\n\r\n                            <div class=\"dropdown-menu dropdown-menu-right\">\r\n                                <a class=\"dropdown-item item-link\"\r\n                                   data-toggle=\"modal\" data-target=\"#ConfirmModalClear\"\r\n                                   ng-click=\"setSelectedTag(tag)\">\r\n                                    <i class=\"far fa-empty-set\"></i> Clear\r\n                                </a>\r\n                                ");
#nullable restore
#line (126,33)-(126,172) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/MapifyMermaidDropdownMenuPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidDropdownMenuPart("Tag", "tag.TagId")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                                ");
#nullable restore
#line (127,33)-(127,513) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Tables/_RowActions", new Gallerel.WebClientCore.Models.Parts.Tables.RowActionsPart("tag") { HardDeleteModalId = Html.IsAdministrator() ? "ConfirmModalHardDelete" : null }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n                            </div>\r\n                        </td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        ");
#nullable restore
#line (134,9)-(134,148) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("Tag")));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n    </div>\r\n    ");
#nullable restore
#line (136,6)-(136,285) "C:\Source\Gallerel\WebClientCore\Views\Admin\Tags.cshtml"
Write(await Html.PartialAsync("Parts/TableNoResults", new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart { NgModel = "tableData", DisplayName = "Tags", Id = "tags", NumberOfItems = "numberOfItems" }));

#line default
#line hidden
#nullable disable

            WriteLiteral("\r\n</div>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
#nullable disable
    }
}
#pragma warning restore 1591
