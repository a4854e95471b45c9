#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views__Templates_Process_Details), @"mvc.1.0.view", @"/Views/_Templates/Process/Details.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Linq;
    using System.Text.Encodings.Web;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line (2,1)-(2,35) 1 "/Views/_Templates/Process/Details.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,1)-(20,3) 1 "/Views/_Templates/Process/Details.cshtml"
using Gallerel.MonitoringAgent.DellBoomi.App;
using Gallerel.MonitoringAgent.DellBoomi.App.Services;
using Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels;

using Gallerel.Libraries.Common.Extensions;

using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Html;




#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"3a3fa53adf0886107a19fccbd525a292494da539faadbbfe62dbe3816cab8ada", @"/Views/_Templates/Process/Details.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorSourceChecksumAttribute(@"Sha256", @"be24a8ad640135763e703201cc84eb50629bf22dc5c04ed6fee84c94d0611eb6", @"/Views/_ViewImports.cshtml")]
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/_Templates/Process/Details.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views__Templates_Process_Details : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels.ProcessDetailsViewModel>
    {
        #line hidden
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper;
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/General/_CardRowDetails.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/ProcessViews/_Schedules.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/ProcessReporting/InProcessExecutions.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", "~/Views/Shared/ProcessReporting/FailedExecutions.cshtml", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("\n<script type=\"text/javascript\">\n    window.imActionsCallbacks = [];\n    window.im" +
"ActionsCallbacks[\"Details\"] = {\n        init: function (actionName, data, event" +
") {\n            var _target = $(event.currentTarget);\n\n            var _" +
"li = _target.parent();\n\n            if (!_li.hasClass(\"active\") && !_li.has" +
"Class(\"disabled\")) {\n                var loading = false;\n                va" +
"r loadingAttr = _li.attr(\'data-loading\')\n\n                if (typeof loadingAt" +
"tr !== typeof undefined && loading !== false) {\n                    loading =" +
" false;\n                } else {\n                    if (loadingAttr == \"true" +
"\")\n                        loading = true;\n                }\n\n          " +
"      if (!loading) {\n                    _li.attr(\"data-loading\", \"true\");\n " +
"                   _target.prepend(\'<i class=\"fa fa-spinner fa-spin\"></i> \');\n" +
"                    return true;\n                }\n            }\n\n        " +
"    return false;\n        },\n        onSuccess: function (actionName, data, ev" +
"ent, apiResult) {\n        },\n");
WriteLiteral("        onError: function (actionName, data, event, apiResult) {\n" +
"        }\n" +
"    };    \n" +
"</script>\n" +
"<div class=\"d-flex justify-content-top p-1 mb-3\"");
BeginWriteAttribute("ng-init", " ng-init=\"", 1256, "\"", 1327, 5);
WriteAttributeValue("", 1266, "actionApi.setTitle(\'Process", 1266, 27, true);
WriteAttributeValue(" ", 1293, "Details", 1294, 8, true);
WriteAttributeValue(" ", 1301, "for", 1302, 4, true);
#nullable restore
#line (51,78)-(51,96) 1 "/Views/_Templates/Process/Details.cshtml"
WriteAttributeValue(" ", 1305, JavaScriptEncoder.Default.Encode(Model.Process.Name ?? string.Empty), 1306, 19, false);

