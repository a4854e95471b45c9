#pragma warning disable 1591

#pragma warning disable 219, 414, 649, 1998, 168, 612, 162

#line hidden
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Microsoft.AspNetCore.Razor;
using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Gallerel.Libraries.AspNetCore.SettingsModels;
using Gallerel.Libraries.Authorization.Policies;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.WebClientCore.TagsHelper;
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable restore
#nullable disable
#nullable restore
#line 1 "/Views/Shared/_Sidebar.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 2 "/Views/Shared/_Sidebar.cshtml"
using Microsoft.AspNetCore.Mvc;

#line default
#line hidden
#nullable disable
#nullable restore
#line 3 "/Views/Shared/_Sidebar.cshtml"
using Microsoft.AspNetCore.Mvc.Rendering;

#line default
#line hidden
#nullable disable
#nullable restore
#line 46 "/Views/Shared/_Sidebar.cshtml"
using Microsoft.AspNetCore.Mvc.TagHelpers;

#line default
#line hidden
#nullable disable
#nullable restore
#line 47 "/Views/Shared/_Sidebar.cshtml"
using Gallerel.WebClientCore.TagsHelper;
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable disable
#nullable restore
#line 49 "/Views/Shared/_Sidebar.cshtml"
using Microsoft.AspNetCore.Http;

#line default
#line hidden
#nullable disable
#nullable restore
#line 56 "/Views/Shared/_Sidebar.cshtml"
using Microsoft.Extensions.Options;

#line default
#line hidden
#nullable disable
#nullable restore
#line 62 "/Views/Shared/_Sidebar.cshtml"
using Gallerel.Libraries.AspNetCore.SettingsModels;

#line default
#line hidden
#nullable disable
#nullable restore
#line 64 "/Views/Shared/_Sidebar.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#nullable disable
#nullable restore
#line 68 "/Views/Shared/_Sidebar.cshtml"
using System.Collections.Generic;

#line default
#line hidden
#nullable disable
#nullable restore
#line 70 "/Views/Shared/_Sidebar.cshtml"
using System.Linq;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable disable
#nullable restore
#line 74 "/Views/Shared/_Sidebar.cshtml"
using Gallerel.Libraries.Model.Config.Permissions;

#line default
#line hidden
#nullable disable
#line hidden
#nullable disable
namespace AspNetCoreGeneratedDocument
{
[Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/_Sidebar.cshtml")]
[global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
#nullable restore
internal sealed class Views_Shared__Sidebar : Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
#nullable disable
{
    private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
    private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
    private string __tagHelperStringValueBuffer;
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
    private global::Gallerel.WebClientCore.TagsHelper.AssemblyVersionTagHelper __Gallerel_WebClientCore_TagsHelper_AssemblyVersionTagHelper;
    #pragma warning disable 1998
    public async override global::System.Threading.Tasks.Task ExecuteAsync()
    {
        WriteLiteral("\r\n");
#nullable restore
#line 8 "/Views/Shared/_Sidebar.cshtml"

        string currentRepositoryController = ViewContext?.RouteData.Values["controller"]?.ToString();

        string currentRepositoryItem = ViewContext?.RouteData.Values["item"]?.ToString();

        string currentRepositoryAction = ViewContext?.RouteData.Values["action"]?.ToString();

        // BPM is selected?
        bool isRepositoryParentBPMActive = currentRepositoryController == "Repository" &&
              (Html.MenuActive(currentRepositoryAction, "BPMs", "active") ||
              Html.MenuActive(currentRepositoryItem, "BPM", "active"));

        // Domain is selected?
        bool isRepositoryParentDomainActive = currentRepositoryController == "Repository" &&
              (Html.MenuActive(currentRepositoryAction, "Domains", "active") ||
              Html.MenuActive(currentRepositoryItem, "Domain", "active"));

        // Map is selected?
        bool isRepositoryParentMapActive = currentRepositoryController == "Repository" &&
              (Html.MenuActive(currentRepositoryAction, "Maps", "active") ||
              Html.MenuActive(currentRepositoryItem, "Map", "active"));

        bool isAdmin = Html.IsPermitted(PermissionObjectTypes.GlobalAdmin, _scopedSettings.Settings);

        // Check if none of BPM, Domain or Map is selected
        bool isNoRepositoryParentActive = !isRepositoryParentBPMActive && !isRepositoryParentDomainActive && !isRepositoryParentMapActive;

        bool isRepositoryMapActive = isRepositoryParentMapActive;


#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n<div");
                    BeginWriteAttribute("class", " class=\"", 1515, "\"", 1592, 2);
                    WriteAttributeValue("", 1523, "sidebar", 1523, 7, true);
#nullable restore
#line 70 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 1530, Html.IfTrueAddClass((bool)ViewBag.SidebarToggled, "toggled"), 1531, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n    <ul class=\"navbar-nav\">\r\n        <li");
                    BeginWriteAttribute("class", " class=\"", 1636, "\"", 1706, 2);
                    WriteAttributeValue("", 1644, "nav-item", 1644, 8, true);
#nullable restore
#line 72 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 1652, Html.NavIfTrueAddClass("active", currentRepositoryController, "Home"), 1653, 53, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n            <a");
                    BeginWriteAttribute("href", " href=\"", 1724, "\"", 1759, 1);
#nullable restore
#line 74 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 1731, Url.Action("Index", "Home"), 1731, 28, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@" class=""nav-link"" title=""All at one glance"" target=""_self"">
                <i class=""fas fa-fw fa-tachometer-alt""></i>
                <span>Dashboard</span>
            </a>
        </li>
");
#nullable restore
#line 78 "/Views/Shared/_Sidebar.cshtml"
         if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Log) && Html.IsPermitted(PermissionObjectTypes.GeneralLog_Read, _scopedSettings.Settings))
        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("            <li");
                    BeginWriteAttribute("class", " class=\"", 2178, "\"", 2282, 5);
                    WriteAttributeValue("", 2186, "nav-item", 2186, 8, true);
#nullable restore
#line 80 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 2194, Html.NavIfTrueAddClass("active", currentRepositoryController, "Log"), 2195, 52, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 2247, "d-flex", 2248, 7, true);
                    WriteAttributeValue(" ", 2254, "flex-row", 2255, 9, true);
                    WriteAttributeValue(" ", 2263, "flex-space-between", 2264, 19, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <a");
                    BeginWriteAttribute("href", " href=\"", 2304, "\"", 2338, 1);
#nullable restore
#line 81 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 2311, Url.Action("Index", "Log"), 2311, 27, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@" class=""nav-link"" title=""Search for events/messages"" target=""_self"">
                    <i class=""fas fa-fw fa-search""></i>
                    <span>Log</span>
                </a>
");
#nullable restore
#line 85 "/Views/Shared/_Sidebar.cshtml"
                 if (Html.IsAdministrator())
                {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                    <div class=\"d-flex align-items-center pr-2 hide-when-sidebar-toggled\">\r\n                        <a");
                    BeginWriteAttribute("href", " href=\"", 2692, "\"", 2739, 1);
#nullable restore
#line 87 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 2699, Url.Action("LogView", "Log", new { id = 0 }), 2699, 40, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@" class=""btn btn-secondary btn-sm"" title=""Open Admin Log View"">
                            <i class=""far fa-crown""></i>
                        </a>
                    </div>
");
#nullable restore
#line 91 "/Views/Shared/_Sidebar.cshtml"
                }

#line default
#line hidden
#nullable disable
                    WriteLiteral("            </li>\r\n");
#nullable restore
#line 93 "/Views/Shared/_Sidebar.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 95 "/Views/Shared/_Sidebar.cshtml"
         if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Monitor) && Html.IsPermitted(PermissionObjectTypes.MonitoringView_Read, _scopedSettings.Settings))
        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("            <li");
                    BeginWriteAttribute("class", " class=\"", 3200, "\"", 3273, 2);
                    WriteAttributeValue("", 3208, "nav-item", 3208, 8, true);
#nullable restore
#line 97 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 3216, Html.NavIfTrueAddClass("active", currentRepositoryController, "Monitor"), 3217, 56, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <a");
                    BeginWriteAttribute("href", " href=\"", 3295, "\"", 3333, 1);
#nullable restore
#line 98 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 3302, Url.Action("Index", "Monitor"), 3302, 31, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" class=\"nav-link\" title=\"Status of your monitored resources\" target=\"_self\">\r\n                    <i class=\"fas fa-fw fa-display\"></i>\r\n                    <span>Monitor</span>\r\n                </a>\r\n            </li>\r\n");
#nullable restore
#line 102 "/Views/Shared/_Sidebar.cshtml"
        }

#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n");
#nullable restore
#line 104 "/Views/Shared/_Sidebar.cshtml"
         if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.BPM) &&
             (Html.IsPermitted(PermissionObjectTypes.BusinessProcessMonitoring_Read, _scopedSettings.Settings))
        )
        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("            <li");
                    BeginWriteAttribute("class", " class=\"", 3796, "\"", 4053, 4);
                    WriteAttributeValue("", 3804, "nav-item", 3804, 8, true);
                    WriteAttributeValue(" ", 3812, "dropdown", 3813, 9, true);
#nullable restore
#line 106 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 3821, isNoRepositoryParentActive | isRepositoryMapActive ? "" : Html.NavIfTrueAddClass("show open", (bool)ViewBag.SidebarToggled, currentRepositoryController, "Repository"), 3822, 132, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 106 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 3954, isNoRepositoryParentActive | isRepositoryMapActive ? "" : Html.NavIfTrueAddClass("active", currentRepositoryController, "Repository"), 3955, 98, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <a class=\"nav-link dropdown-toggle\" href=\"#\" id=\"bpmSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 4199, "\"", 4267, 1);
#nullable restore
#line 108 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 4215, Html.IfPrintTrueOrFalse(currentRepositoryController == "Repository"), 4215, 52, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                    <i class=\"far fa-fw fa-arrow-progress\"></i>\r\n                    <span>BPM</span>\r\n                </a>\r\n\r\n                <div");
                    BeginWriteAttribute("class", " class=\"", 4418, "\"", 4567, 2);
                    WriteAttributeValue("", 4426, "dropdown-menu", 4426, 13, true);
#nullable restore
#line 112 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 4439, isNoRepositoryParentActive | isRepositoryMapActive ? "" : Html.NavIfTrueAddClass("show", (bool)ViewBag.SidebarToggled, currentRepositoryController, "Repository"), 4440, 127, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"bpmSidebarDropdown\">\r\n                    <a");
                    BeginWriteAttribute("href", " href=\"", 4630, "\"", 4670, 1);
