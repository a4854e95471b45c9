#pragma warning disable 1591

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
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
#nullable restore
    #line 1 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Api.v4;
using Gallerel.Libraries.Model.Api.v4.FlowSearchResult;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Modals;

#line default
#line hidden
#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/FlowSearchResult.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Log_FlowSearchResult : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FlowSearchResultViewModel>
    #nullable disable
    {
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", (object)"text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private string __tagHelperStringValueBuffer;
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
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line 13 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
Write(await Html.PartialAsync("Modals/CopyValueModal", new CopyValueModal { ModalId = "CopySearchApiUrl", AriaLabelledBy = "copySearchApiUrlModal", Title = "Copy API URL", Text = "Use the URI link in your preferred reporting tool to import the JSON data.", Label = "URL", Value = Model.CopyApiUrl }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 21 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
Write(await Html.PartialAsync("Modals/CopyValueModal", new CopyValueModal { ModalId = "ShareQuery", AriaLabelledBy = "shareQueryModal", Title = "Share Query Setup", Text = "Copy the URL to the clipboard. Use this feature to share the current search", Label = "URL", Value = Model.CopyUrl }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 27 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
 if (Model.LogView.IsSystemProperty)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "84ae1a6b3e24be903217d85c6fc149104633186be1ac38dab41098ab8069b5615637", async() => {
                WriteLiteral("\r\n        window.gallerelResultColumns = ");
#nullable restore
#line 30 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
 Write(Html.Raw(JsonConvert.SerializeObject(Model.Columns).Replace("<","\\u003c")));

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n    ");
            }
            );
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 33 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<a class=\"anchor\" name=\"searchResultAnchor\" style=\"visibility: hidden; position: relative; display: block; top: -75px;\"></a>\r\n\r\n");
#nullable restore
#line 37 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
 if (Model.TotalEventsCount > 0)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"mt-0\">\r\n        <h5>Search Results</h5>\r\n        ");
#nullable restore
#line 40 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
   Write(Model.SearchResultsCount());

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line 42 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
 
    

#line default
#line hidden
#nullable disable
#nullable restore
#line 44 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"search-results\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 2028, "\"", 2236, 9);
            WriteAttributeValue("", 2038, "initResult(", 2038, 11, true);
#nullable restore
#line 46 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 2049, Model.NumberOfSearchResults.TotalNumberOfItemsAvailable, 2049, 58, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2107, ",", 2107, 1, true);
            WriteAttributeValue(" ", 2108, 
#nullable restore
#line 46 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                  Model.Count

#line default
#line hidden
#nullable disable
            , 2109, 14, false);
            WriteAttributeValue("", 2123, ",", 2123, 1, true);
            WriteAttributeValue(" ", 2124, 
#nullable restore
#line 46 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                               Model.TotalEventsCount

#line default
#line hidden
#nullable disable
            , 2125, 25, false);
            WriteAttributeValue("", 2150, ",", 2150, 1, true);
            WriteAttributeValue(" ", 2151, 
#nullable restore
#line 46 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                                                      Html.JsonTrueFalse(Model.IsSearchResultGroupBy || Model.IsSearchResultLazyGroupBy)

#line default
#line hidden
#nullable disable
            , 2152, 83, false);
            WriteAttributeValue("", 2235, ")", 2235, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n        ");
#nullable restore
#line 48 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
   Write(await Html.PartialAsync("Log/FlowSearchResult/Pager", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        <div class=""table-responsive mt-2"" style=""overflow:visible;""> <!-- overflow:visible here fixes bpm dropdown -->
            <table id=""searchresultstable"" class=""table table-sm table-log-search border mb-0"">
                <thead class=""thead-light"">
                    <tr>
");
#nullable restore
#line 54 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                         if (Model.LogView.IsPermitted(PermissionObjectTypes.Acknowledge) || Model.LogView.IsPermitted(PermissionObjectTypes.AcknowledgeAll))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <th class=\"table-col-checkbox\">\r\n");
#nullable restore
#line 56 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                 if (Model.IsSearchResultLazyGroupBy == false)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div class=\"custom-control custom-checkbox\">\r\n                                    <input class=\"custom-control-input\" id=\"SearchResultMasterChecked\" name=\"SearchResultMasterChecked\" \r\n                                           ng-model=\"tableControl.masterCheckbox\" type=\"checkbox\" ng-change=\"tableControl.checkboxMasterChange()\" />\r\n                                    <label class=\"custom-control-label\" for=\"SearchResultMasterChecked\"></label>\r\n                                </div>\r\n");
#nullable restore
#line 62 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </th>\r\n");
#nullable restore
#line 64 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 65 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                         foreach (DisplayField d in Model.Columns)
                        {
                            if (d.DisplayFieldType == DisplayFieldType.Event)
                            {
                                string cssEventClass = "";

                                if (d.EventDetail.Name == "LogDateTime")
                                {
                                    cssEventClass = " class=\"table-col-log-date-time\"";
                                }
                                else if (d.EventDetail.Name == "ProcessingState")
                                {
                                    cssEventClass = " class=\"table-col-processing-state\"";
                                }
                                else if (d.EventDetail.Name == "EndPointDirection" || d.EventDetail.Name == "EventDirection")
                                {
                                    cssEventClass = " class=\"table-col-direction\"";
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <th ");
#nullable restore
#line 84 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                     WriteLiteral(cssEventClass);

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line 85 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                     if (String.IsNullOrWhiteSpace(d.ArtifactRenaming))
                                    {
                                        if (d.EventDetail.Name == "LogDateTime")
                                        {
                                            

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-caret-down align-bottom\"></i>\r\n");
#nullable restore
#line 91 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"

                                        }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 5457, "\"", 5502, 1);
#nullable restore
#line 93 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 5465, d.EventDetail.Description, 5465, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 93 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                      Write(d.EventDetail.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 94 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(d.EventDetail.Description))
                                    {
                                            

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 5785, "\"", 5830, 1);
#nullable restore
#line 102 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 5793, d.EventDetail.DisplayName, 5793, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 102 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                           Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 103 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else
                                    {
                                        

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 6036, "\"", 6121, 3);
#nullable restore
#line 106 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 6044, d.EventDetail.DisplayName, 6044, 37, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 6081, "-", 6082, 2, true);
#nullable restore
#line 106 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue(" ", 6083, d.EventDetail.Description, 6084, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 106 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                                              Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 107 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line 109 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                            }
                            else if (d.DisplayFieldType == DisplayFieldType.Info)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <th>\r\n");
#nullable restore
#line 112 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                     if (String.IsNullOrWhiteSpace(d.ArtifactRenaming))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 6657, "\"", 6702, 1);
#nullable restore
#line 114 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 6665, d.SearchField.Description, 6665, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 114 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                     Write(d.SearchField.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 115 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(d.SearchField.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 6978, "\"", 7016, 1);
#nullable restore
#line 118 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 6986, d.SearchField.Name, 6986, 30, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 118 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                    Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 119 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 7222, "\"", 7300, 3);
#nullable restore
#line 122 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 7230, d.SearchField.Name, 7230, 30, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 7260, "-", 7261, 2, true);
#nullable restore
#line 122 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue(" ", 7262, d.SearchField.Description, 7263, 37, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 122 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                                  Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 123 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line 125 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                            }
                            else if (d.DisplayFieldType == DisplayFieldType.Comment)
                            {
                                string cssCommentClass = "";

                                if (d.EventComment.Name == "Created")
                                {
                                    cssCommentClass = " class=\"table-col-log-date-time\"";
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <th ");
#nullable restore
#line 135 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                     WriteLiteral(cssCommentClass);

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line 136 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                     if (String.IsNullOrWhiteSpace(d.ArtifactRenaming))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 8225, "\"", 8271, 1);
#nullable restore
#line 138 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 8233, d.EventComment.Description, 8233, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 138 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                       Write(d.EventComment.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 139 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(d.EventComment.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 8555, "\"", 8601, 1);
#nullable restore
#line 142 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 8563, d.EventComment.DisplayName, 8563, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 142 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                       Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 143 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 8808, "\"", 8895, 3);
#nullable restore
#line 146 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 8816, d.EventComment.DisplayName, 8816, 38, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 8854, "-", 8855, 2, true);
#nullable restore
#line 146 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue(" ", 8856, d.EventComment.Description, 8857, 38, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 146 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                                      Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 147 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line 149 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                            }
                            else if (d.DisplayFieldType == DisplayFieldType.Repository)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <th>\r\n");
#nullable restore
#line 152 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                     if (String.IsNullOrWhiteSpace(d.ArtifactRenaming))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 9430, "\"", 9474, 1);
#nullable restore
#line 154 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 9438, d.Repository.Description, 9438, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 154 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                       Write(d.Repository.DisplayName);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 155 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(d.Repository.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 9755, "\"", 9799, 1);
#nullable restore
#line 158 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 9763, d.Repository.DisplayName, 9763, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 158 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                        Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 159 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 10005, "\"", 10088, 3);
#nullable restore
#line 162 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 10013, d.Repository.DisplayName, 10013, 36, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 10049, "-", 10050, 2, true);
#nullable restore
#line 162 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue(" ", 10051, d.Repository.Description, 10052, 36, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line 162 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                                  Write(d.ArtifactRenaming);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line 163 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line 165 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                            }
                        }
                        

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <th class=\"actions\"></th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody class=\"border\">\r\n");
#nullable restore
#line 170 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                     if (Model.IsSearchResultGroupBy && Model.IsSearchResultLazyGroupBy)
                    {
                        long indexOfGroupByRow = 0;
                        int i = 0;
                        foreach (FlowSearchResultLazyGroupBy searchResult in Model.SearchResultLazyGroupBy)
                        {
                            

#line default
#line hidden
#nullable disable
#nullable restore
#line 175 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(await Html.PartialAsync("Log/FlowSearchResult/LazyGroup", new FlowSearchResultLazyGroupViewModel
                       {
                           LogView = Model.LogView,
                           Columns = Model.Columns,
                           Group = searchResult,
                           GroupByField = Model.GroupByField,
                           IndexStart = indexOfGroupByRow,
                           DisplayGroupSummary = Model.DisplayGroupSummary,
                           SearchJson = Model.SearchResultLazyGroupBySearchJson[i++],
                           GroupHeaderLastEvent = Model.GroupHeaderLastEvent
                       }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 184 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                            indexOfGroupByRow += searchResult.NumberOfEvents;
                        }

                    }
                    else if (Model.IsSearchResultGroupBy)
                    {
                        int i = 0;
                        int rowIndex = 0;
                        foreach (FlowSearchResultGroupBy searchResult in Model.SearchResultGroupBy)
                        {
                            

#line default
#line hidden
#nullable disable
#nullable restore
#line 190 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(await Html.PartialAsync("Log/FlowSearchResult/Group", new FlowSearchResultGroupViewModel
                       {
                           LogView = Model.LogView,
                           Columns = Model.Columns,
                           Group = searchResult,
                           GroupByField = Model.GroupByField,
                           IndexStart = i,
                           DisplayGroupSummary = Model.DisplayGroupSummary,
                           GroupHeaderLastEvent = Model.GroupHeaderLastEvent
                       }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 198 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                            rowIndex++;

                            i += searchResult.Events.Count;
                        }
                    }
                    else
                    {
                        int rowIndex = 0;

                        foreach (FlowSearchResultEvent searchResult in Model.SearchResult)
                        {
                            

#line default
#line hidden
#nullable disable
#nullable restore
#line 206 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(await Html.PartialAsync("Log/FlowSearchResult/Row", new FlowSearchResultRowViewModel { LogView = Model.LogView, Columns = Model.Columns, Event = searchResult, Index = rowIndex++, FlowSearchGroup = 0 }));

#line default
#line hidden
#nullable disable
#nullable restore
#line 206 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                                                                                                                                                                                                     

                        }

                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                </tbody>\r\n            </table>\r\n        </div>\r\n");
            WriteLiteral("        <div ng-show=\"showSecondButtons\">\r\n            ");
#nullable restore
#line 219 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
       Write(await Html.PartialAsync("Log/FlowSearchResult/Pager", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\r\n    </div>\r\n    <div class=\"mb-2\"></div>\r\n    <div ng-show=\"showSecondButtons\">\r\n        ");
#nullable restore
#line 224 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
   Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        <div class=\"card bg-light mt-3\">\r\n            <div class=\"card-body p-2 text-right\">\r\n                <button class=\"btn btn-primary\" data-dismiss=\"modal\" ng-click=\"searchFormReset()\" ng-disabled=\"searchConnection.state == enumState.Loading\"><i class=\"fa fa-times\"></i> Reset</button>\r\n                <button class=\"btn btn-success\" ng-click=\"searchFormSubmit()\" data-dismiss=\"modal\" ng-disabled=\"searchConnection.state == enumState.Loading\"><i class=\"fa fa-search\"></i> Search</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n");
#nullable restore
#line 233 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
}
else
{
    

#line default
#line hidden
#nullable disable
#nullable restore
#line 236 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"text-center alert alert-warning my-2\">\r\n        <span class=\"n-no-result-icon my-1\"><i class=\"fad fa-fw fa-telescope fa-2x\" style=\"--fa-secondary-color: #f39655;--fa-secondary-opacity: 1;\"></i></span>\r\n        <h5 class=\"alert-heading\">There is no result to present with the specified search criteria</h5>\r\n");
#nullable restore
#line 239 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
         if (Model.NumberOfSearchResults.NumberOfItems == 0)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <p class=\"small mb-0\">This Log View contains no items.</p>\r\n");
#nullable restore
#line 242 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
        }
        else if (Model.PageNumberTooLarge())
        {
            

#line default
#line hidden
#nullable disable
            WriteLiteral("            <p class=\"small\">You are viewing a page beyond the maximum page count.</p>\r\n            <p class=\"mb-0\">\r\n                Go to the\r\n                <button class=\"btn btn-primary btn-xs align-baseline\" ng-click=\"setPage(1)\">\r\n                    <i class=\"fa fa-arrow-left\"></i>\r\n                    first page\r\n                </button>");
#nullable restore
#line 248 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
               if (Model.GetLastPage() > 1)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("<span>, or go to the</span> ");
            WriteLiteral("                <button class=\"btn btn-primary btn-xs align-baseline\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 15463, "\"", 15503, 3);
#nullable restore
#line 249 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 15474, "setPage(", 15474, 8, true);
#nullable restore
#line 249 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
WriteAttributeValue("", 15482, Model.GetLastPage(), 15482, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15502, ")", 15502, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    last page (");
#nullable restore
#line 250 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                           Write(Model.GetLastPage());

#line default
#line hidden
#nullable disable
            WriteLiteral(")\r\n                    <i class=\"fa fa-arrow-right\"></i>\r\n                </button>\r\n");
#nullable restore
#line 252 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </p>\r\n");
#nullable restore
#line 254 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <p class=\"mb-0 mt-0 pt-0\">\r\n                <button class=\"btn btn-xs btn-primary\" ng-click=\"scrollTo(\'searchDateRangePicker\')\" title=\"Click on the button to adjust the current search criteria\">\r\n                    <i class=\"fad fa-fw fa-hand-pointer\"></i>\r\n                    Modify\r\n                </button> search criteria\r\n            </p>\r\n");
#nullable restore
#line 263 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n");
            WriteLiteral("    <div ng-show=\"showSecondButtons\">\r\n        ");
#nullable restore
#line 269 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
       Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        <div class=\"card bg-light mt-3\">\r\n            <div class=\"card-body p-2 text-right\">\r\n                <button class=\"btn btn-primary\" data-dismiss=\"modal\" ng-click=\"searchFormReset()\" ng-disabled=\"searchConnection.state == enumState.Loading\"><i class=\"fa fa-times\"></i> Reset</button>\r\n                <button class=\"btn btn-success\" ng-click=\"searchFormSubmit()\" data-dismiss=\"modal\" ng-disabled=\"searchConnection.state == enumState.Loading\"><i class=\"fa fa-search\"></i> Search</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    <hr />\r\n");
#nullable restore
#line 278 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n<h5><i class=\"fal fa-fw fa-chart-bar\"></i> Statistics</h5>\r\n");
#nullable restore
#line 281 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
Write(Model.SearchResultsCount());

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line 283 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
 if (Model.IsSearchResultGroupBy)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <table class=\"table table-sm table-white table-bordered\">\r\n        <thead class=\"thead-light\">\r\n            <tr>\r\n                <th>\r\n                    <i>f(x)</i>\r\n                </th>\r\n                <th>\r\n                    Min\r\n                </th>\r\n                <th>\r\n                    Max\r\n                </th>\r\n                <th>\r\n                    Average\r\n                </th>\r\n\r\n            </tr>\r\n        </thead>\r\n        <tbody>\r\n");
#nullable restore
#line 304 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
             foreach (FlowSearchStatisticViewModel statistic in Model.Statistics)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <tr>\r\n                        <td>");
#nullable restore
#line 306 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(statistic.Name);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line 307 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(statistic.Min);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line 308 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(statistic.Max);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line 309 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
                       Write(statistic.Avg);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                    </tr>\r\n");
#nullable restore
#line 311 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <tbody>\r\n    </table>\r\n");
#nullable restore
#line 314 "C:\Projects\Github\Gallerel-Loggning\WebClientCore\Views\Shared\Log\FlowSearchResult.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("<div class=\"row text-black-20\">\r\n    <div class=\"col-12 col-md-6 col-lg-4\">\r\n        Search statistics\r\n        <table class=\"table table-sm text-black-20\">\r\n            <thead>\r\n                <tr>\r\n                    <th>\r\n                        <i>f(x)</i>\r\n                    </th>\r\n                    <th class=\"text-right\">\r\n                        Time\r\n                    </th>\r\n                </tr>\r\n            </thead>\r\n            <tbody>\r\n                <tr>\r\n                    <td>Search in the database</td>\r\n                    <td class=\"text-right\">{{searchStatistics.searchingTime}} ms</td>\r\n                </tr>\r\n                <tr>\r\n                    <td>Rendering the page</td>\r\n                    <td class=\"text-right\">{{searchStatistics.renderingTime}} ms</td>\r\n                </tr>\r\n                <tr>\r\n                    <td>Total</td>\r\n                    <td class=\"text-right\">{{searchStatistics.totalTime}} ms</td>\r\n                </tr>\r\n            <tbody>\r\n        </table>\r\n    </div>\r\n</div>");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FlowSearchResultViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
