/*
 * Renders a time-interval form with quantity, unit and description fields, wrapped in a form
 * element that runs the ASP.NET Core form tag helpers. Every id, name, ng-model and helper
 * reference is built from TimeIntervalFormPart strings, so several copies of the form can share a
 * page under different BaseIds and bind to different scope objects. The form body is passed as an
 * async delegate to the scope manager's Begin. The tag helpers and the form's attributes are then
 * added to the execution context and RunAsync processes them. The body is rendered only if no
 * helper has already set the content. Field validity is decided in the browser: the helper
 * object's quantityUnitAvailable flag marks both the quantity and unit fields invalid and reveals
 * the conflict messages.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
#line (1,9)-(1,75) "Views/Shared/Parts/_TimeIntervalForm.cshtml"
using Gallerel.WebClientCore.Models.Parts;

#line default
#line hidden
#nullable disable
#nullable restore
#line (3,1)-(6,49) "Views/Shared/Parts/_TimeIntervalForm.cshtml"
using Microsoft.AspNetCore.Razor.TagHelpers;

#line default
#line hidden
#nullable disable
    #line default
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/_TimeIntervalForm.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts__TimeIntervalForm : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.TimeIntervalFormPart>
    #nullable disable
    {
        /// <summary>
        /// Holds the context of the tag helper element currently being processed. Begin sets it and
        /// End restores the enclosing one.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Scratch buffer for an attribute value captured through a writing scope. Here it holds
        /// the empty value of novalidate.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily on first access. It is wired to the page's Start and End writing-scope
        /// methods, so a tag helper body writes into a buffer instead of straight to the response.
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
        /// <summary>
        /// Both tag helper instances are created fresh on each render in ExecuteAsync and attached
        /// to the form's context.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        /// <summary>
        /// Static and shared by every render, which works because the attribute value never
        /// changes. The form gets class="needs-validation" in double quotes.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 1998
        /// <summary>
        /// Emits only the single form element and a trailing newline. Everything visible lives in
        /// the form's child-content delegate.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Passes the tag name, a start-and-end tag mode, a unique id and the body delegate.
            // The delegate is not run here: it runs later, when the form's content is requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "63264258bf578d5f8b513eecddf8441403811dd532b0ec8236ebcd71b1d0a7164268", async() => {
                WriteLiteral("\r\n    <div class=\"card\">\r\n        <div class=\"card-body\">\r\n\r\n            <div class=\"form-group\">\r\n                <label");
                // For each attribute, the count argument says how many values follow. In
                // WriteAttributeValue, true marks a literal written as is and false marks an
                // expression that is HTML-encoded. With BaseId "edit", the label gets
                // for="editQuantity".
                BeginWriteAttribute("for", " for=\"", 453, "\"", 476, 1);
#nullable restore
#line (16,75)-(16,92) 312 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 459, Model.QuantityId, 459, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // The quantity input uses QuantityId for both id and name, so the label's for
                // attribute and form lookups point at the same element.
                WriteLiteral(">Quantity *</label>\r\n                <input type=\"number\"");
                BeginWriteAttribute("id", " id=\"", 534, "\"", 556, 1);
#nullable restore
#line (17,38)-(17,55) 366 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 539, Model.QuantityId, 539, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 557, "\"", 581, 1);
#nullable restore
#line (17,57)-(17,74) 420 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 564, Model.QuantityId, 564, 17, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Two values are concatenated: NgModel and ".Quantity". With the default NgModel
                // this gives ng-model="timeInterval.Quantity".
                BeginWriteAttribute("ng-model", " ng-model=\"", 582, "\"", 618, 2);
#nullable restore
#line (17,76)-(17,91) 476 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 593, Model.NgModel, 593, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 609, ".Quantity", 609, 9, true);
                EndWriteAttribute();
                // n-number limits the quantity to the range 1 to 2147483647, the largest 32-bit
                // signed integer, so zero and negative values fall outside it.
                WriteLiteral(" class=\"form-control\" n-number=\"{min:1, max:2147483647}\"");
                // Assembled from three parts. With the default Helper it gives
                // "{'border-danger':!timeIntervalEditor.quantityUnitAvailable}", which adds a red
                // border when the quantity-and-unit pair is taken.
                BeginWriteAttribute("ng-class", " ng-class=\"", 675, "\"", 742, 3);
                WriteAttributeValue("", 686, "{\'border-danger\':!", 686, 18, true);
#nullable restore
#line (17,122)-(17,137) 506 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 704, Model.Helper, 704, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 719, ".quantityUnitAvailable}", 719, 23, true);
                EndWriteAttribute();
                WriteLiteral(" />\r\n                <div");
                // Shows the conflict message on the same condition that colours the input border.
                BeginWriteAttribute("ng-show", " ng-show=\"", 768, "\"", 816, 3);
                WriteAttributeValue("", 778, "!", 778, 1, true);
#nullable restore
#line (18,35)-(18,50) 291 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 779, Model.Helper, 779, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 794, ".quantityUnitAvailable", 794, 22, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"invalid-feedback-multi\">\r\n                    The combination of Quantity and \'Unit\' is in use in another \'Time Interval\'\r\n                </div>\r\n                <div class=\"small text-black-50\">Quantity of the Time Interval</div>\r\n            </div>\r\n\r\n            <div class=\"form-group\">\r\n                <label");
                // The unit label targets UnitId, which the ui-select below also uses for its id
                // and name.
                BeginWriteAttribute("for", " for=\"", 1140, "\"", 1159, 1);
#nullable restore
#line (24,36)-(24,51) 291 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 1146, Model.UnitId, 1146, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Unit *</label>\r\n                <ui-select");
                // Binds the selected unit to NgModel plus ".Unit", for example
                // "timeInterval.Unit".
                BeginWriteAttribute("ng-model", " ng-model=\"", 1203, "\"", 1235, 2);
#nullable restore
#line (25,33)-(25,48) 528 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 1214, Model.NgModel, 1214, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 1230, ".Unit", 1230, 5, true);
                EndWriteAttribute();
                WriteLiteral(" theme=\"bootstrap\"");
                BeginWriteAttribute("name", " name=\"", 1254, "\"", 1274, 1);
#nullable restore
#line (25,58)-(25,73) 561 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 1261, Model.UnitId, 1261, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("id", " id=\"", 1275, "\"", 1293, 1);
#nullable restore
#line (25,75)-(25,90) 609 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 1280, Model.UnitId, 1280, 13, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Uses the same availability flag as the quantity input, so a clash marks both
                // fields together.
                BeginWriteAttribute("ng-class", " ng-class=\"", 1294, "\"", 1365, 3);
                WriteAttributeValue("", 1305, "{\'ui-select-invalid\':!", 1305, 22, true);
#nullable restore
#line (25,111)-(25,126) 657 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 1327, Model.Helper, 1327, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 1342, ".quantityUnitAvailable}", 1342, 23, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n                    <ui-select-match placeholder=\"Select Unit\" allow-clear=\"false\">{{$select.selected.name}}</ui-select-match>\r\n                    <ui-select-choices");
                // Nine values are joined, and those with a " " prefix are separated by a space.
                // With the default Helper the result is "item.id as item in
                // timeIntervalEditor.units | filter: $select.search", so the model stores only the
                // selected unit's id.
                BeginWriteAttribute("repeat", " repeat=\"", 1535, "\"", 1609, 9);
                WriteAttributeValue("", 1544, "item.id", 1544, 7, true);
                WriteAttributeValue(" ", 1551, "as", 1552, 3, true);
                WriteAttributeValue(" ", 1554, "item", 1555, 5, true);
                WriteAttributeValue(" ", 1559, "in", 1560, 3, true);
#nullable restore
#line (27,38)-(27,53) 703 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue(" ", 1562, Model.Helper, 1563, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 1578, ".units", 1578, 6, true);
                WriteAttributeValue(" ", 1584, "|", 1585, 2, true);
                WriteAttributeValue(" ", 1586, "filter:", 1587, 8, true);
                WriteAttributeValue(" ", 1594, "$select.search", 1595, 15, true);
                EndWriteAttribute();
                // Choices show the highlighted name and an id badge, and are refreshed 200 ms
                // after typing. The no-choice element carries d-none, so its text stays hidden.
                WriteLiteral(" refresh-delay=\"200\">\r\n                        <div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.id}}</sup></div>\r\n                        <div>\r\n                            <span ng-bind-html=\"item.name | highlight: $select.search\"></span>\r\n                        </div>\r\n                    </ui-select-choices>\r\n                    <ui-select-no-choice class=\"d-none\">\r\n                        Could not find any Unit <span ng-show=\"$select.search!=\'\'\">like</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n                    </ui-select-no-choice>\r\n                </ui-select>\r\n\r\n                <div");
                // A second copy of the conflict message, placed under the unit field and shown on
                // the same condition.
                BeginWriteAttribute("ng-show", " ng-show=\"", 2296, "\"", 2344, 3);
                WriteAttributeValue("", 2306, "!", 2306, 1, true);
#nullable restore
#line (37,35)-(37,50) 291 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 2307, Model.Helper, 2307, 15, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2322, ".quantityUnitAvailable", 2322, 22, true);
                EndWriteAttribute();
                WriteLiteral(" class=\"invalid-feedback-multi\">\r\n                    The combination of Quantity and \'Unit\' is in use in another \'Time Interval\'\r\n                </div>\r\n\r\n                <div class=\"small text-black-50\">\r\n                    Unit of time. A Quantity of \'42\' and the Unit \'Minutes\' represents a Time Interval of the last 42 minutes\r\n                </div>\r\n            </div>\r\n            <div class=\"form-group\">\r\n                <label");
                // The description textarea reuses DescriptionId for label, id and name. It has no
                // required marker, unlike the starred fields.
                BeginWriteAttribute("for", " for=\"", 2784, "\"", 2810, 1);
#nullable restore
#line (45,36)-(45,57) 291 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 2790, Model.DescriptionId, 2790, 20, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral(">Description</label>\r\n                <textarea cols=\"20\" rows=\"2\"");
                BeginWriteAttribute("id", " id=\"", 2877, "\"", 2902, 1);
#nullable restore
#line (46,49)-(46,70) 291 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 2882, Model.DescriptionId, 2882, 20, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                BeginWriteAttribute("name", " name=\"", 2903, "\"", 2930, 1);
#nullable restore
#line (46,71)-(46,92) 565 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 2910, Model.DescriptionId, 2910, 20, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Binds to NgModel plus ".Description".
                BeginWriteAttribute("ng-model", " ng-model=\"", 2931, "\"", 2970, 2);
#nullable restore
#line (46,93)-(46,108) 617 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
WriteAttributeValue("", 2942, Model.NgModel, 2942, 16, false);

#line default
#line hidden
#nullable disable
                WriteAttributeValue("", 2958, ".Description", 2958, 12, true);
                EndWriteAttribute();
                // Closes the card markup. This is the last output of the body delegate.
                WriteLiteral(" class=\"form-control\"></textarea>\r\n                <div class=\"small text-black-50\">Description of the Time Interval</div>\r\n            </div>\r\n            <div class=\"clearfix\"></div>\r\n            <div class=\"small text-black-50\">\r\n                <i>\r\n                    Fields marked with * are mandatory\r\n                </i>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
            }
            );
            // Each tag helper is created after Begin and added to the current context, so it
            // applies to this form element only.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // Form attributes go through the AddHtmlAttributeValue methods, so the tag helpers see
            // them in their output. With BaseId "edit", id and name become "editTimeIntervalForm".
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "id", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 208, Model.FormName, 208, 15, false);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "name", 1, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 231, Model.FormName, 231, 15, false);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // The writing scope is opened and closed with nothing in between, which yields an
            // empty value. The Minimized style then renders a bare novalidate, turning off the
            // browser's own constraint validation on submit.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            // Produces "{'was-validated':!pristine}" with the default NgValidated, which applies
            // the validation styling once the form is no longer pristine.
            BeginAddHtmlAttributeValues(__tagHelperExecutionContext, "ng-class", 3, global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
            AddHtmlAttributeValue("", 294, "{\'was-validated\':", 294, 17, true);
#nullable restore
#line (9,5)-(9,51) 610 "Views/Shared/Parts/_TimeIntervalForm.cshtml"
AddHtmlAttributeValue("", 311, Model.NgValidated, 311, 18, false);

#line default
#line hidden
#nullable disable
            AddHtmlAttributeValue("", 329, "}", 329, 1, true);
            EndAddHtmlAttributeValues(__tagHelperExecutionContext);
            // Runs the form and render-at-end-of-form helpers against the collected attributes and
            // content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper supplied content, SetOutputContentAsync runs the body delegate. This is
            // the point where the card markup is actually produced.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element. End then pops the scope and restores the outer
            // context.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// A single runner per page instance, reused for each tag helper element it processes.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Injected before ExecuteAsync runs. The default! initialisers never stand as real values.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Html supplies Raw for the novalidate value.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.TimeIntervalFormPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