#nullable restore
#line 113 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 4637, Url.Action("BPMs", "Repository"), 4637, 33, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 4671, "\"", 4785, 2);
                    WriteAttributeValue("", 4679, "dropdown-item", 4679, 13, true);
#nullable restore
#line 113 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 4692, isNoRepositoryParentActive | isRepositoryMapActive ? "" : Html.IfTrueAddClass(isRepositoryParentBPMActive, "active"), 4693, 92, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                        <i class=\"far fa-fw fa-arrow-progress\"></i> BPMs\r\n                    </a>\r\n                    <a");
                    BeginWriteAttribute("href", " href=\"", 4926, "\"", 4969, 1);
#nullable restore
#line 116 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 4933, Url.Action("Domains", "Repository"), 4933, 36, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 4970, "\"", 5083, 2);
                    WriteAttributeValue("", 4978, "dropdown-item", 4978, 13, true);
#nullable restore
#line 116 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 4991, isNoRepositoryParentActive | isRepositoryMapActive ? "" : Html.IfTrueAddClass(isRepositoryParentDomainActive, "active"), 4992, 91, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                        <i class=\"far fa-fw fa-users-between-lines\"></i> Domains\r\n                    </a>\r\n                </div>\r\n            </li>\r\n");
#nullable restore
#line 121 "/Views/Shared/_Sidebar.cshtml"
        }


#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n");
#nullable restore
#line 123 "/Views/Shared/_Sidebar.cshtml"
         if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Mapify) && Html.IsPermitted(PermissionObjectTypes.MapRepository_Read, _scopedSettings.Settings))
        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("            <li");
                    BeginWriteAttribute("class", " class=\"", 5499, "\"", 5575, 2);
                    WriteAttributeValue("", 5507, "nav-item", 5507, 8, true);
#nullable restore
#line 125 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 5515, Html.IfTrueAddClass(isRepositoryMapActive, "active"), 5516, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <a");
                    BeginWriteAttribute("href", " href=\"", 5597, "\"", 5637, 1);
#nullable restore
#line 126 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 5604, Url.Action("Maps", "Repository"), 5604, 33, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" class=\"nav-link\" title=\"View repository maps\" target=\"_self\">\r\n                    <i class=\"far fa-fw fa-chart-network\"></i>\r\n                    <span>Mapify</span>\r\n                </a>\r\n            </li>\r\n");
#nullable restore
#line 130 "/Views/Shared/_Sidebar.cshtml"
        }


#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n");
#nullable restore
#line 132 "/Views/Shared/_Sidebar.cshtml"
         if (Html.IsPermitted(PermissionObjectTypes.Repository_Read, _scopedSettings.Settings))
        {
            bool isRepository = currentRepositoryController == "Repository";

            // Check Integration selection...
            bool isRepositoryIntegration = isRepository && (Html.MenuActive(currentRepositoryAction, "Integrations", "Integration", "active"));

            // Check System selection...
            bool isRepositorySystem = isRepository && (Html.MenuActive(currentRepositoryAction, "Systems", "System", "active"));

            // Check Service selection...
            bool isRepositoryService = isRepository && (Html.MenuActive(currentRepositoryAction, "Services", "Service", "active"));

            // Check Contract selection...
            bool isRepositoryContract = isRepository && (Html.MenuActive(currentRepositoryAction, "Contracts", "Contract", "active"));

            // Check MessageType selection...
            bool isRepositoryMessageType = isRepository && (Html.MenuActive(currentRepositoryAction, "MessageTypes", "MessageType", "active"));
            bool isRepositoryEndPoint = isRepository && (Html.MenuActive(currentRepositoryAction, "EndPoints", "EndPoint", "active"));

            // Check Documentation selection...
            bool isRepositoryDocumentation = isRepository && (Html.MenuActive(currentRepositoryAction, "Articles", "Article", "Snippets", "Snippet", "Templates", "Template", "DocumentProfiles", "DocumentProfile", "DocumentationHealth", "active"));
            bool isRepositoryDocumentationHealth = isRepository && (Html.MenuActive(currentRepositoryAction ?? string.Empty, "DocumentationHealth", "active"));
            bool isRepositorySnippets = isRepository && Html.MenuActive(currentRepositoryAction ?? string.Empty, "Snippets", "Snippet", "active");
            bool isRepositoryTemplates = isRepository && Html.MenuActive(currentRepositoryAction ?? string.Empty, "Templates", "Template", "active");
            bool isRepositoryDocumentProfiles = isRepository && Html.MenuActive(currentRepositoryAction ?? string.Empty, "DocumentProfiles", "DocumentProfile", "active");

            // Check Metadata selection...
            bool isRepositoryImages = isRepository && (Html.MenuActive(currentRepositoryAction, "Images", "active"));
            bool isRepositoryFiles = isRepository && (Html.MenuActive(currentRepositoryAction, "Files", "active"));
            bool isRepositoryCustomFields = isRepository && (Html.MenuActive(currentRepositoryAction, "CustomFields", "CustomField", "active"));
            bool isRepositoryCustomMetaData = isRepository && (Html.MenuActive(currentRepositoryAction, "CustomMetaDatas", "CustomMetaData", "active"));

            // Map selection
            bool isRepositoryMap = isRepository && (
                Html.MenuActive(currentRepositoryAction, "Maps", "Map", "active") ||
                Html.MenuActive(currentRepositoryItem, "Map", "active")
            );

            // BPM selection
            bool isRepositoryBPMs = isRepository && Html.MenuActive(currentRepositoryAction, "BPM", "active");

            // Domain selection
            bool isRepositoryDomains = isRepository && Html.MenuActive(currentRepositoryAction, "Domains", "active");

            // C4 Diagram selection
            bool isRepositoryC4Diagrams = isRepository && Html.MenuActive(currentRepositoryAction, "C4Diagrams", "active");
            bool isRepositoryC4DiagramSets = isRepository && Html.MenuActive(currentRepositoryAction, "C4DiagramSets", "C4DiagramSetDetail", "C4DiagramDetail", "active");
            bool isRepositoryComponentTypes = isRepository && Html.MenuActive(currentRepositoryAction, "ComponentTypes", "active");

            // Check current repo items in menu...
            var permittedAndActiveParts = Html.OrderedPermittedAndActiveParts(_scopedSettings.Settings);
            bool useContracts = ViewBag.UseContracts is true;
            bool repositoryItemsAreInMenuToShow = permittedAndActiveParts.Exists(
                repositoryType =>
                    repositoryType == RepositoryTypes.Integration ||
                    repositoryType == RepositoryTypes.System ||
                    repositoryType == RepositoryTypes.Service ||
                    (repositoryType == RepositoryTypes.Contract && useContracts) ||
                    repositoryType == RepositoryTypes.MessageType ||
                    repositoryType == RepositoryTypes.EndPoint
            );

            // Check documentation things in menu...
            bool canSeethDocumentationAndTools = Html.IsPermitted(PermissionObjectTypes.Documentation_Read, _scopedSettings.Settings);

            // Check custom field things in menu...
            bool canSeeCustomFields = !ViewBag.DisableCustomFields && Html.IsPermitted(PermissionObjectTypes.CustomField_Read, _scopedSettings.Settings);

            // Check custom metadata things in menu...
            bool canSeeCustomMetaData = Html.IsPermitted(PermissionObjectTypes.CustomMetaData_Read, _scopedSettings.Settings);

#line default
#line hidden
#nullable disable
                    WriteLiteral("            <li");
                    BeginWriteAttribute("class", " class=\"", 10293, "\"", 10531, 5);
                    WriteAttributeValue("", 10301, "nav-item", 10301, 8, true);
                    WriteAttributeValue(" ", 10309, "dropdown", 10310, 9, true);
#nullable restore
#line 197 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 10318, isNoRepositoryParentActive ? Html.NavIfTrueAddClass("show open", (bool)ViewBag.SidebarToggled, currentRepositoryController, "Repository") : "", 10319, 121, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 197 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 10440, isNoRepositoryParentActive ? Html.NavIfTrueAddClass("active", currentRepositoryController, "Repository") : " ", 10441, 89, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 10530, "", 10531, 1, true);
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <a class=\"nav-link dropdown-toggle\" href=\"#\" id=\"repositorySidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 10684, "\"", 10752, 1);
#nullable restore
#line 199 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 10700, Html.IfPrintTrueOrFalse(currentRepositoryController == "Repository"), 10700, 52, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@" title=""Manage your entities"">
                    <i class=""fal fa-fw fa-sitemap""></i>
                    <span>Repository</span>
                </a>
                <div");
                    BeginWriteAttribute("class", " class=\"", 10930, "\"", 11068, 2);
                    WriteAttributeValue("", 10938, "dropdown-menu", 10938, 13, true);
#nullable restore
#line 202 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 10951, isNoRepositoryParentActive ? Html.NavIfTrueAddClass("show", (bool)ViewBag.SidebarToggled, currentRepositoryController, "Repository") : "", 10952, 116, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"repositorySidebarDropdown\">\r\n                    <a");
                    BeginWriteAttribute("class", " class=\"", 11138, "\"", 11275, 3);
                    WriteAttributeValue("", 11146, "dropdown-header", 11146, 15, true);
                    WriteAttributeValue(" ", 11161, "dropdown-header-inline-separator", 11162, 33, true);
#nullable restore
#line 203 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 11194, Html.NavIfTrueAddClass("active", $"{currentRepositoryController}/{currentRepositoryAction}", "Repository/Index"), 11195, 80, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("href", " href=\"", 11276, "\"", 11317, 1);
#nullable restore
#line 203 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 11283, Url.Action("Index", "Repository"), 11283, 34, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@" target=""_self"">
                        <div class=""dropdown-header-container"">
                            Overview
                        </div>
                    </a>
");
#nullable restore
#line 207 "/Views/Shared/_Sidebar.cshtml"
                     if (repositoryItemsAreInMenuToShow)
                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                        <h6 class=\"dropdown-header\">Repository Items</h6>\r\n");
