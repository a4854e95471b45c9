/*
 * Renders an AngularJS template for a card that lists resources, one block per item in the scope
 * collection named by Model.NgModel, sorted by Name. ExecuteAsync writes the markup in one pass,
 * and C# branches decide which markup exists at all: the remove link appears only when the card is
 * editable, the missing-monitor-view badge only when the model asks for it, and administrators get
 * links where others get plain text. In the browser, AngularJS then evaluates the {{...}} bindings
 * and ng-* directives for each item. Each item block also contains a links partial and a
 * three-column row naming the item's monitoring agent, category and application.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Gallerel.Libraries.Authorization.Policies;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
#line 1 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "/Views/Shared/Parts/ResourcesCardPart.cshtml"

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "/Views/Shared/Parts/ResourcesCardPart.cshtml"

#line default
#line hidden
#nullable disable
    /// <summary>
    /// Razor page whose model carries the settings this card reads: the scope collection
    /// expression, the row limit, the odd-row colour, the JS manager name and the read-only,
    /// permission and warning flags.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/ResourcesCardPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_ResourcesCardPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.ResourcesCardPart>
    {
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        #pragma warning disable 0169
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Creates the scope manager only on first access and then reuses it. It is tied to this
        /// page's own StartTagHelperWritingScope and EndTagHelperWritingScope.
        /// </summary>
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
        private global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttributeList __tagHelperAttributes = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttributeList();
        #pragma warning restore 0169
        /// <summary>
        /// Properties marked RazorInject are set by the page activator before ExecuteAsync runs.
        /// The default! initialiser only silences nullable warnings, so these are null if the page
        /// is used without activation.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed HTML helper, used for InputNgHide, IsAdministrator and PartialAsync.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.ResourcesCardPart> Html { get; private set; } = default!;
        #pragma warning disable 1998
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n<div");
            // The 6 must equal the number of WriteAttributeValue calls before EndWriteAttribute,
            // and the numeric arguments are positions in the .cshtml source. The pieces join into
            // ng-repeat="item in <NgModel> | orderBy:'Name' <LimitTo>". LimitTo is appended after
            // a space, so it must be empty or a valid continuation of that Angular expression.
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 68, "\"", 136, 6);
            WriteAttributeValue("", 80, "item", 80, 4, true);
            WriteAttributeValue(" ", 84, "in", 85, 3, true);
            // isLiteral false means the value is HTML-encoded when written, while the true pieces
            // are written verbatim.
            WriteAttributeValue(" ", 87, 
#nullable restore
#line 3 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                                  Model.NgModel

#line default
#line hidden
#nullable disable
            , 88, 16, false);
            WriteAttributeValue(" ", 104, "|", 105, 2, true);
            WriteAttributeValue(" ", 106, "orderBy:\'Name\'", 107, 15, true);
            WriteAttributeValue(" ", 121, 
#nullable restore
#line 3 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                                                                    Model.LimitTo

#line default
#line hidden
#nullable disable
            , 122, 14, false);
            EndWriteAttribute();
            WriteLiteral(" class=\"px-2 py-1\"");
            // Produces {'background-color':$odd ? '<OddColor>' : ''}. Angular's $odd is true at
            // indexes 1, 3, 5 and so on, so the second, fourth and later alternate rows take
            // OddColor and the rest get no colour. The empty prefixes at the colour and closing
            // quote keep the quotes tight against the colour value.
            BeginWriteAttribute("ng-style", " ng-style=\"", 155, "\"", 218, 7);
            WriteAttributeValue("", 166, "{\'background-color\':$odd", 166, 24, true);
            WriteAttributeValue(" ", 190, "?", 191, 2, true);
            WriteAttributeValue(" ", 192, "\'", 193, 2, true);
            WriteAttributeValue("", 194, 
#nullable restore
#line 3 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                                                                          Model.OddColor

#line default
#line hidden
#nullable disable
            , 194, 17, false);
            WriteAttributeValue("", 211, "\'", 211, 1, true);
            WriteAttributeValue(" ", 212, ":", 213, 2, true);
            WriteAttributeValue(" ", 214, "\'\'}", 215, 4, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 4 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
        
            
            
            // A server-side check, so a read-only card contains no removal markup at all, rather
            // than hidden markup.
            if (!Model.IsReadOnly)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <a");
            // The ng-click becomes "<JSManager>.removeAndSave(item);". JSManager must therefore
            // name an object reachable from the Angular scope that has a removeAndSave method.
            BeginWriteAttribute("ng-click", " ng-click=\"", 263, "\"", 313, 2);
            WriteAttributeValue("", 274, 
#nullable restore
#line 8 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                               Model.JSManager

#line default
#line hidden
#nullable disable
            , 274, 18, false);
            WriteAttributeValue("", 292, ".removeAndSave(item);", 292, 21, true);
            EndWriteAttribute();
            WriteLiteral(" ");
#nullable restore
#line 8 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                                                                 // Whatever this helper returns lands inside the
                                                                 // opening <a> tag, between ng-click and class. It
                                                                 // must therefore be attribute text or empty.
                                                                 Write(Html.InputNgHide(@Model.PermittedCreateOrModify));

#line default
#line hidden
#nullable disable
            WriteLiteral(" \r\n\t\t\tclass=\"float-right text-danger ml-2 item-link\"><i class=\"far fa-circle-minus\"></i></a>\r\n");
#nullable restore
#line 9 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
#nullable restore
#line 10 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
// Renders the links partial once on the server. "item.ResourceId" is passed as expression text for
// Angular to evaluate per item, not as a server value. The partial is awaited, so its output is
// complete before the following markup is written.
Write(await Html.PartialAsync("Parts/MapifyMermaidItemLinksPart", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidItemLinksPart("Resource", "item.ResourceId"))

#line default
#line hidden
#nullable disable
            );
            // The Deleted badge is always emitted and is shown by Angular whenever item.IsDeleted
            // is truthy.
            WriteLiteral("\r\n    <div class=\"item-wordwrap item-edit-delete item-fulledit-delete-lg\">\r\n        <div class=\"d-flex flex-row flex-nowrap\">\r\n            <span class=\"mr-1\" ng-show=\"item.IsDeleted\">\r\n                <span class=\"badge badge-danger\" title=\"This Resource is deleted\">\r\n                    <i class=\"far fa-trash-can\"></i> Deleted\r\n                </span>\r\n            </span>\r\n");
#nullable restore
#line 16 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
            // When the flag is set, the badge is shown only if MonitorViewsCount === 0. Strict
            // equality means a null or missing count shows no badge.
            if (Model.WarnOnMissingMonitorView)
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span class=\"mr-1\" ng-show=\"item.MonitorViewsCount === 0\">\r\n                    <span class=\"badge badge-warning\" title=\"This Resource is not included in any Monitor View\">\r\n                        <i class=\"far fa-display-slash\"></i> Missing Monitor View\r\n                    </span>\r\n                </span> \r\n");
#nullable restore
#line 22 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 23 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
            // Evaluated once per request, so every item in the list gets the same choice between a
            // link and plain text.
            if (Html.IsAdministrator())
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <a title=\"{{item.Name}}\" class=\"text-truncate d-block\"");
            // The href is the Url.Action result followed by "/{{item.ResourceId}}". For example,
            // if the action resolves to "/Admin/Resource" and ResourceId is 42, the link becomes
            // "/Admin/Resource/42".
            BeginWriteAttribute("href", " href=\"", 1539, "\"", 1598, 2);
            WriteAttributeValue("", 1546, 
#nullable restore
#line 25 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                                                                                 Url.Action("Resource", "Admin")

#line default
#line hidden
#nullable disable
            , 1546, 32, false);
            WriteAttributeValue("", 1578, "/{{item.ResourceId}}", 1578, 20, true);
            EndWriteAttribute();
            WriteLiteral(">{{item.Name}}</a>\r\n");
#nullable restore
#line 26 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <span title=\"{{item.Name}}\" class=\"text-truncate d-block\">{{item.Name}}</span>\r\n");
#nullable restore
#line 30 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral(@"        </div>
		<div class=""d-flex flex-row flex-nowrap"">
			<div class=""small text-nowrap testclass"" style=""width:33%""");
            // Inner repeat over an inline array of three descriptors. The var field names the item
            // property to read, for example item.Category, and var+'Id' names its id field, for
            // example CategoryId. The array order must match the $index-based icons written next;
            // reordering one without the other mislabels the columns.
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 1900, "\"", 2182, 14);
            WriteAttributeValue("", 1912, "item2", 1912, 5, true);
            WriteAttributeValue(" ", 1917, "in", 1918, 3, true);
            WriteAttributeValue(" ", 1920, "[", 1921, 2, true);
            WriteAttributeValue("\r\n\t\t\t\t", 1922, "{url:\'", 1928, 12, true);
            WriteAttributeValue("", 1934, 
#nullable restore
#line 34 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                Url.Action("MonitorAgent", "Admin")

#line default
#line hidden
#nullable disable
            , 1934, 35, false);
            WriteAttributeValue("", 1969, "\',name:\'Monitoring", 1969, 18, true);
            WriteAttributeValue(" ", 1987, "Agent\',var:\'MonitorAgent\'},", 1988, 28, true);
            WriteAttributeValue("\r\n\t\t\t\t", 2015, "{url:\'", 2021, 12, true);
            WriteAttributeValue("", 2027, 
#nullable restore
#line 35 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                Url.Action("Category", "Admin")

#line default
#line hidden
#nullable disable
            , 2027, 31, false);
            WriteAttributeValue("", 2058, "\',name:\'Category\',var:\'Category\'},", 2058, 34, true);
            WriteAttributeValue("\r\n\t\t\t\t", 2092, "{url:\'", 2098, 12, true);
            WriteAttributeValue("", 2104, 
#nullable restore
#line 36 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                Url.Action("Application", "Admin")

#line default
#line hidden
#nullable disable
            , 2104, 34, false);
            WriteAttributeValue("", 2138, "\',name:\'Application\',var:\'Application\'}", 2138, 39, true);
            WriteAttributeValue("\r\n\t\t", 2177, "]", 2181, 5, true);
            EndWriteAttribute();
            // $index 0, 1 and 2 select the agent, category and application icons. The warning
            // badge shows when the referenced entity's IsDeleted is truthy, and {{item2.name}}
            // puts the entity kind into its tooltip.
            WriteLiteral(">\r\n\t\t\t\t<span ng-if=\"$index==0\" class=\"align-middle\" title=\"Monitoring Agent\"><i class=\"far fa-monitor-waveform text-50\"></i></span>\r\n\t\t\t\t<span ng-if=\"$index==1\" class=\"align-middle\" title=\"Category\"><i class=\"far fa-folder text-50\"></i></span>\r\n\t\t\t\t<span ng-if=\"$index==2\" class=\"align-middle\" title=\"Application\"><i class=\"far fa-box-open text-50\"></i></span>\r\n\t\t\t\t<span class=\"badge badge-warning align-middle\" ng-show=\"item[item2.var].IsDeleted\" title=\"This {{item2.name}} is deleted\">\r\n\t\t\t\t\t<i class=\"far fa-triangle-exclamation\"></i>\r\n\t\t\t\t</span>\r\n\t\t\t\t\t\t\r\n");
#nullable restore
#line 43 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                // Same per-request check as above, repeated inside the column template, so all
                // three columns follow the same rule.
                if (Html.IsAdministrator())
                {

#line default
#line hidden
#nullable disable
                // The width leaves room for the icon alone (18px) or the icon plus the deleted
                // badge (38px). For example, a deleted category gets calc(100% - 38px). The href
                // is item2.url + "/" + item.Category.CategoryId when var is 'Category'.
                WriteLiteral("\t\t\t\t\t<a title=\"{{item[item2.var].Name}}\" class=\"text-truncate d-inline-block align-middle\" \r\n\t\t\t\t\t\tng-style=\"{width: \'calc(100% - \'+(item[item2.var].IsDeleted?\'38\':\'18\') + \'px)\'}\" \r\n\t\t\t\t\t\thref=\"{{item2.url}}/{{item[item2.var][item2.var+\'Id\']}}\">{{item[item2.var].Name}}</a>\r\n");
#nullable restore
#line 47 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
                // Non-administrators see the same truncated name and width rule, but with no link.
                WriteLiteral("\t\t\t\t\t<span title=\"{{item[item2.var].Name}}\" class=\"text-truncate d-inline-block align-middle\"\r\n\t\t\t\t\t\t\tng-style=\"{width: \'calc(100% - \'+(item[item2.var].IsDeleted?\'38\':\'18\') + \'px)\'}\"  >\r\n\t\t\t\t\t\t{{item[item2.var].Name}}\r\n\t\t\t\t\t</span>\r\n");
#nullable restore
#line 52 "/Views/Shared/Parts/ResourcesCardPart.cshtml"
                }

#line default
#line hidden
#nullable disable
            // Closes the column, the row, the content wrapper and the outer repeated item div, in
            // that order.
            WriteLiteral("\t\t\t</div>\r\n\t\t</div>\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
