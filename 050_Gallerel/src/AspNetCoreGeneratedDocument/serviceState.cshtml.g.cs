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
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_Integrations_LandscapeTemplates_serviceState : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<gallerel-toolbox-repository-item repository-item=\"repositoryItem\" system-group=\"systemGroup\" ng-style=\"{ \'left\':repositoryItem.x, \'top\':repositoryItem.y }\" class=\"toolbox-base toolbox-item repository-item-{{repositoryItem.classid}}\" ng-class=\"{\'direction-receive\':repositoryItem.direction==0||repositoryItem.direction==10,\'direction-send\':repositoryItem.direction==1||repositoryItem.direction==11}\">\r\n    <div class=\"toolbox-item-title\" ng-if=\"repositoryItem.serviceId < 0\" style=\"text-align:left;\">\r\n        <div class=\"input-group\" ng-init=\"repositoryItem.service=null\">\r\n            <div class=\"input-group-select2\">\r\n                <ui-select ng-model=\"repositoryItem.service\" on-select=\"saveService(repositoryItem)\" theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\">\r\n                    <ui-select-match placeholder=\"Select or Create a Service\" allow-clear=\"true\" title=\"{{$select.selected.Name}}\">");
#nullable restore
#line 30 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
                                                                                                                                                                                                                                                                              if(Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("<span class=\"d-inline-block mr-1 align-middle\" ng-if=\"$select.selected != null && ($select.selected.ComponentTypeIconReference || $select.selected.IconReference)\"><component-type-icon type=\"$select.selected\" size=\"14\"></component-type-icon></span>");
#nullable restore
#line 30 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
                                                                                                                                                                                                                                                                                                                                          }

#line default
#line hidden
#nullable disable
            WriteLiteral("{{$select.selected.Name | limitTo:17 }}{{$select.selected.Name.length > 17 ? \'...\' : \'\'}}</ui-select-match>\r\n                    <ui-select-choices ui-disable-choice=\"isServiceUsed(item)\" repeat=\"item in selectDirectorServices.values track by item.ServiceId\" refresh=\"loadServices($select, repositoryItem)\" refresh-delay=\"0\" data-when-scrolled=\"selectDirectorServices.loadMore()\">\r\n                        <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.ServiceId}}</sup></div>\r\n                        <div>\r\n");
#nullable restore
#line 34 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
                                if(Html.IsPartActive(Gallerel.WebClientCore.Helpers.GallerelFeatures.Mapify)) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <span class=\"d-inline-block mr-2 align-middle\" ng-if=\"item.ComponentTypeIconReference || item.IconReference\"><component-type-icon type=\"item\" size=\"16\"></component-type-icon></span>\r\n");
