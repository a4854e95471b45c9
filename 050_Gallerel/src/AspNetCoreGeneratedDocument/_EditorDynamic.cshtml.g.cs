#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (4,2)-(19,5) "Views/_ViewImports.cshtml"
using System;

using System.Runtime;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Dynamic;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;


using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Primitives;
#nullable restore
#line (9,2)-(18,5) "Views/_ViewImports.cshtml"
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.WebClientCore;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Panels;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Services;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/CustomMetaDatas/_EditorDynamic.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository_CustomMetaDatas__EditorDynamic : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.CustomMetaDatasEditorViewModel>
    {
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,1)-(3,27) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
  
    // Hide controls the caller cannot use: the new/edit panel needs CUSTOM_METADATA_CREATE_OR_MODIFY, adding an existing Custom Metadata needs CUSTOM_METADATA_MODIFY_DEFINITION.
    var canCreateOrModify = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.CUSTOM_METADATA_CREATE_OR_MODIFY, _scopedSettings.Settings);
    var canModifyDefinitions = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.CUSTOM_METADATA_MODIFY_DEFINITION, _scopedSettings.Settings);
    var canUseInlineMenu = canCreateOrModify || canModifyDefinitions;
    var ngDisabled = Html.InputNgDisabled(Model.PermittedCreateOrModify).ToString();
    var ngHide = Html.InputNgHide(Model.PermittedCreateOrModify).ToString();
    var canModify = Html.InputNgShowExpression(Model.PermittedCreateOrModify);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<div ng-controller=\"customMetaDataEditorController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 1427, "\"", 1508, 3);
            WriteAttributeValue("", 1437, "init(customMetaDataManager,", 1437, 27, true);
            WriteAttributeValue(" ", 1464, 
#nullable restore
#line (13,161)-(13,236) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
canUseInlineMenu ? "true" : "false"

#line default
#line hidden
#nullable disable
            , 1465, 42, false);
            WriteAttributeValue("", 1507, ")", 1507, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n");
#nullable restore
#line (15,5)-(18,12) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
    if (canUseInlineMenu)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"d-flex flex-wrap justify-content-end mb-2 n-flex-gap-1\" n-compact-toolbar>\r\n");
#nullable restore
#line (17,13)-(20,20) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            if (canCreateOrModify)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"btn btn-sm btn-success\" data-testid=\"cmd-add-btn\" title=\"Create a new Custom Metadata\"\r\n                        ng-click=\"editor.inlineDefHost.initAdd()\">\r\n                    <i class=\"far fa-fw fa-plus\"></i> New<span class=\"n-btn-label\"> Custom Metadata</span>\r\n                </button>\r\n");
#nullable restore
#line (24,13)-(30,20) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            }

            if (canModifyDefinitions)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"btn btn-sm btn-success ng-hide\" data-testid=\"cmd-add-existing-btn\" ng-show=\"editor.repositoryTypeBit > 0\"\r\n                        title=\"Add a Custom Metadata that already exists to {{CustomMetaDataRepositoryTypeHelper.getNamePlural(editor.repositoryTypeBit)}}\"\r\n                        ng-click=\"editor.inlineDefHost.initAddExisting()\">\r\n                    <i class=\"far fa-fw fa-plus\"></i> Add Existing<span class=\"n-btn-label\"> To {{CustomMetaDataRepositoryTypeHelper.getNamePlural(editor.repositoryTypeBit)}}</span>\r\n                </button>\r\n");
#nullable restore
#line (31,13)-(34,20) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n");
#nullable restore
#line (35,5)-(36,12) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
    }

