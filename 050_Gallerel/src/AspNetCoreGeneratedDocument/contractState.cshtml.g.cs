#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Identity;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable disable
#nullable restore
#line 4 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 5 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 6 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using System.Web;

#line default
#line hidden
#nullable disable
#nullable restore
#line 7 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 9 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
#nullable restore
#line 10 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 11 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 12 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 13 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using System.Net;

#line default
#line hidden
#nullable disable
#nullable restore
#line 14 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 15 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using WebOptimizer;

#line default
#line hidden
#nullable disable
#nullable restore
#line 16 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 17 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable disable
#nullable restore
#line 18 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_Integrations_LandscapeTemplates_contractState : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<gallerel-toolbox-repository-item repository-item=\"repositoryItem\" system-group=\"systemGroup\" ng-style=\"{ \'left\':repositoryItem.x, \'top\':repositoryItem.y }\" class=\"toolbox-base toolbox-item repository-item-{{repositoryItem.classid}} repository-item-contract repository-item-id-{{repositoryItem.id}}\">\r\n    <div class=\"toolbox-item-title\" ng-if=\"repositoryItem.contractId < 0\" style=\"text-align:left;\">\r\n        <div class=\"input-group\" ng-init=\"repositoryItem.contract=null\">\r\n            <div class=\"input-group-select2\">\r\n                    <ui-select on-select=\"saveContract(repositoryItem)\" ng-model=\"repositoryItem.contract\" theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\">\r\n                    <ui-select-match placeholder=\"Select or Create a Contract\" allow-clear=\"true\">");
#nullable restore
#line 22 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
                                                                                                                                                                                                                                                                                              if(Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("<span class=\"d-inline-block mr-1 align-middle\" ng-if=\"$select.selected != null && ($select.selected.ComponentTypeIconReference || $select.selected.IconReference)\"><component-type-icon type=\"$select.selected\" size=\"14\"></component-type-icon></span>");
#nullable restore
#line 22 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
                                                                                                                                                                                                                                                                                                                                          }

#line default
#line hidden
#nullable disable
            WriteLiteral("{{$select.selected.Name | limitTo:17 }}{{$select.selected.Name.length > 17 ? \'...\' : \'\'}}</ui-select-match>\r\n                    <ui-select-choices ui-disable-choice=\"isContractUsed(item)\" repeat=\"item in selectDirectorContracts.values track by item.ContractId\" refresh=\"loadContracts($select, repositoryItem)\" refresh-delay=\"0\" data-when-scrolled=\"selectDirectorContracts.loadMore()\">\r\n                        <div ng-class=\"{ \'is-in-use\': isContractInOtherIntegrations(item)}\">\r\n                            <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.ContractId}}</sup></div>\r\n                            <div>\r\n");
#nullable restore
#line 26 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
                                if(Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <span class=\"d-inline-block mr-2 align-middle\" ng-if=\"item.ComponentTypeIconReference || item.IconReference\"><component-type-icon type=\"item\" size=\"16\"></component-type-icon></span>\r\n");