#nullable restore
#line 209 "/Views/Shared/_Sidebar.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 210 "/Views/Shared/_Sidebar.cshtml"
                     foreach (RepositoryTypes r in permittedAndActiveParts)
                    {
                        switch (r)
                        {
                            case RepositoryTypes.Integration:

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 11925, "\"", 11973, 1);
#nullable restore
#line 213 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 11932, Url.Action("Integrations", "Repository"), 11932, 41, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 11974, "\"", 12055, 2);
                    WriteAttributeValue("", 11982, "dropdown-item", 11982, 13, true);
#nullable restore
#line 213 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 11995, Html.IfTrueAddClass(isRepositoryIntegration, "active"), 11996, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-puzzle-piece\"></i> Integrations\r\n                            </a>\r\n");
#nullable restore
#line 216 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                            case RepositoryTypes.System:

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 12388, "\"", 12431, 1);
#nullable restore
#line 219 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 12395, Url.Action("Systems", "Repository"), 12395, 36, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 12432, "\"", 12508, 2);
                    WriteAttributeValue("", 12440, "dropdown-item", 12440, 13, true);
#nullable restore
#line 219 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 12453, Html.IfTrueAddClass(isRepositorySystem, "active"), 12454, 54, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-cube\"></i> Systems\r\n                            </a>\r\n");
#nullable restore
#line 222 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                            case RepositoryTypes.Service:

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 12829, "\"", 12873, 1);
#nullable restore
#line 225 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 12836, Url.Action("Services", "Repository"), 12836, 37, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 12874, "\"", 12951, 2);
                    WriteAttributeValue("", 12882, "dropdown-item", 12882, 13, true);
#nullable restore
#line 225 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 12895, Html.IfTrueAddClass(isRepositoryService, "active"), 12896, 55, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-gear\"></i> Services\r\n                            </a>\r\n");
#nullable restore
#line 228 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                            case RepositoryTypes.Contract:
                                    if (useContracts == true)
                                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <a");
                    BeginWriteAttribute("href", " href=\"", 13372, "\"", 13417, 1);
#nullable restore
#line 232 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 13379, Url.Action("Contracts", "Repository"), 13379, 38, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 13418, "\"", 13496, 2);
                    WriteAttributeValue("", 13426, "dropdown-item", 13426, 13, true);
#nullable restore
#line 232 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 13439, Html.IfTrueAddClass(isRepositoryContract, "active"), 13440, 56, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                    <i class=\"far fa-fw fa-handshake\"></i> Contracts\r\n                                </a>\r\n");
#nullable restore
#line 235 "/Views/Shared/_Sidebar.cshtml"
                                    }
#line default
#line hidden
#nullable disable
#nullable restore
#line 236 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                            case RepositoryTypes.MessageType:

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 13867, "\"", 13915, 1);
#nullable restore
#line 238 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 13874, Url.Action("MessageTypes", "Repository"), 13874, 41, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 13916, "\"", 13997, 2);
                    WriteAttributeValue("", 13924, "dropdown-item", 13924, 13, true);
#nullable restore
#line 238 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 13937, Html.IfTrueAddClass(isRepositoryMessageType, "active"), 13938, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-file\"></i> Message Types\r\n                            </a>\r\n");
#nullable restore
#line 241 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                            case RepositoryTypes.EndPoint:

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 14325, "\"", 14370, 1);
#nullable restore
#line 243 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 14332, Url.Action("EndPoints", "Repository"), 14332, 38, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 14371, "\"", 14449, 2);
                    WriteAttributeValue("", 14379, "dropdown-item", 14379, 13, true);
#nullable restore
#line 243 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 14392, Html.IfTrueAddClass(isRepositoryEndPoint, "active"), 14393, 56, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-sign-in-alt\"></i> End Points\r\n                            </a>\r\n");
#nullable restore
#line 246 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                            case RepositoryTypes.C4Diagram when _activePartsSettings.Helper.IsEnabled(GallerelFeatures.Mapify) && isAdmin:

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"                            <h6 class=""dropdown-header"">
                                Architecture Diagrams
                                <span class=""badge badge-danger ml-1"">BETA</span>
                            </h6>
                            <a");
                    BeginWriteAttribute("href", " href=\"", 15171, "\"", 15220, 1);
#nullable restore
#line 253 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 15178, Url.Action("C4DiagramSets", "Repository"), 15178, 42, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 15221, "\"", 15303, 2);
                    WriteAttributeValue("", 15229, "dropdown-item", 15229, 13, true);
#nullable restore
#line 253 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 15242, Html.IfTrueAddClass(isRepositoryC4DiagramSets, "active"), 15243, 60, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-diagram-nested\"></i> Diagram Sets\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 15476, "\"", 15522, 1);
#nullable restore
#line 255 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 15483, Url.Action("C4Diagrams", "Repository"), 15483, 39, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 15523, "\"", 15602, 2);
                    WriteAttributeValue("", 15531, "dropdown-item", 15531, 13, true);
#nullable restore
#line 255 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 15544, Html.IfTrueAddClass(isRepositoryC4Diagrams, "active"), 15545, 57, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-chart-diagram\"></i> All Diagrams\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 15774, "\"", 15824, 1);
#nullable restore
#line 257 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 15781, Url.Action("ComponentTypes", "Repository"), 15781, 43, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 15825, "\"", 15908, 2);
                    WriteAttributeValue("", 15833, "dropdown-item", 15833, 13, true);
#nullable restore
#line 257 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 15846, Html.IfTrueAddClass(isRepositoryComponentTypes, "active"), 15847, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-shapes\"></i> Component Types\r\n                            </a>\r\n");
#nullable restore
#line 260 "/Views/Shared/_Sidebar.cshtml"
                                    break;
#line default
#line hidden
#nullable disable
                        }
                    }
#line default
#line hidden
#nullable disable
#nullable restore
#line 261 "/Views/Shared/_Sidebar.cshtml"
                     if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Repository))
                    {
                        if (canSeethDocumentationAndTools)
                        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <h6 class=\"dropdown-header\">Articles</h6>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 16399, "\"", 16443, 1);
#nullable restore
#line 266 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 16406, Url.Action("Articles", "Repository"), 16406, 37, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 16444, "\"", 16654, 2);
                    WriteAttributeValue("", 16452, "dropdown-item", 16452, 13, true);
#nullable restore
#line 266 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 16465, Html.IfTrueAddClass(isRepositoryDocumentation && !isRepositorySnippets && !isRepositoryTemplates && !isRepositoryDocumentProfiles && !isRepositoryDocumentationHealth, "active"), 16467, 187, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"fal fa-fw fa-newspaper\"></i> All Articles\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 16822, "\"", 16866, 1);
#nullable restore
#line 269 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 16829, Url.Action("Snippets", "Repository"), 16829, 37, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 16867, "\"", 16945, 2);
                    WriteAttributeValue("", 16875, "dropdown-item", 16875, 13, true);
#nullable restore
#line 269 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 16888, Html.IfTrueAddClass(isRepositorySnippets, "active"), 16890, 55, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-block-quote\"></i> Snippets\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 17111, "\"", 17156, 1);
#nullable restore
#line 272 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 17118, Url.Action("Templates", "Repository"), 17118, 38, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 17157, "\"", 17236, 2);
                    WriteAttributeValue("", 17165, "dropdown-item", 17165, 13, true);
#nullable restore
#line 272 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 17178, Html.IfTrueAddClass(isRepositoryTemplates, "active"), 17180, 56, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-book-blank\"></i> Templates\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 17402, "\"", 17454, 1);
#nullable restore
#line 275 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 17409, Url.Action("DocumentProfiles", "Repository"), 17409, 45, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 17455, "\"", 17541, 2);
                    WriteAttributeValue("", 17463, "dropdown-item", 17463, 13, true);
#nullable restore
#line 275 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 17476, Html.IfTrueAddClass(isRepositoryDocumentProfiles, "active"), 17478, 63, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-book-sparkles\"></i> Document Profiles\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 17718, "\"", 17773, 1);
#nullable restore
#line 278 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 17725, Url.Action("DocumentationHealth", "Repository"), 17725, 48, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 17774, "\"", 17863, 2);
                    WriteAttributeValue("", 17782, "dropdown-item", 17782, 13, true);
#nullable restore
#line 278 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 17795, Html.IfTrueAddClass(isRepositoryDocumentationHealth, "active"), 17797, 66, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-file-medical\"></i> Documentation Health\r\n                            </a>\r\n");
#nullable restore
#line 281 "/Views/Shared/_Sidebar.cshtml"
                        }

                        if (canSeethDocumentationAndTools || canSeeCustomFields || canSeeCustomMetaData)
                        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <h6 class=\"dropdown-header\">Metadata</h6>\r\n");
#nullable restore
#line 285 "/Views/Shared/_Sidebar.cshtml"
                        }

                        if (canSeethDocumentationAndTools)
                        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 18396, "\"", 18438, 1);
#nullable restore
#line 288 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 18403, Url.Action("Images", "Repository"), 18403, 35, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 18439, "\"", 18515, 2);
                    WriteAttributeValue("", 18447, "dropdown-item", 18447, 13, true);
#nullable restore
#line 288 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 18460, Html.IfTrueAddClass(isRepositoryImages, "active"), 18462, 53, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"fal fa-fw fa-images\"></i> Images\r\n                            </a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 18674, "\"", 18715, 1);
#nullable restore
#line 291 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 18681, Url.Action("Files", "Repository"), 18681, 34, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 18716, "\"", 18791, 2);
                    WriteAttributeValue("", 18724, "dropdown-item", 18724, 13, true);
#nullable restore
#line 291 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("  ", 18737, Html.IfTrueAddClass(isRepositoryFiles, "active"), 18739, 52, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"fal fa-fw fa-folder-open\"></i> Files\r\n                            </a>\r\n");
#nullable restore
#line 294 "/Views/Shared/_Sidebar.cshtml"
                        }

                        if (canSeeCustomFields)
                        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 19065, "\"", 19113, 1);
#nullable restore
#line 297 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 19072, Url.Action("CustomFields", "Repository"), 19072, 41, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 19114, "\"", 19195, 2);
                    WriteAttributeValue("", 19122, "dropdown-item", 19122, 13, true);
#nullable restore
#line 297 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 19135, Html.IfTrueAddClass(isRepositoryCustomFields, "active"), 19136, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields\r\n                            </a>\r\n");
#nullable restore
#line 300 "/Views/Shared/_Sidebar.cshtml"
                        }
                        if (canSeeCustomMetaData)
                        {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 19481, "\"", 19532, 1);
#nullable restore
#line 302 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 19488, Url.Action("CustomMetaDatas", "Repository"), 19488, 44, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 19533, "\"", 19617, 2);
                    WriteAttributeValue("", 19541, "dropdown-item", 19541, 13, true);