#nullable restore
#line 35 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span>\r\n                        </div>\r\n                    </ui-select-choices>\r\n                    <ui-select-no-choice class=\"d-none\">\r\n                        <div ng-init=\"addServiceOnEnter({select:$select, repositoryItem:repositoryItem})\"></div>\r\n                        <div ng-show=\"isNewNameAvailable\">\r\n                            <div class=\"description small quick-add pull-left\">\r\n                                Service does not exist. Click add to add <strong>{{$select.search}}</strong> as a new Service with direction <span ng-bind-html=\"directionHelper.getSpanIcon(serviceFilters.direction)\"></span> and\r\n                                <span ng-if=\"serviceFilters.system==null\">no System</span>\r\n                                <span ng-if=\"serviceFilters.system!=null\">System <strong>{{serviceFilters.system.Name}}</strong></span>\r\n            ");
            WriteLiteral(@"                </div>
                            <button ng-disabled=""$select.search==''"" ng-click=""selectDirectorServices.add({select:$select, repositoryItem:repositoryItem})"" class=""float-right btn btn-success mt-1""><i class=""fa fa-plus""></i> Add Service</button>
                            <div class=""clearfix""></div>
                        </div>
                        <div ng-show=""!isNewNameAvailable"">
                            <div ng-show=""$select.search!=''"" class=""small text-danger"">
                                Service name is already in use on an other Service
                            </div>
                            <div ng-show=""$select.search==''"" class=""small"">
                                No Services exist on this System, enter a name to add a new Service
                            </div>
                        </div>
                    </ui-select-no-choice>
                </ui-select>
            </div>
            <span class=""input-group-append""><button class=""btn btn-sec");
            WriteLiteral("ondary input-group-addon-btn\" ng-click=\"removeRepositoryItem(repositoryItem)\"><i class=\"fas fa-xmark text-danger\"></i></button></span>\r\n        </div>\r\n    </div>\r\n    <div class=\"toolbox-item-title\" title=\"{{repositoryItem.name}}\" ng-if=\"repositoryItem.serviceId > 0\">\r\n        <span class=\"text\">\r\n            {{repositoryItem.name | limitTo:23 }}{{repositoryItem.name.length > 23 ? \'...\' : \'\'}}\r\n        </span>\r\n        <span class=\"icon mr-2\" ng-bind-html=\"directionHelper.getSpanIcon(repositoryItem.direction)\"></span>\r\n    </div>\r\n    <div class=\"dropdown toolbox-item-title-icon\" ng-if=\"repositoryItem.serviceId > 0\" ng-mouseover=\"serviceActionsMouseEnter(repositoryItem.classid)\" ng-mouseleave=\"serviceActionsMouseLeave(repositoryItem.classid)\">\r\n        <i class=\"far fa-fw fa-gear dropbtn\"></i>\r\n        <div class=\"dropdown-content dropdown-menu\">\r\n");
#nullable restore
#line 57 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
             if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryEditService, _scopedSettings.Settings)) {
                

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"dropdown-item\" title=\"Edit this Service\" ng-click=\"editService(repositoryItem)\"><i class=\"far fa-fw fa-pen-to-square\"></i> Quick Edit</a>\r\n                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 5485, "\"", 5563, 2);
#nullable restore
#line 59 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
WriteAttributeValue("", 5492, Url.Action("","Repository"), 5492, 29, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 59 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
WriteAttributeValue("", 5521, "/Service/{{repositoryItem.serviceId}}/Edit", 5521, 42, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\"><i class=\"far fa-fw fa-pen-to-square\"></i> Go to Edit <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                <a class=\"dropdown-item\" ng-click=\"removeRepositoryItemFromIntegration(repositoryItem)\"><i class=\"far fa-fw fa-trash-can\"></i> Remove</a>\r\n");
#nullable restore
#line 61 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
            }    else if(Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryViewService, _scopedSettings.Settings)) {
                

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"dropdown-item\"");
            BeginWriteAttribute("href", " href=\"", 6079, "\"", 6151, 2);
#nullable restore
#line 63 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
WriteAttributeValue("", 6086, Url.Action("Service","Repository"), 6086, 36, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 63 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
WriteAttributeValue("", 6122, "/{{repositoryItem.serviceId}}", 6122, 29, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-telescope\"></i> View</a>\r\n");
#nullable restore
#line 64 "/home/runner/work/DEVOPS/DEVOPS/291/Gallerel.WebClientCore/Gallerel.WebClientCore/Views/Shared/Repository/Integrations/LandscapeTemplates/serviceState.cshtml"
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
            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
            WriteLiteral("\r\n    <div class=\"toolbox-connector\" ng-class=\"{ \'toolbox-connector-right\':repositoryItem.displayType==0, \'toolbox-connector-left\':repositoryItem.displayType==1 }\" ng-if=\"repositoryItem.serviceId > 0\" id=\"repository-item-relations-point-{{repositoryItem.id}}\">\r\n        <gallerel-toolbox-connector ng-repeat=\"endpoint in repositoryItem.sources\" anchor=\"{{endpoint.anchor}}\" uuid=\"{{endpoint.uuid}}\" endpoint-object=\"endpoint\" repository-item=\"repositoryItem\" settings=\"sourceEndpointStyle\" ng-init=\"repositoryItem.init()\"></gallerel-toolbox-connector>\r\n    </div>\r\n    <div class=\"toolbox-connector\" ng-class=\"{ \'toolbox-connector-right\':repositoryItem.displayType==1, \'toolbox-connector-left\':repositoryItem.displayType==0 }\" ng-if=\"repositoryItem.serviceId > 0\">\r\n        <gallerel-toolbox-connector ng-repeat=\"endpoint in repositoryItem.targets\" anchor=\"{{endpoint.anchor}}\" uuid=\"{{endpoint.uuid}}\" endpoint-object=\"endpoint\" repository-item=\"repositoryItem\" settings=\"targetEndpointStyle\"></gallerel-toolbox-connector>\r\n    </div>\r\n\r\n</gallerel-toolbox-repository-item>\r\n");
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