#nullable restore
#line 27 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <span ng-show=\"isContractInOtherIntegrations(item)\" title=\"This Contract is in use in other Integrations\"><i class=\"far fa-fw fa-circle-info mr-0\"></i></span> <span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span>\r\n                            </div>\r\n                        </div>\r\n                    </ui-select-choices>\r\n                    <ui-select-no-choice class=\"d-none\">\r\n                        <div ng-init=\"addContractOnEnter({select:$select, repositoryItem:repositoryItem})\"></div>\r\n                        <div ng-show=\"isNewNameAvailable\">\r\n                            <div class=\"description small quick-add pull-left\">\r\n                                Contract does not exist. Click add to add <strong>{{$select.search}}</strong> as a new Contract with\r\n                                <span ng-");
            WriteLiteral(@"if=""contractFilters.system==null"">no System</span>
                                <span ng-if=""contractFilters.system!=null"">System <strong>{{contractFilters.system.Name}}</strong></span>
                            </div>
                            <button ng-disabled=""$select.search==''"" ng-click=""selectDirectorContracts.add({select:$select, repositoryItem:repositoryItem})"" class=""float-right btn btn-success mt-1""><i class=""fa fa-plus""></i> Add Contract</button>
                            <div class=""clearfix""></div>
                        </div>
                        <div ng-show=""!isNewNameAvailable"">
                            <div ng-show=""$select.search!=''"" class=""small text-danger"">
                                The Contract name is already in use
                            </div>
                            <div ng-show=""$select.search==''"" class=""small"">
                                No Contracts exist on this System, enter a name to add a new Contract
                       ");
            WriteLiteral("     </div>\r\n                        </div>\r\n                    </ui-select-no-choice>\r\n                </ui-select>\r\n            </div>\r\n            <span class=\"input-group-append\"><button class=\"btn btn-secondary input-group-addon-btn\" ng-click=\"removeRepositoryItem(repositoryItem)\"><i class=\"fas fa-xmark text-danger\"></i></button></span>\r\n        </div>\r\n    </div>\r\n    <div class=\"toolbox-item-title\" title=\"{{repositoryItem.name}}\" ng-if=\"repositoryItem.contractId > 0\">\r\n        <span class=\"text\">\r\n            {{repositoryItem.name | limitTo:23 }}{{repositoryItem.name.length > 23 ? \'...\' : \'\'}}\r\n        </span>\r\n    </div>\r\n\r\n    <div class=\"dropdown toolbox-item-title-icon\" ng-if=\"repositoryItem.contractId > 0\" ng-mouseover=\"serviceActionsMouseEnter(repositoryItem.classid)\" ng-mouseleave=\"serviceActionsMouseLeave(repositoryItem.classid)\">\r\n        <i class=\"far fa-fw fa-handshake dropbtn\"></i>\r\n        <div class=\"dropdown-content dropdown-menu\">\r\n");
#nullable restore
#line 45 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
             if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryEditContract, _scopedSettings.Settings)) {
                

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"dropdown-item\" title=\"Edit this Contract\" ng-click=\"editContract(repositoryItem)\"><i class=\"far fa-fw fa-pen-to-square\"></i> Quick Edit</a>\r\n                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 5483, "\"", 5563, 2);
#nullable restore
#line 47 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
WriteAttributeValue("", 5490, Url.Action("","Repository"), 5490, 29, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
WriteAttributeValue("", 5519, "/Contract/{{repositoryItem.contractId}}/Edit", 5519, 44, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\"><i class=\"far fa-fw fa-pen-to-square\"></i> Go to Edit <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                <a class=\"dropdown-item\" ng-click=\"removeRepositoryItemFromIntegration(repositoryItem)\"><i class=\"far fa-fw fa-trash-can\"></i> Remove</a>\r\n");
#nullable restore
#line 49 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
            }    else if(Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryViewContract, _scopedSettings.Settings)) {
                

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 6080, "\"", 6154, 2);
#nullable restore
#line 51 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
WriteAttributeValue("", 6087, Url.Action("Contract","Repository"), 6087, 37, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 51 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
WriteAttributeValue("", 6124, "/{{repositoryItem.contractId}}", 6124, 30, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-telescope\"></i> View</a>\r\n");
#nullable restore
#line 52 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/contractState.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"            <div class=""dropdown-item dropdown-submenu dropdown-submenu-auto dropright"">
                <div class=""d-flex""><div><i class=""far fa-fw fa-tv-retro""></i> Display</div> <span class=""ml-auto pl-2""><i class=""fas fa-caret-right""></i></span></div>
                <div class=""dropdown-menu dropdown-menu-right dropright"">
                    <a class=""d-flex dropdown-item"" ng-click=""changeRepositoryItemDisplay(repositoryItem, 0)""><div><i class=""far fa-fw fa-arrow-right-from-line""></i> Left to right</div> <span class=""ml-auto pl-2"" ng-show=""repositoryItem.displayType==0""><i class=""far fa-fw fa-check text-success""></i></span></a>
                    <a class=""d-flex dropdown-item"" ng-click=""changeRepositoryItemDisplay(repositoryItem, 1)""><div><i class=""far fa-fw fa-arrow-left-from-line""></i> Right to left</div> <span class=""ml-auto pl-2"" ng-show=""repositoryItem.displayType==1""><i class=""far fa-fw fa-check text-success""></i></span></a>
");
            WriteLiteral(@"                </div>
            </div>
        </div>
    </div>
");
            WriteLiteral("    <div class=\"toolbox-connector\" ng-class=\"{ \'toolbox-connector-right\':repositoryItem.displayType==0, \'toolbox-connector-left\':repositoryItem.displayType==1 }\" ng-if=\"repositoryItem.contractId > 0\" id=\"repository-item-relations-point-{{repositoryItem.id}}\">\r\n        <gallerel-toolbox-connector ng-repeat=\"endpoint in repositoryItem.sources\" anchor=\"{{endpoint.anchor}}\" uuid=\"{{endpoint.uuid}}\" endpoint-object=\"endpoint\" repository-item=\"repositoryItem\" settings=\"sourceEndpointStyle\" ng-init=\"repositoryItem.init()\"></gallerel-toolbox-connector>\r\n    </div>\r\n</gallerel-toolbox-repository-item>\r\n");
        }
        #pragma warning restore 1998
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;

#line default
#line hidden
#nullable disable
#nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;

#line default
#line hidden
#nullable disable
    }
}
#pragma warning restore 1591
