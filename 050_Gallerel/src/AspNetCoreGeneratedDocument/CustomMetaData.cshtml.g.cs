#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Models = global::Gallerel.WebClientCore.Models;
#nullable restore
#line 1 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Helpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Repository/CustomMetaData.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Repository_CustomMetaData : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.Libraries.Model.Config.CustomMetaData>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\r\n");
#nullable restore
#line 3 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
  
	ViewBag.Title = Model.Name;
	ViewBag.SupportMermaid = true;
	Layout = "~/Views/Shared/_layout.cshtml";


#line default
#line hidden
#nullable disable
WriteLiteral("\r\n<div class=\"container-fluid mt-3\" ng-controller=\"customMetaDataViewController\"");
BeginWriteAttribute("ng-init", " ng-init=\"", 334, "\"", 373, 3);
WriteAttributeValue("", 344, "init(", 344, 5, true);
#nullable restore
#line 9 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 349, Model.CustomMetaDataId, 349, 23, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 372, ")", 372, 1, true);
EndWriteAttribute();
WriteLiteral(">\r\n\t");
#nullable restore
#line 10 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
Write(await Html.PartialAsync("Parts/IsDeletedPartView", Model));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n    <div class=\"card\">\r\n        <div class=\"card-header\">\r\n            <div class=\"float-right\" n-compact-toolbar>\r\n");
#nullable restore
#line 13 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                 if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.CustomMetaData, _scopedSettings.Settings)) {

#line default
#line hidden
#nullable disable
WriteLiteral("                    <a class=\"btn btn-sm btn-success printbtn\"");
BeginWriteAttribute("href", " href=\"", 777, "\"", 857, 4);
#nullable restore
#line 14 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 784, Url.Action("","Repository"), 784, 29, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 813, "/CustomMetaData/", 813, 16, true);
#nullable restore
#line 14 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 829, Model.CustomMetaDataId, 829, 23, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 852, "/edit", 852, 5, true);
EndWriteAttribute();
WriteLiteral(" title=\"Edit\">\r\n                        <i class=\"far fa-fw fa-pencil\"></i><span class=\"n-btn-label\"> Edit</span>\r\n                    </a>\r\n");
#nullable restore
#line 16 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                 }

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t");
#nullable restore
#line 17 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Models.Parts.MapifyMermaidButtonsPart( "CustomMetaData", Model.CustomMetaDataId.ToString() ){ ButtonClass = "btn-sm printbtn"}));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                <div class=\"btn btn-sm btn-primary printbtn\" onclick=\"window.print()\" title=\"Print\">\r\n                    <i class=\"far fa-fw fa-print\"></i><span class=\"n-btn-label\"> Print</span>\r\n                </div>\r\n            </div>\r\n            <h3 class=\"my-0\"><i class=\"far fa-fw fa-tags\"></i>  ");
#nullable restore
#line 22 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                                                        Write(Html.AngularSafe(Model.Name));

#line default
#line hidden
#nullable disable
WriteLiteral("</h3>\r\n        </div>\r\n        <div class=\"card-body\">\r\n");
#nullable restore
#line 25 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
             if (!string.IsNullOrEmpty(Model.Description)){

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t<div class='repository-item-description'>\r\n\t\t\t\t\t<span title='Description'><i class='far fa-fw fa-quote-right'></i></span>\r\n\t\t\t\t\t<span style=\"white-space:pre-wrap\">");
#nullable restore
#line 28 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                                                 Write(Html.AngularSafe(Model.Description));

