/*
 * Renders the Log Agent edit view as a partial page. It opens a div whose ng-init calls init with
 * ViewBag.Id, then emits two confirm modals (delete and restore), a log status codes modal, an API
 * message panel and a deleted-state part, each through Html.PartialAsync with a model object. The
 * central form is built as a tag-helper scope: its body markup sits in a deferred lambda, the form
 * and end-of-form tag helpers are attached with fixed attributes, and the runner renders the
 * result before the scope is closed. All inputs bind AngularJS models under logAgent, so values,
 * validation flags and click handlers such as deleteLogAgent() and setBizTalkDefaults() come from
 * client-side script, not from this class. A status codes card and a save/close footer with delete
 * and restore follow the form.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Models = global::Gallerel.WebClientCore.Models;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Razor;
    using global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
#line (15,1)-(17,1) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line (11,1)-(13,71) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http.HttpResults;

#line default
#line hidden
#line (20,1)-(20,39) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Newtonsoft.Json;

#line default
#line hidden
#line (33,1)-(33,45) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.Libraries.Authorization.Policies;

#line default
#line hidden
#line 9 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore;

#line default
#line hidden
#line 10 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#line 41 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\_ViewImports.cshtml"

#line default
#line hidden
#line (4,2)-(4,96) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
using Microsoft.AspNetCore.Authorization;

#line default
#line hidden
#line 13 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
using System.Net;

#line default
#line hidden
#line 15 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"

#line default
#line hidden
#line (22,2)-(22,40) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
using Newtonsoft.Json.Converters;

#line default
#line hidden
#line 27 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"

#line default
#line hidden
#line (28,1)-(28,124) "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"

#line default
#line hidden
    /// <summary>
    /// The Identifier metadata ties this class to the view path, so a lookup of that path resolves
    /// here. The model type is object and the body never reads Model; the only server value it uses
    /// is ViewBag.Id.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/LogAgents/LogAgentPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_LogAgents_LogAgentPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    {
        /// <summary>
        /// These four attributes are static and identical on every render, so one instance is
        /// shared by all page instances. Wrapping the values in HtmlString means the text is
        /// written as given, without HTML encoding.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("LogAgentForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("LogAgentForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The ng-class expression adds was-validated once the client scope's pristine flag turns
        /// false. That makes the needs-validation styling show only after the user has touched the
        /// form.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Holds the text captured for a tag-helper attribute value. It is filled for novalidate
        /// just before that attribute is added to the form context.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Points at the execution context of the tag-helper scope that is currently open. Begin
        /// sets it and End resets it, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// A single runner per page instance runs all tag helpers attached to an execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created lazily on first use and bound to this page's StartTagHelperWritingScope and
        /// EndTagHelperWritingScope. Each page instance gets its own manager, so nested Begin/End
        /// pairs stay balanced within one render.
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
        /// These fields are reassigned through CreateTagHelper on each render. They hold the
        /// instances only so they can be added to the execution context.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole view in document order. Every Write and WriteLiteral appends to the
        /// page output, so reordering the calls reorders the HTML. Each PartialAsync call is
        /// awaited before the next literal, which keeps the partials in place.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div");
            // Opens an ng-init attribute made of three parts: the literal "init(", the value of
            // ViewBag.Id and the literal ")". The numeric arguments are positions and lengths in
            // the view source and a part count; they do not appear in the output. For example, an
            // Id of 42 yields ng-init="init(42)".
            BeginWriteAttribute("ng-init", " ng-init=\"", 4, "\"", 31, 3);
            WriteAttributeValue("", 14, "init(", 14, 5, true);
#nullable restore
#line (1,19)-(1,30) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// The false flag marks this part as an expression, so ViewBag.Id is HTML-encoded when written,
// unlike the two literal parts around it.
WriteAttributeValue("", 19, ViewBag.Id, 19, 11, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 30, ")", 30, 1, true);
            // Closes the attribute started by BeginWriteAttribute; the suffix quote is written
            // here.
            EndWriteAttribute();
            WriteLiteral(">\r\n    ");
#nullable restore
#line (2,6)-(17,9) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// The confirm modal gets the id ConfirmModalDelete and YesClick "deleteLogAgent()", a function
// name that client script must define on the scope. The {{logAgent.Name}} placeholder inside Text
// is left for AngularJS to interpolate in the browser. The Icon string is verbatim, so each
// doubled quote becomes one quote.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Models.ConfirmModal
    {
        ConfirmModalId = "ConfirmModalDelete",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Delete",
        Icon = @"<i class=""far fa-fw fa-trash-can""></i>",
        Text = "Are you sure you want to Delete Log Agent: <strong>{{logAgent.Name}}</strong>?",
        YesClick = "deleteLogAgent()"
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (19,6)-(34,9) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// Uses the same confirm-modal partial as the delete case but with a different id and the restore
// handler. The distinct ConfirmModalId is what lets the two dialogs coexist on one page.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Models.ConfirmModal
    {
        ConfirmModalId = "ConfirmModalRestore",
        AriaLabelledBy = "confirmModal",
        Title = "Confirm intent to Restore",
        Icon = @"<i class=""far fa-fw fa-trash-can-arrow-up""></i>",
        Text = "Are you sure you want to Restore Log Agent: <strong>{{logAgent.Name}}</strong>?",
        YesClick = "restoreLogAgent()",
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n    ");
#nullable restore
#line (36,6)-(49,9) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// The JSManager name "logStatusCodesManager" is the same one the status codes card below is given.
// That shared name is what links the modal and the card on the client side.
Write(await Html.PartialAsync("Modals/LogStatusCodesModal", new Models.Modals.StandardEditModal
    {
        ModalId = "LogStatusCodesModal",
        AriaLabelledBy = "logStatusCodesModal",
        Title = "Assign Log Status Codes to  Log Agent: {{logAgent.Name}}",
        Icon = @"<i class=""far fa-fw fa-flag""></i>",
        JSManager = "logStatusCodesManager",
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (51,6)-(53,9) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// Passes InitLoading as true, so the message panel receives a loading-state flag from the first
// render; what the panel does with it lives in its partial view.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Models.Panels.ApiMessagePanel
    {
        JSManager = "apiCalls",
        InitLoading = true,
    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (55,6)-(57,9) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// The part receives the client model name "logAgent" and the label "Log Agent", so its markup can
// bind to the same scope object as the form.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new Models.Parts.IsDeletedPart
    {
        Name = "logAgent",
        DisplayName = "Log Agent",
    }));

#line default
#line hidden
#nullable disable
            // The row starts with ng-hide and appears only when logAgentAvailable or addLogAgent
            // is true. The footer at the end uses the same expression for NgShow, so the form and
            // its buttons show and hide together.
            WriteLiteral(@"
    <div class=""row ng-hide"" ng-show=""logAgentAvailable || addLogAgent"">
        <div class=""col-12 col-md-8"">
            ");
            // Begin opens a new tag-helper scope for the form element. The lambda is the form's
            // child content and is not run here; it runs later, when the content is requested. The
            // long string is an opaque key for this scope and should be kept as it is.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "57db2391faa704a593579a72db23121a1d06069bf96649719fa4d020ea8940458613", async() => {
                WriteLiteral(@"
                <div class=""card"">
                    <div class=""card-body"">
                        ");
#nullable restore
#line (62,25)-(68,27) 60 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
                        // The base name/description part receives a copy of the current ViewData
                        // with BaseId set to "LogAgent". The addition stays in the copy, so the
                        // outer ViewData is unchanged. Because the initializer uses Add, a BaseId
                        // entry already present in ViewData would throw instead of being
                        // overwritten.
                        Write(await Html.PartialAsync("Parts/BaseNameDescriptionWebSite", new Models.Parts.BaseNameDescriptionWebSitePart
                        {
                            DisplayName = "Log Agent",
                            NgModel = "logAgent",
                            NInUse = "nInUse",
                        }, new ViewDataDictionary(ViewData) { 
                            { "BaseId", "LogAgent" }
                                } ));

#line default
#line hidden
#nullable disable
                // The LogAgentValueId input is required. Each error message is hidden while the
                // field has $focused set, so errors appear only after the user leaves a dirty
                // field. The messages for availability and size read the scope flags
                // valueIdAvailable and valueIdSizeCorrect, which this markup only reads.
                WriteLiteral(@"

                        <div class=""form-group"" ng-class=""{'has-error': (LogAgentForm.LogAgentValueId.$dirty && LogAgentForm.LogAgentValueId.$invalid && !LogAgentForm.LogAgentValueId.$focused)}"">
                            <label for=""Name"">Log Agent Value Id *</label>
                            <input type=""number"" id=""LogAgentValueId"" name=""LogAgentValueId"" ng-model=""logAgent.LogAgentValueId"" class=""form-control"" required ng-focus />
                            <div class=""invalid-feedback"" ng-show=""LogAgentForm.LogAgentValueId.$dirty && !LogAgentForm.LogAgentValueId.$error.required && LogAgentForm.LogAgentValueId.$error.pattern && !LogAgentForm.LogAgentValueId.$focused"">
                                Log Agent Value Id length should be a number
                            </div>
                            <div class=""invalid-feedback"" ng-show=""LogAgentForm.LogAgentValueId.$dirty && LogAgentForm.LogAgentValueId.$error.required && !LogAgentForm.LogAgentValueId.$focused"">
                     ");
                // The range quoted in the size message is the full range of a signed 64-bit
                // integer. The literal text is split into chunks at arbitrary points, so a search
                // for a phrase may fail across a chunk boundary even though the output is
                // continuous.
                WriteLiteral(@"           Log Agent Value Id is required
                            </div>
                            <div class=""invalid-feedback"" ng-show=""!valueIdAvailable && LogAgentForm.LogAgentValueId.$dirty"">
                                The Log Agent Value Id is already in use on another Log Agent
                            </div>
                            <div class=""invalid-feedback"" ng-show=""!valueIdSizeCorrect && LogAgentForm.LogAgentValueId.$dirty && !LogAgentForm.LogAgentValueId.$error.required && !LogAgentForm.LogAgentValueId.$error.pattern"">
                                The Log Agent Value Id should be between -9223372036854775808 and 9223372036854775807
                            </div>
                            <div class=""small text-black-50"">The value of this Log Agent. Do not change this value after data has been logged</div>
                        </div>

                        <div class=""small text-black-50"">
                            <i>Fields marked with * are mandatory</i>
                       ");
                // The Add button shows only while logAgent.BizTalkLogAgent is null, and calls
                // setBizTalkDefaults(). Remove sets it back to null. Every section below carries
                // the same ng-if test, so removing the object takes its inputs out of the DOM, and
                // the form then no longer validates them.
                WriteLiteral(@" </div>
                    </div>
                </div>
                <div class=""card mt-3"">
                    <div class=""card-header"">
                        <div class=""btn btn-success btn-xs float-right"" ng-if=""logAgent.BizTalkLogAgent==null"" ng-click=""setBizTalkDefaults()"">
                            <i class=""far fa-plus""></i> Add
                        </div>
                        <div class=""btn btn-danger btn-xs float-right"" ng-if=""logAgent.BizTalkLogAgent!=null"" ng-click=""logAgent.BizTalkLogAgent=null"">
                            <i class=""fal fa-trash-can""></i> Remove
                        </div>
                        <h6>BizTalk Configuration</h6>

                        <div class=""form-group my-2"" ng-if=""logAgent.BizTalkLogAgent!=null"">
                            <div class=""custom-control custom-checkbox"">
                                <input class=""custom-control-input"" id=""BizTalkLogAgentIsActive"" name=""BizTalkLogAgentIsActive"" ng-");
                // The chunk boundary falls inside "ng-model", which the next chunk completes.
                // Edits must keep both halves so the attribute is still one name.
                WriteLiteral(@"model=""logAgent.BizTalkLogAgent.IsActive"" type=""checkbox"" />
                                <label class=""custom-control-label"" for=""BizTalkLogAgentIsActive"">Enabled</label>
                            </div>
                            <div class=""small text-black-50"">
                                When enabled, this Log Agent copies Events and Message / Context from BizTalk tracking database and syncs ports as End Points.
                            </div>
                        </div>

                        <nav ng-if=""logAgent.BizTalkLogAgent!=null"">
                            <div class=""nav nav-tabs no-border card-header-tabs"">
                                <a class=""nav-item nav-link active"" data-toggle=""tab"" href=""#general-tab""><i class=""far fa-map-marker""></i> BizTalk databases</a>
                                <a class=""nav-item nav-link"" data-toggle=""tab"" href=""#tracking-tab""><i class=""far fa-envelope-open""></i> Tracking</a>
                                <a class=""nav-item na");
                // Each tab link's href must match the id of a tab-pane below (general-tab,
                // tracking-tab, end-point-tab). Bootstrap's data-toggle uses that match to switch
                // the active pane.
                WriteLiteral(@"v-link"" data-toggle=""tab"" href=""#end-point-tab""><i class=""far fa-sign-in""></i> Endpoints</a>
                            </div>
                        </nav>
                    </div>
                    <div class=""card-body"" ng-if=""logAgent.BizTalkLogAgent!=null"">
                        <div class=""tab-content monitorSource-tab-content"">
                            <div id=""general-tab"" class=""tab-pane active"">
                                <div class=""row"">
                                    <div class=""col-12 col-md-6"">
                                        <div class=""form-group"">
                                            <label for=""BizTalkLogAgentMgmtServerName"">BizTalkMgmtDb Server</label>
                                            <div class=""input-group"">
                                                <div class=""input-group-prepend""><span class=""input-group-text""><i class=""far fa-fw fa-server""></i></span></div>
                                                <input type=""te");
                // The server and database fields are optional text inputs limited to 128
                // characters by ng-maxlength. A longer value marks the field invalid on the client
                // but is not truncated.
                WriteLiteral(@"xt"" id=""BizTalkLogAgentMgmtServerName"" name=""BizTalkLogAgentMgmtServerName"" ng-model=""logAgent.BizTalkLogAgent.MgmtServerName"" class=""form-control"" ng-maxlength=""128"" />
                                            </div>

                                            <div class=""small text-black-50"">The SQL server\instance where the BizTalk Management database is located</div>
                                        </div>
                                    </div>
                                    <div class=""col-12 col-md-6"">
                                        <div class=""form-group"">
                                            <label for=""BizTalkLogAgentMgmtDatabaseName"">BizTalkMgmtDb Name</label>
                                            <div class=""input-group"">
                                                <div class=""input-group-prepend""><span class=""input-group-text""><i class=""far fa-fw fa-database""></i></span></div>
                                                <input type=""text");
                // Same 128-character limit as the management server field, bound to
                // MgmtDatabaseName.
                WriteLiteral(@""" id=""BizTalkLogAgentMgmtDatabaseName"" name=""BizTalkLogAgentMgmtDatabaseName"" ng-model=""logAgent.BizTalkLogAgent.MgmtDatabaseName"" class=""form-control"" ng-maxlength=""128"" />
                                            </div>

                                            <div class=""small text-black-50"">The name of the BizTalk Management database</div>
                                        </div>
                                    </div>
                                </div>

                                <div class=""row"">
                                    <div class=""col-12 col-md-6"">
                                        <div class=""form-group"">
                                            <label for=""BizTalkLogAgentDTAServerName"">BizTalkDTADb Server</label>
                                            <div class=""input-group"">
                                                <div class=""input-group-prepend""><span class=""input-group-text""><i class=""far fa-fw fa-server""></i></span></div>
 ");
                // The tracking-database fields mirror the management pair but bind DTAServerName
                // and DTADatabaseName.
                WriteLiteral(@"                                               <input type=""text"" id=""BizTalkLogAgentDTAServerName"" name=""BizTalkLogAgentDTAServerName"" ng-model=""logAgent.BizTalkLogAgent.DTAServerName"" class=""form-control"" ng-maxlength=""128"" />
                                            </div>

                                            <div class=""small text-black-50"">The SQL server\instance where the BizTalk Tracking database is located</div>
                                        </div>
                                    </div>
                                    <div class=""col-12 col-md-6"">
                                        <div class=""form-group"">
                                            <label for=""BizTalkLogAgentDTADatabaseName"">BizTalkDTADb Name</label>
                                            <div class=""input-group"">
                                                <div class=""input-group-prepend""><span class=""input-group-text""><i class=""far fa-fw fa-database""></i></span></div>
          ");
                // This is the last of the four connection fields. None of the four is required, so
                // the form can be valid with all of them empty.
                WriteLiteral(@"                                      <input type=""text"" id=""BizTalkLogAgentDTADatabaseName"" name=""BizTalkLogAgentDTADatabaseName"" ng-model=""logAgent.BizTalkLogAgent.DTADatabaseName"" class=""form-control"" ng-maxlength=""128"" />
                                            </div>

                                            <div class=""small text-black-50"">The name of the BizTalk Tracking database</div>
                                        </div>
                                    </div>
                                </div>

                            </div>
                            <div id=""tracking-tab"" class=""tab-pane"">
                                <div class=""form-group"">
                                    <label for=""CopyTrackedEventsAndDataPollingInterval"">Polling Interval</label>

                                    <div class=""input-group"">
                                        <div class=""input-group-prepend""><span class=""input-group-text""><i class=""far fa-fw fa-clock""></i><");
                // The polling interval is required and must be from 10 to 3600 seconds. A value of
                // 5 fails min, and 4000 fails max. The default of 30 in the help text is not set
                // by this markup.
                WriteLiteral(@"/span></div>
                                        <input type=""number"" id=""CopyTrackedEventsAndDataPollingInterval"" name=""CopyTrackedEventsAndDataPollingInterval"" ng-model=""logAgent.BizTalkLogAgent.CopyTrackedEventsAndDataPollingInterval"" class=""form-control"" required ng-focus min=""10"" max=""3600"" />
                                    </div>

                                    <div class=""small text-black-50"">Poll period in seconds between check for new Events and Message/Context data in BizTalk (default 30, max 3600)</div>
                                </div>

                                <div class=""form-group"">
                                    <label for=""MaxNumberOfEvents"">Max number of Events to copy</label>
                                    <div class=""input-group"">
                                        <div class=""input-group-prepend""><span class=""input-group-text"">#</span></div>
                                        <input type=""number"" id=""MaxNumberOfEvents"" name=""MaxNumb");
                // Bounds the event count to 1 through 50000. Because the field is required, an
                // empty value is invalid even though the help text names a default.
                WriteLiteral(@"erOfEvents"" ng-model=""logAgent.BizTalkLogAgent.MaxNumberOfEvents"" class=""form-control"" required ng-focus min=""1"" max=""50000"" />
                                    </div>
                                    <div class=""small text-black-50"">The maximum number of tracked Events to copy from BizTalk tracking database to active Log database (default 5000, max 50000)</div>
                                </div>

                                <div class=""form-group"">
                                    <label for=""MaxNumberOfDataRows"">Max number of Message/Context data rows to copy</label>
                                    <div class=""input-group"">
                                        <div class=""input-group-prepend""><span class=""input-group-text"">#</span></div>
                                        <input type=""number"" id=""MaxNumberOfDataRows"" name=""MaxNumberOfDataRows"" ng-model=""logAgent.BizTalkLogAgent.MaxNumberOfDataRows"" class=""form-control"" required ng-focus min=""1"" max=""10000"" />
         ");
                // The data-row count uses the same pattern with a 1 to 10000 range, and it binds
                // MaxNumberOfDataRows.
                WriteLiteral(@"                           </div>
                                    <div class=""small text-black-50"">The maximum number of tracked Message/Context data rows to copy from the BizTalk tracking database to the active Log database (default 500, max 10000)</div>
                                </div>
                            </div>
                            <div id=""end-point-tab"" class=""tab-pane"">
                                <div class=""form-group"">
                                    <div class=""custom-control custom-checkbox"">
                                        <input class=""custom-control-input"" id=""SyncEndPointsTracking"" name=""SyncEndPointsTracking"" ng-model=""logAgent.BizTalkLogAgent.SyncEndPointsTracking"" type=""checkbox"" />
                                        <label class=""custom-control-label"" for=""SyncEndPointsTracking"">Synchronize Tracking Settings</label>
                                    </div>
                                    <div class=""small text-black-50"">When enab");
                // The endpoint sync interval has the same 10 to 3600 second bounds and required
                // rule as the tracking poll interval. It is validated whether or not the sync
                // checkbox is ticked.
                WriteLiteral(@"led, Gallerel will synchronize port tracking settings from BizTalk for Endpoints</div>
                                </div>
                                <div class=""form-group"">
                                    <label for=""SyncEndPointsPollingInterval"">Synchronization polling interval for Endpoints</label>
                                    <div class=""input-group"">
                                        <div class=""input-group-prepend""><span class=""input-group-text""><i class=""far fa-fw fa-clock""></i></span></div>
                                        <input type=""number"" id=""SyncEndPointsPollingInterval"" name=""SyncEndPointsPollingInterval"" ng-model=""logAgent.BizTalkLogAgent.SyncEndPointsPollingInterval"" class=""form-control"" required ng-focus min=""10"" max=""3600"" />
                                    </div>
                                    <div class=""small text-black-50"">Poll period in seconds between the synchronization of Endpoints</div>
                                </div>
     ");
                // Closes the tab content, the card body and the card. This is the end of the
                // form's child content.
                WriteLiteral("                       </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                \r\n            ");
            }
            );
            // Tag helpers are created and added before any attributes and before RunAsync. The
            // runner processes only the helpers already in the context. RenderAtEndOfFormTagHelper
            // lets content queued for the end of the form be written before the closing tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // Nothing is written between BeginWriteTagHelperAttribute and
            // EndWriteTagHelperAttribute, so the buffer captures no text. Minimized style then
            // outputs novalidate as a bare name, which leaves validation display to the Angular
            // classes rather than the browser.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            // Running the helpers may replace the form's content. Only if they leave it unmodified
            // does SetOutputContentAsync execute the deferred lambda to fill in the body markup.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form element, then End closes the scope and restores the
            // previous execution context. Skipping End would leave later tag helpers in the wrong
            // scope.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n        </div>\r\n        <div class=\"col-12 col-md-4 n-card-container mt-3 mt-md-0\">\r\n            ");
#nullable restore
#line (169,14)-(172,17) 60 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
            // The card binds the client array logAgent.LogStatusCodes. It shares the
            // logStatusCodesManager name with the modal, so changes made in one can be seen in the
            // other. NgShow is the string "true", so the card is always shown.
            Write(await Html.PartialAsync("Cards/LogStatusCodesCard", new Models.Cards.StandardEditCard
            {
                Title = "Log Status Codes",
                NgShow = "true",
                NgModel = "logAgent.LogStatusCodes",
                JSManager = "logStatusCodesManager",
            }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n        </div>\r\n    </div>\r\n    ");
#nullable restore
#line (175,6)-(179,9) 19 "C:\Users\builder\Source\Repos\Gallerel\Framework\Gallerel.WebClientCore\Views\Shared\Admin\LogAgents\LogAgentPartial.cshtml"
// CloseLink is resolved at render time from the LogAgents action on the Admin controller;
// Url.Action returns null when no route matches. NgMissing is the exact negation of NgShow. For
// example, with both logAgentAvailable and addLogAgent false, the form stays hidden and the
// missing state is shown.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestorePanel", new Models.Panels.Footers.SaveAndCloseWithDeleteAndRestorePanel
    {
        CloseLink = Url.Action("LogAgents", "Admin"),
        ModelName = "logAgent",
        NgIsAdd = "addLogAgent",
        NgShow = "logAgentAvailable || addLogAgent",
        NgMissing = "!logAgentAvailable && !addLogAgent",
    }));

#line default
#line hidden
#nullable disable
            // Closes the outer div opened at the start of the method, so it must remain the final
            // write.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Each property marked RazorInject is filled by the view activator before ExecuteAsync
        /// runs; the private setters keep the view itself from replacing them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url is the helper that builds the footer's close link, so it must already be set when
        /// the method reaches that point.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed with dynamic, so the PartialAsync calls above resolve against it for every
        /// partial this view renders.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
