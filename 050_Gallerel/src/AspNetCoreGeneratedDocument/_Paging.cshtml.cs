/*
 * Renders a pager bar whose AngularJS expressions are assembled from strings on the PagingPart
 * model. NgTotalCount, NgCurrentPage and NgPageSize are pasted into ng-if, ng-disabled and {{ }}
 * arithmetic, NgPrevClick and NgNextClick become the click handlers, and EntityName ends the
 * summary. The server does no paging math; it only writes text, and the browser evaluates the
 * result against the scope. The bar exists only when the total is above 0, and the buttons only
 * when the total exceeds one page. Each button disables itself at its end of the range.
 */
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
#nullable restore
#line 1 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Identity

#nullable disable
;
#nullable restore
#line 2 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore

#nullable disable
;
#nullable restore
#line 3 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Extensions

#nullable disable
;
#nullable restore
#line 4 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"

#nullable disable
#nullable restore
#line 5 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models.Parts

#nullable disable
;
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\_ViewImports.cshtml"

#nullable disable
#nullable restore
#line 1 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_ViewImports.cshtml"

#line default
#line hidden
#nullable restore
#line 2 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_ViewImports.cshtml"

#line default
#line hidden
#line default
#line hidden
#nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Repository/_Paging.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Repository__Paging : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.Tables.PagingPart>
    #nullable disable
    {
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.Tables.PagingPart> Html { get; private set; }
        #pragma warning disable 1998
        /// <summary>
        /// Only writes and awaits nothing, so the order of calls is the order of the markup.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral(@"
<div class=""d-flex align-items-center justify-content-between px-3 py-2 border-top small""");
            // Three pieces make ng-if="T > 0", with T the NgTotalCount expression; the spaces come
            // from the " " prefix of the second and third pieces. With a total of 0, AngularJS
            // drops the whole bar.
            BeginWriteAttribute("ng-if", @"
     ng-if=""", 153, "\"", 192, 3);
#nullable restore
#line 4 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue("", 167, Model.NgTotalCount, 167, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 188, ">", 189, 2, true);
            WriteAttributeValue(" ", 190, "0", 191, 2, true);
            EndWriteAttribute();
            // The summary reads Showing {{(P - 1) * S + 1}}–{{P * S > T ? T : P * S}} of {{T}},
            // followed by EntityName, with P, S and T the current-page, page-size and total
            // expressions. Each expression is inserted without parentheses of its own, so it must
            // be a single operand such as a property path or call for the arithmetic to group as
            // intended.
            WriteLiteral(">\r\n    <span data-testid=\"pager-summary\">\r\n        Showing {{(");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                Write(Model.NgCurrentPage);

#line default
#line hidden
#nullable disable
            // Start index: page 3 with size 25 gives (3 - 1) * 25 + 1 = 51.
            WriteLiteral(" - 1) * ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                        Write(Model.NgPageSize);

#line default
#line hidden
#nullable disable
            WriteLiteral(" + 1}}&ndash;{{");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                Write(Model.NgCurrentPage);

#line default
#line hidden
#nullable disable
            WriteLiteral(" * ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                  Write(Model.NgPageSize);

#line default
#line hidden
#nullable disable
            // The end index is capped at the total. With page 3, size 25 and total 60, 3 * 25 = 75
            // exceeds 60, so the summary shows 51–60 of 60; on page 1 it shows 1–25.
            WriteLiteral(" > ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                                              Write(Model.NgTotalCount);

#line default
#line hidden
#nullable disable
            WriteLiteral(" ? ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                                                             Write(Model.NgTotalCount);

#line default
#line hidden
#nullable disable
            WriteLiteral(" : ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                                                                                      Write(Model.NgCurrentPage);

#line default
#line hidden
#nullable disable
            WriteLiteral(" * ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                                                                                                        Write(Model.NgPageSize);

#line default
#line hidden
#nullable disable
            WriteLiteral("}} of {{");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                                                                                                                             Write(Model.NgTotalCount);

#line default
#line hidden
#nullable disable
            WriteLiteral("}} ");
#nullable restore
#line 6 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
                                                                                                                                                                                                                                  // EntityName is written as given after the total, so
                                                                                                                                                                                                                                  // the caller supplies the wording shown with every
                                                                                                                                                                                                                                  // count.
                                                                                                                                                                                                                                  Write(Model.EntityName);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </span>\r\n    <span");
            // ng-if="T > S" shows the buttons only when there is more than one page: total 25 with
            // size 25 hides them, and total 26 shows them.
            BeginWriteAttribute("ng-if", " ng-if=\"", 531, "\"", 582, 3);
#nullable restore
#line 7 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue("", 539, Model.NgTotalCount, 539, 21, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 560, ">", 561, 2, true);
#nullable restore
#line 7 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue(" ", 562, Model.NgPageSize, 563, 19, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n        <button class=\"btn btn-sm btn-outline-secondary mr-1\"\r\n                data-testid=\"pager-prev\"");
            // Previous is disabled on page 1 or any lower value, so this button cannot move below
            // page 1.
            BeginWriteAttribute("ng-disabled", "\r\n                ng-disabled=\"", 689, "\"", 747, 3);
#nullable restore
#line 9 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue("", 720, Model.NgCurrentPage, 720, 22, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 742, "<=", 743, 3, true);
            WriteAttributeValue(" ", 745, "1", 746, 2, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", "\r\n                ng-click=\"", 748, "\"", 796, 1);
#nullable restore
#line 10 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
// NgPrevClick becomes the ng-click expression unchanged; the pager itself never changes the page.
WriteAttributeValue("", 776, Model.NgPrevClick, 776, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">\r\n            <i class=\"fas fa-chevron-left\"></i> Previous\r\n        </button>\r\n        <button class=\"btn btn-sm btn-outline-secondary\"\r\n                data-testid=\"pager-next\"");
            // Five pieces give ng-disabled="P * S >= T". With page 2, size 25 and total 50, the
            // product 50 reaches the total and Next is disabled; with total 51 it stays enabled.
            BeginWriteAttribute("ng-disabled", "\r\n                ng-disabled=\"", 975, "\"", 1075, 5);
#nullable restore
#line 14 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue("", 1006, Model.NgCurrentPage, 1006, 22, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 1028, "*", 1029, 2, true);
#nullable restore
#line 14 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue(" ", 1030, Model.NgPageSize, 1031, 19, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 1050, ">=", 1051, 3, true);
#nullable restore
#line 14 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
WriteAttributeValue(" ", 1053, Model.NgTotalCount, 1054, 21, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", "\r\n                ng-click=\"", 1076, "\"", 1124, 1);
#nullable restore
#line 15 "C:\Projects\GallerelV3\Gallerel_Web_Client\WebClientCore\Views\Shared\Repository\_Paging.cshtml"
// NgNextClick runs as written, so advancing the page that NgCurrentPage reads is left to the
// caller's expression.
WriteAttributeValue("", 1104, Model.NgNextClick, 1104, 20, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // Closes the button group and the bar that the ng-if on the outer div controls.
            WriteLiteral(">\r\n            Next <i class=\"fas fa-chevron-right\"></i>\r\n        </button>\r\n    </span>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