#line default
#line hidden
#nullable disable
WriteLiteral("</span>\r\n\t\t\t\t</div>\r\n");
#nullable restore
#line 30 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
             }

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n");
#nullable restore
#line 32 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
             if (!string.IsNullOrEmpty(Model.WebSite)){

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t<div class='repository-item-other'>\r\n                    <span title='Web Site'><i class='far fa-fw fa-globe'></i></span>\r\n                    <a");
BeginWriteAttribute("href", " href=\"", 2095, "\"", 2143, 1);
#nullable restore
#line 35 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 2102, Html.AngularSafeAttribute(Model.WebSite), 2102, 41, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(" target=\"_blank\">");
#nullable restore
#line 35 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                                                 Write(Html.AngularSafe(Model.WebSite));

#line default
#line hidden
#nullable disable
WriteLiteral(" <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                </div>\r\n");
#nullable restore
#line 37 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
             }

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t");
#nullable restore
#line 39 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
       Write(Model.FormatTags("repository-item-other"));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\r\n            <div class=\"repository-item-other\">\r\n                <span>Repository Types:</span>\r\n                <span>\r\n\t\t\t\t\t<span ng-hide=\"true\" class=\"badge badge-secondary\">...</span>\r\n");
#nullable restore
#line 44 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                     foreach (Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes e in Enum.GetValues(typeof(Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes)))
                    {
						if(e!= Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.None && e!= Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.All)
						{
							
							int numericValue = (int)e;

							if((Model.RepositoryTypes & e) != 0)
							{

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t\t\t\t<span class=\"badge badge-secondary ng-hide\" ng-show=\"true\">\r\n\t\t\t\t\t\t\t\t<span");
BeginWriteAttribute("title", " title=\"", 3017, "\"", 3077, 3);
WriteAttributeValue("", 3025, "{{CustomMetaDataRepositoryTypeHelper.getName(", 3025, 45, true);
#nullable restore
#line 53 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 3070, numericValue, 3070, 4, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 3074, ")}}", 3074, 3, true);
EndWriteAttribute();
BeginWriteAttribute("ng-bind-html", "\r\n\t\t\t\t\t\t\t\t\t\tng-bind-html=\"", 3078, "\"", 3152, 3);
WriteAttributeValue("", 3104, "CustomMetaDataRepositoryTypeHelper.getIcon(", 3104, 43, true);
#nullable restore
#line 54 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 3147, numericValue, 3147, 4, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 3151, ")", 3151, 1, true);
EndWriteAttribute();
WriteLiteral("></span> \r\n");
#nullable restore
#line 55 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
								if((Model.RepositoryTypesRequired & e) != 0)
								{

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-lock\" title=\"Required\"></i>\r\n");
#nullable restore
#line 57 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
								}

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t\t\t\t\t<span>{{CustomMetaDataRepositoryTypeHelper.getName(");
#nullable restore
#line 58 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
Write(numericValue);

#line default
#line hidden
#nullable disable
WriteLiteral(")}}</span>\r\n\t\t\t\t\t\t\t</span>\r\n");
#nullable restore
#line 60 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
							}
						}
					}

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t</span>\r\n            </div>\r\n\t\t\t\r\n");
#nullable restore
#line 64 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
               if(Model.DataType == Gallerel.Libraries.Model.Config.CustomMetaDataType.Select_Value || Model.DataType == Gallerel.Libraries.Model.Config.CustomMetaDataType.Tags) {

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t<div class=\"repository-item-other mt-3\">\r\n\t\t\t\t\t");
#nullable restore
#line 66 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
               Write(await Html.PartialAsync("Cards/CustomValuesCard", 
					new Models.Cards.CustomValueEditCard
					{  
						NgShow = "true",
						Title = "Values", 
                        JSManager = "customValuesManager",
                        NgModel = "customMetaData",
						NgShowEdit = "false",
						ShowDelete =false
                    }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t</div>\r\n");
#nullable restore
#line 76 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
				}
				else if(Model.DataType == Gallerel.Libraries.Model.Config.CustomMetaDataType.Table) {

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t<div class=\"repository-item-other mt-3\">\r\n\t\t\t\t\t");
#nullable restore
#line 78 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
               Write(await Html.PartialAsync("Parts/CustomMetaDataDefaultTableLayout", 
					new Models.Parts.CustomMetaDataDefaultTableLayoutPart
					{  
                        NgModel = "tableValue",
                        ShowButtons = false
                    }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t</div>\r\n");
#nullable restore
#line 84 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
				}

#line default
#line hidden
#nullable disable
WriteLiteral("        </div>\r\n    </div>\r\n\t<div class=\"card mt-3 ng-hide\" ng-show=\"true\">\r\n\t\t<div class=\"card-header bg-dark\">\r\n\t\t\t<div class=\"text-white mb-2\">\r\n\t\t\t\t<i class=\"far fa-fw fa-link-simple\"></i> Relations\r\n\t\t\t\t<div class=\"small text-white-50\">Lists all items that use this Custom Metadata</div>\r\n\t\t\t</div>\r\n\t\t\t<div class=\"row\">\r\n\t\t\t\t<div class=\"col-12 col-sm-6 col-lg-3\">\r\n\t\t\t\t\t");
#nullable restore
#line 94 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/Filter", 
					new Models.Parts.Filters.FilterPart
					{  
                        NgModel = "filters"
                    }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t</div>\r\n\t\t\t\t<div class=\"col-12 col-sm-6 col-lg-3\">\r\n\t\t\t\t\t");
#nullable restore
#line 99 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
               Write(await Html.PartialAsync("Parts/Filters/CustomMetaDataRepositoryType", 
					new Models.Parts.Filters.Base.SelectDirectorPart("Repository Type")
					{  
                        NgModel = "filters",
                        SelectDirector = "CustomMetaDataRepositoryTypeHelper"
                    }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t</div>\r\n\t\t\t\t<div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-sm-0\">\r\n\t\t\t\t\t<div class=\"d-flex flex-row\">\r\n\t\t\t\t\t\t<!-- checkbox-like values -->\r\n\t\t\t\t\t\t<div style=\"width:1%; flex-grow:1;\" ng-if=\"filters.customMetaDatas[0].CustomMetaData!=null\">\r\n\t\t\t\t\t\t\t<ui-select class=\"w-100\"\r\n\t\t\t\t\t\t\t\t\t   multi-select-checker \r\n\t\t\t\t\t\t\t\t\t   multiple\r\n\t\t\t\t\t\t\t\t\t   multi-select-checker-tagging=\"filters.customMetaDatas[0].CustomMetaData.DataType==12 ? 'taggingNumber' : ((filters.customMetaDatas[0].CustomMetaData.DataType!=3 && filters.customMetaDatas[0].CustomMetaData.DataType!=5) ? 'tagging' : '')\"\r\n\t\t\t\t\t\t\t\t\t   ng-model=\"filters.customMetaDatas[0].Values\"\r\n\t\t\t\t\t\t\t\t\t   theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin ng-hide\">\r\n\t\t\t\t\t\t\t\t<ui-select-match class=\"w-100\" placeholder=\"Input Search Value\" allow-clear=\"true\">\r\n\t\t\t\t\t\t\t\t\t{{($item || $select.selected).Value}}\r\n\t\t\t\t\t\t\t\t</ui-select-match>\r\n\t\t\t\t\t\t\t\t<ui-select-choices repeat=\"item2 in filters.customMetaData");
WriteLiteral("s[0].CustomMetaData.CustomValues | filter:filterCustomValues($select.search) track by item2.CustomValueId\">\r\n\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item2.Value | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t<ui-select-no-choice class=\"d-none\">\r\n\t\t\t\t\t\t\t\t\tCould not find Values <span ng-show=\"$select.search!=''\">like</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n\t\t\t\t\t\t\t\t</ui-select-no-choice>\r\n\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t<div ng-if=\"!filters.customMetaDatas\" style=\"width:1%; flex-grow:1; height:48px;\" class=\"form-control bg-secondary\"><small class=\"text-black-50\">Select Custom Metadata</small></div>\r\n\r\n\t\t\t\t\t\t<div class=\"bg-secondary mx-1 px-1 d-flex flex-column justify-content-center\" style=\"border-radius:0.2rem;\">\r\n\t\t\t\t\t\t\t<div class='custom-control custom-checkbox'>\r\n\t\t\t\t\t\t\t\t<input type='checkbox' class='custom-control-input' \r\n\t\t\t\t\t\t\t\t\t   id=\"CustomMetaDataFilterCheckbox1\"\r\n\t\t\t\t\t\t\t\t\t   ng-disabled=\"!filters.customMetaDatas[0].CustomMetaData\"\r\n\t\t\t\t\t\t\t\t\t   ng-click=\"optionChange(filters.customMetaDatas[0],OPTIONS.INVERT)\" \r\n\t\t\t\t\t\t\t\t\t   ng-checked='optionEnabled(filters.customMetaDatas[0],OPTIONS.INVERT)'>\r\n\t\t\t\t\t\t\t\t<label class='custom-control-label' for=\"CustomMetaDataFilterCheckbox1\" \r\n\t\t\t\t\t\t\t\t\t   title=\"Invert condition\"><i class='far fa-fw fa-not-equal'></i></label>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"small text-white-50 mt-1\"\r\n\t\t\t\t\t\t ng-if=\"filters.customMetaDatas[0].CustomMetaData && filters.customMetaDatas[0].CustomMetaData.DataType==12\">\r\n\t\t\t\t\t\tNumbers only, for example 42 or -1.5\r\n\t\t\t\t\t</div>\r\n\t\t\t\t\t<div class=\"small text-white-50\">Filter on value</div>\r\n\t\t\t\t</div>\r\n");
#nullable restore
#line 142 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
				if (Html.IsAdministrator()) {

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t\t<div class=\"col-12 col-sm-6 col-lg-3 mt-2 mt-sm-0\">\r\n\t\t\t\t\t\t");
#nullable restore
#line 144 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                   Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Models.Parts.Filters.IncludeDeletedPart() { NgModel = "filters", DisplayName = "items" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t\t</div>\r\n");
#nullable restore
#line 146 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                }

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t</div>\r\n\t\t</div>\r\n\t\t");
#nullable restore
#line 148 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
   Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new Models.Panels.ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t<div class=\"ng-hide\" ng-show=\"pagination.TotalNumberOfItemsAvailable > 0\">\r\n\t\t\t<div class=\"table-responsive\">\r\n\t\t\t\t<table ng-table=\"tableParams\" class=\"table table-hover table-sm table-sm-header-light border border-top-0 table-monitor-status\" \r\n\t\t\t\t\t   template-pagination=\"custom-ng-table/pager-card.html\">\r\n\t\t\t\t\t<thead>\r\n\t\t\t\t\t\t<tr>\r\n\t\t\t\t\t\t\t");
#nullable restore
#line 153 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new Models.Parts.Tables.TableThPart() { Sortable = "IsDeleted", Text = "", Title = "Is Deleted", NgIf="filters.includeDeleted" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t\t\t\t");
#nullable restore
#line 154 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new Models.Parts.Tables.TableThPart() { Sortable = "Name", Text = "Name", Title="Name" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t\t\t\t");
#nullable restore
#line 155 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                       Write(await Html.PartialAsync("Parts/Tables/TableTh", new Models.Parts.Tables.TableThPart() { Sortable = "Description", Text = "Description", Title="Description", Class="d-none sortable d-lg-table-cell text-nowrap" }));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t\t\r\n\t\t\t\t\t\t\t<th>Values</th>\r\n\r\n\t\t\t\t\t\t\t<!-- action -->\r\n\t\t\t\t\t\t\t<th></th>\r\n\t\t\t\t\t\t</tr>\r\n\t\t\t\t\t</thead>\r\n\t\t\t\t\t<tbody>\r\n\t\t\t\t\t\t<tr ng-repeat=\"item in $data track by item.RepositoryType + '_' + item.Id\">\r\n\t\t\t\t\t\t\t<td ng-if=\"filters.includeDeleted\" class=\"table-col-deleted\">\r\n\t\t\t\t\t\t\t\t<span class=\"badge badge-danger\" ng-show=\"item.IsDeleted\" title=\"This Item is deleted\"><i class=\"fal fa-fw fa-trash-can\"></i> Deleted</span>\r\n\t\t\t\t\t\t\t\t<span class=\"badge badge-success\" ng-show=\"!item.IsDeleted\" title=\"This Item is available\"><i class=\"far fa-fw fa-check\"></i> Available</span>\r\n\t\t\t\t\t\t\t</td>\r\n\t\t\t\t\t\t\t<td class=\"table-col-break-all\">\r\n\t\t\t\t\t\t\t\t<span title=\"{{CustomMetaDataRepositoryTypeHelper.getName(item.RepositoryType)}}\" \r\n\t\t\t\t\t\t\t\t\t  class=\"align-middle\"\r\n\t\t\t\t\t\t\t\t\t  ng-bind-html=\"CustomMetaDataRepositoryTypeHelper.getIcon(item.RepositoryType)\"></span>\r\n\r\n");
#nullable restore
#line 169 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                                  
									var l = new List<Tuple<Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes, string>> {
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Integration, "Integration"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Service, "Service"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.MessageType, "MessageType"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.EndPoint, "EndPoint"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.System, "System"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Contract, "Contract"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Resource, "Resource"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Article, "Article"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.BPM, "BPM"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Domain, "Domain"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Map, "Map"),
									Tuple.Create(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.C4Diagram, "C4Diagram"),
								};
									var i = 1;
								
#line default
#line hidden
#nullable disable
#nullable restore
#line 189 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                                 foreach (var type in l)
                                {

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t\t\t\t\t\t<span");
BeginWriteAttribute("ng-if", " ng-if=\"", 12128, "\"", 12172, 2);
WriteAttributeValue("", 12136, "item.RepositoryType==", 12136, 21, true);
#nullable restore
#line 191 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
WriteAttributeValue("", 12157, i, 12157, 15, false);

#line default
#line hidden
#nullable disable
EndWriteAttribute();
WriteLiteral(">\r\n                                        ");
#nullable restore
#line 192 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
                                   Write(Html.NameViewEditUrl(Url,_scopedSettings.Settings,type.Item1,"item","{{item.Id}}","{{item.Name}}",null,type.Item2));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t\t\t\t\t\t\t</span>\r\n");
#nullable restore
#line 194 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
									i <<= 1;
                                }

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\t\t\t\t\t</td>\r\n\t\t\t\t\t\t\t<td class=\"d-none d-lg-table-cell\">\r\n\t\t\t\t\t\t\t\t<div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n\t\t\t\t\t\t\t</td>\r\n\t\t\t\t\t\t\t\r\n\t\t\t\t\t\t\t<td>\r\n\t\t\t\t\t\t\t\t<div class=\"badge btn-secondary mr-1 my-05 text-left\" ng-repeat=\"item2 in item.CustomMetaDatas[0].CustomValues\">\r\n\t\t\t\t\t\t\t\t\t<div valrito-read-more valrito-text=\"{{item2.Value}}\" valrito-line-limit=\"1\" valrito-limit=\"64\"></div>\r\n\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t</td>\r\n\t\t\t\t\t\t</tr>\r\n\t\t\t\t\t</tbody>\r\n\t\t\t\t</table>\r\n\t\t\t</div>\r\n\t\t\t<div class=\"pl-2\">\r\n\t\t\t\t");
#nullable restore
#line 204 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
           Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new Models.Parts.Tables.TablePaginationCountPart("Relation")));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n\t\t\t</div>\r\n\t\t</div>\r\n\t\t");
#nullable restore
#line 206 "D:\gallerel\apiServerCore\Gallerel.WebClientCore\Views\Repository\CustomMetaData.cshtml"
   Write(await Html.PartialAsync("Parts/TableNoResults", 
			new Models.Parts.TableNoResultsPart 
			{
				NgModel = "tableData", DisplayName = "Items", Id = "", NumberOfItems = "pagination.TotalNumberOfItemsAvailable"
			}));

#line default
#line hidden
#nullable disable
WriteLiteral("\t\t\r\n\t</div>\r\n</div>\r\n\r\n");
        }
        #pragma warning restore 1998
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.Libraries.Model.Config.CustomMetaData> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