#nullable restore
#line 302 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 19554, Html.IfTrueAddClass(isRepositoryCustomMetaData, "active"), 19555, 62, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                <i class=\"far fa-fw fa-tags\"></i> Custom Metadata\r\n                            </a>\r\n");
#nullable restore
#line 305 "/Views/Shared/_Sidebar.cshtml"
                        }
                    }
#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n                </div>\r\n            </li>\r\n");
#nullable restore
#line 309 "/Views/Shared/_Sidebar.cshtml"
        }

#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n");
#nullable restore
#line 312 "/Views/Shared/_Sidebar.cshtml"
         if (_scopedSettings.Settings.CurrentUser.Roles.Any(r => r.RoleId == 0))
        {
            bool isAdminActive = Html.MenuActive(currentRepositoryAction, "LogViews", "LogView");
            bool isUserActive = Html.MenuActive(currentRepositoryAction, "LogAgents", "LogAgent");
            bool isDisplayFieldActive = Html.MenuActive(currentRepositoryAction, "SearchFields", "SearchField");
            bool isLogActive = isAdminActive || isUserActive || isDisplayFieldActive;

            bool isMViewActive = Html.MenuActive(currentRepositoryAction, "MonitorViews", "MonitorView");
            bool isAgentActive = Html.MenuActive(currentRepositoryAction, "MonitorAgents", "MonitorAgent");
            bool isResourceActive = Html.MenuActive(currentRepositoryAction, "Resources", "Resource");
            bool isCategoryActive = Html.MenuActive(currentRepositoryAction, "Categories", "Category");
            bool isApplicationActive = Html.MenuActive(currentRepositoryAction, "Applications", "Application");
            bool isMonitorActive = isMViewActive | isAgentActive | isResourceActive | isCategoryActive | isApplicationActive;

            bool isGallerelAdmin = currentRepositoryController == "Admin";
            bool isRepoIntegrationActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Integrations", "Integration");
            bool isRepoSystemActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Systems", "System");
            bool isRepoServiceActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Services", "Service");
            bool isRepoContractActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Contracts", "Contract");
            bool isRepoMessageTypeActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "MessageTypes", "MessageType");
            bool isRepoEndPointActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "EndPoints", "EndPoint");
            bool isRepoMapActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Maps", "Map");
            bool isRepoBPMActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "BPMs", "BPM");
            bool isRepoDomainActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Domains", "Domain");
            bool isRepoC4DiagramActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "C4Diagrams", "C4Diagram");
            bool isRepoC4DiagramSetActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "C4DiagramSets", "C4DiagramSet", "C4DiagramSetDetail");
            bool isRepoComponentTypeActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "ComponentTypes", "ComponentType");

            bool isRepoDocumentationActive = isGallerelAdmin && (Html.MenuActive(currentRepositoryAction, "Articles", "Article", "Snippets", "Snippet", "Templates", "Template", "DocumentProfiles", "DocumentProfile", "DocumentationHealth"));
            bool isRepoSnippetsActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Snippets", "Snippet");
            bool isRepoTemplateActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Templates", "Template");
            bool isRepoDocumentProfilesActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "DocumentProfiles", "DocumentProfile");
            bool isRepoDocumentationHealthActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction ?? string.Empty, "DocumentationHealth", "active");
            bool isRepoImagesActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Images");
            bool isRepoFilesActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "Files");
            bool isRepoCustomFieldActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "CustomFields", "CustomField");
            bool isRepoCustomMetaDataActive = isGallerelAdmin && Html.MenuActive(currentRepositoryAction, "CustomMetaDatas", "CustomMetaData");

            bool isRepoActive =
            isRepoIntegrationActive | isRepoSystemActive | isRepoServiceActive | isRepoContractActive |
            isRepoMessageTypeActive | isRepoEndPointActive | isRepoDocumentationActive | isRepoImagesActive | isRepoFilesActive |
            isRepoCustomFieldActive | isRepoCustomMetaDataActive | isRepoMapActive | isRepoBPMActive |
            isRepoDomainActive | isRepoC4DiagramActive | isRepoC4DiagramSetActive | isRepoComponentTypeActive;

            bool isAuthActive = Html.MenuActive(currentRepositoryAction, "Roles", "Role");
            bool isUserMgmtActive = Html.MenuActive(currentRepositoryAction, "Users", "User");
            bool isActiveDirecoryActive = Html.MenuActive(currentRepositoryAction, "ActiveDirectoryGroups", "ActiveDirectoryGroup");
            bool isClaimsActive = Html.MenuActive(currentRepositoryAction, "Claims", "Claim");
            bool isPolicyActive = Html.MenuActive(currentRepositoryAction, "Policies", "Policy");
            bool isAccessMgmtActive = isAuthActive | isUserMgmtActive | isActiveDirecoryActive | isClaimsActive | isPolicyActive;

            bool isDisplayFieldConfigurationActive = Html.MenuActive(currentRepositoryAction, "DisplayFieldConfigurations", "DisplayFieldConfiguration");
            bool isStylesheetActive = Html.MenuActive(currentRepositoryAction, "Stylesheets", "Stylesheet");
            bool isTimeIntervalActive = Html.MenuActive(currentRepositoryAction, "TimeIntervals", "TimeInterval");
            bool isTimeIntervalConfigurationActive = Html.MenuActive(currentRepositoryAction, "TimeIntervalConfigurations", "TimeIntervalConfiguration");
            bool isTagsActive = Html.MenuActive(currentRepositoryAction, "Tags", "Tag");
            bool isCustomizeActive = isDisplayFieldConfigurationActive | isTimeIntervalActive | isTimeIntervalConfigurationActive | isStylesheetActive | isTagsActive;

            bool isAlarmPluginActive = Html.MenuActive(currentRepositoryAction, "AlarmPlugins", "AlarmPlugin");
            bool isAlarmQueueActive = Html.MenuActive(currentRepositoryAction, "AlarmQueues", "AlarmQueue");
            bool isInstanceActive = Html.MenuActive(currentRepositoryAction, "ExternalInstances", "ExternalInstance");
            bool isDatabaseActive = Html.MenuActive(currentRepositoryAction, "LogDatabases", "LogDatabase");
            bool isSystemParameterActive = Html.MenuActive(currentRepositoryAction, "SystemParameters", "SystemParameter");
            bool isLicenseActive = Html.MenuActive(currentRepositoryAction, "ManageLicense");
            bool isDownloadAgentActive = Html.MenuActive(currentRepositoryAction, "DownloadAgents");
            bool isSettingsActive = isAlarmPluginActive | isAlarmQueueActive | isDatabaseActive | isInstanceActive | isSystemParameterActive | isLicenseActive | isDownloadAgentActive;

            bool isOverviewActive = Html.MenuActive(currentRepositoryAction, "Overview");
            bool isAuditActive = currentRepositoryController == "LogAudit" && Html.MenuActive(currentRepositoryAction, "Index");
            bool isPortActive = Html.MenuActive(currentRepositoryAction, "Port");
            bool isUserNotificationsActive = Html.MenuActive(currentRepositoryAction, "UserNotifications", "UserNotification");
            bool isToolsActive = isOverviewActive | isAuditActive | isPortActive | isUserNotificationsActive;

#line default
#line hidden
#nullable disable
                    WriteLiteral("            <li");
                    BeginWriteAttribute("class", " class=\"", 28078, "\"", 28310, 4);
                    WriteAttributeValue("", 28086, "nav-item", 28086, 8, true);
                    WriteAttributeValue(" ", 28094, "dropdown", 28095, 9, true);
#nullable restore
#line 380 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 28103, Html.NavIfTrueAddClass("show open", (bool)ViewBag.SidebarToggled, currentRepositoryController, "Admin", "LogAudit", "Import", "Export"), 28104, 119, false);

#line default
#line hidden
#nullable disable
#nullable restore
#line 380 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 28223, Html.NavIfTrueAddClass("active", currentRepositoryController, "Admin", "LogAudit", "Import", "Export"), 28224, 86, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                <a class=\"nav-link dropdown-toggle\" href=\"#\" id=\"adminSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 28458, "\"", 28549, 1);
#nullable restore
#line 382 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 28474, Html.IfPrintTrueOrFalse(currentRepositoryController == "Admin" || currentRepositoryController == "LogAudit"), 28474, 75, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" title=\"Manage your entities\">\r\n                    <i class=\"far fa-fw fa-gears\"></i>\r\n                    <span class=\"name-long\">Administration</span>\r\n                    <span class=\"name-short\">Admin</span>\r\n                </a>\r\n                <div");
                    BeginWriteAttribute("class", " class=\"", 28806, "\"", 28952, 3);
                    WriteAttributeValue("", 28814, "dropdown-menu", 28814, 13, true);
                    WriteAttributeValue(" ", 28827, "nav-small", 28828, 10, true);
#nullable restore
#line 383 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 28837, Html.NavIfTrueAddClass("show", (bool)ViewBag.SidebarToggled, currentRepositoryController, "Admin", "LogAudit", "Import", "Export"), 28838, 114, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminSidebarDropdown\">\r\n                    <a");
                    BeginWriteAttribute("class", " class=\"", 29017, "\"", 29149, 3);
                    WriteAttributeValue("", 29025, "dropdown-header", 29025, 15, true);
                    WriteAttributeValue(" ", 29040, "dropdown-header-inline-separator", 29041, 33, true);
#nullable restore
#line 384 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 29073, Html.NavIfTrueAddClass("active", $"{currentRepositoryController}/{currentRepositoryAction}", "Admin/Index"), 29074, 75, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("href", "\r\n                       href=\"", 29150, "\"", 29210, 1);
#nullable restore
#line 385 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 29181, Url.Action("Index", "Admin"), 29181, 29, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@" target=""_self"">
                        <div class=""dropdown-header-container"">
                            Overview
                        </div>
                    </a>


");
#nullable restore
#line 392 "/Views/Shared/_Sidebar.cshtml"
                     if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Log))
                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                        <div class=\"position-relative\">\r\n                            <a");
                    BeginWriteAttribute("class", " class=\"", 29591, "\"", 29702, 4);
                    WriteAttributeValue("", 29599, "dropdown-toggle", 29599, 15, true);
                    WriteAttributeValue(" ", 29614, "dropdown-toggle-submenu", 29615, 24, true);
                    WriteAttributeValue(" ", 29638, "dropdown-item", 29639, 14, true);
