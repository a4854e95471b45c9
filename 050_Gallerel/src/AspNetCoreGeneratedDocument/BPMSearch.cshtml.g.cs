#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.Extensions.Configuration;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;

    #line default
    #line hidden
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Log/BPMSearch.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Log_BPMSearch : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.Libraries.Model.Config.BPM>
    {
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.Libraries.Model.Config.BPM> Html { get; private set; }
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            ViewBag.Title = $"{ Model.Name} - BPM Log Search";

            ViewBag.SupportMermaid = true;
            ViewBag.HideBreadcrumb = true;
            Layout = "~/Views/Shared/_Layout.cshtml";

            var canModifyBPM = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.BPM, _scopedSettings.Settings);
            var bpmEditUrl = Url.Action("", "Repository") + "/BPM/" + Model.BPMId.ToString() + "/edit";

            WriteLiteral("\r\n");
            WriteLiteral("<div class=\"bpm-search-page\" ng-controller=\"bpmSearchController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 749, "\"", 777, 3);
            WriteAttributeValue("", 759, "init(", 759, 5, true);
#nullable restore
#line 16 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 764, Model.BPMId, 764, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 776, ")", 776, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"page-title-flex mb-2\">\r\n        <div class=\"page-title\">\r\n            <i class=\"far fa-fw fa-arrow-progress\"></i> BPM Log Search\r\n            <div class=\"small\">\r\n                <a");
            BeginWriteAttribute("href", " href=\"", 978, "\"", 1030, 3);
#nullable restore
#line 22 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 985, Url.Action("BPM", "Repository"), 985, 32, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1017, "/", 1017, 1, true);
#nullable restore
#line 22 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 1018, Model.BPMId, 1018, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"View the BPM\">\r\n                    <i class=\"far fa-fw fa-cube\"></i> ");
#nullable restore
#line 23 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                                 Write(Html.AngularSafe(Model.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </a>\r\n            </div>\r\n        </div>\r\n");
            WriteLiteral("        <div class=\"page-btn-toolbar\" ng-cloak n-compact-toolbar>\r\n            <div class=\"btn-group\">\r\n                ");
#nullable restore
#line 31 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
           Write(await Html.PartialAsync("Parts/_SplitOrientationButton", new Gallerel.WebClientCore.Models.Parts.SplitOrientationButtonPart(){NgClick = "bpmSearch.split.toggleOrientation()", TestId = "bpm-search-orientation-toggle"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n            <div class=\"btn-group ng-hide\" ng-show=\"bpmSearch.logView\">\r\n                <a class=\"btn btn-primary text-nowrap\" target=\"_blank\"");
            BeginWriteAttribute("href", " href=\"", 1899, "\"", 1967, 2);
#nullable restore
#line 34 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 1906, Url.Action("LogView", "Log"), 1906, 29, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1935, "/{{bpmSearch.logView.LogViewId}}", 1935, 32, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Open this Log View\'s search page\">\r\n                    <i class=\"far fa-fw fa-magnifying-glass\"></i><span class=\"n-btn-label\"> Show Log View</span>\r\n                </a>\r\n");
#nullable restore
#line 37 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                 if (Html.IsAdministrator())
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <a class=\"btn btn-success text-nowrap\" ng-if=\"bpmSearch.logView.LogViewId !== 0\"");
            BeginWriteAttribute("href", " href=\"", 2313, "\"", 2383, 2);
#nullable restore
#line 38 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 2320, Url.Action("LogView", "Admin"), 2320, 31, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2351, "/{{bpmSearch.logView.LogViewId}}", 2351, 32, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Edit this Log View\">\r\n                        <i class=\"far fa-fw fa-pen-to-square\"></i><span class=\"n-btn-label\"> Edit Log View</span>\r\n                    </a>\r\n");
#nullable restore
#line 41 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line 43 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
             if (canModifyBPM)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <div class=\"btn-group\">\r\n                    <a class=\"btn btn-success text-nowrap\"");
            BeginWriteAttribute("href", " href=\"", 2740, "\"", 2758, 1);
