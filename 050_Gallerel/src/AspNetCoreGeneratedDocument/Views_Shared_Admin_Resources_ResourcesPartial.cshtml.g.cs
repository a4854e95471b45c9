#pragma warning disable 1591

#pragma warning disable 0414

#pragma warning disable 0649

#pragma warning disable 0169

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Gallerel.Libraries.Authorization.Policies;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Hosting;
    using WebOptimizer;
    
    #nullable restore
    #line 2 "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 3 "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
    using Gallerel.WebClientCore.Models.Parts.Filters;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 4 "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
    using Gallerel.WebClientCore.Models.Parts.Tables;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 5 "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
    using Gallerel.WebClientCore.Models;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 6 "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
    using Gallerel.WebClientCore.Models.Panels;
    
    #line default
    #line hidden
    #nullable disable
    #nullable restore
    #line 7 "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
    using Gallerel.Libraries.Authorization.Policies;
    
    #line default
    #line hidden
    #nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Resources/ResourcesPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Resources_ResourcesPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (8,2)-(55,1) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("<div ng-controller=\"resourcesController\">\r\n\r\n    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (10,6)-(10,394) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalDeleteResource", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to Delete Resource: <strong>{{selectedResource.Name}}</strong>?", YesClick = "deleteResource()" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (10,394)-(12,6) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (12,6)-(12,400) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalRestoreResource", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Resource: <strong>{{selectedResource.Name}}</strong>?", YesClick = "restoreResource()" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (12,400)-(14,6) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (14,6)-(14,784) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal { ConfirmModalId = "ConfirmModalHardDeleteResources", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Permanently Delete", Icon = "<i class=\"far fa-fw fa-trash-xmark\"></i>", Text = "Permanently delete <strong>{{hardDelete.targets.length}}</strong> deleted Resource(s)? Their Monitor Events, Custom Metadata, Article links, Message View membership, Auto Healing settings and Service and Contract links are removed too. This cannot be undone.", YesClick = "hardDelete.run()" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (14,784)-(17,1) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n");

WriteLiteral("    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (19,6)-(19,426) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/_WithSelectedModals", new WithSelectedModalsPart("Resource") { ItemHref = Url.Action("Resource", "Admin") + "/{{item.id}}", ShowTags = true, SelectDirector = "selectDirectorTags" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (19,426)-(21,6) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (21,6)-(21,162) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (21,162)-(23,37) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n    <div class=\"n-filter-container bg-dark rounded-top\">\r\n        ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (25,9)-(25,233) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/ResourcesTableFilters", new ResourcesTableFilterPart { NgModel = "filters", ShowTagFilter = true }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (25,233)-(30,6) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n    </div>\r\n\r\n    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (30,6)-(30,173) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel { JSManager = "tableData", ShowLoadingNumberOfItemsVariable = "numberOfItems" }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (30,173)-(32,6) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n    ");

#line default
#line hidden
#nullable disable

#nullable restore
#line (32,6)-(32,184) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
Write(await Html.PartialAsync("Parts/Tables/ResourcesTable", new ResourceTablePart("Resource") { ShowWithSelected = true, ShowTags = true, ShowArticles = true }));

#line default
#line hidden
#nullable disable

#nullable restore
#line (32,184)-(34,1) "C:\Users\developer\source\repos\Gallerel\WebClientCore\Views\Shared\Admin\Resources\ResourcesPartial.cshtml"
WriteLiteral("\r\n\r\n</div>");

#line default
#line hidden
#nullable disable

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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