#line default
#line hidden
#nullable disable
WriteAttributeValue("", 1325, "\')", 1325, 2, true);
EndWriteAttribute();
WriteLiteral(">\n    <div class=\"flex-grow-1\">\n\n    </div>\n    <div class=\"ml-auto\">\n\n" +
"        <button class=\"btn btn-primary\" ng-click=\"action(\'Details\', { Target: \'M" +
"odal\', Confirm: { Enabled: false, Message: \'\' }, Method: \'GET\', SendDataInRequ" +
"estBody: false, Data: {  } }, $event)\"><i class=\"far fa-fw fa-sync\"></i> Reload" +
"</button>\n    </div>\n</div>\n<div class=\"card mb-3\">\n    <div class=\"card-h" +
"eader\">\n        <span><i title=\"Schedule\" class=\"far fa-fw fa-info\"></i> </spa" +
"n>  General\n    </div>\n    <div class=\"card-body\">\n        ");
__tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "3a3fa53adf0886107a19fccbd525a292494da539faadbbfe62dbe3816cab8ada9336", async() => {
}
);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
__tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object) new Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel.CardRowDetailsView(){FirstColAttrId = "processId",FirstColAttrLabel = "Process Id",FirstColAttrDescriprion = "Id of the Process",FirstColAttrValue = Model.Process.Id.ToString(),FirstColIconClass = "fa fa-fw fa-id-card",SecondColAttrId = "AtomName",SecondColAttrLabel = "Atom Name",SecondColAttrDescriprion = "The Atom name in which the process running",SecondColAttrValue = Model.Atom.Name,SecondColIconClass = "far fa-fw fa-text"};
__tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.SingleQuotes);
await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
if (!__tagHelperExecutionContext.Output.IsContentModified)
{
await __tagHelperExecutionContext.SetOutputContentAsync();
}
Write(__tagHelperExecutionContext.Output);
__tagHelperExecutionContext = __tagHelperScopeManager.End();
WriteLiteral("\n        ");
__tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "3a3fa53adf0886107a19fccbd525a292494da539faadbbfe62dbe3816cab8ada11698", async() => {
}
);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
__tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_0.Value;
__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object) new Gallerel.MonitoringAgent.DellBoomi.App.Models.SharedModel.CardRowDetailsView(){FirstColAttrId = "Environment",FirstColAttrLabel = "Environment",FirstColAttrDescriprion = "Name of the Environment",FirstColAttrValue = Model.Environment.Name,FirstColIconClass = "fa fa-fw fa-leaf",SecondColAttrId = "folderFullPath",SecondColAttrLabel = "Folder",SecondColAttrDescriprion = "The Folder full path where the process reside",SecondColAttrValue = Model.FolderFullPath,SecondColIconClass = "far fa-fw fa-folder"};
__tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.SingleQuotes);
await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
if (!__tagHelperExecutionContext.Output.IsContentModified)
{
await __tagHelperExecutionContext.SetOutputContentAsync();
}
Write(__tagHelperExecutionContext.Output);
__tagHelperExecutionContext = __tagHelperScopeManager.End();
WriteLiteral("\n\n    </div>\n</div>\n<div class=\"card mb-3\">\n    <div class=\"card-head" +
"er\">\n");
#nullable restore
#line (90,5)-(92,1) 1 "/Views/_Templates/Process/Details.cshtml"
      if(Model.ScheduleStatus)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <span><i title=\"Process Schedule is enabled\" class=\"far fa-fw fa-calen" +
"dar-alt\"></i> </span>\n");
#nullable restore
#line (93,5)-(96,1) 1 "/Views/_Templates/Process/Details.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <span><i title=\"Process Schedule is disabled\" class=\"far fa-fw fa-c" +
"alendar-times text-danger\"></i> </span>\n");
#nullable restore
#line (97,5)-(98,1) 1 "/Views/_Templates/Process/Details.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("\n        <span title=\"The times scheduled will run based on the Atom\'s tim" +
"e zone, which is (UTC+01:00) Central European Time, which may not be the same" +
" as the local time zone where the schedule was created\"> Scheduled Executions<" +
"/span>\n    </div>\n    ");
__tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "3a3fa53adf0886107a19fccbd525a292494da539faadbbfe62dbe3816cab8ada15472", async() => {
}
);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
__tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_1.Value;
__tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_1);
__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model.Schedule;
__tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
if (!__tagHelperExecutionContext.Output.IsContentModified)
{
await __tagHelperExecutionContext.SetOutputContentAsync();
}
Write(__tagHelperExecutionContext.Output);
__tagHelperExecutionContext = __tagHelperScopeManager.End();
WriteLiteral("\n</div>\n<div class=\"accordion card mb-3\" id=\"details\">\n    <div class=\"car" +
"d-header\">\n        <a data-toggle=\"collapse\" class=\"collapsed\" aria-expanded=" +
"\"true\" aria-controls=\"collapse\" href=\"#collapse_Details\">\n            <h5 cl" +
"ass=\"mb-0\">\n                Execution Records\n                <span class=" +
"\"accordion-icon\">\n                    <i class=\"accordion-close fas fa-fw fa" +
"-chevron-right\"></i>\n                    <i class=\"accordion-open fas fa-fw f" +
"a-chevron-down\"></i>\n                </span>\n            </h5>\n        " +
"</a>\n    </div>\n    <div class=\"card-body collapse p-0\" id=\"collapse_Details" +
"\">\n        <div class=\"card-body p-0\">\n            <div class=\"card\">\n   " +
"             <div class=\"card-header\">\n                    <nav>\n            " +
"            <div class=\"nav nav-tabs card-header-tabs\" role=\"tablist\">\n        " +
"                    <a class=\"nav-item nav-link active\" role=\"tab\" href=\"#Fail" +
"edExecutions\" data-toggle=\"tab\"><i class=\"far fa-fw fa-times-circle\"></i> Failed" +
" Execution Records (");
#nullable restore
#line (116,98)-(116,232) 1 "/Views/_Templates/Process/Details.cshtml"
Write(Model.FailedExecutionsViewModel.Pagination.TotalNumberOfItemsAvailable);

