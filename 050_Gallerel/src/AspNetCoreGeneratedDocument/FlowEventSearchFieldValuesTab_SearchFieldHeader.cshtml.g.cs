#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    #line hidden
    using System;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System.Text.RegularExpressions;
    using global::Microsoft.AspNetCore.Components.Routing;
    #line default
    #line hidden
    using Microsoft.AspNetCore.Razor;
    using Microsoft.AspNetCore.Mvc.Razor;
    using global::Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
    #line default
    #line hidden
    using global::Gallerel.Libraries.Authorization.Policies;
    #line default
    #line hidden
    using global::Gallerel.WebClientCore.Extensions;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Log_FlowEvent_FlowEventSearchFieldValuesTab_SearchFieldHeader : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchField>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (1,2)-(1,85) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
 bool flow = Model.TotalNumberOfSearchFieldValues > 1 && Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.DisplayFlowLink) && !Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.IsHidden);

#line default
#line hidden
#nullable disable
            WriteLiteral("<span class=\"sfv-name\"");
            BeginWriteAttribute("title", " title=\"", 550, "\"", 657, 1);
            WriteAttributeValue("", 558, 
#nullable restore
#line (4,60)-(4,156) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
string.IsNullOrWhiteSpace(Model.ArtifactRenaming) ? null : Html.AngularSafeAttribute(Model.Name)

#line default
#line hidden
#nullable disable
            , 558, 99, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n    ");
            Write(
#nullable restore
#line (5,6)-(5,103) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
Html.AngularSafe(string.IsNullOrWhiteSpace(Model.ArtifactRenaming) ? Model.Name : Model.ArtifactRenaming)

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("\r\n</span>\r\n");
#nullable restore
#line (7,1)-(9,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
if (!flow)
{
    Write(Html.Raw(":"));
}

#line default
#line hidden
#nullable disable
#nullable restore
#line (11,1)-(22,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
if (Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.IsHidden))
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <span data-toggle=\"popover\" \r\n            data-trigger=\"hover\"\r\n            data-container=\"body\" \r\n            data-html=\"true\"\r\n            data-content=\"<i class='fal fa-fw fa-user-secret text-warning'></i> This Search Field Value is hidden. Only administrator users can see that the Event has this Search Field in this Log View. The value is still hidden, even for administrators. Add this Search Field to the Log View configuration to make it visible for all users.\" >\r\n        <i class=\"fal fa-fw fa-user-secret text-black-50\"></i>\r\n        <span class=\"text-black-20\">Hidden</span>\r\n    </span>\r\n");
#nullable restore
#line (22,8)-(31,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
}
else if (Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.ShowHiddenForTesting))
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <span data-toggle=\"popover\" \r\n            data-container=\"body\"\r\n            data-html=\"true\"\r\n            data-trigger=\"hover\"\r\n            data-content=\"<i class='fal fa-fw fa-user-secret'></i> This Search Field Value was previously hidden, but an override configured by an admin has allowed you to see it. Please ask an admin to review the configuration for this Log View, as these values may contain sensitive information.\" >\r\n        <i class=\"fa-layers fa-fw\">\r\n            <i class=\"fas fa-eye text-black-50\"></i>\r\n            <i class=\"fas fa-circle text-white\" data-fa-transform=\"shrink-4 right-6 down-4\"></i>\r\n            <i class=\"far fa-user-secret text-warning\" data-fa-transform=\"shrink-4 right-6 down-5\"></i>\r\n        </i>\r\n    </span>\r\n");
#nullable restore
#line 31 "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (33,1)-(35,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
if (Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.DisplayFlowLink) && Model.TotalNumberOfSearchFieldValues == 1)
{
    Write(Model.PrintFirstSearchFieldValue());
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (37,1)-(60,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
if (!Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.DisplayFlowLink))
{
    if (!Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.DoesNotExist) && Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.ExtractionFailedNoValue))
    {
        //Expression exists but no value found.

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span \r\n            data-toggle=\"popover\" data-container=\"body\" data-trigger=\"hover\"\r\n            data-content=\"No values were found for this Search Field. The reason could be that the message is malformed or the Search Field Expressions have an incorrect setup.\">\r\n            <i class=\"far fa-fw fa-triangle-exclamation text-warning\"></i>\r\n        </span>\r\n");
#nullable restore
#line (43,12)-(48,5) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
    }

    if (Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.ExtractionFailedThrewException))
    {
        //Expression exception.

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span \r\n            data-toggle=\"popover\" data-container=\"body\" data-trigger=\"hover\" \r\n            data-content=\"The message processing engine has failed to extract values for this Search Field.\">\r\n            <i class=\"far fa-fw fa-circle-xmark text-danger\"></i>\r\n        </span>\r\n");
#nullable restore
#line (52,12)-(56,5) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
    }

    if (!Model.SearchFieldState.HasFlag(FlowEventDetailsSearchFieldState.DataExistsInDatabase))
    {
        //Already executed message => Not enough data is available to show the value. Message need to be reindexed.

#line default
#line hidden
#nullable disable
            WriteLiteral("        <span \r\n            data-toggle=\"popover\" data-container=\"body\" data-trigger=\"hover\"\r\n            data-content=\"No values are available for this Search Field because the message still needs to be processed or has a pending reindex operation.\" >\r\n            <i class=\"far fa-fw fa-triangle-exclamation text-warning\"></i>\r\n        </span>\r\n");
#nullable restore
#line (59,9)-(63,5) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
    }

#line default
#line hidden
#nullable disable
            WriteLiteral("    <span \r\n        data-toggle=\"popover\" data-container=\"body\" data-trigger=\"hover\"\r\n        data-content=\"No values are available for this Search Field\" \r\n        class=\"text-black-20\">N/A</span>\r\n");
#nullable restore
#line 62 "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (68,1)-(72,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
if (Model.TotalNumberOfSearchFieldValues > 1)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <span class=\"mx-2 badge badge-secondary\">\r\n        ");
            Write(Model.TotalNumberOfSearchFieldValues);
            WriteLiteral("\r\n    </span>\r\n");
#nullable restore
#line (72,4)-(76,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line (78,1)-(80,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
if (flow)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"accordion-icon\"><i class=\"accordion-close fas fa-fw fa-chevron-right\"></i><i class=\"accordion-open fas fa-fw fa-chevron-down\"></i></div>\r\n");
#nullable restore
#line (80,4)-(82,1) "/Views/Shared/Log/FlowEvent/FlowEventSearchFieldValuesTab_SearchFieldHeader.cshtml"
}

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
            Write(Html.AddExternalLinkIfAdmin(Url.Action("SearchField", "Admin", new { id = Model.SearchFieldId })));
        }
        #pragma warning restore 1998
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.Libraries.Model.Api.v4.FlowEventDetails.FlowEventDetailsSearchField> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
