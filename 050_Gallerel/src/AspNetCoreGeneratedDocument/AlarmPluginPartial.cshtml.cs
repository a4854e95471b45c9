/*
 * Renders the admin editor for one alarm plugin as HTML that a client-side AngularJS scope drives.
 * ExecuteAsync writes the markup in document order: an outer div whose ng-init passes ViewBag.Id
 * to init, confirm modals for delete and restore, a monitor-view modal, a message panel, a
 * deleted-state part, then the tabbed form, and last a save/close footer. The form is the one
 * tag-helper element; its body runs as a deferred lambda inside a scope opened by Begin and closed
 * by End, with the page's writing-scope callbacks capturing its output. Server-side partials and
 * helpers come from properties injected before rendering.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Panels;
    using Gallerel.WebClientCore.Models.Parts;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Localization;
    using Gallerel.Libraries.Authorization.Policies;

    /// <summary>
    /// The page's model type is dynamic and ExecuteAsync reads no model, so ViewBag.Id is its only
    /// per-request input.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_AlarmPlugins_AlarmPluginPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// These four attributes are static and shared by every render; wrapping values in
        /// HtmlString writes them without encoding, so the braces and quotes in the ng-class value
        /// reach the browser unchanged.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("AlarmPluginForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("AlarmPluginForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        /// <summary>
        /// Receives the captured value of the novalidate attribute between
        /// BeginWriteTagHelperAttribute and EndWriteTagHelperAttribute.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Points at the innermost open tag-helper element; Begin replaces it and End restores the
        /// enclosing one, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily built scope manager; null until the first Begin call reads
        /// the property below.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __tagHelperScopeManager
        {
            get
            {
                if (__backed__tagHelperScopeManager == null)
                {
                    // Built on first use with this page's StartTagHelperWritingScope and
                    // EndTagHelperWritingScope, so a tag helper body's writes are buffered rather
                    // than sent straight to the response.
                    __backed__tagHelperScopeManager = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager(StartTagHelperWritingScope, EndTagHelperWritingScope);
                }
                return __backed__tagHelperScopeManager;
            }
        }
        /// <summary>
        /// Both helper fields are reassigned on each render at the form's tag-helper setup, so no
        /// helper state carries over between calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Output is appended strictly in call order, so reordering any Write or WriteLiteral moves
        /// that markup in the page; every partial is awaited before the next write so their HTML
        /// stays in sequence.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div");
            // The final argument 3 is the number of attribute values that follow; the three
            // WriteAttributeValue calls must match it before EndWriteAttribute closes the quote.
            BeginWriteAttribute("ng-init", " ng-init=\"", 4, "\"", 31, 3);
            WriteAttributeValue("", 14, "init(", 14, 5, true);
#nullable restore
#line 9 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
// The false flag marks this value as non-literal, so ViewBag.Id is HTML-encoded; with an Id of 42
// the attribute comes out as ng-init="init(42)".
WriteAttributeValue("", 19, ViewBag.Id, 19, 11, false);

#line default
#line hidden
            WriteAttributeValue("", 30, ")", 30, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    ");
#nullable restore
#line 10 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
// The {{alarmPlugin.Name}} in Text is AngularJS interpolation resolved in the browser, and
// YesClick names the scope function run on confirmation; the modal id separates this delete dialog
// from the restore dialog below.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalDelete",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Delete",
    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
    Text = "Are you sure you want to delete Alarm Plugin: <strong>{{alarmPlugin.Name}}</strong>?",
    YesClick = "deleteAlarmPlugin()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 19 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
// Same modal partial as the delete confirmation, distinguished only by its id, icon, text and the
// restoreAlarmPlugin() handler.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal
{
    ConfirmModalId = "ConfirmModalRestore",
    AriaLabelledBy = "confirmModal",
    Title = "Confirm intent to Restore",
    Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>",
    Text = "Are you sure you want to restore Alarm Plugin: <strong>{{alarmPlugin.Name}}</strong>?",
    YesClick = "restoreAlarmPlugin()"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\r\n    ");
#nullable restore
#line 29 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
// JSManager is the same string the Monitor Views card inside the form uses.
Write(await Html.PartialAsync("Modals/MonitorViewModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal
{
    ModalId = "EditMonitorViews",
    Title = "Assign Monitor Views to Alarm Plugin: {{alarmPlugin.Name}}",
    Icon = "<i class=\"far fa-fw fa-display\"></i>",
    JSManager = "monitorViewsManager"
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 37 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
// InitLoading is set so the panel starts in its loading state.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel
{
    JSManager = "apiCalls",
    InitLoading = true
}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line 42 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
Write(await Html.PartialAsync("Parts/IsDeletedPart", new IsDeletedPart
{
    Name = "alarmPlugin",
    DisplayName = "Alarm Plugin"
}));

#line default
#line hidden
#nullable disable
            // The ng-hide class keeps the form hidden until AngularJS evaluates ng-show, which
            // needs an existing plugin to be available or add mode to be on.
            WriteLiteral("\r\n    <div class=\"ng-hide\" ng-show=\"alarmPluginAvailable || addAlarmPlugin\">\r\n        ");
            // Begin opens a scope for the form element; the lambda is its body and runs only when
            // the content is requested, so its writes land in the tag helper's buffer. It must be
            // paired with End further down.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "c48c3fb91b80e45b0e6bc37a33c812cbb3069c78af897f7ba673b61f41e478958726", async() => {
                // The Configuration tab shows once autoField is non-null; the Distributed
                // Notifications tab also requires that the page is not in add mode, and clicking
                // it calls showDistributedNotificationsTable().
                WriteLiteral(@"
            <div class=""row"">
                <div class=""col-12 col-md-8"">
                    <div class=""card"">
                        <div class=""card-header"">
                            <nav>
                                <div class=""nav nav-tabs card-header-tabs"">
                                    <a class=""nav-item nav-link active"" data-toggle=""tab"" href=""#general-tab""><i class=""far fa-fw fa-info""></i> General</a>
                                    <a class=""nav-item nav-link ng-hide"" ng-show=""autoField !== null"" data-toggle=""tab"" href=""#configuration-tab"">
                                        <i class=""far fa-fw fa-wrench""></i> Configuration
                                    </a>
                                    <a class=""nav-item nav-link ng-hide"" ng-show=""autoField !== null && !addAlarmPlugin"" data-toggle=""tab"" href=""#notificationsTab_alarmPlugin""
                                       ng-click=""showDistributedNotificationsTable()"">
                                        <i class=""far fa-fw fa-bullhorn""></i> Distribute");
                // Literal chunks break mid-word, which is harmless because they are written back
                // to back into one stream.
                WriteLiteral(@"d Notifications
                                    </a>
                                </div>
                            </nav>
                        </div>
                        <div class=""tab-content"">
                            <div id=""general-tab"" class=""tab-pane active"">
                                <div class=""card-body"">
                                    <div class=""form-group"">
                                        <label>Name</label>
                                        <input type=""text"" autocomplete=""off"" ng-model=""alarmPlugin.Name"" n-in-use=""nInUse""
                                               required n-maxlength=""256"" n-maxlength-text=""Name length must be between 1 and 256 characters""
                                                class=""form-control"" ng-disabled=""isDefaultAlarmPlugin"" />
                                        <div class=""small text-black-50"">Name o");
                // The Name input is required, limited to 256 characters and disabled for default
                // plugins; the Description textarea has no length rule.
                WriteLiteral(@"f the Alarm Plugin</div>
                                    </div>
                                    <div class=""form-group"">
                                        <label for=""Description"">Description</label>
                                        <textarea cols=""20"" rows=""2"" id=""Description"" name=""Description"" ng-model=""alarmPlugin.Description"" class=""form-control""></textarea>
                                        <div class=""small text-black-50"">Description of the Alarm Plugin</div>
                                    </div>
                                    <div class=""form-group"">
                                        <div>
                                            <label for=""WebSite"">Web Site</label>
                                            <input type=""text"" id=""WebSite"" name=""WebSite"" ng-model=""alarmPlugin.WebSite"" class=""form-control"" n-maxlength=""1024"" n-maxlength-text=""Web Site length should be max 102");
                // The Version field is only shown for default plugins, is always disabled, and
                // reads alarmPlugin.Assembly.Version.
                WriteLiteral(@"4 characters"" />
                                            <div class=""small text-black-50"">An address where end-users can get additional information about the Alarm Plugin</div>
                                        </div>
                                    </div>
                                    <div class=""form-group"" ng-show=""isDefaultAlarmPlugin"">
                                        <label for=""Version"">Version</label>
                                        <input type=""text"" id=""Version"" name=""Version"" ng-model=""alarmPlugin.Assembly.Version"" class=""form-control"" disabled />
                                        <div class=""small text-black-50"">Version of the Alarm Plugin</div>
                                    </div>
                                </div>
                            </div>
                            <div id=""configuration-tab"" class=""tab-pane ng-hide"" ng-show=""autoField !== null"">
              ");
                // The configuration body appears when editing an existing plugin or once a type
                // has been picked in add mode; the type picker is disabled for default plugins and
                // calls onAlarmPluginTypeChange() on change.
                WriteLiteral(@"                  <div class=""card-body"" ng-show=""!addAlarmPlugin || container.alarmPluginType"">
                                    <div class=""form-group"">
                                        <label for=""alarmPluginType"">Alarm Plugin Type</label>
                                        <ui-select ng-disabled=""isDefaultAlarmPlugin"" ng-model=""container.alarmPluginType"" theme=""bootstrap"" spinner-enabled=""true""
                                                   id=""alarmPluginType"" name=""alarmPluginType"" ng-change=""onAlarmPluginTypeChange()""
                                                   spinner-class=""far fa-spin fa-code-commit ui-select-spin"">
                                            <ui-select-match placeholder=""Select Alarm Plugin Type"" allow-clear=""true"">{{$select.selected.Name}}</ui-select-match>
                                            <ui-select-choices repeat=""item in selectDirectorAlarmPluginTypes.values track by item.AlarmId""
             ");
                // Choices are tracked by AlarmId; typing reloads through
                // selectDirectorAlarmPluginTypes.load after a 200 ms delay, and scrolling calls
                // loadMore for the next batch.
                WriteLiteral(@"                                                  refresh=""selectDirectorAlarmPluginTypes.load($select)"" refresh-delay=""200"" data-when-scrolled=""selectDirectorAlarmPluginTypes.loadMore()"">
                                                <div class=""float-right align-top""><sup class=""badge badge-light badge-50 badge-sm align-top mt-1"">Id: {{item.AlarmId}}</sup></div>
                                                <div ng-attr-title=""{{item.Description}}"">
                                                    <span ng-bind-html=""item.Name | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
                                                    <br /><small class=""text-black-50"">{{item.Description}}</small>
                                                </div>
                                            </ui-select-choices>
                                            <ui-select-no-choice class=""d-none"">
                       ");
                // The auto:fields element builds inputs from autoField.schema and binds them into
                // alarmPlugin.Settings.
                WriteLiteral(@"                         Could not find any Alarm Plugin <span ng-show=""$select.search!=''"">like</span> <span class=""ui-select-highlight"">{{$select.search}}</span>
                                            </ui-select-no-choice>
                                        </ui-select>
                                        <div class=""small text-black-50"">The type of the Alarm Plugin. Can not be changed on default alarm plugins. If changed on user-created alarm plugins, all configuration settings will be reset.</div>
                                    </div>

                                    <auto:fields fields=""autoField.schema"" data=""alarmPlugin.Settings"" options=""autoFieldOptions"" form=""alarmPluginForm""></auto:fields>
                                </div>
                            </div>
                            ");
#nullable restore
#line 123 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
                       // Rendered inside the form body; TabId "alarmPlugin" matches the suffix of
                       // the Distributed Notifications link href, and AlarmPluginFilter is off
                       // while the monitor-view column and filter are on.
                       Write(await Html.PartialAsync("Monitor/Tabs/MonitorViewDistributedNotificationsTab", new Gallerel.WebClientCore.Models.MonitorViewDistributedNotificationsTab
                            {
                                TabId = "alarmPlugin",
                                AlarmPluginFilter = false,
                                MonitorViewColumn = true,
                                MonitorViewFilter = true
                            }));

#line default
#line hidden
#nullable disable
                // The two test buttons call scope functions directly; their help text describes an
                // Error, Warning and two OK batch versus a batch of four OK.
                WriteLiteral(@"
                        </div>
                    </div>
                </div>

                <div class=""col-12 col-md-4 n-card-container mt-3 mt-md-0"">
                    <div class=""card"">
                        <div class=""card-header"">Control</div>
                        <div class=""card-body"">
                            <button class=""btn btn-primary btn-block"" ng-click=""alarmPluginExecuteAlarmTest()""><i class=""fas fa-fw fa-bolt-lightning""></i> Execute Alarm test</button>
                            <p class=""small text-black-50"">Sends an Alarm batch with status Error, Warning and 2 x OK to the plugin</p>
                            <button class=""btn btn-primary btn-block"" ng-click=""alarmPluginRestoreAlarmTest()""><i class=""far fa-fw fa-flag-checkered""></i> Restore Alarm test</button>
                            <p class=""small text-black-50"">Sends an Alarm batch with status 4 x OK to the plugin</p>
                        </div>
           ");
                // Closes the Control card before the Monitor Views card is added to the same
                // right-hand column.
                WriteLiteral("         </div>\r\n                    \r\n                    ");
#nullable restore
#line 152 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
               // Binds the card to alarmPlugin.MonitorViews through the same JSManager name as the
               // monitor-view modal.
               Write(await Html.PartialAsync("Cards/MonitorViewsCard", new Gallerel.WebClientCore.Models.Cards.RepositoryEditCard
                {
                    Title = "Monitor Views",
                    NgModel = "alarmPlugin.MonitorViews",
                    JSManager = "monitorViewsManager"
                }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                </div>\r\n            </div>\r\n        ");
            }
            );
            // Helpers are created through CreateTagHelper and added to the context before its
            // attributes, so both see the full attribute set when the runner processes them.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            // RenderAtEndOfFormTagHelper emits any content queued for the end of the form just
            // before the closing form tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            // An empty capture yields an empty value; with the Minimized style the attribute is
            // written as a bare novalidate, turning off the browser's own validation so the
            // was-validated class from ng-class drives the styling.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            // Runs Process on each registered helper against the accumulated attributes and the
            // deferred body.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the content, the body lambda runs here to fill it; without
            // this the form would render empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops the form's scope and restores the previous context before the footer is
            // written.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n    </div>\r\n\r\n    ");
#nullable restore
#line 175 "/Views/Shared/Admin/AlarmPlugins/AlarmPluginPartial.cshtml"
// The footer sits outside the form; CloseLink is resolved on the server by Url.Action to the Admin
// controller's AlarmPlugins action, while the Ng* strings are AngularJS expressions evaluated in
// the browser.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestorePanel", new Gallerel.WebClientCore.Models.Panels.Footers.SaveAndCloseWithDeleteAndRestorePanel()
{
    CloseLink = Url.Action("AlarmPlugins", "Admin"),
    ModelName = "alarmPlugin",
    NgShow = "alarmPluginAvailable || addAlarmPlugin",
    NgMissing = "!alarmPluginAvailable",
    NgIsAdd = "(addAlarmPlugin || isDefaultAlarmPlugin)"
}));

#line default
#line hidden
#nullable disable
            // Closes the outer div opened with ng-init at the start of ExecuteAsync.
            WriteLiteral("\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties with RazorInject are assigned from dependency injection when the page is
        /// activated, before ExecuteAsync runs; their setters are private, so only activation sets
        /// them.
        /// </summary>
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
        /// <summary>
        /// Every PartialAsync call in ExecuteAsync goes through this helper, which renders the
        /// named partial view with the model object passed to it.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; }
    }
}
#pragma warning restore 1591