#line default
#line hidden
#nullable disable
            WriteLiteral(")</a>\n                            <a class=\"nav-item nav-link \" role=\"tab\" hre" +
"f=\"#InProcessExecutions\" data-toggle=\"tab\"><i class=\"far fa-fw fa-check-circle" +
" text-success\"></i>  In Process Execution Records (");
#nullable restore
#line (117,127)-(117,184) 1 "/Views/_Templates/Process/Details.cshtml"
Write(Model.InProcessExecutionsViewModel.ExecutionRecords.Count);

#line default
#line hidden
#nullable disable
            WriteLiteral(")</a>\n" +
"                        </div>\n" +
"                    </nav>\n" +
"                </div>\n" +
"                <div class=\"tab-content border-bottom-0 border-dark\">\n" +
"                    <div class=\"tab-pane\" id=\"InProcessExecutions\" role=\"tabpanel\">\n" +
"                        ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "3a3fa53adf0886107a19fccbd525a292494da539faadbbfe62dbe3816cab8ada19397", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_2.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_2);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model.InProcessExecutionsViewModel;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n                    </div>\n                    <div class=\"tab-pane active" +
"\" id=\"FailedExecutions\" role=\"tabpanel\">\n                        <div class=" +
"\"flex-grow-1 m-3\">\n                            <span class=\"info \"");
BeginWriteAttribute("title", " title=\"", 6088, "\"", 6096, 0);
EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (127,130)-(127,264) 1 "/Views/_Templates/Process/Details.cshtml"
                                                                                                                                              Write(Model.FailedExecutionsViewModel.Pagination.TotalNumberOfItemsAvailable);

#line default
#line hidden
#nullable disable
            WriteLiteral(" Failed Execution Records found. Showing ");
#nullable restore
#line (127,220)-(127,283) 1 "/Views/_Templates/Process/Details.cshtml"
                                                                                                                                                                                               Write(Model.FailedExecutionsViewModel.Pagination.ShowingNumberOfItems);

#line default
#line hidden
#nullable disable
            WriteLiteral(" of ");
#nullable restore
#line (127,265)-(127,399) 1 "/Views/_Templates/Process/Details.cshtml"
                                                                                                                                                                                                                                                   Write(Model.FailedExecutionsViewModel.Pagination.TotalNumberOfItemsAvailable);

#line default
#line hidden
#nullable disable
            WriteLiteral(" Failed Execution Records on page ");
#nullable restore
#line (127,355)-(127,466) 1 "/Views/_Templates/Process/Details.cshtml"
                                                                                                                                                                                                                                                                                                                                Write(Model.FailedExecutionsViewModel.Pagination.Page);

#line default
#line hidden
#nullable disable
            WriteLiteral(" of ");
#nullable restore
#line (127,389)-(127,445) 1 "/Views/_Templates/Process/Details.cshtml"
                                                                                                                                                                                                                                                                                                                                                              Write(Model.FailedExecutionsViewModel.Pagination.NumberOfPages);