#line default
#line hidden
#nullable disable
#nullable restore
#line (37,5)-(84,12) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
    if (canUseInlineMenu)
    {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div ng-show=\"editor.inlineDefHost.visible\" class=\"card card-body bg-light mb-3 ng-hide\" data-testid=\"inline-cmd-definition-editor\"\r\n             n-custom-meta-data-inline-editor=\"editor.inlineDefHost\">\r\n            <h6 class=\"mb-3\">\r\n                <span ng-hide=\"editor.inlineDefHost.existing\"><i class=\"fad fa-fw fa-pen-to-square\"></i> New / Edit Custom Metadata Definition</span>\r\n                <span class=\"ng-hide\" ng-show=\"editor.inlineDefHost.existing\"><i class=\"fad fa-fw fa-plus\"></i> Add Existing Custom Metadata To {{CustomMetaDataRepositoryTypeHelper.getNamePlural(editor.repositoryTypeBit)}}</span>\r\n            </h6>\r\n");
            WriteLiteral("            ");
#nullable restore
#line (44,13)-(48,16) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            Write(await Html.PartialAsync("Panels/ApiMessagePanel",
                                    new ApiMessagePanel { JSManager = "editor.inlineDefHost.apiCalls" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (49,13)-(75,16) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            if (canModifyDefinitions)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"form-group ng-hide\" ng-show=\"editor.inlineDefHost.existing\" data-testid=\"cmd-add-existing-picker\">\r\n                    <label>Custom Metadata *</label>\r\n                    <ui-select ng-model=\"editor.inlineDefHost.existing.selected\" ng-change=\"editor.inlineDefHost.existingPicked()\" theme=\"bootstrap\"\r\n                               ng-disabled=\"editor.inlineDefHost.saving\">\r\n                        <ui-select-match placeholder=\"Select a Custom Metadata\">\r\n                            <span>\r\n                                <span class=\"mr-2\" ng-if=\"$select.selected\" ng-bind-html=\"CustomMetaDataHelper.getIcon($select.selected.DataType)\"></span> {{$select.selected.Name}}\r\n                            </span>\r\n                        </ui-select-match>\r\n                        <ui-select-choices repeat=\"choice in editor.inlineDefHost.existing.choices | filter: { Name: $select.search } | orderBy:'Name' track by choice.CustomMetaDataId\">\r\n                            <div class=\"float-right align-top\"><sup ");
            WriteLiteral("class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{choice.CustomMetaDataId}}</sup></div>\r\n                            <div>\r\n                                <span class=\"mr-2\" ng-bind-html=\"CustomMetaDataHelper.getIcon(choice.DataType)\"></span>\r\n                                <span ng-bind-html=\"choice.Name | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{choice.Description}}\" class=\"ui-select-longwords\"></span>\r\n                            </div>\r\n                        </ui-select-choices>\r\n                    </ui-select>\r\n                    <div class=\"small text-black-50 mt-1\" ng-show=\"editor.inlineDefHost.existing.loading\"><i class=\"fas fa-spinner fa-spin\"></i> Loading...</div>\r\n                    <div class=\"small text-black-50 mt-1 ng-hide\" data-testid=\"cmd-add-existing-none\"\r\n                         ng-show=\"!editor.inlineDefHost.existing.loading && editor.inlineDefHost.existing.choices.length === 0\">\r\n                        Every Custom Metadata already applies to {{Custom" +
                    "MetaDataRepositoryTypeHelper.getNamePlural(editor.repositoryTypeBit)}}.\r\n                    </div>\r\n                    <div class=\"small text-black-50 mt-1 ng-hide\" ng-show=\"editor.inlineDefHost.existing.choices.length > 0\">\r\n                        Lists the Custom Metadata that do not apply to {{CustomMetaDataRepositoryTypeHelper.getNamePlural(editor.repositoryTypeBit)}} yet. Saving adds {{CustomMetaDataRepositoryTypeHelper.getNamePlural(editor.repositoryTypeBit)}} to its Repository Types.\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line (76,13)-(79,20) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div ng-show=\"editor.inlineDefHost.formVisible\">\r\n                ");