#nullable restore
#line 397 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 29652, Html.IfTrueAddClass(isLogActive, "show"), 29653, 49, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" href=\"#\" id=\"adminLogSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 29799, "\"", 29860, 1);
#nullable restore
#line 397 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 29815, Html.IfPrintTrueOrFalse(isLogActive), 29815, 45, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@">
                                <span ng-hide=""true""><i class=""far fa-fw fa-search""></i></span>
                                <span class=""ng-hide"" ng-show=""true"">
                                    <span class=""fa-layers fa-fw"">
                                        <i class=""fas fa-circle"" data-fa-mask=""far fa-search"" data-fa-transform=""shrink-4 right-5 up-3""></i>
                                        <i class=""far fa-gear"" data-fa-transform=""shrink-6 right-5 up-3""></i>
                                    </span>
                                </span>
                                Log Management
                            </a>
                            <div");
                    BeginWriteAttribute("class", " class=\"", 30553, "\"", 30665, 5);
                    WriteAttributeValue("", 30561, "dropdown-menu", 30561, 13, true);
                    WriteAttributeValue(" ", 30574, "dropdown-menu-left", 30575, 19, true);
                    WriteAttributeValue(" ", 30593, "dropdown-submenu", 30594, 17, true);
#nullable restore
#line 399 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 30610, Html.IfTrueAddClass(isLogActive, "show"), 30611, 49, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 30660, "mb-2", 30661, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminLogSidebarDropdown\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 30745, "\"", 30785, 2);
#nullable restore
#line 400 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 30752, Url.Action("LogViews", "Admin"), 30752, 32, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 30784, "", 30785, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 30786, "\"", 30867, 2);
                    WriteAttributeValue("", 30794, "dropdown-item", 30794, 13, true);
#nullable restore
#line 400 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 30807, Html.IfTrueAddClass(isAdminActive, "active"), 30808, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-search\"></i> Log Views</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 30969, "\"", 31013, 2);
#nullable restore
#line 401 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 30976, Url.Action("SearchFields", "Admin"), 30976, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 31012, "", 31013, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 31014, "\"", 31099, 2);
                    WriteAttributeValue("", 31022, "dropdown-item", 31022, 13, true);
#nullable restore
#line 401 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 31035, Html.IfTrueAddClass(isDisplayFieldActive, "active"), 31036, 63, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-search-location\"></i> Search Fields</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 31214, "\"", 31255, 2);
#nullable restore
#line 402 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 31221, Url.Action("LogAgents", "Admin"), 31221, 33, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 31254, "", 31255, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 31256, "\"", 31338, 2);
                    WriteAttributeValue("", 31264, "dropdown-item", 31264, 13, true);
#nullable restore
#line 402 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 31277, Html.IfTrueAddClass(isUserActive, "active"), 31278, 60, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-archive\"></i> Log Agents</a>\r\n                            </div>\r\n                        </div>\r\n");
#nullable restore
#line 405 "/Views/Shared/_Sidebar.cshtml"
                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n");
#nullable restore
#line 407 "/Views/Shared/_Sidebar.cshtml"
                     if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Monitor))
                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                        <div class=\"position-relative\">\r\n                            <a");
                    BeginWriteAttribute("class", " class=\"", 31702, "\"", 31817, 4);
                    WriteAttributeValue("", 31710, "dropdown-toggle", 31710, 15, true);
                    WriteAttributeValue(" ", 31725, "dropdown-toggle-submenu", 31726, 24, true);
                    WriteAttributeValue(" ", 31749, "dropdown-item", 31750, 14, true);
#nullable restore
#line 409 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 31763, Html.IfTrueAddClass(isMonitorActive, "show"), 31764, 53, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" href=\"#\" id=\"adminMonitorSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 31918, "\"", 31983, 1);
#nullable restore
#line 409 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 31934, Html.IfPrintTrueOrFalse(isMonitorActive), 31934, 49, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@">
                                <span ng-hide=""true""><i class=""far fa-fw fa-display""></i></span>
                                <span class=""ng-hide"" ng-show=""true"">
                                    <span class=""fa-layers fa-fw"">
                                        <i class=""fas fa-circle"" data-fa-mask=""far fa-display"" data-fa-transform=""shrink-4 right-5 down-3""></i>
                                        <i class=""far fa-gear"" data-fa-transform=""shrink-6 right-5 down-3""></i>
                                    </span>
                                </span>
                                Monitor Management
                            </a>
                            <div");
                    BeginWriteAttribute("class", " class=\"", 32686, "\"", 32783, 4);
                    WriteAttributeValue("", 32694, "dropdown-menu", 32694, 13, true);
                    WriteAttributeValue(" ", 32707, "dropdown-submenu", 32708, 17, true);
#nullable restore
#line 411 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 32724, Html.IfTrueAddClass(isMonitorActive, "show"), 32725, 53, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 32778, "mb-2", 32779, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminMonitorSidebarDropdown\">\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 32867, "\"", 32911, 2);
#nullable restore
#line 412 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 32874, Url.Action("MonitorViews", "Admin"), 32874, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 32910, "", 32911, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 32912, "\"", 33001, 2);
                    WriteAttributeValue("", 32920, "dropdown-item", 32920, 13, true);
#nullable restore
#line 412 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 32933, Html.IfTrueAddClass(isMViewActive, "active"), 32934, 67, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-display\"></i> Monitor Views</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 33108, "\"", 33153, 2);
#nullable restore
#line 413 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 33115, Url.Action("MonitorAgents", "Admin"), 33115, 37, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 33152, "", 33153, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 33154, "\"", 33244, 2);
                    WriteAttributeValue("", 33162, "dropdown-item", 33162, 13, true);
#nullable restore
#line 413 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 33175, Html.IfTrueAddClass(isAgentActive, "active"), 33176, 68, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-monitor-heart-rate\"></i> Monitoring Agents</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 33366, "\"", 33407, 2);
#nullable restore
#line 414 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 33373, Url.Action("Resources", "Admin"), 33373, 33, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 33406, "", 33407, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 33408, "\"", 33494, 2);
                    WriteAttributeValue("", 33416, "dropdown-item", 33416, 13, true);
#nullable restore
#line 414 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 33429, Html.IfTrueAddClass(isResourceActive, "active"), 33430, 64, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-lightbulb-on\"></i> Resources</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 33602, "\"", 33644, 2);
#nullable restore
#line 415 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 33609, Url.Action("Categories", "Admin"), 33609, 34, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 33643, "", 33644, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 33645, "\"", 33732, 2);
                    WriteAttributeValue("", 33653, "dropdown-item", 33653, 13, true);
#nullable restore
#line 415 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 33666, Html.IfTrueAddClass(isCategoryActive, "active"), 33667, 65, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-folder\"></i> Categories</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 33835, "\"", 33879, 2);
#nullable restore
#line 416 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 33842, Url.Action("Applications", "Admin"), 33842, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 33878, "", 33879, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 33880, "\"", 33969, 2);
                    WriteAttributeValue("", 33888, "dropdown-item", 33888, 13, true);
#nullable restore
#line 416 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 33901, Html.IfTrueAddClass(isApplicationActive, "active"), 33902, 67, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-box-open\"></i> Applications</a>\r\n                            </div>\r\n                        </div>\r\n");
#nullable restore
#line 419 "/Views/Shared/_Sidebar.cshtml"
                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 421 "/Views/Shared/_Sidebar.cshtml"
                     if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Repository))
                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                        <div class=\"position-relative\">\r\n                            <a");
                    BeginWriteAttribute("class", " class=\"", 34384, "\"", 34496, 4);
                    WriteAttributeValue("", 34392, "dropdown-toggle", 34392, 15, true);
                    WriteAttributeValue(" ", 34407, "dropdown-toggle-submenu", 34408, 24, true);
                    WriteAttributeValue(" ", 34431, "dropdown-item", 34432, 14, true);
#nullable restore
#line 423 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 34445, Html.IfTrueAddClass(isRepoActive, "show"), 34446, 50, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral("\r\n                               href=\"#\" id=\"adminRepoSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", "\r\n                               aria-expanded=\"", 34626, "\"", 34720, 1);
#nullable restore
#line 425 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 34674, Html.IfPrintTrueOrFalse(isRepoActive), 34674, 46, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@">
                                <span ng-hide=""true""><i class=""fal fa-fw fa-sitemap""></i></span>
                                <span class=""ng-hide"" ng-show=""true"">
                                    <span class=""fa-layers fa-fw"">
                                        <i class=""fas fa-circle"" data-fa-mask=""fal fa-fw fa-sitemap"" data-fa-transform=""shrink-4 right-5 down-3""></i>
                                        <i class=""far fa-gear"" data-fa-transform=""shrink-6 right-5 down-3""></i>
                                    </span>
                                </span>
                                Repo Management
                            </a>

                            <div");
                    BeginWriteAttribute("class", " class=\"", 35428, "\"", 35522, 4);
                    WriteAttributeValue("", 35436, "dropdown-menu", 35436, 13, true);
                    WriteAttributeValue(" ", 35449, "dropdown-submenu", 35450, 17, true);
#nullable restore
#line 429 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 35466, Html.IfTrueAddClass(isRepoActive, "show"), 35467, 50, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 35517, "mb-2", 35518, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminRepoSidebarDropdown\">\r\n                                <h6 class=\"dropdown-header\">Repository Items</h6>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 35686, "\"", 35730, 2);
#nullable restore
#line 431 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 35693, Url.Action("Integrations", "Admin"), 35693, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 35729, "", 35730, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 35731, "\"", 35816, 2);
                    WriteAttributeValue("", 35739, "dropdown-item", 35739, 13, true);
#nullable restore
#line 431 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 35752, Html.IfTrueAddClass(isRepoIntegrationActive, "active"), 35753, 63, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-puzzle-piece\"></i> Integrations</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 35927, "\"", 35966, 2);
#nullable restore
#line 432 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 35934, Url.Action("Systems", "Admin"), 35934, 31, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 35965, "", 35966, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 35967, "\"", 36047, 2);
                    WriteAttributeValue("", 35975, "dropdown-item", 35975, 13, true);
#nullable restore
#line 432 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 35988, Html.IfTrueAddClass(isRepoSystemActive, "active"), 35989, 58, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-cube\"></i> Systems</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 36145, "\"", 36185, 2);
#nullable restore
#line 433 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 36152, Url.Action("Services", "Admin"), 36152, 32, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 36184, "", 36185, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 36186, "\"", 36267, 2);
                    WriteAttributeValue("", 36194, "dropdown-item", 36194, 13, true);
