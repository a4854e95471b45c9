/*
 * Renders the results panel of a log search as HTML for an AngularJS page, with a
 * FlowSearchResultViewModel as its only input. ExecuteAsync writes its output in a fixed order.
 * First come two copy-URL modals and an optional script that publishes the column list as JSON.
 * Then it writes either the results table (headers from Model.Columns, body from one of three row
 * layouts) or a no-result message, followed by the statistics, timing and server-route blocks.
 * Partial views produce the rows, groups, pager and buttons, each given the model or a smaller
 * view model built here, while ng-* attributes and {{...}} bindings leave behaviour to the page's
 * Angular scope.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Newtonsoft.Json;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore.Extensions;
    #line 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Http;

    #line default
    #line hidden
    /// <summary>
    /// Registers the page under the view path the view engine uses to find it. It binds the page to
    /// FlowSearchResultViewModel, so Model and Html are typed for that model throughout
    /// ExecuteAsync. The per-instance fields below hold tag-helper state for one render only.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Log/FlowSearchResult.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Log_FlowSearchResult : Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.FlowSearchResultViewModel>
    {
        /// <summary>
        /// A single immutable type="text/javascript" attribute for the one script element. Because
        /// it is static, it is built once and shared by all instances. Its Value is copied into the
        /// MVC ScriptTagHelper's Type before the helpers run.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the context of the tag helper currently being rendered. The scope manager's Begin
        /// sets it and End replaces it, so it describes the script element only between those two
        /// calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// Runs the tag helpers attached to a context and lets each of them change that element's
        /// output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private string __tagHelperStringValueBuffer;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use rather than at construction because it needs the page's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope. Those make the text written
        /// inside a tag helper's child-content delegate go into a buffer instead of straight into
        /// the response.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                // Null only before the first tag helper of a render. Later calls return the same
                // manager, so every Begin and End in this page goes to one manager.
                if (__backed__tagHelperScopeManager == null)
                {
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Two helpers act on the same script element, one from WebOptimizer and one from MVC. Both
        /// are created fresh for each render through CreateTagHelper and added to the execution
        /// context before RunAsync.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        /// <summary>
        /// This is the only one of the two helpers that has a property set here: it receives the
        /// type attribute value.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole fragment from top to bottom. Each await is a partial view or tag helper
        /// that must finish before the next write, because output order equals call order.
        /// Branches: the column script depends on IsSystemProperty; table versus empty message
        /// depends on TotalEventsCount; the row layout depends on the two group-by flags; the
        /// Min/Max/Average table depends on IsSearchResultGroupBy; the route block depends on
        /// SearchRoute. Nothing is returned; all output goes to the page's writer.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
#nullable restore
#line (1,2)-(11,59) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Both modals use the same partial with different ids, texts and values: this one carries
// Model.CopyApiUrl, the next one Model.CopyUrl. ModalId and AriaLabelledBy differ so two instances
// can sit on one page. The partial's result is HTML content, so Write emits it as it is.
Write(await Html.PartialAsync("Modals/CopyValueModal", new Gallerel.WebClientCore.Models.Modals.CopyValueModal
{
    ModalId = "CopySearchApiUrl",
    AriaLabelledBy = "copySearchApiUrlModal",
    Title = "Copy API URL",
    Text = "Use the URI link in your preferred reporting tool to import the JSON data.",
    Label = "URL",
    Value = Model.CopyApiUrl
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (14,2)-(24,10) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// A second instance of the copy modal, used for sharing the current search. Only the ids, texts
// and Value (Model.CopyUrl) differ from the first.
Write(await Html.PartialAsync("Modals/CopyValueModal", new Gallerel.WebClientCore.Models.Modals.CopyValueModal
{
    ModalId = "ShareQuery",
    AriaLabelledBy = "shareQueryModal",
    Title = "Share Query Setup",
    Text = "Copy the URL to the clipboard. Use this feature to share the current search",
    Label = "URL",
    Value = Model.CopyUrl
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (27,2)-(109,9) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Only system-property log views get the column list as a global JavaScript variable. For any
// other view, no script element is written and this page never assigns
// window.gallerelResultColumns.
if (Model.LogView.IsSystemProperty)
{

#line default
#line hidden
#nullable disable
            WriteLiteral("    ");
            // Begin opens a tag-helper scope for the script element, and the string argument is
            // this element's unique key. The async delegate is the element's child content and
            // does not run here. It runs either when a helper asks for child content during
            // RunAsync or in SetOutputContentAsync below, so the Model.Columns serialization
            // happens at that point.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "971be62ba505bbe42f77bd3575219a0d39c91862563ecff393f4a07b02ecb0d25831", async() => {
                // The script body is an assignment: this literal starts it, the JSON array written
                // next is the value, and the literal after it adds the semicolon.
                WriteLiteral("\r\n        window.gallerelResultColumns = ");
#nullable restore
#line (29,42)-(29,121) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                          Write(Html.Raw(JsonConvert.SerializeObject(Model.Columns).Replace("<", "\\u003c")));

#line default
#line hidden
#nullable disable
                WriteLiteral(";\r\n    ");
            }
            );
            // The WebOptimizer helper is created and attached first. CreateTagHelper activates it
            // for this page, so it can read the view context when it runs.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Copies the shared attribute's value into the MVC helper's Type.
            // AddTagHelperAttribute then records the attribute on the context, where the helpers
            // can see it among the element's attributes.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            // Runs both helpers; each may change the tag, its attributes or its content.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper has set the content, SetOutputContentAsync fills it from the
            // child-content delegate, which puts the column assignment into the script. If a
            // helper did set it, that content is kept and the delegate's text is not added again.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element, opening tag, body and closing tag, to the page.
            Write(__tagHelperExecutionContext.Output);
            // End must come after the Write. It closes this element's scope and returns the
            // enclosing context, if there is one, so the field stops pointing at the script's
            // context.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            // The line break is written whether or not the script block was, so the anchor always
            // starts on a new line.
            WriteLiteral("\r\n");
#nullable restore
#line (42,2)-(43,2) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
}

#line default
#line hidden
#nullable disable
            // A hidden anchor the page can scroll to. The relative offset of -75px moves the jump
            // target 75 pixels above the point where the results begin.
            WriteLiteral("\r\n<a class=\"anchor\" name=\"searchResultAnchor\" style=\"visibility: hidden; position: relative; display: block; top: -75px;\"></a>\r\n\r\n");
#nullable restore
#line (46,2)-(51,9) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Any count above zero selects the table layout; zero or less selects the no-result message in the
// else branch. Both branches write the Buttons partial and a Reset/Search card. The statistics
// section further down is written in either case.
if (Model.TotalEventsCount > 0)
{

#line default
#line hidden
#nullable disable
            // Heading for the table layout only; the no-result branch writes an alert instead of
            // this heading.
            WriteLiteral("    <div class=\"mt-0\">\r\n        <h5>Search Results</h5>\r\n        ");
#nullable restore
#line (49,9)-(49,60) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
   // Count text under the heading. The same call is repeated under the Statistics heading, so both
   // places always show the same text.
   Write(Model.SearchResultsCount());

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    </div>\r\n");
#nullable restore
#line (51,6)-(52,6) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
    

#line default
#line hidden
#nullable disable
#nullable restore
#line (52,6)-(52,78) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Buttons partial above the table. A second copy appears further down inside the
// ng-show="showSecondButtons" block, and both copies receive the same model.
Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div class=\"search-results\"");
            // The ng-init value is built from nine parts, the number given as the last argument.
            // Literal parts are written as they are, expression parts are attribute-encoded, and a
            // " " prefix puts a space before its part. With the values 500, 50 and 1234 and a flag
            // text t, the attribute reads ng-init="initResult(500, 50, 1234, t)".
            BeginWriteAttribute("ng-init", " ng-init=\"", 2072, "\"", 2280, 9);
            WriteAttributeValue("", 2082, "initResult(", 2082, 11, true);
#nullable restore
#line (56,143)-(56,206) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// The first argument is the total number of items the search reports as available, taken from
// NumberOfSearchResults rather than from the rows on this page.
WriteAttributeValue("", 2093, Model.NumberOfSearchResults.TotalNumberOfItemsAvailable, 2093, 58, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2151, ",", 2151, 1, true);
            WriteAttributeValue(" ", 2152, 
#nullable restore
#line (56,210)-(56,224) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Model.Count

#line default
#line hidden
#nullable disable
            , 2153, 14, false);
            WriteAttributeValue("", 2167, ",", 2167, 1, true);
            WriteAttributeValue(" ", 2168, 
#nullable restore
#line (56,232)-(56,256) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Model.TotalEventsCount

#line default
#line hidden
#nullable disable
            , 2169, 25, false);
            WriteAttributeValue("", 2194, ",", 2194, 1, true);
            // The fourth argument is true for either grouped layout, plain or lazy. It goes
            // through Html.JsonTrueFalse before it is written into the call.
            WriteAttributeValue(" ", 2195, 
#nullable restore
#line (56,258)-(56,341) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Html.JsonTrueFalse(Model.IsSearchResultGroupBy || Model.IsSearchResultLazyGroupBy)

#line default
#line hidden
#nullable disable
            , 2196, 83, false);
            WriteAttributeValue("", 2279, ")", 2279, 1, true);
            EndWriteAttribute();
            // Closes the opening div tag once its single attribute is complete. Everything up to
            // the matching close belongs to the results container that initResult sets up.
            WriteLiteral(">\r\n\r\n        ");
#nullable restore
#line (58,10)-(58,79) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
   // Pager above the table, given the whole model. The same partial is repeated in the lower block
   // that showSecondButtons controls.
   Write(await Html.PartialAsync("Log/FlowSearchResult/Pager", Model));

#line default
#line hidden
#nullable disable
            // The inline style overflow:visible on the wrapper lets content such as dropdowns
            // extend past the table edges instead of being clipped.
            WriteLiteral(@"
        <div class=""table-responsive mt-2"" style=""overflow:visible;""> <!-- overflow:visible here fixes bpm dropdown -->
            <table id=""searchresultstable"" class=""table table-sm table-log-search border mb-0"">
                <thead class=""thead-light"">
                    <tr>
");
#nullable restore
#line (63,21)-(103,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                        // The checkbox column exists when the user may either resend or repair
                        // events; one permission is enough. In lazy group-by mode the header cell
                        // is still written, but it is empty, so the header keeps the same number
                        // of columns.
                        if (Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Resend) || Model.LogView.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repair))
                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                            <th class=\"table-col-checkbox\">\r\n");
#nullable restore
#line (65,33)-(70,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                // The master checkbox is written only when
                                // IsSearchResultLazyGroupBy is false. If that flag is true but
                                // IsSearchResultGroupBy is false, the body uses the flat layout
                                // below and the master checkbox is still left out.
                                if (!Model.IsSearchResultLazyGroupBy)
                                {

#line default
#line hidden
#nullable disable
            // The master checkbox binds to tableControl.masterCheckbox. Each change calls
            // tableControl.checkboxMasterChange() in the Angular scope.
            WriteLiteral(@"                                <div class=""custom-control custom-checkbox"">
                                    <input class=""custom-control-input"" id=""SearchResultMasterChecked"" name=""SearchResultMasterChecked"" 
                                           ng-model=""tableControl.masterCheckbox"" type=""checkbox"" ng-change=""tableControl.checkboxMasterChange()"" />
                                    <label class=""custom-control-label"" for=""SearchResultMasterChecked""></label>
                                </div>
");
#nullable restore
#line (71,33)-(71,40) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                            </th>\r\n");
#nullable restore
#line (73,29)-(103,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"

                        }
                        // Writes one header cell per entry of Model.Columns, in list order. Four
                        // DisplayFieldType values produce a th; any other type writes nothing and
                        // adds no header cell. Every branch chooses text and tooltip the same way.
                        // With no ArtifactRenaming, the field's own name is shown and its
                        // description is the title. With a renaming but no description, the
                        // renaming is shown and the name is the title. With both, the renaming is
                        // shown and the title is "name - description".
                        foreach (Gallerel.Libraries.Model.Config.DisplayField DisplayField in Model.Columns)
                        {
                            if (DisplayField.DisplayFieldType == DisplayFieldType.EventDetail)
                            {
                                // Adds an extra class for three known detail columns, matched on
                                // EventDetail.Name with an exact, case-sensitive comparison. For
                                // any other name, style stays empty and the cell opens as <th >.
                                // The two direction names share one class.
                                var style = "";
                                if (DisplayField.EventDetail.Name == "LogDateTime")
                                {
                                    style = " class=\"table-col-log-date-time\"";
                                }
                                else if (DisplayField.EventDetail.Name == "ProcessingState")
                                {
                                    style = " class=\"table-col-processing-state\"";
                                }
                                else if (DisplayField.EventDetail.Name == "EndPointDirection" || DisplayField.EventDetail.Name == "EventDirection")
                                {
                                    style = " class=\"table-col-direction\"";
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <th ");
#nullable restore
#line (84,37)-(84,42) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Written without encoding. Only the fixed strings assigned just above, or the empty string, ever
// reach it.
WriteLiteral(style);

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line (85,33)-(126,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    // Blank means null, empty or whitespace only, so a renaming
                                    // made of spaces counts as no renaming.
                                    if (String.IsNullOrWhiteSpace(DisplayField.ArtifactRenaming))
                                    {
                                        // The caret icon marks LogDateTime only when that column
                                        // has no renaming; a renamed LogDateTime header gets no
                                        // caret.
                                        if (DisplayField.EventDetail.Name == "LogDateTime")
                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("\t\t\t\t\t\t\t\t\t\t\t<i class=\"far fa-caret-down align-bottom\"></i>\r\n");
#nullable restore
#line (89,41)-(93,41) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
										}

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 5501, "\"", 5573, 1);
#nullable restore
#line (94,56)-(94,129) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// With no renaming, the tooltip is the detail's description and the visible text is its display
// name. Both pass through the AngularSafe helpers rather than being written directly.
WriteAttributeValue("", 5509, Html.AngularSafeAttribute(DisplayField.EventDetail.Description), 5509, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (94,132)-(94,187) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.EventDetail.DisplayName));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (95,37)-(107,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(DisplayField.EventDetail.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 5874, "\"", 5946, 1);
#nullable restore
#line (100,56)-(100,126) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Renamed but without a description: the display name moves into the tooltip so the original name
// stays visible on hover.
WriteAttributeValue("", 5882, Html.AngularSafeAttribute(DisplayField.EventDetail.DisplayName), 5882, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (100,129)-(100,168) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (101,37)-(113,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            // The title has three parts: the display name, a " -" literal, and the description
            // with a leading space. With DisplayName State and Description Current processing
            // state, the tooltip reads "State - Current processing state". The last argument, 3,
            // is the number of parts.
            BeginWriteAttribute("title", " title=\"", 6170, "\"", 6309, 3);
#nullable restore
#line (106,56)-(106,144) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue("", 6178, Html.AngularSafeAttribute(DisplayField.EventDetail.DisplayName), 6178, 64, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 6242, "-", 6243, 2, true);
#nullable restore
#line (106,146)-(106,214) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue(" ", 6244, Html.AngularSafeAttribute(DisplayField.EventDetail.Description), 6245, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (106,217)-(106,256) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (107,37)-(113,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            // Closes the detail header cell; all three text branches end here.
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line (109,29)-(150,29) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            }
                            else if (DisplayField.DisplayFieldType == DisplayFieldType.EventProperty)
                            {

#line default
#line hidden
#nullable disable
            // Event-property cells get no class. Their text comes from SearchField, whose Name
            // plays the role that DisplayName plays for event details.
            WriteLiteral("                                <th>\r\n");
#nullable restore
#line (112,33)-(131,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    if (String.IsNullOrWhiteSpace(DisplayField.ArtifactRenaming))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 6863, "\"", 6935, 1);
#nullable restore
#line (114,56)-(114,145) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Tooltip from SearchField.Description and text from SearchField.Name, both through the
// AngularSafe helpers.
WriteAttributeValue("", 6871, Html.AngularSafeAttribute(DisplayField.SearchField.Description), 6871, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (114,148)-(114,200) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.SearchField.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (115,37)-(117,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(DisplayField.SearchField.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 7229, "\"", 7294, 1);
#nullable restore
#line (118,56)-(118,113) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Renamed with no description: SearchField.Name becomes the tooltip and the renaming is shown.
WriteAttributeValue("", 7237, Html.AngularSafeAttribute(DisplayField.SearchField.Name), 7237, 57, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (118,115)-(118,154) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (119,37)-(125,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 7518, "\"", 7650, 3);
#nullable restore
#line (122,56)-(122,133) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Same three-part title as for details, built from SearchField.Name and SearchField.Description;
// for example "Order id - Id of the order".
WriteAttributeValue("", 7526, Html.AngularSafeAttribute(DisplayField.SearchField.Name), 7526, 57, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 7583, "-", 7584, 2, true);
#nullable restore
#line (122,135)-(122,215) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue(" ", 7585, Html.AngularSafeAttribute(DisplayField.SearchField.Description), 7586, 64, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (122,218)-(122,257) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (123,37)-(129,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                
                                

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line (132,29)-(153,29) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            }
                            else if (DisplayField.DisplayFieldType == DisplayFieldType.EventComment)
                            {
                                // Comment columns reuse the date-time class only for the column
                                // named Created; every other comment column opens as <th >.
                                var style = "";
                                if (DisplayField.EventComment.Name == "Created")
                                {
                                    style = " class=\"table-col-log-date-time\"";
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <th ");
#nullable restore
#line (138,37)-(138,42) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Unencoded like the detail style; only the fixed string above or the empty string can reach it.
WriteLiteral(style);

#line default
#line hidden
#nullable disable
            WriteLiteral(">\r\n");
#nullable restore
#line (139,33)-(145,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    // Comment columns follow the same three-way rule, using
                                    // EventComment.DisplayName and EventComment.Description.
                                    if (String.IsNullOrWhiteSpace(DisplayField.ArtifactRenaming))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 8593, "\"", 8666, 1);
#nullable restore
#line (141,56)-(141,136) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue("", 8601, Html.AngularSafeAttribute(DisplayField.EventComment.Description), 8601, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (141,139)-(141,194) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.EventComment.DisplayName));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (142,37)-(144,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(DisplayField.EventComment.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 8968, "\"", 9041, 1);
#nullable restore
#line (145,56)-(145,133) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue("", 8976, Html.AngularSafeAttribute(DisplayField.EventComment.DisplayName), 8976, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (145,136)-(145,175) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (146,37)-(158,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 9266, "\"", 9407, 3);
#nullable restore
#line (148,56)-(148,141) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Title reads "comment name - comment description", with the renaming as the visible text.
WriteAttributeValue("", 9274, Html.AngularSafeAttribute(DisplayField.EventComment.DisplayName), 9274, 65, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 9339, "-", 9340, 2, true);
#nullable restore
#line (148,143)-(148,212) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue(" ", 9341, Html.AngularSafeAttribute(DisplayField.EventComment.Description), 9342, 65, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (148,215)-(148,254) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (149,37)-(153,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line (155,29)-(191,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            }
                            else if (DisplayField.DisplayFieldType == DisplayFieldType.Repository)
                            {

#line default
#line hidden
#nullable disable
            // Repository columns follow the same three-way rule, using Repository.DisplayName and
            // Repository.Description, and get no class.
            WriteLiteral("                                <th>\r\n");
#nullable restore
#line (158,33)-(177,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    if (String.IsNullOrWhiteSpace(DisplayField.ArtifactRenaming))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 9960, "\"", 10031, 1);
#nullable restore
#line (160,56)-(160,130) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue("", 9968, Html.AngularSafeAttribute(DisplayField.Repository.Description), 9968, 63, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (160,133)-(160,189) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.Repository.DisplayName));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (161,37)-(163,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else if (String.IsNullOrWhiteSpace(DisplayField.Repository.Description))
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 10330, "\"", 10401, 1);
#nullable restore
#line (164,56)-(164,134) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue("", 10338, Html.AngularSafeAttribute(DisplayField.Repository.DisplayName), 10338, 63, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (164,137)-(164,176) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (165,37)-(171,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }
                                    else
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <span");
            BeginWriteAttribute("title", " title=\"", 10625, "\"", 10762, 3);
#nullable restore
#line (168,56)-(168,142) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Title reads "repository name - repository description" when both a renaming and a description
// are present.
WriteAttributeValue("", 10633, Html.AngularSafeAttribute(DisplayField.Repository.DisplayName), 10633, 63, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 10696, "-", 10697, 2, true);
#nullable restore
#line (168,144)-(168,212) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue(" ", 10698, Html.AngularSafeAttribute(DisplayField.Repository.Description), 10699, 63, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(">");
#nullable restore
#line (168,215)-(168,254) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(DisplayField.ArtifactRenaming));

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n");
#nullable restore
#line (169,37)-(175,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </th>\r\n");
#nullable restore
#line (177,29)-(187,29) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            }

                        }

#line default
#line hidden
#nullable disable
            // A final empty actions header ends the header row, whatever the columns are.
            WriteLiteral("                        <th class=\"actions\"></th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody class=\"border\">\r\n");
#nullable restore
#line (193,21)-(212,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    // The lazy layout needs both flags to be true. Each group is passed to the
                    // LazyGroup partial together with the search JSON at the same position in
                    // SearchResultLazyGroupBySearchJson, so that collection must have an entry for
                    // every group. i counts positions and index counts events.
                    if (Model.IsSearchResultGroupBy && Model.IsSearchResultLazyGroupBy)
                    {
                        // Declared long because it accumulates NumberOfEvents across all groups.
                        var index = 0L;
                        int i = 0;
                        foreach (var searchResult in Model.SearchResultLazyGroupBy)
                        {

#line default
#line hidden
#nullable disable
#nullable restore
#line (199,53)-(209,41) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            // i++ passes the current position and then advances it, so the first
                            // group gets entry 0, the second entry 1, and so on.
                            Write(await Html.PartialAsync("Log/FlowSearchResult/LazyGroup", new Gallerel.WebClientCore.Models.FlowSearchResultLazyGroupViewModel
                            {
                                LogView = Model.LogView,
                                Columns = Model.Columns,
                                Group = searchResult,
                                GroupByField = Model.GroupByField,
                                IndexStart = index,
                                DisplayGroupSummary = Model.DisplayGroupSummary,
                                GroupHeaderLastEvent = Model.GroupHeaderLastEvent,
                                SearchJson = Model.SearchResultLazyGroupBySearchJson[i++]
                            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (210,29)-(210,51) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            // IndexStart for the next group is the number of events in all the
                            // groups before it. For groups of 3, 5 and 2 events, the starts are 0,
                            // 3 and 8. The sum uses each group's NumberOfEvents, not a list of
                            // loaded events.
                            index += searchResult.NumberOfEvents;

#line default
#line hidden
#nullable disable
#nullable restore
#line (211,29)-(211,36) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line (212,27)-(230,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }
                    else if (Model.IsSearchResultGroupBy)
                    {
                        // Grouped layout: i is the running event offset, not a group number.
                        int i = 0;
                        foreach (var searchResult in Model.SearchResultGroupBy)
                        {

#line default
#line hidden
#nullable disable
#nullable restore
#line (218,29)-(227,37) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            // IndexStart is the position of the group's first event across the
                            // whole page. Unlike the lazy layout, no search JSON is passed.
                            Write(await Html.PartialAsync("Log/FlowSearchResult/Group", new Gallerel.WebClientCore.Models.FlowSearchResultGroupViewModel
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
#line (228,29)-(228,34) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            // Advances by the events this group holds, so groups of 4 and 6 events
                            // start at 0 and 4.
                            i += searchResult.Events.Count;

#line default
#line hidden
#nullable disable
#nullable restore
#line (229,29)-(229,36) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line (230,27)-(243,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }
                    else
                    {
                        // Flat layout: each event becomes one Row partial, and every row has
                        // FlowSearchGroup 0.
                        int z = 0;
                        foreach (var searchResult in Model.SearchResult)
                        {

#line default
#line hidden
#nullable disable
#nullable restore
#line (236,53)-(239,33) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                            // z++ gives 0 to the first row, 1 to the second and so on, so each row
                            // gets a page-wide index.
                            Write(await Html.PartialAsync("Log/FlowSearchResult/Row", new Gallerel.WebClientCore.Models.FlowSearchResultRowViewModel
                            {
                                LogView = Model.LogView,
                                Columns = Model.Columns,
                                Event = searchResult,
                                FlowSearchGroup = 0,
                                Index = z++
                            }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (240,29)-(240,36) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line (241,25)-(242,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }
                

#line default
#line hidden
#nullable disable
            // Closes the table and opens the lower pager. That pager, like the second button
            // block, is shown only while the Angular scope's showSecondButtons is truthy.
            WriteLiteral("                </tbody>\r\n            </table>\r\n        </div>\r\n        <div ng-show=\"showSecondButtons\">\r\n            ");
#nullable restore
#line (248,13)-(248,82) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
       Write(await Html.PartialAsync("Log/FlowSearchResult/Pager", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n\r\n    </div>\r\n    <div class=\"mb-2\"></div>\r\n    <div ng-show=\"showSecondButtons\">\r\n        ");
#nullable restore
#line (254,9)-(254,81) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
   // Second copy of the Buttons partial, below the table, under the same showSecondButtons
   // condition.
   Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            // Reset and Search buttons. Both are disabled while searchConnection.state equals
            // enumState.Loading, so neither can be clicked again during a running search.
            WriteLiteral(@"
        <div class=""card bg-light mt-3"">
            <div class=""card-body p-2 text-right"">
                <button class=""btn btn-primary"" data-dismiss=""modal"" ng-click=""searchFormReset()"" ng-disabled=""searchConnection.state == enumState.Loading""><i class=""fa fa-xmark""></i> Reset</button>
                <button class=""btn btn-success"" ng-click=""searchFormSubmit()"" data-dismiss=""modal"" ng-disabled=""searchConnection.state == enumState.Loading""><i class=""fa fa-magnifying-glass""></i> Search</button>
            </div>
        </div>
    </div>
    <hr />
");
#nullable restore
#line (264,5)-(286,5) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"

}
else
{

#line default
#line hidden
#nullable disable
#nullable restore
#line (266,9)-(266,81) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
    // In the no-result branch, the Buttons partial comes before the message, and a second copy
    // appears in the lower ng-show block.
    Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <div class=""text-center alert alert-warning my-2"">
        <span class=""n-no-result-icon my-1""><i class=""fad fa-fw fa-telescope fa-2x"" style=""--fa-secondary-color: #f39655;--fa-secondary-opacity: 1;""></i></span>
        <h5 class=""alert-heading"">There is no result to present with the specified search criteria</h5>
");
#nullable restore
#line (269,13)-(274,13) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
            // The three messages exclude each other and are tested in order: an empty log view,
            // then a page number past the end, and otherwise a prompt to change the criteria. As a
            // result, a page beyond the end of an empty view still shows the empty-view text.
            if (Model.NumberOfSearchResults.NumberOfItems == 0)
            {

#line default
#line hidden
#nullable disable
            // Decided by NumberOfSearchResults.NumberOfItems rather than by TotalEventsCount,
            // which has already been found to be zero or less here.
            WriteLiteral("            <p class=\"small mb-0\">This Log View contains no items.</p>\r\n");
#nullable restore
#line (271,13)-(286,5) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
            }
            else if (Model.PageNumberTooLarge())
            {

#line default
#line hidden
#nullable disable
            // The first-page button calls setPage(1) in the Angular scope.
            WriteLiteral(@"            <p class=""small"">You are viewing a page beyond the maximum page count.</p>
            <p class=""mb-0"">
                Go to the
                <button class=""btn btn-primary btn-xs align-baseline"" ng-click=""setPage(1)"">
                    <i class=""fa fa-arrow-left""></i>
                    first page
                </button>");
#nullable restore
#line (280,13)-(284,13) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    // The last-page button is added only when there is more than one page. With a
                    // single page, the first-page button already leads to the only page.
                    if (Model.GetLastPage() > 1)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("<span>, or go to the</span> ");
            WriteLiteral("                <button class=\"btn btn-primary btn-xs align-baseline\"");
            // ng-click is built from three parts. With a last page of 7 it reads setPage(7), and
            // the label below shows the same number.
            BeginWriteAttribute("ng-click", " ng-click=\"", 16165, "\"", 16205, 3);
            WriteAttributeValue("", 16176, "setPage(", 16176, 8, true);
#nullable restore
#line (282,121)-(282,146) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
WriteAttributeValue("", 16184, Model.GetLastPage(), 16184, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16204, ")", 16204, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    last page (");
#nullable restore
#line (283,50)-(283,75) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Model.GetLastPage());

#line default
#line hidden
#nullable disable
            WriteLiteral(")\r\n                    <i class=\"fa fa-arrow-right\"></i>\r\n                </button>\r\n");
#nullable restore
#line (286,13)-(294,13) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </p>\r\n");
#nullable restore
#line (288,13)-(302,5) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            // Scrolls to the element named searchDateRangePicker, where the criteria are set.
            WriteLiteral(@"            <p class=""mb-0 mt-0 pt-0"">
                <button class=""btn btn-xs btn-primary"" ng-click=""scrollTo('searchDateRangePicker')"" title=""Click on the button to adjust the current search criteria"">
                    <i class=""fad fa-fw fa-hand-pointer""></i>
                    Modify
                </button> search criteria
            </p>
");
#nullable restore
#line (300,13)-(301,9) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
            }

#line default
#line hidden
#nullable disable
            WriteLiteral("    </div>\r\n");
#nullable restore
#line (302,6)-(304,6) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
    


#line default
#line hidden
#nullable disable
            // Same lower controls as in the results branch, so Reset and Search remain available
            // when nothing was found.
            WriteLiteral("    <div ng-show=\"showSecondButtons\">\r\n        ");
#nullable restore
#line (305,9)-(305,81) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
   Write(await Html.PartialAsync("Log/FlowSearchResult/Buttons", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
        <div class=""card bg-light mt-3"">
            <div class=""card-body p-2 text-right"">
                <button class=""btn btn-primary"" data-dismiss=""modal"" ng-click=""searchFormReset()"" ng-disabled=""searchConnection.state == enumState.Loading""><i class=""fa fa-xmark""></i> Reset</button>
                <button class=""btn btn-success"" ng-click=""searchFormSubmit()"" data-dismiss=""modal"" ng-disabled=""searchConnection.state == enumState.Loading""><i class=""fa fa-magnifying-glass""></i> Search</button>
            </div>
        </div>
    </div>
    <hr />
");
#nullable restore
#line (315,1)-(316,1) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"

}

#line default
#line hidden
#nullable disable
            // Statistics are written whether or not the search found anything.
            WriteLiteral("\r\n<h5><i class=\"fal fa-fw fa-chart-bar\"></i> Statistics</h5>\r\n");
#nullable restore
#line (320,1)-(320,52) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Model.SearchResultsCount());

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n");
#nullable restore
#line (322,1)-(364,1) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
// Only IsSearchResultGroupBy is tested. The Min/Max/Average table therefore appears for both
// grouped layouts and never for flat results.
if (Model.IsSearchResultGroupBy)
{

#line default
#line hidden
#nullable disable
            WriteLiteral(@"    <table class=""table table-sm table-white table-bordered"">
        <thead class=""thead-light"">
            <tr>
                <th>
                    <i>f(x)</i>
                </th>
                <th>
                    Min
                </th>
                <th>
                    Max
                </th>
                <th>
                    Average
                </th>

            </tr>
        </thead>
        <tbody>
");
#nullable restore
#line (346,17)-(362,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                // One row per statistic, in the order of Model.Statistics. Min, Max and Avg are
                // written as the model supplies them, through AngularSafe, with no formatting
                // here. An empty list leaves a table with only the header row.
                foreach (Gallerel.WebClientCore.Models.FlowSearchStatisticViewModel statistic in Model.Statistics)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <tr>\r\n                        <td>");
#nullable restore
#line (348,35)-(348,76) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(statistic.Name));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line (349,35)-(349,76) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(statistic.Min));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line (350,35)-(350,76) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(statistic.Max));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                        <td>");
#nullable restore
#line (351,35)-(351,76) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
Write(Html.AngularSafe(statistic.Avg));

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                    </tr>\r\n");
#nullable restore
#line (353,31)-(362,21) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("        </tbody>\r\n    </table>\r\n");
#nullable restore
#line (364,1)-(365,1) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"

}

#line default
#line hidden
#nullable disable
            // The three times are not filled in by the server. The {{searchStatistics...}}
            // bindings are resolved in the browser from the Angular scope, so the table shows
            // whatever that scope holds.
            WriteLiteral(@"<div class=""row text-black-20"">
    <div class=""col-12 col-md-6 col-lg-4"">
        Search statistics
        <table class=""table table-sm text-black-20"">
            <thead>
                <tr>
                    <th>
                        <i>f(x)</i>
                    </th>
                    <th class=""text-right"">
                        Time
                    </th>
                </tr>
            </thead>
            <tbody>
                <tr>
                    <td>Search in the database</td>
                    <td class=""text-right"">{{searchStatistics.searchingTime}} ms</td>
                </tr>
                <tr>
                    <td>Rendering the page</td>
                    <td class=""text-right"">{{searchStatistics.renderingTime}} ms</td>
                </tr>
                <tr>
                    <td>Total</td>
                    <td class=""text-right"">{{searchStatistics.totalTime}} ms</td>
                </tr>
            </tbody>
        </tabl");
            // Completes the closing table tag that the previous write began.
            WriteLiteral("e>\r\n");
#nullable restore
#line (396,13)-(408,13) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
            // The null check comes first, so Extent is never read from a missing route. An Extent
            // of None writes nothing, not even the administrator list, because that list sits
            // inside this block.
            if (Model.SearchRoute is not null && Model.SearchRoute.Extent != Gallerel.Libraries.Model.Log.Search.LogSearchOwnServerExtent.None)
            {

#line default
#line hidden
#nullable disable
            // The data-testid value gives tests a fixed hook on this paragraph.
            WriteLiteral("            <p class=\"mb-1\" data-testid=\"log-search-own-server\">\r\n");
#nullable restore
#line (398,17)-(400,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                // All produces the full sentence; any other extent that is not None is reported as
                // partial.
                if (Model.SearchRoute.Extent == Gallerel.Libraries.Model.Log.Search.LogSearchOwnServerExtent.All)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("The search ran on the server of its Log Databases.");
#nullable restore
#line (400,17)-(402,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                }
                else
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("Part of the search ran on the server of its Log Databases.");
#nullable restore
#line (402,17)-(403,13) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </p>\r\n");
#nullable restore
#line (405,13)-(418,13) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                // Server names are listed only to administrators, and only when HasNames is true.
                // Each of the three lines is written only if its collection has entries.
                if (Html.IsAdministrator() && Model.SearchRoute.HasNames)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                <ul class=\"list-unstyled mb-0\" data-testid=\"log-search-routes\">\r\n");
#nullable restore
#line (407,17)-(410,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    if (Model.SearchRoute.OnOwnServer.Count > 0)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <li>On their own server: ");
#nullable restore
#line (409,49)-(409,130) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                            // Names are joined with a comma and a space, so
                                            // entries X and Y appear as "X, Y".
                                            Write(Html.AngularSafe(string.Join(", ", Model.SearchRoute.OnOwnServer)));

#line default
#line hidden
#nullable disable
            WriteLiteral("</li>\r\n");
#nullable restore
#line (410,21)-(419,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }

                    // Each line is independent, so a route can show one, two or all three of them.
                    if (Model.SearchRoute.ThroughLinkedServer.Count > 0)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <li>Through the linked server: ");
#nullable restore
#line (412,59)-(412,146) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                                Write(Html.AngularSafe(string.Join(", ", Model.SearchRoute.ThroughLinkedServer)));

#line default
#line hidden
#nullable disable
            WriteLiteral("</li>\r\n");
#nullable restore
#line (413,21)-(418,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }

                    if (Model.SearchRoute.OnConfigurationServer.Count > 0)
                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                        <li>On the Configuration Database\'s server: ");
#nullable restore
#line (415,71)-(415,160) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                                                              Write(Html.AngularSafe(string.Join(", ", Model.SearchRoute.OnConfigurationServer)));

#line default
#line hidden
#nullable disable
            WriteLiteral("</li>\r\n");
#nullable restore
#line (416,21)-(418,17) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                    }

#line default
#line hidden
#nullable disable
            // The list is closed even when all three collections are empty. In that case HasNames
            // being true leaves an empty ul.
            WriteLiteral("                </ul>\r\n");
#nullable restore
#line (418,13)-(419,1) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line (420,1)-(421,1) 1 "/home/runner/work/Gallerel/Gallerel/WebClientCore/Views/Shared/Log/FlowSearchResult.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the column and row divs opened before the timing table; the route block sits
            // inside them.
            WriteLiteral("    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are set by the page activator from dependency injection
        /// before ExecuteAsync runs. The default! initializers only silence nullable warnings until
        /// then.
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
        /// Typed to FlowSearchResultViewModel. Every Html call in ExecuteAsync goes through this
        /// instance, including PartialAsync, Raw and the AngularSafe, JsonTrueFalse and
        /// IsAdministrator extensions.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.FlowSearchResultViewModel> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