#nullable restore
#line 46 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 2747, bpmEditUrl, 2747, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" title=\"Edit this BPM\">\r\n                        <i class=\"far fa-fw fa-pen-to-square\"></i><span class=\"n-btn-label\"> Edit BPM</span>\r\n                    </a>\r\n                    <a class=\"btn btn-success\"");
            BeginWriteAttribute("href", " href=\"", 2966, "\"", 2995, 2);
#nullable restore
#line 49 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 2973, bpmEditUrl, 2973, 11, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2984, "?designer=1", 2984, 11, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Open this BPM in the Designer\">\r\n                        <i class=\"far fa-fw fa-arrow-progress\"></i>\r\n                    </a>\r\n                </div>\r\n");
#nullable restore
#line 52 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </div>\r\n    </div>\r\n\r\n");
            WriteLiteral(@"    <div class=""bpm-search-body"">
        <div class=""bpm-search-loading"" ng-show=""bpmSearch.initializing"">
            <div class=""alert alert-light"">
                <div class=""row"">
                    <div class=""col alert-icon-col""><i class=""far fa-fw fa-spin fa-code-commit""></i></div>
                    <div class=""col"">
                        <strong>Loading...</strong>
                        <p class=""m-0"">Communicating with the server</p>
                    </div>
                </div>
            </div>
        </div>

        <div class=""bpm-search-split"" ng-cloak n-split-pane=""{ ratioKey: 'gallerel-bpm-search-ratio', horizontalKey: 'gallerel-bpm-search-horizontal', defaultRatio: 0.45, defaultHorizontal: false, minRatio: 0.15, maxRatio: 0.85 }"" n-split-api=""bpmSearch.split"" n-split-collapsed=""bpmSearch.collapsed"" n-split-resize=""bpmSearch.onSplitResize(isFinal)"">
            <div class=""n-split-sized bpm-search-form-pane"">

");
            WriteLiteral("                <div class=\"bpm-search-toolbar ng-hide\" ng-show=\"bpmSearch.collapsed || bpmSearch.state === bpmSearch.states.search\">\r\n                    <button type=\"button\" class=\"btn btn-primary btn-sm text-nowrap ng-hide\" ng-show=\"bpmSearch.collapsed\" ng-click=\"bpmSearch.expand()\" title=\"Show the search again\">\r\n                        <i class=\"far fa-fw fa-arrow-left\"></i> Adjust search\r\n                    </button>\r\n");
            WriteLiteral(@"                    <button type=""button"" class=""btn btn-primary btn-sm text-nowrap ng-hide"" ng-show=""bpmSearch.collapsed"" ng-click=""bpmSearch.research()""
                            ng-disabled=""bpmSearch.searching()"" title=""Search again with the same parameters"">
                        <span ng-show=""!bpmSearch.searching()""><i class=""far fa-fw fa-magnifying-glass""></i></span>
                        <span class=""ng-hide"" ng-show=""bpmSearch.searching()""><i class=""far fa-fw fa-spin fa-code-commit""></i></span>
                        Re-search
                    </button>
");
            WriteLiteral(@"                    <span class=""text-nowrap"">
                        <i class=""far fa-fw fa-magnifying-glass""></i> Searching in
                        <strong ng-if=""bpmSearch.collapsed || bpmSearch.logViews.length < 2"" ng-bind=""bpmSearch.logView.Name""></strong>
                    </span>
                    <div class=""bpm-search-log-view-switch"" ng-if=""!bpmSearch.collapsed && bpmSearch.logViews.length > 1"" title=""Search in another Log View"">
                        ");
#nullable restore
#line 91 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                   Write(await Html.PartialAsync("Parts/BPMSearchLogViewSelect"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                    </div>
                    <span class=""small text-black-50 ng-hide"" ng-show=""bpmSearch.collapsed && bpmSearch.groupSearch.notice"">
                        <i class=""far fa-fw fa-triangle-exclamation text-warning""></i> <span ng-bind=""bpmSearch.groupSearch.notice""></span>
                    </span>
                </div>

                <div ng-show=""!bpmSearch.collapsed"">
");
            WriteLiteral("                    <div class=\"alert alert-light ng-hide\" ng-show=\"bpmSearch.loadingForm\">\r\n                        <div class=\"row\">\r\n                            <div class=\"col alert-icon-col\"><i class=\"far fa-fw fa-spin fa-code-commit\"></i></div>\r\n                            <div class=\"col\">\r\n                                <strong>Loading...</strong>\r\n                                <p class=\"m-0\">Communicating with the server</p>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n\r\n                    <div class=\"alert alert-danger ng-hide\" ng-show=\"bpmSearch.state === bpmSearch.states.error\">\r\n                        <div class=\"row\">\r\n                            <div class=\"col alert-icon-col\"><i class=\"far fa-fw fa-triangle-exclamation\"></i></div>\r\n                            <div class=\"col\">\r\n                                <strong>Could not load the BPM</strong>\r\n                                <p class=\"m-0\">Reload the page to try again.</p>\r\n       ");
            WriteLiteral("                     </div>\r\n                        </div>\r\n                    </div>\r\n\r\n");
            WriteLiteral(@"                    <div class=""alert alert-warning ng-hide"" ng-show=""bpmSearch.state === bpmSearch.states.noLogViews"">
                        <div class=""row"">
                            <div class=""col alert-icon-col""><i class=""far fa-fw fa-triangle-exclamation""></i></div>
                            <div class=""col"">
                                <strong>No Log View available for this BPM</strong>
                                <p class=""m-0 ng-hide"" ng-show=""bpmSearch.hasLinkedLogViews"">
                                    This BPM is limited to specific Log Views, and none of your roles has access to any of them.
                                    To search with this BPM, an administrator needs to either give one of your roles access to one
                                    of the linked Log Views, or link this BPM to a Log View you already have access to.
                                </p>
                                <p class=""m-0 ng-hide"" ng-show=""!bpmSearch.hasLinkedLogViews"">
");
            WriteLiteral("                                    You don\'t have access to any Log Views, so there is nothing to search with this BPM.\r\n                                    An administrator needs to give one of your roles access to at least one Log View.\r\n                                </p>\r\n");
#nullable restore
#line 151 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                                 if (canModifyBPM)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <a class=\"btn btn-success btn-sm mt-2\"");
            BeginWriteAttribute("href", " href=\"", 9880, "\"", 9898, 1);
#nullable restore
#line 153 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
WriteAttributeValue("", 9887, bpmEditUrl, 9887, 11, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <i class=\"far fa-fw fa-pen-to-square\"></i> Edit this BPM\'s Log Views\r\n                                    </a>\r\n");
#nullable restore
#line 155 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n\r\n                    <div class=\"card bg-light mb-3 ng-hide\" ng-show=\"bpmSearch.state === bpmSearch.states.selectLogView\">\r\n                        <div class=\"card-body\">\r\n                            <label class=\"mb-1\"><i class=\"far fa-fw fa-magnifying-glass\"></i> Log View</label>\r\n                            <div class=\"small text-black-50 mb-2\">Choose the Log View to search in. Its search result is shown in the BPM below.</div>\r\n                            ");
#nullable restore
#line 163 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
                       Write(await Html.PartialAsync("Parts/BPMSearchLogViewSelect"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                        </div>
                    </div>

                </div>

");
            WriteLiteral(@"                <div class=""bpm-search-form-host""></div>

                ");
#nullable restore
#line 172 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
           Write(await Html.PartialAsync("Parts/BPMSearchGroupList"));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            </div>

            <div class=""n-split-rest"">
                ");
#nullable restore
#line 175 "C:\Workspace\GallerelService\WebClientCore\Views\Log\BPMSearch.cshtml"
           Write(await Html.PartialAsync("Parts/BPMLogView", new Gallerel.WebClientCore.Models.Parts.BPMLogViewPart(){Inline = true}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