#nullable restore
#line 433 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 36207, Html.IfTrueAddClass(isRepoServiceActive, "active"), 36208, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-gear\"></i> Services</a>\r\n");
#nullable restore
#line 434 "/Views/Shared/_Sidebar.cshtml"
                                     if (ViewBag.UseContracts)
                                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                    <a");
                    BeginWriteAttribute("href", " href=\"", 36465, "\"", 36506, 2);
#nullable restore
#line 435 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 36472, Url.Action("Contracts", "Admin"), 36472, 33, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 36505, "", 36506, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 36507, "\"", 36589, 2);
                    WriteAttributeValue("", 36515, "dropdown-item", 36515, 13, true);
#nullable restore
#line 435 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 36528, Html.IfTrueAddClass(isRepoContractActive, "active"), 36529, 60, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-handshake\"></i> Contracts</a>\r\n");
#nullable restore
#line 436 "/Views/Shared/_Sidebar.cshtml"
                                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <a");
                    BeginWriteAttribute("href", " href=\"", 36729, "\"", 36773, 2);
#nullable restore
#line 437 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 36736, Url.Action("MessageTypes", "Admin"), 36736, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 36772, "", 36773, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 36774, "\"", 36859, 2);
                    WriteAttributeValue("", 36782, "dropdown-item", 36782, 13, true);
#nullable restore
#line 437 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 36795, Html.IfTrueAddClass(isRepoMessageTypeActive, "active"), 36796, 63, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-file\"></i> Message Types</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 36963, "\"", 37004, 2);
#nullable restore
#line 438 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 36970, Url.Action("EndPoints", "Admin"), 36970, 33, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 37003, "", 37004, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 37005, "\"", 37088, 2);
                    WriteAttributeValue("", 37013, "dropdown-item", 37013, 13, true);
#nullable restore
#line 438 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 37026, Html.IfTrueAddClass(isRepoEndPointActive, "active"), 37027, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-sign-in-alt\"></i> End Points</a>\r\n");
#nullable restore
#line 439 "/Views/Shared/_Sidebar.cshtml"
                                     if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Mapify))
                                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                    <a");
                    BeginWriteAttribute("href", " href=\"", 37337, "\"", 37372, 1);
#nullable restore
#line 441 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 37344, Url.Action("Maps", "Admin"), 37344, 28, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 37373, "\"", 37450, 2);
                    WriteAttributeValue("", 37381, "dropdown-item", 37381, 13, true);
#nullable restore
#line 441 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 37394, Html.IfTrueAddClass(isRepoMapActive, "active"), 37395, 55, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                        <i class=\"far fa-fw fa-chart-network\"></i> Maps\r\n                                    </a>\r\n");
#nullable restore
#line 444 "/Views/Shared/_Sidebar.cshtml"
                                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <a");
                    BeginWriteAttribute("href", " href=\"", 37669, "\"", 37704, 1);
#nullable restore
#line 445 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 37676, Url.Action("BPMs", "Admin"), 37676, 28, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 37705, "\"", 37783, 2);
                    WriteAttributeValue("", 37713, "dropdown-item", 37713, 13, true);
#nullable restore
#line 445 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 37726, Html.IfTrueAddClass(isRepoBPMActive, "active"), 37727, 56, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                    <i class=\"far fa-fw fa-arrow-progress\"></i> BPM\r\n                                </a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 37959, "\"", 37997, 1);
#nullable restore
#line 449 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 37966, Url.Action("Domains", "Admin"), 37966, 31, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 37998, "\"", 38078, 2);
                    WriteAttributeValue("", 38006, "dropdown-item", 38006, 13, true);
#nullable restore
#line 449 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 38019, Html.IfTrueAddClass(isRepoDomainActive, "active"), 38020, 58, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                    <i class=\"far fa-fw fa-users-between-lines\"></i> Domains\r\n                                </a>\r\n");
#nullable restore
#line 452 "/Views/Shared/_Sidebar.cshtml"
                                 if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Mapify))
                                {

#line default
#line hidden
#nullable disable
                    WriteLiteral(@"                                    <h6 class=""dropdown-header"">
                                        Architecture Diagrams
                                        <span class=""badge badge-danger ml-1"">BETA</span>
                                    </h6>
                                    <a");
                    BeginWriteAttribute("href", " href=\"", 38667, "\"", 38711, 1);
#nullable restore
#line 457 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 38674, Url.Action("C4DiagramSets", "Admin"), 38674, 37, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 38712, "\"", 38799, 2);
                    WriteAttributeValue("", 38720, "dropdown-item", 38720, 13, true);
#nullable restore
#line 457 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 38733, Html.IfTrueAddClass(isRepoC4DiagramSetActive, "active"), 38734, 65, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                        <i class=\"far fa-fw fa-diagram-nested\"></i> Diagram Sets\r\n                                    </a>\r\n                                    <a");
                    BeginWriteAttribute("href", " href=\"", 38996, "\"", 39037, 1);
#nullable restore
#line 459 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 39003, Url.Action("C4Diagrams", "Admin"), 39003, 34, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 39038, "\"", 39122, 2);
                    WriteAttributeValue("", 39046, "dropdown-item", 39046, 13, true);
#nullable restore
#line 459 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 39059, Html.IfTrueAddClass(isRepoC4DiagramActive, "active"), 39060, 62, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                        <i class=\"far fa-fw fa-chart-diagram\"></i> All Diagrams\r\n                                    </a>\r\n                                    <a");
                    BeginWriteAttribute("href", " href=\"", 39318, "\"", 39363, 1);
#nullable restore
#line 461 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 39325, Url.Action("ComponentTypes", "Admin"), 39325, 38, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 39364, "\"", 39452, 2);
                    WriteAttributeValue("", 39372, "dropdown-item", 39372, 13, true);
#nullable restore
#line 461 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 39385, Html.IfTrueAddClass(isRepoComponentTypeActive, "active"), 39386, 66, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\">\r\n                                        <i class=\"far fa-fw fa-shapes\"></i> Component Types\r\n                                    </a>\r\n");
#nullable restore
#line 464 "/Views/Shared/_Sidebar.cshtml"
                                }

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <h6 class=\"dropdown-header\">Articles</h6>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 39750, "\"", 39790, 2);
#nullable restore
#line 466 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 39757, Url.Action("Articles", "Admin"), 39757, 32, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 39789, "", 39790, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 39791, "\"", 40025, 2);
                    WriteAttributeValue("", 39799, "dropdown-item", 39799, 13, true);
#nullable restore
#line 466 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 39812, Html.IfTrueAddClass(isRepoDocumentationActive && !isRepoSnippetsActive && !isRepoTemplateActive && !isRepoDocumentProfilesActive && !isRepoDocumentationHealthActive, "active"), 39813, 212, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fal fa-fw fa-newspaper\"></i> All Articles</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 40133, "\"", 40173, 2);
#nullable restore
#line 467 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 40140, Url.Action("Snippets", "Admin"), 40140, 32, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 40172, "", 40173, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 40174, "\"", 40256, 2);
                    WriteAttributeValue("", 40182, "dropdown-item", 40182, 13, true);
#nullable restore
#line 467 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 40195, Html.IfTrueAddClass(isRepoSnippetsActive, "active"), 40196, 60, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-block-quote\"></i> Snippets</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 40362, "\"", 40403, 2);
#nullable restore
#line 468 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 40369, Url.Action("Templates", "Admin"), 40369, 33, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 40402, "", 40403, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 40404, "\"", 40487, 2);
                    WriteAttributeValue("", 40412, "dropdown-item", 40412, 13, true);
#nullable restore
#line 468 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 40425, Html.IfTrueAddClass(isRepoTemplateActive, "active"), 40426, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-book-blank\"></i> Templates</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 40593, "\"", 40641, 2);
#nullable restore
#line 469 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 40600, Url.Action("DocumentProfiles", "Admin"), 40600, 40, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 40640, "", 40641, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 40642, "\"", 40732, 2);
                    WriteAttributeValue("", 40650, "dropdown-item", 40650, 13, true);
#nullable restore
#line 469 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 40663, Html.IfTrueAddClass(isRepoDocumentProfilesActive, "active"), 40664, 68, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-book-sparkles\"></i> Document Profiles</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 40849, "\"", 40899, 1);
#nullable restore
#line 470 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 40856, Url.Action("DocumentationHealth", "Admin"), 40856, 43, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 40900, "\"", 40993, 2);
                    WriteAttributeValue("", 40908, "dropdown-item", 40908, 13, true);
#nullable restore
#line 470 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 40921, Html.IfTrueAddClass(isRepoDocumentationHealthActive, "active"), 40922, 71, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-file-medical\"></i> Documentation Health</a>\r\n                                <h6 class=\"dropdown-header\">Metadata</h6>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 41187, "\"", 41225, 2);
#nullable restore
#line 472 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 41194, Url.Action("Images", "Admin"), 41194, 30, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 41224, "", 41225, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 41226, "\"", 41306, 2);
                    WriteAttributeValue("", 41234, "dropdown-item", 41234, 13, true);
#nullable restore
#line 472 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 41247, Html.IfTrueAddClass(isRepoImagesActive, "active"), 41248, 58, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fal fa-fw fa-images\"></i> Images</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 41405, "\"", 41442, 2);
#nullable restore
#line 473 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 41412, Url.Action("Files", "Admin"), 41412, 29, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 41441, "", 41442, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 41443, "\"", 41522, 2);
                    WriteAttributeValue("", 41451, "dropdown-item", 41451, 13, true);
#nullable restore
#line 473 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 41464, Html.IfTrueAddClass(isRepoFilesActive, "active"), 41465, 57, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fal fa-fw fa-folder-open\"></i> Files</a>\r\n");
#nullable restore
#line 474 "/Views/Shared/_Sidebar.cshtml"
                                    if (!ViewBag.DisableCustomFields)
                                    {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                    <a");
                    BeginWriteAttribute("href", " href=\"", 41732, "\"", 41776, 2);
#nullable restore
#line 476 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 41739, Url.Action("CustomFields", "Admin"), 41739, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 41775, "", 41776, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 41777, "\"", 41863, 2);
                    WriteAttributeValue("", 41785, "dropdown-item", 41785, 13, true);
#nullable restore
#line 476 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 41798, Html.IfTrueAddClass(isRepoCustomFieldActive, "active"), 41799, 64, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields</a>\r\n");
#nullable restore
#line 477 "/Views/Shared/_Sidebar.cshtml"
                                    }
#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <a");
                    BeginWriteAttribute("href", " href=\"", 42010, "\"", 42057, 2);