#line default
#line hidden
#nullable disable
            WriteLiteral(".</span>\n                            <ul class=\"pagination mt-3\">\n");
#nullable restore
#line (129,37)-(131,1) 1 "/Views/_Templates/Process/Details.cshtml"
                                 foreach (var p in Model.FailedExecutionsViewModel.Pagination.Pages)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <li");
            BeginWriteAttribute("class", " class=\"", 6736, "\"", 6771, 2);
            WriteAttributeValue("", 6744, "page-item", 6744, 9, true);
#nullable restore
#line (131,57)-(131,70) 1 "/Views/_Templates/Process/Details.cshtml"
WriteAttributeValue(" ", 6753, p.ActiveClass, 6754, 17, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("><button class=\"page-link\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 6798, "\"", 6976, 22);
            WriteAttributeValue("", 6809, "action(\'Details\',", 6809, 17, true);
            WriteAttributeValue(" ", 6826, "{", 6827, 2, true);
            WriteAttributeValue(" ", 6828, "Target:", 6829, 8, true);
            WriteAttributeValue(" ", 6836, "\'Modal\',", 6837, 9, true);
            WriteAttributeValue(" ", 6845, "Confirm:", 6846, 9, true);
            WriteAttributeValue(" ", 6854, "{", 6855, 2, true);
            WriteAttributeValue(" ", 6856, "Enabled:", 6857, 9, true);
            WriteAttributeValue(" ", 6865, "false,", 6866, 7, true);
            WriteAttributeValue(" ", 6872, "Message:", 6873, 9, true);
            WriteAttributeValue(" ", 6881, "\'\'", 6882, 3, true);
            WriteAttributeValue(" ", 6884, "},", 6885, 3, true);
            WriteAttributeValue(" ", 6887, "Method:", 6888, 8, true);
            WriteAttributeValue(" ", 6895, "\'GET\',", 6896, 7, true);
            WriteAttributeValue(" ", 6902, "SendDataInRequestBody:", 6903, 23, true);
            WriteAttributeValue(" ", 6925, "false,", 6926, 7, true);
            WriteAttributeValue(" ", 6932, "Data:", 6933, 6, true);
            WriteAttributeValue(" ", 6938, "{", 6939, 2, true);
            WriteAttributeValue(" ", 6940, "page:", 6941, 6, true);
#nullable restore
#line (131,218)-(131,230) 1 "/Views/_Templates/Process/Details.cshtml"
WriteAttributeValue(" ", 6946, p.PageNumber, 6947, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 6963, "}", 6964, 2, true);
            WriteAttributeValue(" ", 6965, "},", 6966, 3, true);
            WriteAttributeValue(" ", 6968, "$event)", 6969, 8, true);
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (131,242)-(131,255) 1 "/Views/_Templates/Process/Details.cshtml"
                                                                                                                                                                                                                                                                                                                                                                                         Write(p.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</button></li>\n");
#nullable restore
#line (132,37)-(133,1) 1 "/Views/_Templates/Process/Details.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("\n                            </ul>\n                        </div>\n        " +
"                <div class=\"ml-auto\">\n\n                        </div>\n    " +
"                    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("partial", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "3a3fa53adf0886107a19fccbd525a292494da539faadbbfe62dbe3816cab8ada27039", async() => {
            }
            );
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.PartialTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Name = (string)__tagHelperAttribute_3.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_3);
            __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model = (object)Model.FailedExecutionsViewModel;
            __tagHelperExecutionContext.AddTagHelperAttribute("model", __Microsoft_AspNetCore_Mvc_TagHelpers_PartialTagHelper.Model, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\n" +
"                    </div>\n" +
"\n" +
"                </div>\n" +
"            </div>\n" +
"\n" +
"        </div>\n" +
"    </div>\n" +
"</div>\n" +
"<div class=\"text-black-50 small mt-5\">* The times scheduled will run based on the Atom\'s time zone, which is (UTC+01:00) Central European Time, which may not be the same as the local time zone where the schedule was created </div>\n" +
"\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.MonitoringAgent.DellBoomi.App.Models.ViewModels.ProcessDetailsViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
