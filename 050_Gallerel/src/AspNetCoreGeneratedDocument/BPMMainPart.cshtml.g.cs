#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;

#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/BPMMainPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_BPMMainPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.IRepositoryItemViewModel>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Shared/Parts/BPMMainPart.cshtml"
  
    Model.PermittedCreateOrModify = Html.IsPermittedCreateOrModify(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.BPMs, "addBPM", "bpmAvailable");
    string baseId = (string)ViewData["BaseId"];
    var formId = $"{baseId}Form";

#line default
#line hidden
#nullable disable
            WriteLiteral("<form");
            BeginWriteAttribute("id", " id=\"", 357, "\"", 369, 1);
#nullable restore
            WriteAttributeValue("", 362, formId, 362, 7, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 370, "\"", 384, 1);
#nullable restore
            WriteAttributeValue("", 377, formId, 377, 7, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"needs-validation ng-hide\" novalidate ");
#nullable restore
#line 4 "/Views/Shared/Parts/BPMMainPart.cshtml"
                                                                    Write(Model.PermittedCreateOrModify.NgShowCreatedOrModify);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ng-class=\"{\'was-validated\':!pristine}\">\r\n    <div class=\"card\">\r\n        <div class=\"card-body\">\r\n            ");
#nullable restore
#line 8 "/Views/Shared/Parts/BPMMainPart.cshtml"
       Write(await Html.PartialAsync("Parts/BaseNameDescriptionWebSite", new Gallerel.WebClientCore.Models.Parts.BaseNameDescriptionWebSitePart { DisplayName = "BPM", NgModel = "bpm", NInUse = "nInUse", PermittedCreateOrModify = Model.PermittedCreateOrModify }, ViewData));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
            <div class=""small text-black-50"">
                <i>Fields marked with * are mandatory</i>
            </div>
        </div>
    </div>
    <div class=""card mt-3 ng-hide"" ng-show=""customMetaDataManager.showCard"">
        <div class=""card-header border-bottom-0"">
            <span><i class=""far fa-fw fa-tags""></i> Custom Metadata</span>
        </div>
        <div class=""card-header"">
            <nav>
                <div class=""nav nav-tabs card-header-tabs card-header-no-widescreen"">
                    <a class=""nav-item nav-link active"" data-toggle=""tab""");
            BeginWriteAttribute("href", " \r\n                        href=\"", 1450, "\"", 1506, 2);
            WriteAttributeValue("", 1483, "#bpm-edit-tab-", 1483, 14, true);
#nullable restore
            WriteAttributeValue("", 1497, baseId, 1497, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", "\r\n                        ng-click=\"", 1507, "\"", 1623, 3);
            WriteAttributeValue("", 1543, "customMetaDataManager.showCustomMetaDataEdit(\'#bpm-preview-tab-", 1543, 63, true);
#nullable restore
            WriteAttributeValue("", 1606, baseId, 1606, 9, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1615, "\',\'bpm\')", 1615, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <i class=\"fas fa-fw fa-edit\"></i> Edit\r\n                    </a>\r\n                    <a class=\"nav-item nav-link\" data-toggle=\"tab\"");
            BeginWriteAttribute("ng-click", " \r\n                        ng-click=\"", 1783, "\"", 1903, 3);
            WriteAttributeValue("", 1820, "customMetaDataManager.showCustomMetaDataPreview(\'#bpm-preview-tab-", 1820, 66, true);
#nullable restore
            WriteAttributeValue("", 1886, baseId, 1886, 9, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1895, "\',\'bpm\')", 1895, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("href", " \r\n                        href=\"", 1904, "\"", 1963, 2);
            WriteAttributeValue("", 1937, "#bpm-preview-tab-", 1937, 17, true);
#nullable restore
            WriteAttributeValue("", 1954, baseId, 1954, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(@"><i class=""far fa-fw fa-eye""></i> Preview</a>
                </div>
            </nav>
        </div>
        <div class=""card-body"">
            <div class=""tab-content"">
                <div");
            BeginWriteAttribute("id", " id=\"", 2163, "\"", 2190, 2);
            WriteAttributeValue("", 2168, "bpm-edit-tab-", 2168, 13, true);
#nullable restore
            WriteAttributeValue("", 2181, baseId, 2181, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\">\r\n                    ");
#nullable restore
#line 46 "/Views/Shared/Parts/BPMMainPart.cshtml"
               Write(await Html.PartialAsync("Repository/CustomMetaDatas/_EditorDynamic", new Gallerel.WebClientCore.Models.CustomMetaDatasEditorViewModel { ParentNameId = baseId, CurrentRepositoryType = Gallerel.Libraries.Model.Config.CustomMetaDataRepositoryTypes.BPMs, PermittedCreateOrModify = Model.PermittedCreateOrModify }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n                <div");
            BeginWriteAttribute("id", " id=\"", 2757, "\"", 2787, 2);
            WriteAttributeValue("", 2762, "bpm-preview-tab-", 2762, 16, true);
#nullable restore
            WriteAttributeValue("", 2778, baseId, 2778, 9, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\">\r\n\t\t\t\t\t");
#nullable restore
#line 49 "/Views/Shared/Parts/BPMMainPart.cshtml"
               Write(await Html.PartialAsync("Log/CustomMetaDatas", new Gallerel.WebClientCore.Models.CustomMetaDataViewItemModel("bpm", true, true)));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</");
            WriteLiteral("form>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.IRepositoryItemViewModel> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
