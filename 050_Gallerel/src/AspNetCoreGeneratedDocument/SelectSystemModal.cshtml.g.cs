#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models.Modals;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/Repository/SelectSystemModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_Repository_SelectSystemModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.EditRepositoryItemModal>
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/System/{{item.SystemId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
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
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<!-- MODAL SELECT SYSTEM -->\r\n");
    if (Model != null)
    {
            WriteLiteral("    <div ng-controller=\"selectSystemModalController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 175, "\"", 258, 6);
            WriteAttributeValue("", 185, Model.JSManager, 185, 18, false);
            WriteAttributeValue("", 203, ".setModal(init('", 203, 16, true);
            WriteAttributeValue("", 219, Model.ModalId, 219, 16, false);
            WriteAttributeValue("", 235, "',", 235, 2, true);
            WriteAttributeValue("", 237, Model.JSManager, 237, 18, false);
            WriteAttributeValue("", 255, "));", 255, 3, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n        <div class=\"modal\"");
            BeginWriteAttribute("id", " id=\"", 288, "\"", 307, 1);
            WriteAttributeValue("", 293, Model.ModalId, 293, 14, false);
            EndWriteAttribute();
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 432, "\"", 464, 1);
            WriteAttributeValue("", 450, Model.ModalId, 450, 14, false);
            EndWriteAttribute();
            WriteLiteral(" >\r\n            <div class=\"modal-dialog modal-xl\">\r\n                <div class=\"modal-content\">\r\n                    ");
            Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));
            WriteLiteral("\r\n                    <div class=\"modal-body\">\r\n                        ");
            Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
                        {
                            JSManager = "apiCalls",
                        }));
            WriteLiteral("\r\n                        <div>\r\n                            <div class=\"card\">\r\n                                <div class=\"card-header\">\r\n                                    <nav>\r\n                                        <div class=\"nav nav-tabs card-header-tabs\">\r\n                                            <a class=\"nav-item nav-link active\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 1220, "\"", 1251, 3);
            WriteAttributeValue("", 1227, "#", 1227, 1, true);
            WriteAttributeValue("", 1228, Model.ModalId, 1228, 16, false);
            WriteAttributeValue("", 1244, "add-tab", 1244, 7, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add System</a>\r\n                                            <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 1408, "\"", 1442, 3);
            WriteAttributeValue("", 1415, "#", 1415, 1, true);
            WriteAttributeValue("", 1416, Model.ModalId, 1416, 16, false);
            WriteAttributeValue("", 1432, "select-tab", 1432, 10, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-clipboard-list\"></i> Select existing System</a>\r\n                                        </div>\r\n                                    </nav>\r\n                                </div>\r\n                                <div class=\"tab-content\">\r\n                                    <div");
            BeginWriteAttribute("id", " id=\"", 1747, "\"", 1775, 2);
            WriteAttributeValue("", 1752, Model.ModalId, 1752, 16, false);
            WriteAttributeValue("", 1768, "add-tab", 1768, 7, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\">\r\n                                        ");
            Write(await Html.PartialAsync("Parts/SystemMainPart", Model, new ViewDataDictionary(ViewData) {
                            { "BaseId", Model.ModalId }
                        }));
            WriteLiteral("\r\n                                    </div>\r\n                                    <div");
            BeginWriteAttribute("id", " id=\"", 2055, "\"", 2086, 2);
            WriteAttributeValue("", 2060, Model.ModalId, 2060, 16, false);
            WriteAttributeValue("", 2076, "select-tab", 2076, 10, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\">\r\n\r\n                                        <div class=\"p-3 bg-dark\">\r\n                                            <div class=\"row justify-content-between\">\r\n                                                <div class=\"col-12 col-sm-6 col-xl-4\">\r\n                                                    ");
            Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
                                                {
                                                    NgModel = "tableControl.table.all.filters"
                                                }));
            WriteLiteral("\r\n                                                </div>\r\n                                                <div class=\"col-12 col-sm-6 col-xl-4 mt-2 mt-sm-0\">\r\n                                                    ");
            Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
                                                {
                                                    NgModel = "tableControl.table.all.filters",
                                                    DisplayName = "Systems"
                                                }));
            WriteLiteral("\r\n                                                </div>\r\n                                            </div>\r\n                                        </div>\r\n                                        ");
            Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel
                                        {
                                            JSManager = "tableData",
                                            ShowLoadingNumberOfItemsVariable = "tableControl.table.all.showCount"
                                        }));
            WriteLiteral("\r\n\r\n                                        <div class=\"ng-hide\" ng-show=\"tableControl.table.all.showCount > 0\">\r\n                                            <div class=\"table-responsive\">\r\n                                                <table ng-table=\"tableControl.table.all.ngTable\" class=\"table table-sm table-hover border-bottom\" template-pagination=\"custom-ng-table/pager-card.html\">\r\n                                                    <tbody>\r\n                                                        <tr ng-repeat=\"item in $data\" ng-class=\"{\'bg-secondary\':item.occupied}\">\r\n                                                            <td data-title=\"\'\'\" ng-if=\"tableControl.table.all.filters.includeDeleted\" sortable=\"\'IsDeleted\'\" class=\"table-col-deleted\">\r\n                                                                <span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This System is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n                                                ");
            WriteLiteral("                <span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This System is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-checkbox\" header-class=\"\'table-col-checkbox\'\">\r\n                                                                <div title=\"This System is already in use on the canvas\" class=\"text-success text-left\" ng-show=\"item.occupied\"><i class=\"far fa-fw fa-clipboard-check\"></i></div>\r\n                                                                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\" ng-hide=\"item.occupied\">\r\n                                                                    <input class=\"custom-control-input\" id=\"selectSystemsTableChecked_{{$index}}\" name=\"selectSystemsTableChecked_{{$index}}\" ng-model=\"item.checked\" type=\"checkbox\" ng-change=\"tableControl.checkboxChange(item,");
            WriteLiteral(" false)\" ng-disabled=\"item.occupied\" />\r\n                                                                    <label class=\"custom-control-label\" for=\"selectSystemsTableChecked_{{$index}}\"></label>\r\n                                                                </div>\r\n                                                            </td>\r\n                                                            <td data-title=\"\'Name\'\" sortable=\"\'Name\'\">\r\n");
                                                                 if (true == Html.IsPartActive(GallerelFeatures.Mapify))
                                                                {
            WriteLiteral("                                                                    <span ng-if=\"item.ComponentTypeIconReference || item.IconReference\" class=\"d-inline-block mr-1 align-middle\" title=\"{{item.ComponentTypeName}}\">\r\n                                                                        <component-type-icon type=\"item\" size=\"16\"></component-type-icon>\r\n                                                                    </span>\r\n");
                                                                }
                                                                if (Html.IsPermitted(PermissionObjectTypes.SystemSettings, this._scopedSettings.Settings))
                                                                {
            WriteLiteral("                                                                    ");
                __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "6ee1be3c7c119324220dc4cbbd058ba04f1a5935c79a96acbd47aeb6053446c317429", async() => {
                        WriteLiteral("{{item.Name}}");
                    }
                    );
                    __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
                    __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
                    __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                    {
                        await __tagHelperExecutionContext.SetOutputContentAsync();
                    }
                    Write(__tagHelperExecutionContext.Output);
                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                    WriteLiteral("\r\n");
                                                                }
                                                                else
                                                                {
            WriteLiteral("                                                                    <span>{{item.Name}}</span>\r\n");
                                                                }
            WriteLiteral("                                                            </td>\r\n                                                            <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                                <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                            </td>\r\n                                                            <td class=\"table-col-action text-right align-middle pr-3 \">\r\n                                                                <button class=\"btn btn-success btn-xs\" ng-hide=\"item.occupied\" ng-click=\"saveWithUseButton(item)\"><i class=\"fas fa-fw fa-check\"></i> Use</button>\r\n                                                            </td>\r\n                                                        </tr>\r\n                                                    </tbody>\r\n                                                </table>\r\n                                            </div>\r\n             ");
            WriteLiteral("                               <div class=\"pl-2\">\r\n                                                ");
                                           Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Gallerel.WebClientCore.Models.Parts.Tables.TablePaginationCountPart("System")
                                                {
                                                    NgModel = "tableControl.table.all.pagination",
                                                    NgTable = "tableControl.table.all.ngTable"
                                                }));
            WriteLiteral("\r\n                                            </div>\r\n                                        </div>\r\n                                        ");
                                                   Write(await Html.PartialAsync("Parts/TableNoResults",
                                                            new Gallerel.WebClientCore.Models.Parts.TableNoResultsPart
                                                            {
                                                                NgModel = "tableData",
                                                                DisplayName = "Systems",
                                                                Id = "systems",
                                                                NumberOfItems = "tableControl.table.all.showCount"
                                                            }));
            WriteLiteral("\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"modal-footer\">\r\n                        <div class=\"btn-group\">\r\n                            <button");
            BeginWriteAttribute("ng-show", " ng-show=\"", 9625, "\"", 9668, 2);
            WriteAttributeValue("", 9635, Model.JSManager, 9635, 18, false);
            WriteAttributeValue("", 9653, ".selectMode===1", 9653, 15, true);
            EndWriteAttribute();
            WriteLiteral(" ng-disabled=\"settingsPristine === true\" class=\"btn btn-success\" ng-click=\"saveAndClose()\"><i class=\"fas fa-fw fa-check\"></i> Add &amp; Use</button>\r\n                            <button");
            BeginWriteAttribute("ng-show", " ng-show=\"", 9854, "\"", 9897, 2);
            WriteAttributeValue("", 9864, Model.JSManager, 9864, 18, false);
            WriteAttributeValue("", 9882, ".selectMode===2", 9882, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 9898, "\"", 9954, 4);
            WriteAttributeValue("", 9912, Model.JSManager, 9912, 18, false);
            WriteAttributeValue("", 9930, ".items.selected", 9930, 15, true);
            WriteAttributeValue(" ", 9945, "===", 9946, 4, true);
            WriteAttributeValue(" ", 9949, "null", 9950, 5, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"btn btn-success rounded-left\" ng-click=\"saveAndClose()\"><i class=\"fas fa-fw fa-check\"></i> Use</button>\r\n                            <button class=\"btn btn-primary\" ng-click=\"modal.close()\"><i class=\"fas fa-fw fa-times\"></i> Cancel</button>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
    }
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.EditRepositoryItemModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