#nullable restore
#line (81,17)-(83,31) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
                Write(await Html.PartialAsync("Repository/CustomMetaDatas/_DefinitionForm",
                                        new CustomMetaDataDefinitionFormPart { ManagerExpr = "editor.defBridge", Inline = true }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                <div class=""small text-black-50""><i>Fields marked with * are mandatory</i></div>
            </div>
            <div class=""d-flex justify-content-end mt-2"">
                <button type=""button"" class=""btn btn-sm btn-success mr-2"" data-testid=""inline-cmd-save-btn"" ng-show=""editor.inlineDefHost.formVisible""
                        ng-click=""editor.inlineDefHost.save()"" ng-disabled=""editor.inlineDefHost.pristine || !editor.defBridge.isValid() || editor.inlineDefHost.saving"">
                    <i class=""far fa-fw fa-floppy-disk""></i> Save
                </button>
                <button type=""button"" class=""btn btn-sm btn-secondary"" data-testid=""inline-cmd-cancel-btn"" ng-click=""editor.inlineDefHost.cancel()"">
                    <i class=""far fa-fw fa-xmark""></i> Cancel
                </button>
            </div>
        </div>
");
#nullable restore
#line (95,5)-(96,12) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div ng-show=\"editor.loading\" class=\"text-center p-3\"><i class=\"fas fa-spinner fa-spin\"></i> Loading...</div>\r\n    <div ng-show=\"!editor.loading && editor.customMetaDatas.length === 0\" class=\"alert alert-light mb-0\">\r\n        No Custom Metadata definitions are configured.\r\n    </div>\r\n\r\n");
            WriteLiteral("    <div ng-repeat=\"cmd in editor.customMetaDatas | orderBy:\'Name\'\" id=\"cmdGroup_{{cmd.CustomMetaDataId}}\" data-cmd-row=\"{{cmd.CustomMetaDataId}}\" class=\"form-group\" ng-form=\"cmdForm{{cmd.CustomMetaDataId}}\">\r\n        <div class=\"d-flex align-items-center mb-1 n-flex-gap-1\">\r\n            <label class=\"mb-0 flex-grow-1\" for=\"cmdField_{{cmd.CustomMetaDataId}}\">\r\n                <span class=\"badge badge-light-alt p-2 text-80\" ng-bind-html=\"CustomMetaDataHelper.getIcon(cmd.DataType)\"></span>\r\n                {{cmd.Name}}\r\n                <span ng-show=\"cmd._isMandatory\" class=\"text-danger\" title=\"Required\">*</span>\r\n            </label>\r\n");
            WriteLiteral("            ");
#nullable restore
#line (114,13)-(122,16) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            Write(await Html.PartialAsync("Parts/_SplitOrientationButton", new SplitOrientationButtonPart
            {
                Style = SplitOrientationButtonStyle.Link,
                NgClick = "editor.fieldSplits[cmd.CustomMetaDataId].toggleOrientation()",
                NgShow = "editor.fieldSplits[cmd.CustomMetaDataId]"
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <a class=\"item-link\" ng-repeat=\"button in editor.fieldButtons[cmd.CustomMetaDataId]\" title=\"{{button.title}}\"");
            BeginWriteAttribute("ng-show", "\r\n               ng-show=\"", 10081, "\"", 10155, 5);
            WriteAttributeValue("", 10107, "!button.requiresModify", 10107, 22, true);
            WriteAttributeValue(" ", 10129, "||", 10130, 3, true);
            WriteAttributeValue(" ", 10132, "(", 10133, 2, true);
            WriteAttributeValue("", 10134, 
#nullable restore
#line (123,88)-(123,108) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Html.Raw(canModify)

#line default
#line hidden
#nullable disable
            , 10134, 20, false);
            WriteAttributeValue("", 10154, ")", 10154, 1, true);
            EndWriteAttribute();
            WriteLiteral(" ng-click=\"button.onClick()\"><span ng-bind-html=\"button.icon\"></span></a>\r\n");
            WriteLiteral("            <a class=\"item-link ng-hide\" n-web-site-href=\"cmd.WebSite\" target=\"_blank\" rel=\"noopener\"\r\n               title=\"More information about this Custom Metadata (opens {{cmd.WebSite}} in a new tab)\" aria-label=\"More information about {{cmd.Name}}\">\r\n                <span class=\"fa-layers fa-fw\">\r\n                    <i class=\"far fa-fw fa-globe\"></i>\r\n                    <i class=\"fas fa-fw fa-circle text-white\" data-fa-transform=\"shrink-6 right-6 up-6\"></i>\r\n                    <i class=\"far fa-fw fa-arrow-up-right-from-square\" data-fa-transform=\"shrink-8 right-6 up-6\"></i>\r\n                </span>\r\n            </a>\r\n            <a class=\"item-link\" title=\"Clear value\" ");
#nullable restore
#line (131,55)-(131,69) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngHide));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-click=\"editor.fieldClear(cmd)\" data-testid=\"cmd-clear-btn-{{cmd.CustomMetaDataId}}\"><i class=\"far fa-fw fa-eraser\"></i></a>\r\n");
#nullable restore
#line (132,17)-(135,24) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            if (canCreateOrModify)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a class=\"item-link\" title=\"Edit definition\" ng-click=\"editor.inlineDefHost.initEdit(cmd)\" data-testid=\"cmd-edit-btn-{{cmd.CustomMetaDataId}}\"><i class=\"far fa-fw fa-pen\"></i></a>\r\n");
#nullable restore
#line (136,13)-(137,20) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n\r\n");
            WriteLiteral("        <div ng-if=\"cmd.DataType === 0 || cmd.DataType === 2\">\r\n            <div class=\"float-right small pt-1\" ng-if=\"cmd.DataType === 2 && cmd.value != null && cmd.value != \'\'\" title=\"Test Link\">\r\n                <i class=\"far fa-link\"></i> <a href=\"{{cmd.value}}\" target=\"_blank\">Test Link <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n            </div>\r\n            <input type=\"text\" class=\"form-control\" id=\"cmdField_{{cmd.CustomMetaDataId}}\" ng-model=\"cmd.value\"");
            WriteLiteral(" ");
#nullable restore
#line (142,122)-(142,137) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory\" />\r\n        </div>\r\n\r\n");
            WriteLiteral("        <textarea ng-if=\"cmd.DataType === 1\" id=\"cmdField_{{cmd.CustomMetaDataId}}\" cols=\"20\" rows=\"2\" class=\"form-control\" ng-model=\"cmd.value\"");
            WriteLiteral(" ");
#nullable restore
#line (145,164)-(145,179) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory\"></textarea>\r\n\r\n");
            WriteLiteral("        <div ng-if=\"cmd.DataType === 10\">\r\n            ");
#nullable restore
#line (149,13)-(155,16) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart
            {
                Inline = true,
                NgModel = "cmd.value",
                NgRepeatIdExpr = "cmd.CustomMetaDataId",
                EditorType = "markdown",
                JSManager = "editor",
                EditorSize = "small",
                TextareaAttributes = ngDisabled
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\r\n");
            WriteLiteral("        <div ng-if=\"cmd.DataType === 11\">\r\n            ");
#nullable restore
#line (159,13)-(165,16) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
            Write(await Html.PartialAsync("Parts/SplitEditor", new SplitEditorPart
            {
                Inline = true,
                NgModel = "cmd.value",
                NgRepeatIdExpr = "cmd.CustomMetaDataId",
                EditorType = "mermaid",
                JSManager = "editor",
                EditorSize = "small",
                TextareaAttributes = ngDisabled
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\r\n");
            WriteLiteral("        <ui-select ng-if=\"cmd.DataType === 3\" ng-model=\"cmd.selectValue\" theme=\"bootstrap\"\r\n                   spinner-enabled=\"true\" spinner-class=\"fas fa-spinner fa-spin ui-select-spin\" ");
#nullable restore
#line (169,89)-(169,104) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory\">\r\n            <ui-select-match placeholder=\"Select a value\" allow-clear=\"true\">{{$select.selected.Value}}</ui-select-match>\r\n            <ui-select-choices repeat=\"item in cmd._select.customValues track by item.CustomValueId\"\r\n                               refresh=\"editor.selectRefresh(cmd, $select)\" refresh-delay=\"200\"\r\n                               data-when-scrolled=\"editor.selectMore(cmd)\">\r\n                <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.CustomValueId}}</sup></div>\r\n                <div><span ng-bind-html=\"item.Value | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span></div>\r\n            </ui-select-choices>\r\n            <ui-select-no-choice class=\"d-none\">\r\n");
#nullable restore
#line (177,17)-(180,31) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
                if (Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.CUSTOM_METADATA_MODIFY_DEFINITION, _scopedSettings.Settings))
                {

#line default
#line hidden
#nullable disable
                WriteLiteral("                    <span class=\"description small quick-add\">Value does not exist. Click quick add to add <strong>{{$select.search}}</strong> as a new Value</span>\r\n                    <button ng-click=\"editor.selectQuickAdd(cmd, $select)\" class=\"float-right btn btn-success\"><i class=\"fas fa-plus\"></i> Quick Add Value</button>\r\n");
#nullable restore
#line (182,17)-(183,24) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </ui-select-no-choice>\r\n        </ui-select>\r\n\r\n");
            WriteLiteral(@"        <div ng-if=""cmd.DataType === 5"">
            <div ng-repeat=""(i,c) in cmd.CustomValues"">
                <div class=""custom-control custom-checkbox"">
                    <input type=""checkbox"" class=""custom-control-input"" id=""cmdCb_{{cmd.CustomMetaDataId}}_{{i}}""
                           ng-model=""cmd.checkboxValues[i]""
                           n-custom-value-checkbox=""{customValueId: c.CustomValueId, value: cmd.checkboxValues[i]}""
                           ");
#nullable restore
#line (194,28)-(194,43) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory && editor.isRequiredCheckbox(cmd)\" />\r\n                    <label class=\"custom-control-label\" for=\"cmdCb_{{cmd.CustomMetaDataId}}_{{i}}\">{{c.Value}}</label>\r\n                </div>\r\n                <div class=\"small text-black-50\">{{c.Description}}</div>\r\n            </div>\r\n");
            WriteLiteral(@"            <div ng-repeat=""d in cmd.deletedCheckboxValues"" title=""This value was deleted from the Custom Metadata: it is kept on this item until you untick it, and can't be ticked on other items"">
                <div class=""custom-control custom-checkbox"">
                    <input type=""checkbox"" class=""custom-control-input"" id=""cmdCbDeleted_{{cmd.CustomMetaDataId}}_{{$index}}""
                           ng-model=""d.kept""");
            WriteLiteral(" ");
#nullable restore
#line (201,31)-(201,46) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" />\r\n                    <label class=\"custom-control-label text-black-50\" for=\"cmdCbDeleted_{{cmd.CustomMetaDataId}}_{{$index}}\">{{d.value.Value}} (deleted)</label>\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n");
            WriteLiteral(@"        <div ng-if=""cmd.DataType === 6"" class=""table-responsive"">
            <table class=""table table-sm table-bordered mb-0"">
                <thead class=""thead-light"">
                    <tr>
                        <th ng-repeat=""col in cmd.tableData.Columns"">
                            <div class=""input-group"">
                                <input type=""text"" class=""form-control"" ng-model=""cmd.tableData.Columns[$index].Name""");
            WriteLiteral(" ");
#nullable restore
#line (210,131)-(210,146) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" />\r\n                                <div class=\"input-group-append\" title=\"Remove column\">\r\n                                    <button type=\"button\" class=\"input-group-text item-link\" ng-click=\"editor.tableRemoveColumn(cmd, $index)\"");
            WriteLiteral(" ");
#nullable restore
#line (212,147)-(212,161) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngHide));

#line default
#line hidden
#nullable disable
            WriteLiteral(@">
                                        <i class=""far fa-circle-minus text-danger""></i>
                                    </button>
                                </div>
                            </div>
                        </th>
                        <th style=""width:1.25em;vertical-align: middle;"">
                            <button type=""button"" class=""input-group-text item-link"" style=""height:38px;"" ng-click=""editor.tableAddColumn(cmd)"" title=""Add column""");
            WriteLiteral(" ");
#nullable restore
#line (219,136)-(219,150) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngHide));

#line default
#line hidden
#nullable disable
            WriteLiteral(@">
                                <i class=""far fa-fw fa-circle-plus text-success item-link""></i>
                            </button>
                        </th>
                    </tr>
                </thead>
                <tbody>
                    <tr ng-repeat=""row in cmd.tableData.Data"">
                        <td ng-repeat=""col in cmd.tableData.Columns"">
                            <input type=""text"" class=""form-control"" ng-model=""cmd.tableData.Data[$parent.$index][$index]""");
            WriteLiteral(" ");
#nullable restore
#line (227,120)-(227,135) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(@" />
                        </td>
                        <td style=""width:1.25em;vertical-align: middle;text-align:center;"" class=""p-2"">
                            <a ng-click=""editor.tableRemoveRow(cmd, $index)"" title=""Remove row"" class=""item-link""");
            WriteLiteral(" ");
#nullable restore
#line (229,123)-(229,137) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngHide));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"><i class=""far fa-fw fa-circle-minus text-danger""></i></a>
                        </td>
                    </tr>
                </tbody>
                <tfoot>
                    <tr>
                        <td colspan=""{{cmd.tableData.Columns.length + 1}}"" class=""p-2 text-right"">
                            <button class=""btn btn-success"" ng-click=""editor.tableAddRow(cmd)""");
            WriteLiteral(" ");
#nullable restore
#line (235,95)-(235,109) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngHide));

#line default
#line hidden
#nullable disable
            WriteLiteral("><i class=\"far fa-circle-plus\"></i> Add row</button>\r\n                        </td>\r\n                    </tr>\r\n                </tfoot>\r\n            </table>\r\n        </div>\r\n        \r\n\r\n");
            WriteLiteral(@"        <div ng-if=""cmd.DataType === 7"" class=""table-responsive"">
            <table class=""table table-bordered table-sm mb-0"">
                <thead class=""thead-light""><tr><th>Name</th><th>Description</th><th style=""width:140px;"">Type</th><th style=""width:80px;"">Size</th></tr></thead>
                <tbody>
                    <tr ng-repeat=""attachment in cmd.attachments"">
                        <td>
                            <a ng-if=""attachment.FileChanged==true"" ng-download=""{ filename:attachment.Value, file:attachment.FileBase64, contentType:attachment.ContentType }"">{{attachment.Value}} <sup><i class=""far fa-arrow-up-right-from-square""></i></sup></a>
                            <a ng-if=""attachment.FileChanged==false""");
            BeginWriteAttribute("href", " href=\"", 19944, "\"", 20015, 2);
            WriteAttributeValue("", 19951, 
#nullable restore
#line (245,120)-(245,164) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Url.Action("File", "CustomValues")

#line default
#line hidden
#nullable disable
            , 19951, 35, false);
            WriteAttributeValue("", 19986, "/{{attachment.CustomValueId}}", 19986, 29, true);
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">{{attachment.Value}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                        </td>\r\n                        <td class=\"text-wrap break-word\">{{attachment.Description}}</td>\r\n                        <td style=\"width:140px;\">{{attachment.ContentType}}</td>\r\n                        <td style=\"width:80px;\"><span ng-show=\"attachment.Size >= 1048576\">{{attachment.Size/1048576 | number:1}} MB</span><span ng-show=\"attachment.Size >= 1024 && attachment.Size < 1048576\">{{attachment.Size/1024 | number:1}} KB</span><span ng-show=\"attachment.Size < 1024\">{{attachment.Size}} B</span></td>\r\n                    </tr>\r\n                </tbody>\r\n                <tfoot>\r\n                    <tr>\r\n                        <td colspan=\"4\" class=\"p-2 text-right\">\r\n                            <button class=\"btn btn-primary\" ng-click=\"editor.openAttachmentEditor(cmd)\"");
            WriteLiteral(" ");
#nullable restore
#line (252,111)-(252,125) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngHide));

#line default
#line hidden
#nullable disable
            WriteLiteral("><i class=\"fas fa-paperclip\"></i> Edit Attachments</button>\r\n                        </td>\r\n                    </tr>\r\n                </tfoot>\r\n            </table>\r\n        </div>\r\n");
            WriteLiteral("        <input ng-if=\"cmd.DataType === 9\" type=\"date\" class=\"form-control\" ng-model=\"cmd.value\"");
            WriteLiteral(" ");
#nullable restore
#line (257,137)-(257,152) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory\" />\r\n\r\n");
            WriteLiteral("        <input ng-if=\"cmd.DataType === 12\" type=\"number\" step=\"any\" class=\"form-control\" ng-model=\"cmd.value\"");
            WriteLiteral(" ");
#nullable restore
#line (260,153)-(260,168) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory\" />\r\n\r\n");
            WriteLiteral(@"        <div ng-if=""cmd.DataType === 14"">
            <div ng-if=""editor.getImageUrl(cmd)"" class=""mb-2"">
                <img ng-src=""{{editor.getImageUrl(cmd)}}"" alt=""{{cmd.Name}}""
                     class=""ndi-{{cmd._imageOptions.defaultSize || 'm'}}""
                     ng-class=""{'ndi-img-border': cmd._imageOptions.showBorder, 'ndi-img-float-right': cmd._imageOptions.floatRight}""
                     style=""max-width:100%; object-fit:contain;"" />
            </div>
            <button type=""button"" class=""btn btn-sm btn-primary"" ng-click=""editor.openImagePicker(cmd)""");
            WriteLiteral(" ");
#nullable restore
#line (268,137)-(268,152) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral("><i class=\"fad fa-image\"></i> Choose Image</button>\r\n            <button type=\"button\" class=\"btn btn-sm btn-danger ml-1\" ng-if=\"cmd.value\" ng-click=\"editor.removeImage(cmd)\"");
            WriteLiteral(" ");
#nullable restore
#line (269,151)-(269,166) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral("><i class=\"fas fa-xmark\"></i> Remove</button>\r\n        </div>\r\n\r\n");
            WriteLiteral(@"        <div ng-if=""cmd.DataType === 15"">
            <div ng-if=""cmd._filePreview"" class=""mb-2 small"">
                <i class=""fad fa-file-arrow-down text-muted mr-1""></i>
                <span>{{cmd._filePreview.Title || cmd._filePreview.FileName || cmd._filePreview.Name}}</span>
                <span ng-if=""cmd._filePreview.FileSize"" class=""text-muted ml-1"">({{cmd._filePreview.FileSize | formatUnit:{unit:'B', numberOfDecimals:1} }})</span>
            </div>
            <button type=""button"" class=""btn btn-sm btn-primary"" ng-click=""editor.openFilePicker(cmd)""");
            WriteLiteral(" ");
#nullable restore
#line (276,137)-(276,152) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral("><i class=\"fad fa-file-arrow-down\"></i> Choose File</button>\r\n            <button type=\"button\" class=\"btn btn-sm btn-danger ml-1\" ng-if=\"cmd.value\" ng-click=\"editor.removeFile(cmd)\"");
            WriteLiteral(" ");
#nullable restore
#line (277,148)-(277,163) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral("><i class=\"fas fa-xmark\"></i> Remove</button>\r\n        </div>\r\n\r\n");
            WriteLiteral(@"        <div ng-if=""cmd.DataType === 16"">
            <ui-select ng-model=""cmd._itemLink.selected"" ng-change=""editor.itemLinkChanged(cmd)"" theme=""bootstrap""
                       spinner-enabled=""true"" spinner-class=""fas fa-spinner fa-spin ui-select-spin""");
            WriteLiteral(" ");
#nullable restore
#line (280,107)-(280,122) 1 "C:\Repos\Gallerel\Gallerel.WebClientCore\Views\Shared\Repository\CustomMetaDatas\_EditorDynamic.cshtml"
Write(Html.Raw(ngDisabled));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-required=\"cmd._isMandatory\">\r\n                <ui-select-match placeholder=\"Search for an item to link to\" allow-clear=\"true\">\r\n                    <div class=\"d-flex justify-content-between align-items-center w-100 n-flex-gap-2\" ng-if=\"$select.selected != null\">\r\n                        <div class=\"d-flex align-items-center flex-grow-1 n-flex-gap-1 overflow-hidden\">\r\n                            <span ng-bind-html=\"CustomMetaDataRepositoryTypeHelper.getIcon($select.selected.RepositoryType)\"></span>\r\n                            <span class=\"text-truncate\">{{$select.selected.Name}}</span>\r\n                        </div>\r\n                        <sup class=\"badge badge-light badge-50 badge-sm flex-shrink-0\">{{CustomMetaDataRepositoryTypeHelper.getName($select.selected.RepositoryType)}}, Id: {{$select.selected.Id}}</sup>\r\n                    </div>\r\n                </ui-select-match>\r\n                <ui-select-choices repeat=\"item in cmd._itemLink.director.values track by (item.RepositoryType + \'_\' + item.Id");
            WriteLiteral(@")""
                                   refresh=""cmd._itemLink.director.load($select)"" refresh-delay=""200""
                                   data-when-scrolled=""cmd._itemLink.director.loadMore()"">
                    <div class=""d-flex justify-content-between align-items-center w-100 n-flex-gap-2"">
                        <div class=""d-flex align-items-center flex-grow-1 n-flex-gap-1 overflow-hidden"">
                            <span ng-bind-html=""CustomMetaDataRepositoryTypeHelper.getIcon(item.RepositoryType)""></span>
                            <span class=""text-truncate"" ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" ng-attr-title=""{{item.Name}}""></span>
                        </div>
                        <sup class=""badge badge-light badge-50 badge-sm flex-shrink-0"">{{CustomMetaDataRepositoryTypeHelper.getName(item.RepositoryType)}}, Id: {{item.Id}}</sup>
                    </div>
                </ui-select-choices>
                <ui-select-no-choice class=""d-none"">
          " +
                "      <span>Could not find any item <span ng-show=\"$select.search != \'\'\">like</span> <span class=\"ui-select-highlight\">{{$select.search}}</span></span>\r\n                </ui-select-no-choice>\r\n            </ui-select>\r\n            <div class=\"d-flex align-items-start small pt-1 n-flex-gap-2\" ng-if=\"cmd._itemLink.error || editor.itemLinkViewUrl(cmd)\">\r\n                <div class=\"text-danger flex-grow-1\">\r\n                    <span ng-if=\"cmd._itemLink.error\"><i class=\"fa fa-triangle-exclamation\"></i> {{cmd._itemLink.error}}</span>\r\n                </div>\r\n                <div class=\"flex-shrink-0\" ng-if=\"editor.itemLinkViewUrl(cmd)\" title=\"Open the linked item\">\r\n                    <i class=\"far fa-link\"></i> <a ng-href=\"{{editor.itemLinkViewUrl(cmd)}}\" target=\"_blank\">Open <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                </div>\r\n            </div>\r\n        </div>\r\n\r\n        <small ng-show=\"cmd.Description\" class=\"text-muted\">{{cmd.Description}}</small>\r\n    </div>\r\n</div>\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.CustomMetaDatasEditorViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
