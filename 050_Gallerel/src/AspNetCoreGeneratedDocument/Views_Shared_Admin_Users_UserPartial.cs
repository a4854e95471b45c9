/*
 * Renders the admin fragment for viewing, adding or editing one user as HTML that AngularJS scope
 * code in the browser brings to life; the server only writes markup and embedded values. It seeds
 * a script variable from ViewBag.UserModel, calls init with ViewBag.Id, and writes
 * ViewBag.currentUser.UserId into Angular expressions that lock the user name field. It also pulls
 * in shared partials for confirm dialogs, role editing, API messages, permission tables and the
 * footer. Log, Monitor and Repository tabs render only when the injected active-parts settings
 * enable them, and each is checked twice: once for its tab link and once for its pane. The script
 * block and the user form are tag-helper elements, each written by a begin, add helpers, run, fill
 * content, write, end sequence on a shared execution context.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Admin_Users_UserPartial), @"mvc.1.0.view", @"/Views/Shared/Admin/Users/UserPartial.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    #line default
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager;
#nullable restore
#line (1,2)-(3,1) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
using _Culture = System.Globalization.CultureInfo;

#line default
#line hidden
#nullable disable
    using System.Net;
    using Microsoft.AspNetCore.Razor.Hosting;
    using Microsoft.AspNetCore.Razor.TagHelpers;

    // Registers the class as the view for "/Views/Shared/Admin/Users/UserPartial.cshtml". The page
    // is typed to a string model, but the body never reads Model: all per-request input comes from
    // ViewBag (UserModel, Id, currentUser, DisableCustomFields) and the injected settings.
    // CreateNewOnMetadataUpdate makes a metadata update produce a new type rather than patch this
    // one.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Users/UserPartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Admin_Users_UserPartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<string>
    #nullable disable
    {
        /// <summary>
        /// Holds the tag-helper element currently being built. Begin replaces it and End restores
        /// the enclosing one, so every Begin needs its End before the next element at the same
        /// level starts. Both tag-helper elements here are at top level, so End returns no
        /// enclosing context.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// A single runner serves both tag-helper elements on the page. For each, it runs the
        /// helpers attached to the context passed to RunAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily built scope manager below; it stays null until the first
        /// Begin call in ExecuteAsync.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Created on first use so that it is bound to this page instance's
        /// StartTagHelperWritingScope and EndTagHelperWritingScope. Those delegates let a
        /// tag-helper body be captured into a buffer instead of being written straight into the
        /// page output.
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
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        /// <summary>
        /// Form helpers for the UserForm element. RenderAtEndOfFormTagHelper lets content queued
        /// for the end of a form be written just before the closing form tag.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The id and the name are both "UserForm". AngularJS publishes the form controller under
        /// its name, and the form body reads UserForm.$error, UserForm.$focused and
        /// UserForm.$pending, so renaming the form means changing those expressions as well.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("UserForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("UserForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// The needs-validation class together with the ng-class rule below adds was-validated once
        /// the scope value pristine is falsy, so styles keyed on was-validated apply only after
        /// that point.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #line hidden
        #pragma warning disable 0169
        private string __tagHelperStringValueBuffer;
        #pragma warning restore 0169
        /// <summary>
        /// Injected before ExecuteAsync runs. Its Helper answers the six feature checks that decide
        /// which permission tab links and panes are written.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        /// <summary>
        /// Standard view services set by the page activator before rendering. Url builds the
        /// footer's close link, and Html renders every partial.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed to the string model. It is the receiver of OrderedActiveParts, GetIcon,
        /// GetDisplayName and IsPartActive, which are not members of IHtmlHelper and so come from
        /// the imported extension namespaces.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<string> Html { get; private set; } = default!;
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "73f21e062f3e0729635f319fcf8462ffa361cd2157da55ceef95e44031ef2b556428", async() => {
                WriteLiteral("\r\n");
#nullable restore
#line (5,5)-(7,1) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
WriteLiteral("var userModel = " + EscapeScriptLessThan(Convert.ToString((object)ViewBag.UserModel)) + ";");

#line default
#line hidden
#nullable disable
            }
            );
            // Helpers are created and attached only after Begin, because Add works on the context
            // that Begin returned.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // Type is copied from the shared static attribute, and AddTagHelperAttribute also
            // records the attribute, so type="text/javascript" still appears in the rendered tag.
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished element, with its start tag, attributes and content, into the
            // page output.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n<div");
            // Builds ng-init="init(<Id>)". The final argument 3 is the number of value parts that
            // follow: "init(", ViewBag.Id and ")". If a part is added or removed, this count has
            // to change with it.
            BeginWriteAttribute("ng-init", " ng-init=\"", 357, "\"", 384, 3);
            // Literal parts (last argument true) are written as they are, while dynamic parts
            // (false) are HTML-encoded.
            WriteAttributeValue("", 367, "init(", 367, 5, true);
#nullable restore
#line (9,28)-(9,42) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// ViewBag.Id goes into the expression with no quotes added. Example: an Id of 42 renders
// ng-init="init(42)", and Angular passes 42 to the scope's init function when the div is compiled.
WriteAttributeValue("", 372, ViewBag.Id, 372, 11, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 383, ")", 383, 1, true);
            // Closes the attribute with the suffix quote given to BeginWriteAttribute.
            EndWriteAttribute();
            WriteLiteral(@">

    ");
#nullable restore
#line (11,6)-(12,154) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Delete confirmation dialog. YesClick names the scope function deleteUser() that runs when the
// dialog is confirmed. The Text value holds HTML plus the Angular binding {{user.DomainUserName}},
// which is filled in the browser from the scope, not on the server.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
        {
            ConfirmModalId = "ConfirmModalDelete",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Delete",
            Text = "Are you sure you want to Delete User: <strong>{{user.DomainUserName}}</strong>?",
            YesClick = "deleteUser()"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (18,6)-(19,157) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Restore confirmation dialog, built the same way as the delete one; confirming calls
// restoreUser(). Each dialog has its own ConfirmModalId, so delete and restore triggers can
// address them separately.
Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal()
        {
            ConfirmModalId = "ConfirmModalRestore",
            AriaLabelledBy = "confirmModal",
            Title = "Confirm intent to Restore",
            Text = "Are you sure you want to Restore User: <strong>{{user.DomainUserName}}</strong>?",
            YesClick = "restoreUser()"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n\r\n    ");
#nullable restore
#line (25,6)-(26,130) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
Write(await Html.PartialAsync("Modals/RoleModal", new Gallerel.WebClientCore.Models.Modals.RoleEditModal()
        {
            ModalId = "EditModalRoles",
            Title = "Assign Roles to User: {{user.DomainUserName}}",
            JSManager = "rolesManager"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (31,6)-(32,103) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Message panel tied to the client-side object apiCalls, with InitLoading passed as true.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new Gallerel.WebClientCore.Models.Panels.ApiMessagePanel()
        {
            JSManager = "apiCalls",
            InitLoading = true
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n    ");
#nullable restore
#line (37,6)-(38,84) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Deleted-state part bound to the scope name "user", with "User" as its display label.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new Gallerel.WebClientCore.Models.Parts.IsDeletedPart()
        {
            Name = "user",
            DisplayName = "User"
        }));

#line default
#line hidden
#nullable disable
            // The main card appears only when userAvailable or addUser is truthy. The ng-hide
            // class keeps it hidden until Angular evaluates ng-show, so no raw bindings flash on
            // load. The General tab link is always written and starts active.
            WriteLiteral(@"

    <div class=""ng-hide"" ng-show=""userAvailable || addUser"">
        <div class=""card mb-3"">
            <div class=""card-header"">
                <nav>
                    <div class=""nav nav-tabs card-header-tabs"">
                        <a class=""nav-item nav-link active"" data-toggle=""tab"" href=""#general-tab""><i class=""far fa-fw fa-info""></i> General</a>
");
#nullable restore
#line (46,29)-(46,120) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Log))
            {

#line default
#line hidden
#nullable disable
                // Hidden while adding a user (!addUser); clicking calls logLoad(). The ban icon
                // shows when staticPermissions.p100 exists and p100.value.value is falsy; p100 is
                // the same entry shown in the Log pane's global row. The count is the number of
                // tableControlLog.items that pass filterByNotDeletedLog. Example: if 3 of 5 items
                // pass the filter, the label reads "Log Permissions (3)".
                WriteLiteral(@"                            <a class=""nav-item nav-link"" data-toggle=""tab"" href=""#permissions-log-tab"" ng-click=""logLoad()"" ng-show=""!addUser"">
                                <span class=""ng-hide"" ng-show=""staticPermissions.p100!=null&&!staticPermissions.p100.value.value"" title=""Access to Log is disabled for at least one Role""><i class=""far fa-fw fa-ban text-danger""></i></span>
                                <span class=""fa-layers fa-fw"">
                                    <i class=""fas fa-circle text-50"" data-fa-mask=""far fa-search"" data-fa-transform=""shrink-4 right-5 up-3""></i>
                                    <i class=""far fa-unlock-alt text-danger"" data-fa-transform=""shrink-6 right-5 up-3.5""></i>
                                </span>
                                Log Permissions ({{(tableControlLog.items | filter:filterByNotDeletedLog).length}})
                            </a>
");
#nullable restore
#line (56,33)-(56,130) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (56,128)-(56,132) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Monitor))
            {

#line default
#line hidden
#nullable disable
                // Same pattern as the Log link, but with monitorLoad(), staticPermissions.p200 and
                // a count of tableControlMonitor.items filtered by filterByNotDeletedMonitor.
                WriteLiteral(@"                            <a class=""nav-item nav-link"" data-toggle=""tab"" href=""#permissions-monitor-tab"" ng-click=""monitorLoad()"" ng-show=""!addUser"">
                                <span class=""ng-hide"" ng-show=""staticPermissions.p200!=null&&!staticPermissions.p200.value.value"" title=""Access to Monitor is disabled for at least one Role""><i class=""far fa-fw fa-ban text-danger""></i></span>
                                <span class=""fa-layers fa-fw"">
                                    <i class=""fas fa-circle text-50"" data-fa-mask=""far fa-display"" data-fa-transform=""shrink-4 right-5 down-3""></i>
                                    <i class=""far fa-unlock-alt text-danger"" data-fa-transform=""shrink-6 right-5 down-2""></i>
                                </span>
                                Monitor Permissions ({{(tableControlMonitor.items | filter:filterByNotDeletedMonitor).length}})
                            </a>
");
#nullable restore
#line (66,33)-(66,132) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (66,131)-(66,134) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Repository))
            {

#line default
#line hidden
#nullable disable
                // Uses repositoryLoad() and staticPermissions.p300. Unlike the Log and Monitor
                // links, its label carries no item count.
                WriteLiteral(@"                            <a class=""nav-item nav-link"" data-toggle=""tab"" href=""#permissions-repository-tab"" ng-click=""repositoryLoad()"" ng-show=""!addUser"">
                                <span class=""ng-hide"" ng-show=""staticPermissions.p300!=null&&!staticPermissions.p300.value.value"" title=""Access to Repository is disabled for at least one Role""><i class=""far fa-fw fa-ban text-danger""></i></span>
                                <span class=""fa-layers fa-fw"">
                                    <i class=""fas fa-circle text-50"" data-fa-mask=""fal fa-sitemap"" data-fa-transform=""shrink-4 right-5 down-3""></i>
                                    <i class=""far fa-unlock-alt text-danger"" data-fa-transform=""shrink-6 right-5 down-2""></i>
                                </span>
                                Repository Permissions ");
                WriteLiteral("\r\n                            </a>\r\n");
#nullable restore
#line (74,33)-(74,135) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The general pane starts active, in step with the active General link written above.
            WriteLiteral(@"                    </div>
                </nav>
            </div>
            <div class=""tab-content"">
                <div id=""general-tab"" class=""tab-pane active"">
                    <div class=""card-body"">
                        <div class=""row"">
                            <div class=""col-12 col-md-8"">
                                ");
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "73f21e062f3e0729635f319fcf8462ffa361cd2157da55ceef95e44031ef2b5516276", async() => {
                // The user name input is bound to user.DomainUserName and is required. Its errors
                // feed the UserForm.$error and UserForm.$pending checks written just below.
                WriteLiteral(@"
                                    <div class=""card"">
                                        <div class=""card-body"">
                                            <div class=""form-group has-feedback-pending"">
                                                <label for=""DomainUserName"">User name *</label>
                                                <input 
                                                    type=""text""
                                                    id=""DomainUserName""
                                                    name=""DomainUserName""
                                                    ng-model=""user.DomainUserName""
                                                    class=""form-control""
                                                    n-in-use=""nInUse""
                                                    n-domain-user-validator
                                                    required 
                                                    ng-focus");
                // Builds ng-disabled="user.UserId == <current id>". The prefix contains the
                // newline and indentation, so the attribute sits on its own line like the literal
                // attributes around it. The count 3 covers the three parts that follow.
                BeginWriteAttribute("ng-disabled", " \r\n                                                    ng-disabled=\"", 6747, "\"", 6857, 3);
                WriteAttributeValue("", 6815, "user.UserId", 6815, 11, true);
                // A part written with a " " prefix gets a space before its value, so the pieces
                // join as "user.UserId == 7".
                WriteAttributeValue(" ", 6826, "==", 6827, 3, true);
#nullable restore
#line (114,79)-(114,93) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// The server writes ViewBag.currentUser.UserId into the expression. Example: with 7 it renders
// ng-disabled="user.UserId == 7", so the name field is locked only when the edited user has id 7.
// ViewBag.currentUser must be set, because reading a member of a null dynamic value throws at
// runtime.
WriteAttributeValue(" ", 6829, ViewBag.currentUser.UserId, 6830, 27, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // The "Name is required" message shows only when the required check fails and
                // UserForm.$focused is falsy. The pending icon gets its show class while
                // UserForm.$pending is truthy.
                WriteLiteral(" />\r\n                                                <div class=\"invalid-feedback\" ng-show=\"UserForm.$error.required && !UserForm.$focused\">\r\n                                                    Name is required\r\n                                                </div>\r\n                                                <div class=\"form-control-feedback-pending\" ng-class=\"{\'form-control-feedback-pending-show\': UserForm.$pending}\">\r\n                                                    <i class=\"far fa-spin fa-code-commit\"></i>\r\n                                                </div>\r\n                                                <div class=\"small text-black-50\"");
                // The format hint uses != against the same id, so it shows for every user except
                // the current one. This is the complement of the ng-disabled test above.
                BeginWriteAttribute("ng-show", " ng-show=\"", 7520, "\"", 7572, 3);
                WriteAttributeValue("", 7530, "user.UserId", 7530, 11, true);
                WriteAttributeValue(" ", 7541, "!=", 7542, 3, true);
#nullable restore
#line (120,136)-(120,150) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
WriteAttributeValue(" ", 7544, ViewBag.currentUser.UserId, 7545, 27, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // After the hint, opens the lock note, which starts with ng-hide so it stays
                // hidden until Angular evaluates its ng-show.
                WriteLiteral(">Active directory user in the format 'Domain\\UserName' where Domain is the name of the domain and UserName is the login name for the user.</div>\r\n                                                <div class=\"small text-black-50 ng-hide\"");
                // The lock note uses == and so shows exactly when the name field is disabled.
                BeginWriteAttribute("ng-show", " ng-show=\"", 7807, "\"", 7859, 3);
                WriteAttributeValue("", 7817, "user.UserId", 7817, 11, true);
                WriteAttributeValue(" ", 7828, "==", 7829, 3, true);
#nullable restore
#line (121,140)-(121,154) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
WriteAttributeValue(" ", 7831, ViewBag.currentUser.UserId, 7832, 27, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                // Writes the optional Description and MailAddress fields. The e-mail input's
                // n-pattern value names the scope property mailAddressPattern, whose text is split
                // across this WriteLiteral and the next one.
                WriteLiteral("><i class=\"far fa-fw fa-info-circle\"></i> This User name is locked and you can\'t change it</div>\r\n                                            </div>\r\n                                            <div class=\"form-group\">\r\n                                                <label for=\"Description\">Additional information</label>\r\n                                                <textarea cols=\"20\" rows=\"3\" id=\"Description\" name=\"Description\" ng-model=\"user.Description\" class=\"form-control\"></textarea>\r\n                                                <div class=\"small text-black-50\">Additional information about the User</div>\r\n                                            </div>\r\n                                            <div class=\"form-group\">\r\n                                                <label for=\"MailAddress\">E-mail address</label>\r\n                                                <input type=\"email\" id=\"MailAddress\" name=\"MailAddress\" ng-model=\"user.MailAddress\" class=\"form-control\" n-pattern=\"mailAddressPatt");
                // Continues the literal above in mid-word: "mailAddressPatt" and "ern" are joined
                // in the output, so an edit to either half has to keep the combined name intact.
                WriteLiteral(@"ern"" n-pattern-text=""Enter a correct e-mail address"" ng-focus />
                                                <div class=""small text-black-50"">Enter the e-mail address of the user. The e-mail Alarm Plugin uses this information to deliver the alert</div>
                                            </div>
                                            <div class=""small text-black-50"">
                                                <i>Fields marked with * are mandatory</i>
                                            </div>
                                        </div>
                                    </div>
                                ");
            }
            );
            // Helpers are attached after the body lambda is registered and before RunAsync, the
            // same order as for the script element.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            // HTML attributes are rendered in the order added: id, name, class, novalidate,
            // ng-class.
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            // Captures the empty value of novalidate; the Minimized style then writes the bare
            // attribute. Under the HTML standard, novalidate turns off the browser's own form
            // validation, so only the Angular checks apply.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished form, then closes its scope, leaving no open tag-helper context
            // for the rest of the page.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                            </div>\r\n                            <div class=\"col-12 col-md-4 n-card-container mt-3 mt-md-0\">\r\n                                ");
#nullable restore
#line (148,33)-(149,146) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
Write(await Html.PartialAsync("Cards/RolesCard", new Gallerel.WebClientCore.Models.Cards.RoleEditCard()
                    {
                        NgShow = "userAvailable || addUser",
                        Title = "Roles",
                        JSManager = "rolesManager",
                        NgModel = "user.Roles"
                    }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
#nullable restore
#line (154,29)-(154,120) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Log))
            {

#line default
#line hidden
#nullable disable
                // The global-permissions accordion starts expanded (collapse show). Its toggle
                // targets #globalLogViews and names its own card as data-parent.
                WriteLiteral(@"                    <div id=""permissions-log-tab"" class=""tab-pane"">
                        <div class=""card-body"">
                            <div class=""card mb-3"" id=""accordionGlobalLogViews"">
                                <div class=""card-header"">
                                    <a data-toggle=""collapse"" data-parent=""#accordionGlobalLogViews"" href=""#globalLogViews"">
                                        <i class=""fas fa-fw fa-globe""></i> Global permissions
                                        <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                                    </a>
                                </div>
                                <div class=""collapse show"" id=""globalLogViews"" style=""height:auto;"">
                                    <div class=""table-responsive"">
                                        <table class=""table table-sm table-hover border-bottom m-0"">
");
                // Column headers come from client-side templates loaded with ng-include; the path
                // is quoted inside the attribute because ng-include evaluates an expression. The
                // Access Log row shows an icon from nPermissions.getIcon and the display name, and
                // only when p100 is not null.
                WriteLiteral(@"                                            <thead>
                                                <tr>
                                                    <th>Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-views-access.html'""></th>
                                                </tr>
                                            </thead>
                                            <tr>
                                                <td>
                                                    Access Log
                                                </td>
                                                <td class=""table-col-permit"">
                                                    <div ng-if=""staticPermissions.p100!=null""><span class=""d-inline mr-1"" ng-bind-html=""nPermissions.getIcon(staticPermissions.p100.value.value)""></span>{{staticPermissions.p100.value.displayName}}</div>
                                             ");
                WriteLiteral(@"   </td>
                                            </tr>
                                        </table>
                                    </div>
                                </div>
                            </div>
                            <div class=""card"">
                                <div class=""card-header"">
                                    <i class=""fas fa-fw fa-search""></i> Log Views
                                </div>
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-lg-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (186,44)-(187,111) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Text filter bound to the scope object filtersLog. The include-deleted toggle below writes to the
// same object, so both settings live together.
Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
                        {
                            NgModel = "filtersLog"
                        }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line (191,44)-(192,125) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Include-deleted toggle on filtersLog, labelled "Log Views".
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
                        {
                            NgModel = "filtersLog",
                            DisplayName = "Log Views"
                        }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (197,33)-(198,129) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Log permissions table, rendered read-only with the Log view type.
Write(await Html.PartialAsync("Parts/PermissionsPart", new Gallerel.WebClientCore.Models.Parts.PermissionsPart()
                    {
                        ViewType = MessageViewType.Log,
                        ReadOnly = true
                    }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line (202,25)-(202,116) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (202,118)-(202,130) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Monitor))
            {

#line default
#line hidden
#nullable disable
                // Same layout as the Log pane, with ids accordionGlobalMonitorViews and
                // globalMonitorViews, which must stay unique on the page.
                WriteLiteral(@"                    <div id=""permissions-monitor-tab"" class=""tab-pane"">
                        <div class=""card-body"">
                            <div class=""card mb-3"" id=""accordionGlobalMonitorViews"">
                                <div class=""card-header"">
                                    <a data-toggle=""collapse"" data-parent=""#accordionGlobalMonitorViews"" href=""#globalMonitorViews"">
                                        <i class=""fas fa-fw fa-globe""></i> Global permissions
                                        <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                                    </a>
                                </div>
                                <div class=""collapse show"" id=""globalMonitorViews"" style=""height:auto;"">
                                    <div class=""table-responsive"">
                                        <table class=""table table-sm table-hover b");
                // The Access Monitor Views row reads staticPermissions.p200, the same entry that
                // drives the ban icon on the Monitor tab link.
                WriteLiteral(@"order-bottom m-0"">
                                            <thead>
                                                <tr>
                                                    <th>Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-views-access.html'""></th>
                                                </tr>
                                            </thead>
                                            <tr>
                                                <td>
                                                    Access Monitor Views
                                                </td>
                                                <td class=""table-col-permit"">
                                                    <div ng-if=""staticPermissions.p200!=null""><span class=""d-inline mr-1"" ng-bind-html=""nPermissions.getIcon(staticPermissions.p200.value.value)""></span>{{staticPermissions.p200.value.displayName}}</div>
     ");
                WriteLiteral(@"                                           </td>
                                            </tr>
                                        </table>
                                    </div>
                                </div>
                            </div>
                            <div class=""card"">
                                <div class=""card-header"">
                                    <i class=""far fa-fw fa-display""></i> Monitor Views
                                </div>
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-lg-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (234,44)-(235,119) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Filter and include-deleted parts both bound to filtersMonitor.
Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
                        {
                            NgModel = "filtersMonitor"
                        }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line (239,44)-(240,133) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
                        {
                            NgModel = "filtersMonitor",
                            DisplayName = "Monitor Views"
                        }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                                ");
#nullable restore
#line (245,33)-(246,132) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Monitor permissions table, rendered read-only with the Monitor view type.
Write(await Html.PartialAsync("Parts/PermissionsPart", new Gallerel.WebClientCore.Models.Parts.PermissionsPart()
                    {
                        ViewType = MessageViewType.Monitor,
                        ReadOnly = true
                    }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line (250,29)-(250,120) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line (250,122)-(250,133) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Repository))
            {

#line default
#line hidden
#nullable disable
                WriteLiteral(@"                    <div id=""permissions-repository-tab"" class=""tab-pane"">
                        <div class=""card-body"">
                            <div class=""card mb-3"" id=""accordionGlobalRepository"">
                                <div class=""card-header"">
                                    <a data-toggle=""collapse"" data-parent=""#accordionGlobalRepository"" href=""#globalRepository"">
                                        <i class=""fas fa-fw fa-globe""></i> Global permissions
                                        <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                                    </a>
                                </div>
                                <div class=""collapse show"" id=""globalRepository"" style=""height:auto;"">
                                    <div class=""table-responsive"">
                                        <table class=""table table-sm table-hover border");
                // The table has four columns: name, Access, Create and Modify. Section header rows
                // therefore use colspan="4" to span the full width.
                WriteLiteral(@"-bottom m-0"">
                                            <thead>
                                                <tr>
                                                    <th title=""Repository entities that can be governed by this user. Permissions on child entities are effective only when Repository Access is allowed."">Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-access.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-create.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-modify.html'""></th>
                                                </tr>
                                            </thead>
                                            <tr><td class=""bg-light font-weight-bold"" colspan=""4""><i class=""fal fa-fw fa-sitemap""></i> ");
                // The top-level Access row fills only the Access column from
                // staticPermissions.p300; the trailing colspan="2" cell pads out the Create and
                // Modify columns.
                WriteLiteral("Repository</td></tr>\r\n                                            <tr>\r\n                                                <td class=\"pl-2\" title=\"Top-level access to Repository pages and data for this user. Without access, inherited child permissions do not grant entry.\">\r\n                                                    Access\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div ng-if=\"staticPermissions.p300!=null\"><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(staticPermissions.p300.value.value)\"></span>{{staticPermissions.p300.value.displayName}}</div>\r\n                                                </td>\r\n                                                <td colspan=\"2\"></td>\r\n                                            </tr>\r\n");
#nullable restore
#line (278,52)-(278,143) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                // Each repository type returned by OrderedActiveParts for the scoped settings adds
                // one section header and one permissions block, in the order that sequence yields
                // them. An empty sequence adds no sections, leaving only the Access row and the
                // Articles rows.
                foreach (var subPermissions in Html.OrderedActiveParts(_scopedSettings.Settings))
                {
                    PermissionObjectTypes permissionObjectType;

                    // Maps each repository type to the permission object type its rows are keyed
                    // by. Example: Menu maps to RepositoryMenu, while Menus maps to a different
                    // value, RepositoryMenus.
                    switch (subPermissions)
                    {
                        case RepositoryTypes.Event:
                            permissionObjectType = PermissionObjectTypes.RepositoryEventEntry;
                            break;
                        case RepositoryTypes.EventSource:
                            permissionObjectType = PermissionObjectTypes.RepositoryEventSource;
                            break;
                        case RepositoryTypes.Integration:
                            permissionObjectType = PermissionObjectTypes.RepositoryEventSourceIntegration;
                            break;
                        case RepositoryTypes.EndPoint:
                            permissionObjectType = PermissionObjectTypes.RepositoryEventSourceEndpoint;
                            break;
                        case RepositoryTypes.Action:
                            permissionObjectType = PermissionObjectTypes.RepositoryAction;
                            break;
                        case RepositoryTypes.Menu:
                            permissionObjectType = PermissionObjectTypes.RepositoryMenu;
                            break;
                        case RepositoryTypes.MessageFlowViews:
                            permissionObjectType = PermissionObjectTypes.RepositoryMessageFlowView;
                            break;
                        case RepositoryTypes.Menus:
                            permissionObjectType = PermissionObjectTypes.RepositoryMenus;
                            break;
                        case RepositoryTypes.Schedules:
                            permissionObjectType = PermissionObjectTypes.RepositorySchedules;
                            break;
                        case RepositoryTypes.Contexts:
                            permissionObjectType = PermissionObjectTypes.RepositoryContexts;
                            break;
                        case RepositoryTypes.C4DescriptionSets:
                            permissionObjectType = PermissionObjectTypes.RepositoryC4DescriptionSets;
                            break;
                        case RepositoryTypes.System: permissionObjectType = PermissionObjectTypes.Repository_Systems; break;
                        case RepositoryTypes.Service: permissionObjectType = PermissionObjectTypes.Repository_Services; break;
                        case RepositoryTypes.Contract: permissionObjectType = PermissionObjectTypes.Repository_Contracts; break;
                        case RepositoryTypes.MessageType: permissionObjectType = PermissionObjectTypes.Repository_MessageTypes; break;
                        case RepositoryTypes.BPM: permissionObjectType = PermissionObjectTypes.Repository_BPMs; break;
                        case RepositoryTypes.Domain: permissionObjectType = PermissionObjectTypes.Repository_Domains; break;
                        case RepositoryTypes.Map: permissionObjectType = PermissionObjectTypes.Repository_Maps; break;
                        case RepositoryTypes.C4Diagram: permissionObjectType = PermissionObjectTypes.Repository_C4DiagramSets; break;
                        // A type with no case throws NotImplementedException and ends the page
                        // render at this row. Any RepositoryTypes value that OrderedActiveParts
                        // can return needs a case here.
                        default:
                            throw new NotImplementedException("Unknown repository type");
                    }

#line default
#line hidden
#nullable disable
                // Writes a section header row whose icon class is assembled from three parts.
                WriteLiteral("                                                <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i");
                // Builds class="far fa-fw <icon>"; the count 3 matches the three parts that
                // follow.
                BeginWriteAttribute("class", " class=\"", 22842, "\"", 22889, 3);
                WriteAttributeValue("", 22850, "far", 22850, 3, true);
                WriteAttributeValue(" ", 22853, "fa-fw", 22854, 6, true);
#nullable restore
#line (310,109)-(310,148) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// The icon class comes from GetIcon for the current type. It is a dynamic part, so it is
// HTML-encoded.
WriteAttributeValue(" ", 22859, Html.GetIcon(subPermissions), 22860, 29, false);

#line default
#line hidden
#nullable disable
                EndWriteAttribute();
                WriteLiteral("></i> ");
#nullable restore
#line (310,152)-(310,257) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// C4DescriptionSets is labelled "C4 Diagram Sets" directly; every other type takes its label from
// GetDisplayName.
Write(subPermissions == RepositoryTypes.C4DescriptionSets ? "C4 Diagram Sets" : Html.GetDisplayName(subPermissions));

#line default
#line hidden
#nullable disable
                WriteLiteral("</td></tr>\r\n");
#nullable restore
#line (311,49)-(313,128) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// Permission rows for this type, read-only and keyed by the object type chosen in the switch.
Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart()
                        {
                            BaseObjectType = permissionObjectType,
                            ReadOnly = true
                        }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (313,178)-(314,49) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                }

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n");
#nullable restore
#line (315,55)-(315,148) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                // The Articles rows depend only on this check, not on the repository types loop,
                // so they can appear even when the loop yields nothing.
                if (Html.IsPartActive(IntegrationManagerLight.Articles))
                {

#line default
#line hidden
#nullable disable
                // Articles section header, followed by its read-only permission rows.
                WriteLiteral("                                                <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i class=\"fal fa-fw fa-newspaper\"></i> Articles</td></tr>\r\n");
#nullable restore
#line (317,57)-(319,136) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                    Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart()
                    {
                        BaseObjectType = PermissionObjectTypes.RepositoryArticle,
                        ReadOnly = true
                    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (321,57)-(321,119) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                    // Custom Fields rows appear only when ViewBag.DisableCustomFields is false.
                    // The value is read as dynamic and negated, so it needs to hold a bool.
                    if (!ViewBag.DisableCustomFields)
                    {

#line default
#line hidden
#nullable disable
                WriteLiteral("                                                    <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields</td></tr>\r\n");
#nullable restore
#line (323,61)-(325,140) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                        Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart()
                        {
                            BaseObjectType = PermissionObjectTypes.RepositoryArticleFieldV2,
                            ReadOnly = true
                        }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (327,62)-(327,63) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"

                    }

#line default
#line hidden
#nullable disable
                // Custom Metadata rows are written whenever Articles is active, whatever the
                // custom-fields flag says.
                WriteLiteral("                                                <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i class=\"far fa-fw fa-tags\"></i> Custom Metadata</td></tr>\r\n");
#nullable restore
#line (328,65)-(330,136) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                    Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart()
                    {
                        BaseObjectType = PermissionObjectTypes.RepositoryArticleMetadataV2,
                        ReadOnly = true
                    }));

#line default
#line hidden
#nullable disable
#nullable restore
#line (332,57)-(332,58) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
                }

#line default
#line hidden
#nullable disable
                // Closes the repository permissions table and its collapse and card containers.
                WriteLiteral("                                        </table>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                            ");
                WriteLiteral(@"<!--<div class=""card"">
                                <div class=""card-header"">
                                    <i class=""fal fa-fw fa-sitemap""></i> Repository
                                </div>
                                <div class=""p-3 bg-dark"">
                                    <div class=""row justify-content-lg-between"">
                                        <div class=""col-12 col-sm-6 col-lg-4"">
                                            ");
#nullable restore
#line (354,44)-(355,119) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart()
                        {
                            NgModel = "filtersRepository"
                        }));

#line default
#line hidden
#nullable disable
                WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                            ");
#nullable restore
#line (358,44)-(359,133) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart()
                        {
                            NgModel = "filtersRepository",
                            DisplayName = "Repository"
                        }));

#line default
#line hidden
#nullable disable
                WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                </div>-->\r\n");
                WriteLiteral("                            <!--</div>-->\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line (364,25)-(364,117) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
            }

#line default
#line hidden
#nullable disable
            // Closes the tab content, the main card and the container shown by userAvailable ||
            // addUser.
            WriteLiteral("            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
#nullable restore
#line (370,6)-(371,131) "C:\src\Gallerel\WebClientCore\Views\Shared\Admin\Users\UserPartial.cshtml"
// The footer's CloseLink is the URL of the Users action on the Admin controller. NgMissing,
// !userAvailable && !addUser, is by De Morgan exactly the negation of NgShow, so at any moment
// either the footer's main content or its missing state applies, never both.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestorePanel", new Gallerel.WebClientCore.Models.Panels.Footers.SaveAndCloseWithDeleteAndRestorePanel()
        {
            CloseLink = Url.Action("Users", "Admin"),
            ModelName = "user",
            NgIsAdd ="addUser",
            NgShow = "userAvailable || addUser",
            NgMissing = "!userAvailable && !addUser"
        }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        private static string EscapeScriptLessThan(string json)
        {
            return json.Replace("<", "\\u003c");
        }
    }
}
#pragma warning restore 1591