#nullable restore
#line 478 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 42017, Url.Action("CustomMetaDatas", "Admin"), 42017, 39, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 42056, "", 42057, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 42058, "\"", 42146, 2);
                    WriteAttributeValue("", 42066, "dropdown-item", 42066, 13, true);
#nullable restore
#line 478 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 42079, Html.IfTrueAddClass(isRepoCustomMetaDataActive, "active"), 42080, 66, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-tags\"></i> Custom Metadata</a>\r\n                            </div>\r\n                        </div>\r\n");
#nullable restore
#line 481 "/Views/Shared/_Sidebar.cshtml"
                    }

#line default
#line hidden
#nullable disable
                    WriteLiteral("\r\n                    <div class=\"position-relative\">\r\n                        <a");
                    BeginWriteAttribute("class", " class=\"", 42390, "\"", 42511, 4);
                    WriteAttributeValue("", 42398, "dropdown-toggle", 42398, 15, true);
                    WriteAttributeValue(" ", 42413, "dropdown-toggle-submenu", 42414, 24, true);
                    WriteAttributeValue(" ", 42437, "dropdown-item", 42438, 14, true);
#nullable restore
#line 484 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 42451, Html.IfTrueAddClass(isAccessMgmtActive, "show"), 42452, 59, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" href=\"#\" id=\"adminAuthorizationSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 42618, "\"", 42689, 1);
#nullable restore
#line 484 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 42634, Html.IfPrintTrueOrFalse(isAccessMgmtActive), 42634, 55, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                            <i class=\"fal fa-fw fa-users-cog\"></i>\r\n                            Access Management\r\n                        </a>\r\n                        <div");
                    BeginWriteAttribute("class", " class=\"", 42866, "\"", 42969, 4);
                    WriteAttributeValue("", 42874, "dropdown-menu", 42874, 13, true);
                    WriteAttributeValue(" ", 42887, "dropdown-submenu", 42888, 17, true);
#nullable restore
#line 487 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 42904, Html.IfTrueAddClass(isAccessMgmtActive, "show"), 42905, 59, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 42964, "mb-2", 42965, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminAuthorizationSidebarDropdown\">\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 43055, "\"", 43092, 2);
#nullable restore
#line 488 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 43062, Url.Action("Roles", "Admin"), 43062, 29, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 43091, "", 43092, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 43093, "\"", 43181, 2);
                    WriteAttributeValue("", 43101, "dropdown-item", 43101, 13, true);
#nullable restore
#line 488 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 43114, Html.IfTrueAddClass(isAuthActive, "active"), 43115, 66, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-users-class\"></i> Roles</a>\r\n");
#nullable restore
#line 489 "/Views/Shared/_Sidebar.cshtml"
                             if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
                            {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <a");
                    BeginWriteAttribute("href", " href=\"", 43424, "\"", 43461, 2);
#nullable restore
#line 491 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 43431, Url.Action("Users", "Admin"), 43431, 29, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 43460, "", 43461, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 43462, "\"", 43550, 2);
                    WriteAttributeValue("", 43470, "dropdown-item", 43470, 13, true);
#nullable restore
#line 491 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 43483, Html.IfTrueAddClass(isUserMgmtActive, "active"), 43484, 66, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-user\"></i> Users</a>\r\n");
#nullable restore
#line 492 "/Views/Shared/_Sidebar.cshtml"
                                 if (ViewBag.UseActiveDirectoryGroups == true)
                                {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                    <a");
                    BeginWriteAttribute("href", " href=\"", 43765, "\"", 43818, 2);
#nullable restore
#line 494 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 43772, Url.Action("ActiveDirectoryGroups", "Admin"), 43772, 45, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 43817, "", 43818, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 43819, "\"", 43923, 2);
                    WriteAttributeValue("", 43827, "dropdown-item", 43827, 13, true);
#nullable restore
#line 494 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 43840, Html.IfTrueAddClass(isActiveDirecoryActive, "active"), 43841, 82, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fab fa-fw fa-windows\"></i> Windows AD Groups</a>\r\n");
#nullable restore
#line 495 "/Views/Shared/_Sidebar.cshtml"
                                }
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
                    WriteLiteral("                                <a");
                    BeginWriteAttribute("href", " href=\"", 44167, "\"", 44207, 2);
#nullable restore
#line 499 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 44174, Url.Action("Policies", "Admin"), 44174, 32, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 44206, "", 44207, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 44208, "\"", 44299, 2);
                    WriteAttributeValue("", 44216, "dropdown-item", 44216, 13, true);
#nullable restore
#line 499 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 44229, Html.IfTrueAddClass(isPolicyActive, "active"), 44230, 69, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-file-lock\"></i> Policies</a>\r\n                                <a");
                    BeginWriteAttribute("href", " href=\"", 44403, "\"", 44441, 2);
#nullable restore
#line 500 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 44410, Url.Action("Claims", "Admin"), 44410, 30, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 44440, "", 44441, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 44442, "\"", 44531, 2);
                    WriteAttributeValue("", 44450, "dropdown-item", 44450, 13, true);
#nullable restore
#line 500 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 44463, Html.IfTrueAddClass(isClaimsActive, "active"), 44464, 67, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-paperclip\"></i> Claims</a>\r\n");
#nullable restore
#line 501 "/Views/Shared/_Sidebar.cshtml"
                            }
#line default
#line hidden
#nullable disable
                    WriteLiteral("                        </div>\r\n                    </div>\r\n                    <div class=\"position-relative\">\r\n                        <a");
                    BeginWriteAttribute("class", " class=\"", 44771, "\"", 44888, 4);
                    WriteAttributeValue("", 44779, "dropdown-toggle", 44779, 15, true);
                    WriteAttributeValue(" ", 44794, "dropdown-toggle-submenu", 44795, 24, true);
                    WriteAttributeValue(" ", 44818, "dropdown-item", 44819, 14, true);
#nullable restore
#line 505 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 44832, Html.IfTrueAddClass(isCustomizeActive, "show"), 44833, 55, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" href=\"#\" id=\"adminCustomizeSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 44991, "\"", 45058, 1);
#nullable restore
#line 505 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 45007, Html.IfPrintTrueOrFalse(isCustomizeActive), 45007, 51, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                            <i class=\"far fa-fw fa-paint-brush\"></i> Customize\r\n                        </a>\r\n                        <div");
                    BeginWriteAttribute("class", " class=\"", 45200, "\"", 45299, 4);
                    WriteAttributeValue("", 45208, "dropdown-menu", 45208, 13, true);
                    WriteAttributeValue(" ", 45221, "dropdown-submenu", 45222, 17, true);
#nullable restore
#line 507 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 45238, Html.IfTrueAddClass(isCustomizeActive, "show"), 45239, 55, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 45294, "mb-2", 45295, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminCustomizeSidebarDropdown\">\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 45381, "\"", 45439, 2);
#nullable restore
#line 508 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 45388, Url.Action("DisplayFieldConfigurations", "Admin"), 45388, 50, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 45438, "", 45439, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 45440, "\"", 45545, 2);
                    WriteAttributeValue("", 45448, "dropdown-item", 45448, 13, true);
#nullable restore
#line 508 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 45461, Html.IfTrueAddClass(isDisplayFieldConfigurationActive, "active"), 45462, 83, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-columns\"></i> Display Field Configurations</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 45663, "\"", 45706, 2);
#nullable restore
#line 509 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 45670, Url.Action("Stylesheets", "Admin"), 45670, 35, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 45705, "", 45706, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 45707, "\"", 45796, 2);
                    WriteAttributeValue("", 45715, "dropdown-item", 45715, 13, true);
#nullable restore
#line 509 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 45728, Html.IfTrueAddClass(isStylesheetActive, "active"), 45729, 67, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-file-lines\"></i> Stylesheets</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 45900, "\"", 45945, 2);
#nullable restore
#line 510 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 45907, Url.Action("TimeIntervals", "Admin"), 45907, 37, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 45944, "", 45945, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 45946, "\"", 46038, 2);
                    WriteAttributeValue("", 45954, "dropdown-item", 45954, 13, true);
#nullable restore
#line 510 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 45967, Html.IfTrueAddClass(isTimeIntervalActive, "active"), 45968, 70, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-clock\"></i> Time Intervals</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 46140, "\"", 46198, 2);
#nullable restore
#line 511 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 46147, Url.Action("TimeIntervalConfigurations", "Admin"), 46147, 50, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 46197, "", 46198, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 46199, "\"", 46304, 2);
                    WriteAttributeValue("", 46207, "dropdown-item", 46207, 13, true);
#nullable restore
#line 511 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 46220, Html.IfTrueAddClass(isTimeIntervalConfigurationActive, "active"), 46221, 83, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fal fa-fw fa-chess-clock\"></i> Time Interval Configurations</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 46426, "\"", 46462, 2);
#nullable restore
#line 512 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 46433, Url.Action("Tags", "Admin"), 46433, 28, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 46461, "", 46462, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 46463, "\"", 46546, 2);
                    WriteAttributeValue("", 46471, "dropdown-item", 46471, 13, true);
#nullable restore
#line 512 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 46484, Html.IfTrueAddClass(isTagsActive, "active"), 46485, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fal fa-fw fa-tag\"></i> Tags</a>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"position-relative\">\r\n                        <a");
                    BeginWriteAttribute("class", " class=\"", 46745, "\"", 46861, 4);
                    WriteAttributeValue("", 46753, "dropdown-toggle", 46753, 15, true);
                    WriteAttributeValue(" ", 46768, "dropdown-toggle-submenu", 46769, 24, true);
                    WriteAttributeValue(" ", 46792, "dropdown-item", 46793, 14, true);
#nullable restore
#line 515 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 46806, Html.IfTrueAddClass(isSettingsActive, "show"), 46807, 54, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" href=\"#\" id=\"adminSettingsSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 46963, "\"", 47029, 1);
#nullable restore
#line 515 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 46979, Html.IfPrintTrueOrFalse(isSettingsActive), 46979, 50, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(@">
                            <span ng-hide=""true""><i class=""far fa-fw fa-wrench""></i></span>
                            <span class=""ng-hide"" ng-show=""true"">
                                <span class=""fa-layers fa-fw"">
                                    <i class=""fas fa-circle"" data-fa-mask=""far fa-wrench"" data-fa-transform=""shrink-4 right-5 down-3""></i>
                                    <i class=""far fa-gear"" data-fa-transform=""shrink-6 right-5 down-3""></i>
                                </span>
                            </span>
                            Settings
                        </a>
                        <div");
                    BeginWriteAttribute("class", " class=\"", 47680, "\"", 47778, 4);
                    WriteAttributeValue("", 47688, "dropdown-menu", 47688, 13, true);
                    WriteAttributeValue(" ", 47701, "dropdown-submenu", 47702, 17, true);
