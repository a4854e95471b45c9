/*
 * Renders an AngularJS template showing one search field expression: its type with a deleted
 * badge, the expression text, then either a global badge or the list of message types, an
 * optional-expression badge and the description. All values come from the Angular scope variables
 * searchFieldExpression and messageType and from the checkIfCompleted function, which the
 * including template and controller must provide. The only server-side work is building message
 * type edit links through Url.Action and AddLinkJsonId.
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
#line 1 "/Views/Shared/Parts/SearchFieldExpressionsPart.cshtml"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable disable
#nullable restore
#line 1 "/Views/Shared/Parts/SearchFieldExpressionsPart.cshtml"

#line default
#line hidden
#nullable disable
    /// <summary>
    /// The model type is dynamic, and ExecuteAsync reads nothing from Model.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/SearchFieldExpressionsPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_SearchFieldExpressionsPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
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
        /// Creates the scope manager on first access and reuses it afterwards.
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
        /// Set by the page activator before rendering; null until then despite the default!
        /// initialiser.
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup strictly in document order. The C# Write calls interleave with the
        /// literal HTML to form the message type links.
        /// </summary>
        public override async System.Threading.Tasks.Task ExecuteAsync()
        {
            // For non-global expressions, checkIfCompleted's result is inserted as HTML through
            // ng-bind-html. The message type list renders only when the expression is not global
            // and has at least one message type, so an empty list shows nothing.
            WriteLiteral("<div><span class=\"text-black-50\">Type:</span> <span class=\"badge badge-warning\" ng-show=\"searchFieldExpression.SearchFieldExpressionType.IsDeleted\" title=\"This Expression Type is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span> {{searchFieldExpression.SearchFieldExpressionType.Name}}</div>\r\n<div><span class=\"text-black-50\">Expression:</span> <samp class=\"word-wrap\">{{searchFieldExpression.Expression}}</samp></div>\r\n\r\n<span ng-if=\"!searchFieldExpression.IsGlobal\">\r\n    <span ng-bind-html=\"checkIfCompleted(searchFieldExpression)\"></span>\r\n</span>\r\n<div ng-if=\"searchFieldExpression.IsGlobal\">\r\n    <span class=\"badge badge-success-alt badge-alt-title\" title=\"This expression is global and is applied to ALL Message Types\"><i class=\"fal fa-fw fa-globe\"></i> This expression is global</span>\r\n</div>\r\n<div ng-if=\"!searchFieldExpression.IsGlobal && searchFieldExpression.MessageTypes.length > 0\" title=\"Message Types\">\r\n    <div ng-repeat=\"sfMessageType in searchFieldExpression.MessageTypes\">\r\n        <");
            // Continues the previous literal: its trailing "<" and this "i class" form one <i>
            // tag, so the two writes must stay adjacent.
            WriteLiteral("i class=\"far fa-fw fa-file text-black-50\"></i>\r\n        <span class=\"ng-hide badge badge-warning\" ng-show=\"sfMessageType.IsDeleted\" title=\"This Message Type is deleted\"><i class=\"far fa-triangle-exclamation\"></i> Deleted</span>\r\n        <span ng-if=\"sfMessageType.MessageTypeId!=messageType.MessageTypeId\" class=\"word-wrap\">\r\n            ");
#nullable restore
#line 8 "/Views/Shared/Parts/SearchFieldExpressionsPart.cshtml"
       // Used for message types other than the scope's current messageType, with the item's own
       // name as link text. The base URL comes from Url.Action with an empty id, and
       // "{{...MessageTypeId}}/Edit" supplies the rest for Angular to fill.
       Write(Html.AddLinkJsonId(Url.Action("MessageType", "Repository", new { id = "" }), "{{sfMessageType.MessageTypeId}}/Edit", "{{sfMessageType.Name}}"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </span>\r\n        <span ng-if=\"sfMessageType.MessageTypeId==messageType.MessageTypeId\" class=\"word-wrap\">\r\n            ");
#nullable restore
#line 11 "/Views/Shared/Parts/SearchFieldExpressionsPart.cshtml"
       // Used for the entry matching the current messageType. The link text is then taken from
       // messageType.Name rather than from the list item.
       Write(Html.AddLinkJsonId(Url.Action("MessageType", "Repository", new { id = "" }), "{{sfMessageType.MessageTypeId}}/Edit", "{{messageType.Name}}"));

#line default
#line hidden
#nullable disable
            // ng-repeat-end closes a multi-element repeat, so this fragment must sit after a
            // sibling carrying ng-repeat-start in the including template. The optional badge needs
            // SuppressWarnings and a non-global expression. The loose != null test treats an
            // undefined Description as missing, which shows N/A.
            WriteLiteral("\r\n        </span>\r\n    </div>\r\n</div>\r\n<div ng-repeat-end ng-if=\"searchFieldExpression.SuppressWarnings && !searchFieldExpression.IsGlobal\">\r\n    <span class=\"badge badge-info\"><i class=\"far fa-circle-question fa-fw\" title=\"This expression is optional and will not generate a warning for missing values\"></i> This expression is optional</span>\r\n</div>\r\n\r\n<div>\r\n    <div ng-show=\"searchFieldExpression.Description!=null\" title=\"Description for this Search Field Expression\">\r\n        <i class=\"fal fa-fw fa-quote-right text-black-50\"></i> <div valrito-read-more valrito-limit=\"128\" valrito-line-limit=\"2\" valrito-text=\"{{searchFieldExpression.Description}}\"></div>\r\n    </div>\r\n    <div ng-show=\"searchFieldExpression.Description==null\" title=\"There is no description for this Search Field Expression\" class=\"text-black-20\"><i class=\"fal fa-fw fa-quote-right\"></i> N/A</div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