#nullable restore
#line 517 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 47718, Html.IfTrueAddClass(isSettingsActive, "show"), 47719, 54, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 47773, "mb-2", 47774, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminSettingsSidebarDropdown\">\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 47859, "\"", 47903, 2);
#nullable restore
#line 518 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 47866, Url.Action("AlarmPlugins", "Admin"), 47866, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 47902, "", 47903, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 47904, "\"", 47994, 2);
                    WriteAttributeValue("", 47912, "dropdown-item", 47912, 13, true);
#nullable restore
#line 518 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 47925, Html.IfTrueAddClass(isAlarmPluginActive, "active"), 47926, 68, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-plug-circle-bolt\"></i> Alarm Plugins</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 48106, "\"", 48149, 2);
#nullable restore
#line 519 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 48113, Url.Action("AlarmQueues", "Admin"), 48113, 35, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 48148, "", 48149, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 48150, "\"", 48239, 2);
                    WriteAttributeValue("", 48158, "dropdown-item", 48158, 13, true);
#nullable restore
#line 519 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 48171, Html.IfTrueAddClass(isAlarmQueueActive, "active"), 48172, 67, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-bell-slash\"></i> Alarm Queue</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 48343, "\"", 48392, 2);
#nullable restore
#line 520 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 48350, Url.Action("ExternalInstances", "Admin"), 48350, 41, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 48391, "", 48392, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 48393, "\"", 48488, 2);
                    WriteAttributeValue("", 48401, "dropdown-item", 48401, 13, true);
#nullable restore
#line 520 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 48414, Html.IfTrueAddClass(isInstanceActive, "active"), 48415, 73, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-external-link\"></i> External Instances</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 48602, "\"", 48646, 2);
#nullable restore
#line 521 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 48609, Url.Action("LogDatabases", "Admin"), 48609, 36, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 48645, "", 48646, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 48647, "\"", 48737, 2);
                    WriteAttributeValue("", 48655, "dropdown-item", 48655, 13, true);
#nullable restore
#line 521 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 48668, Html.IfTrueAddClass(isDatabaseActive, "active"), 48669, 68, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fas fa-fw fa-database\"></i> Log Databases</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 48841, "\"", 48889, 2);
#nullable restore
#line 522 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 48848, Url.Action("SystemParameters", "Admin"), 48848, 40, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 48888, "", 48889, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 48890, "\"", 48984, 2);
                    WriteAttributeValue("", 48898, "dropdown-item", 48898, 13, true);
#nullable restore
#line 522 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 48911, Html.IfTrueAddClass(isSystemParameterActive, "active"), 48912, 72, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fas fa-fw fa-table\"></i> System Parameters</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 49089, "\"", 49134, 2);
#nullable restore
#line 523 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 49096, Url.Action("ManageLicense", "Admin"), 49096, 37, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 49133, "", 49134, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 49135, "\"", 49226, 2);
                    WriteAttributeValue("", 49143, "dropdown-item", 49143, 13, true);
#nullable restore
#line 523 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 49156, Html.IfTrueAddClass(isLicenseActive, "active"), 49157, 69, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fas fa-fw fa-file-certificate\"></i> Manage License</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 49339, "\"", 49385, 2);
#nullable restore
#line 524 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 49346, Url.Action("DownloadAgents", "Admin"), 49346, 38, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 49384, "", 49385, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 49386, "\"", 49478, 2);
                    WriteAttributeValue("", 49394, "dropdown-item", 49394, 13, true);
#nullable restore
#line 524 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 49407, Html.IfTrueAddClass(isDownloadAgentActive, "active"), 49408, 70, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fas fa-fw fa-download\"></i> Download/Update Agents</a>\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"position-relative\">\r\n                        <a");
                    BeginWriteAttribute("class", " class=\"", 49700, "\"", 49813, 4);
                    WriteAttributeValue("", 49708, "dropdown-toggle", 49708, 15, true);
                    WriteAttributeValue(" ", 49723, "dropdown-toggle-submenu", 49724, 24, true);
                    WriteAttributeValue(" ", 49747, "dropdown-item", 49748, 14, true);
#nullable restore
#line 528 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 49761, Html.IfTrueAddClass(isToolsActive, "show"), 49762, 51, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" href=\"#\" id=\"adminToolsSidebarDropdown\" role=\"button\" data-toggle=\"dropdown\" aria-haspopup=\"true\"");
                    BeginWriteAttribute("aria-expanded", " aria-expanded=\"", 49889, "\"", 49952, 1);
#nullable restore
#line 528 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 49905, Html.IfPrintTrueOrFalse(isToolsActive), 49905, 47, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(">\r\n                            <i class=\"far fa-fw fa-toolbox\"></i>\r\n                            Tools\r\n                        </a>\r\n                        <div");
                    BeginWriteAttribute("class", " class=\"", 50115, "\"", 50210, 4);
                    WriteAttributeValue("", 50123, "dropdown-menu", 50123, 13, true);
                    WriteAttributeValue(" ", 50136, "dropdown-submenu", 50137, 17, true);
#nullable restore
#line 530 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 50153, Html.IfTrueAddClass(isToolsActive, "show"), 50154, 51, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 50205, "mb-2", 50206, 5, true);
                    EndWriteAttribute();
                    WriteLiteral(" aria-labelledby=\"adminToolsSidebarDropdown\">\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 50288, "\"", 50328, 2);
#nullable restore
#line 531 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 50295, Url.Action("Overview", "Admin"), 50295, 32, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 50327, "", 50328, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 50329, "\"", 50412, 2);
                    WriteAttributeValue("", 50337, "dropdown-item", 50337, 13, true);
#nullable restore
#line 531 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 50350, Html.IfTrueAddClass(isOverviewActive, "active"), 50351, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-street-view\"></i> Gallerel Overview</a>\r\n                            <a");
                    BeginWriteAttribute("href", " href=\"", 50523, "\"", 50557, 2);
#nullable restore
#line 532 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 50530, Url.Action("", "LogAudit"), 50530, 26, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 50556, "", 50557, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 50558, "\"", 50641, 2);
                    WriteAttributeValue("", 50566, "dropdown-item", 50566, 13, true);
#nullable restore
#line 532 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 50579, Html.IfTrueAddClass(isAuditActive, "active"), 50580, 61, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"far fa-fw fa-user-tag\"></i> Log Audit Search</a>\r\n");
                    WriteLiteral("                            <a");
                    BeginWriteAttribute("href", " href=\"", 50978, "\"", 51027, 2);
#nullable restore
#line 541 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue("", 50985, Url.Action("UserNotifications", "Admin"), 50985, 41, false);

#line default
#line hidden
#nullable disable
                    WriteAttributeValue(" ", 51026, "", 51027, 1, true);
                    EndWriteAttribute();
                    BeginWriteAttribute("class", " class=\"", 51028, "\"", 51120, 2);
                    WriteAttributeValue("", 51036, "dropdown-item", 51036, 13, true);
#nullable restore
#line 541 "/Views/Shared/_Sidebar.cshtml"
WriteAttributeValue(" ", 51049, Html.IfTrueAddClass(isUserNotificationsActive, "active"), 51050, 70, false);

#line default
#line hidden
#nullable disable
                    EndWriteAttribute();
                    WriteLiteral(" target=\"_self\"><i class=\"fas fa-fw fa-bell-exclamation\"></i> User Notifications</a>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </li>\r\n");
#nullable restore
#line 546 "/Views/Shared/_Sidebar.cshtml"
        }

#line default
#line hidden
#nullable disable
                    WriteLiteral("    </ul>\r\n\r\n    <div class=\"text-center mt-auto text-white-50 py-2 small\">\r\n        <div class=\"row navfooter-row\">\r\n            <div class=\"col-12 mb-2\">\r\n                <div class=\"btn btn-dark dropdown-toggle btn-sm text-nowrap text-50\"\r\n                     data-boundary=\"window\" data-toggle=\"dropdown\"\r\n                     data-display=\"dynamic\" aria-haspopup=\"true\" aria-expanded=\"true\">\r\n                    <i class=\"far fa-bars\"></i>\r\n                </div>\r\n                <div class=\"dropdown-menu dropdown-menu-right\">\r\n                    <div class=\"dropdown-header dropdown-header-inline-separator\">\r\n                        <div class=\"dropdown-header-container\">\r\n                            Sidebar Settings\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"dropdown-item dropdown-item-link menu-mode-hidden\">\r\n                        <i class=\"far fa-fw fa-ellipsis-v\"></i> Hidden\r\n                    </div>\r\n                    <div class=\"dropdown-item d");
                    WriteLiteral("ropdown-item-link menu-mode-small\">\r\n                        <i class=\"far fa-fw fa-list-ul\"></i> Small\r\n                    </div>\r\n                    <div class=\"dropdown-item dropdown-item-link menu-mode-large\">\r\n                        <i class=\"fas fa-fw fa-th-list\"></i> Large\r\n                    </div>\r\n                    <div class=\"dropdown-item dropdown-item-link menu-mode-auto\">\r\n                        <i class=\"far fa-fw fa-list-alt\"></i> Auto\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            <div class=\"col-12\">\r\n                <div class=\"w-100 h-100 d-flex align-items-center justify-content-center\">\r\n");
                    WriteLiteral("                    ");
                    __tagHelperExecutionContext = __tagHelperScopeManager.Begin("assemblyversion", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.SelfClosing, "5c582da0ab81cd6d1a0339cd60c4524d7223cbd258fa596bb6c7e92e3dc2b4fd146746", async() => {
                    }
                    );
                    __Gallerel_WebClientCore_TagsHelper_AssemblyVersionTagHelper = CreateTagHelper<global::Gallerel.WebClientCore.TagsHelper.AssemblyVersionTagHelper>();
                    __tagHelperExecutionContext.Add(__Gallerel_WebClientCore_TagsHelper_AssemblyVersionTagHelper);
                    await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
                    if (!__tagHelperExecutionContext.Output.IsContentModified)
                    {
                        await __tagHelperExecutionContext.SetOutputContentAsync();
                    }
                    Write(__tagHelperExecutionContext.Output);
                    __tagHelperExecutionContext = __tagHelperScopeManager.End();
                    WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<global::Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Http.IHttpContextAccessor _HttpContextAccessor { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<object> Html { get; private set; }
    }
}
#pragma warning restore 1591
