/*
 * Renders the administration page that creates or edits a single role as HTML, which AngularJS
 * bindings then drive in the browser. ExecuteAsync writes the markup from top to bottom: a script
 * block that exposes ViewBag.RoleModel as roleModel, a root div whose ng-init passes
 * Html.JsonIdOrNull() and a Windows-authentication flag, a set of modals and panels, and a tabbed
 * card with a General form and optional permission tabs. Each optional tab link in the header and
 * its pane further down sit behind the same check, so every link finds its pane by id. Tag helper
 * elements share one execution context field, which is begun and ended around each element.
 * Injected settings decide which cards and repository rows appear, and the repository loop maps
 * each listed repository type to a permission object type.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Razor;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.AspNetCore.Mvc.ViewFeatures;
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Admin_Roles_RolePartial), @"default", @"/Views/Shared/Admin/Roles/RolePartial.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
using Gallerel.WebClientCore.Extensions;
using Gallerel.WebClientCore.Helpers;
using Gallerel.WebClientCore.Models;
using Gallerel.WebClientCore.Models.Modals;
using Gallerel.WebClientCore.Services;
using Gallerel.WebClientCore.Models.Cards;
using Gallerel.WebClientCore.Models.Panels;
using Gallerel.WebClientCore.Models.Parts;
using Gallerel.WebClientCore.Models.Parts.Filters;
using Gallerel.WebClientCore.Models.Parts.Select2;
    /// <summary>
    /// Razor page typed on dynamic. The markup never reads Model; its inputs come from ViewBag, the
    /// injected settings and the HTML helper. The attributes tie the class to its .cshtml path so
    /// the view engine can find it. CreateNewOnMetadataUpdate makes a metadata update during a hot
    /// reload replace this type with a new one instead of patching it in place.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Roles/RolePartial.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Roles_RolePartial : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        /// <summary>
        /// These attribute instances are static, so they are built once and shared by every render.
        /// The script element takes attribute 0 as its type. The form takes attributes 1 to 4 as
        /// id, name, class and ng-class, and novalidate is added between class and ng-class.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("type", "text/javascript", global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("id", new global::Microsoft.AspNetCore.Html.HtmlString("RoleForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_2 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("name", new global::Microsoft.AspNetCore.Html.HtmlString("RoleForm"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_3 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("class", new global::Microsoft.AspNetCore.Html.HtmlString("needs-validation"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// AngularJS evaluates this expression in the browser. Once the scope's pristine value is
        /// false, the form gets the Bootstrap was-validated class, which turns on the
        /// invalid-feedback styling of its controls. Until then, an untouched required field shows
        /// no error colouring.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_4 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("ng-class", new global::Microsoft.AspNetCore.Html.HtmlString("{'was-validated':!pristine}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        #pragma warning disable 0169
        /// <summary>
        /// Holds the text captured between BeginWriteTagHelperAttribute and
        /// EndWriteTagHelperAttribute. In this page only the form's novalidate attribute fills it,
        /// just before the value is added to the form's context.
        /// </summary>
        private string __tagHelperStringValueBuffer;
        /// <summary>
        /// Context of the tag helper element being rendered now. Begin on the scope manager
        /// replaces it, and End restores the enclosing one. Every Begin must be matched by End
        /// before the next element begins; otherwise attributes and output would land on the wrong
        /// element.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext;
        /// <summary>
        /// One runner per page instance. It runs every tag helper that was added to the current
        /// context against that element's output.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// The property creates the manager on first use. A field initializer can't reference the
        /// instance methods StartTagHelperWritingScope and EndTagHelperWritingScope, which the
        /// manager needs to redirect writes into a buffer while an element's child content renders.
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
        /// Each helper field is filled by CreateTagHelper right before the helper joins a context.
        /// A fresh instance is created for every element, so no property value carries over from
        /// one element to the next.
        /// </summary>
        private global::WebOptimizer.Taghelpers.ScriptTagHelper __WebOptimizer_Taghelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper;
        private global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper;
        #pragma warning restore 0169
        #pragma warning disable 1998
        /// <summary>
        /// Writes the page in document order. Every await finishes before the next write starts, so
        /// partial views render one after another into the same output. Feature checks and settings
        /// are evaluated when their section is reached. An exception from any partial, or from the
        /// repository switch, stops the rest of the page from rendering.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Opens the script element's context. The string argument identifies this element to
            // the runtime. The lambda is the element's child content; it runs only when the output
            // asks for it, either from a tag helper or through SetOutputContentAsync below.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("script", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a8ed4f7dd73303d23e08f9d1faa2eda0dc07746b6b778f55a14718411300d4ee6676", async() => {
                WriteLiteral("\r\n");
                // The string form of ViewBag.RoleModel is concatenated directly after the
                // assignment, so the client script receives it as a JavaScript expression. The
                // controller has to supply text that forms one. Concatenating a null value
                // contributes nothing, which leaves the statement as var roleModel = ; in the
                // output.
                WriteLiteral("var roleModel = " + ViewBag.RoleModel + ";");
            }
            );
            // Two script tag helpers attach to this one element, one from the WebOptimizer library
            // and one from MVC. The runner applies both to the same output, and only the MVC
            // helper receives a property value.
            __WebOptimizer_Taghelpers_ScriptTagHelper = CreateTagHelper<global::WebOptimizer.Taghelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__WebOptimizer_Taghelpers_ScriptTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.ScriptTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper);
            // The value is set on the MVC helper's Type property and is also recorded on the
            // context, so the rendered tag still carries type="text/javascript".
            __Microsoft_AspNetCore_Mvc_TagHelpers_ScriptTagHelper.Type = (string)__tagHelperAttribute_0.Value;
            __tagHelperExecutionContext.AddTagHelperAttribute(__tagHelperAttribute_0);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper set or changed the element's content, the child lambda runs now so the
            // script text is emitted. If a helper already produced content, the lambda is skipped
            // and that content is kept.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            // Writes the finished script element. End then restores the outer context, which is
            // empty at page level, before the plain markup and the next tag helper element.
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n<div");
            // Builds the ng-init attribute of the root div from pieces. The last argument, 5, is
            // the piece count and matches the five WriteAttributeValue calls that follow; the
            // other numbers are position data the runtime uses. The pieces join into init(first,
            // second).
            BeginWriteAttribute("ng-init", " ng-init=\"", 529, "\"", 661, 5);
            WriteAttributeValue("", 539, "init(", 539, 5, true);
// The first init argument is whatever Html.JsonIdOrNull() writes. The literal pieces on each side
// wrap it in init( and a comma.
WriteAttributeValue("", 544, Html.JsonIdOrNull(), 544, 20, false);
            WriteAttributeValue("", 564, ",", 564, 1, true);
// The second init argument is the literal text true or false. It is true only when the configured
// Authenticationtype equals WindowsAuth exactly, since string == is case-sensitive; any other
// value, including null, gives false. For example, if JsonIdOrNull wrote 5 under Windows
// authentication, the attribute would read init(5, true). The same comparison later chooses the
// side cards, so browser and server agree on the mode.
WriteAttributeValue(" ", 565, _servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth" ? "true" : "false", 566, 94, false);
            WriteAttributeValue("", 660, ")", 660, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n    ");
// Delete confirmation. YesClick names the client function deleteRole(), which the modal's Yes
// button is bound to. The {{role.Name}} placeholder in Text is an AngularJS interpolation, so the
// browser fills in the current role's name.
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalDelete", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Delete", Icon = "<i class=\"far fa-fw fa-trash-can\"></i>", Text = "Are you sure you want to delete Role: <strong>{{role.Name}}</strong>?", YesClick = "deleteRole()" }));
            WriteLiteral("\r\n\r\n    ");
// Restore confirmation, built like the delete modal but with its own ConfirmModalId, so both
// modals can sit in the page and open separately. Its Yes button is bound to restoreRole().
Write(await Html.PartialAsync("Modals/ConfirmModal", new ConfirmModal() { ConfirmModalId = "ConfirmModalRestore", AriaLabelledBy = "confirmModal", Title = "Confirm intent to Restore", Icon = "<i class=\"far fa-fw fa-trash-can-arrow-up\"></i>", Text = "Are you sure you want to Restore Role: <strong>{{role.Name}}</strong>?", YesClick = "restoreRole()" }));
            WriteLiteral("\r\n\r\n    ");
// The JSManager value usersManager matches the Users card further down, so the modal and the card
// refer to one client-side manager. This modal is written in every mode, but the card that uses it
// appears only under Windows authentication.
Write(await Html.PartialAsync("Modals/UserModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal() { ModalId = "EditModalUsers", Title = "Assign Windows Users to Role: {{role.Name}}", Icon = "<i class=\"far fa-fw fa-user\"></i>" , JSManager = "usersManager" }));
            WriteLiteral("\r\n\r\n    ");
// Paired with the AD groups card through activeDirectoryGroupsManager. That card needs Windows
// authentication and ViewBag.UseActiveDirectoryGroups, yet this modal has no condition.
Write(await Html.PartialAsync("Modals/ActiveDirectoryGroupModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal() { ModalId = "EditModalActiveDirectoryGroups", Title = "Assign Windows Active Directory Groups to Role: {{role.Name}}" , Icon = "<i class=\"fab fa-fw fa-windows\"></i>" , JSManager = "activeDirectoryGroupsManager"}));
            WriteLiteral("\r\n\r\n    ");
// Log view assignment modal, linked through logViewsManager. It is written even when the Log tab's
// feature check fails, because this call has no condition of its own.
Write(await Html.PartialAsync("Modals/LogViewModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal() { ModalId = "EditLogViews", Title = "Assign Log Views to Role: {{role.Name}}", Icon = "<i class=\"far fa-fw fa-search\"></i>"  , JSManager = "logViewsManager"}));
            WriteLiteral("\r\n    ");
// Monitor view assignment modal, linked through monitorViewsManager. Like the log modal, it has no
// condition, unlike the Monitor tab it serves.
Write(await Html.PartialAsync("Modals/MonitorViewModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal() { ModalId = "EditMonitorViews", Title = "Assign Monitor Views to Role: {{role.Name}}", Icon = "<i class=\"far fa-fw fa-display\"></i>" , JSManager = "monitorViewsManager" }));
            WriteLiteral("\r\n");
// Written only under the same IsPartActive check that guards the C4 tab link and the C4 pane. The
// modal therefore exists exactly when the pane's Edit button, which calls openEditC4DiagramSets(),
// is on the page.
if (Html.IsPartActive(GallerelFeatures.Mapify))
{
Write(await Html.PartialAsync("Modals/C4DiagramSetsModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal() { ModalId = "EditC4DiagramSets", Title = "Assign C4 Diagram Sets to Role: {{role.Name}}", Icon = "<i class=\"far fa-fw fa-chart-diagram\"></i>", JSManager = "c4DiagramSetsManager" }));
}
            WriteLiteral("\r\n    ");
// Panel tied to the apiCalls client manager, with InitLoading set. It sits outside the
// roleAvailable || addRole block below, so it stays in the page while no role is shown.
Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() { JSManager = "apiCalls", InitLoading = true }));
            WriteLiteral("\r\n\r\n    ");
// Receives role as Name and Role as DisplayName, the same scope name that the form, modals and
// footer use. Like the panel above, it sits outside the ng-show block.
Write(await Html.PartialAsync("Parts/IsDeletedPart", new Gallerel.WebClientCore.Models.Parts.IsDeletedPart() { Name = "role", DisplayName = "Role" }));
            // The main card carries the ng-hide class from the start. It shows only once
            // roleAvailable or addRole becomes true in the browser; until then, or when no role is
            // found, the footer's NgMissing case applies. The General tab is active by default,
            // and every later tab link matches a pane id written further down in this method.
            WriteLiteral("\r\n\r\n    <div class=\"ng-hide\" ng-show=\"roleAvailable || addRole\">\r\n        <div class=\"card mb-3\">\r\n            <div class=\"card-header\">\r\n                <nav>\r\n                    <div class=\"nav nav-tabs card-header-tabs\">\r\n                        <a class=\"nav-item nav-link active\" data-toggle=\"tab\" href=\"#general-tab\"><i class=\"far fa-fw fa-info\"></i> General</a>\r\n\r\n");
                        // Log tab link. Its href must match the pane id written under this
                        // identical check further down, and a click calls logLoad(). The ban icon
                        // shows whenever staticPermissions.p100.value.value is falsy, so false,
                        // null and undefined all show it. The count label counts only the items
                        // that pass filterByNotDeletedLog.
                        if (Html.IsPartActive(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Log))
                        {
            WriteLiteral("                            <a class=\"nav-item nav-link\" data-toggle=\"tab\" href=\"#permissions-log-tab\" ng-click=\"logLoad()\">\r\n                                <span class=\"ng-hide\" ng-show=\"!staticPermissions.p100.value.value\" title=\"Access to Log is disabled for all members of this Role\"><i class=\"far fa-fw fa-ban text-danger\"></i></span>\r\n                                <span class=\"fa-layers fa-fw\">\r\n                                    <i class=\"fas fa-circle text-50\" data-fa-mask=\"far fa-search\" data-fa-transform=\"shrink-4 right-5 up-3\"></i>\r\n                                    <i class=\"far fa-unlock-alt text-danger\" data-fa-transform=\"shrink-6 right-5 up-3.5\"></i>\r\n                                </span>\r\n                                Log Permissions ({{(tableControlLog.items | filter:filterByNotDeletedLog).length}})\r\n                            </a>\r\n");
                        }
            WriteLiteral("\r\n");
                        // Monitor tab link, built like the Log link but keyed on p200. It pairs
                        // with permissions-monitor-tab, calls monitorLoad() and counts items that
                        // pass filterByNotDeletedMonitor.
                        if (Html.IsPartActive(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.GlobalMonitoring))
                        {
            WriteLiteral("                            <a class=\"nav-item nav-link\" data-toggle=\"tab\" href=\"#permissions-monitor-tab\" ng-click=\"monitorLoad()\">\r\n                                <span class=\"ng-hide\" ng-show=\"!staticPermissions.p200.value.value\" title=\"Access to Monitor is disabled for all members of this Role\"><i class=\"far fa-fw fa-ban text-danger\"></i></span>\r\n                                <span class=\"fa-layers fa-fw\">\r\n                                    <i class=\"fas fa-circle text-50\" data-fa-mask=\"far fa-display\" data-fa-transform=\"shrink-4 right-5 down-3\"></i>\r\n                                    <i class=\"far fa-unlock-alt text-danger\" data-fa-transform=\"shrink-6 right-5 down-2\"></i>\r\n                                </span>\r\n                                Monitor Permissions ({{(tableControlMonitor.items | filter:filterByNotDeletedMonitor).length}})\r\n                            </a>\r\n");
                        }
            WriteLiteral("\r\n");
                        // C4 tab link under the same feature check as the C4 modal and pane.
                        // Unlike the Log and Monitor links, its label shows tableControlC4.count
                        // instead of a filtered list length, and it has no ban icon.
                        if (Html.IsPartActive(GallerelFeatures.Mapify))
                        {
            WriteLiteral(@"                            <a class=""nav-item nav-link"" data-toggle=""tab"" href=""#c4TabContent"" ng-click=""c4Load()"" data-testid=""role-tab-c4sets"">
                                <span class=""fa-layers fa-fw"">
                                    <i class=""fas fa-circle text-50"" data-fa-mask=""far fa-chart-diagram"" data-fa-transform=""shrink-4 right-5 up-3""></i>
                                    <i class=""far fa-unlock-alt text-danger"" data-fa-transform=""shrink-6 right-5 up-3.5""></i>
                                </span>
                                C4 Set Permissions ({{tableControlC4.count}})
                            </a>
");
                        }
            WriteLiteral("\r\n");
                        // The Repository tab is gated by IsEnabled on the injected active-parts
                        // settings instead of Html.IsPartActive, and its pane uses the same gate.
                        // Its ban icon appears only when p300 exists and its value is exactly
                        // false. A missing p300 or a null value therefore shows nothing, unlike
                        // the Log and Monitor icons.
                        if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Repository))
                        {
            WriteLiteral(@"                            <a class=""nav-item nav-link"" data-toggle=""tab"" href=""#permissions-repository-tab"" ng-click=""repositoryLoad()"">
                                <span class=""ng-hide"" ng-show=""staticPermissions.p300!=null&&staticPermissions.p300.value.value===false"" title=""Access to Repository is disabled for all members of this Role""><i class=""far fa-fw fa-ban text-danger""></i></span>
                                <span class=""fa-layers fa-fw"">
                                    <i class=""fas fa-circle text-50"" data-fa-mask=""fal fa-sitemap"" data-fa-transform=""shrink-4 right-5 up-3""></i>
                                    <i class=""far fa-unlock-alt text-danger"" data-fa-transform=""shrink-6 right-5 up-3.5""></i>
                                </span>
                                Repository Permissions 
                            </a>
");
                        }
            WriteLiteral(@"                    </div>
                </nav>
            </div>
            <div class=""card-body"">
                <div class=""tab-content"">
                    <div id=""general-tab"" class=""tab-pane active"">
                        <div class=""row"">
                            <div class=""col-12 col-md-8"">
                                ");
            // Opens the form that holds the General tab's fields. The name RoleForm publishes the
            // form's AngularJS controller on the scope, and that is how the expressions inside
            // reach RoleForm.$error.required and RoleForm.$pending.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("form", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "a8ed4f7dd73303d23e08f9d1faa2eda0dc07746b6b778f55a14718411300d4ee21134", async() => {
                // Name is required and held to 1 to 256 characters by n-maxlength, with n-in-use
                // bound to nInUse. RoleForm.$pending is true while an asynchronous validator runs,
                // and the spinner shows during that time. Name and Description are both disabled
                // when role.RoleId is 0, so a role loaded with RoleId 0 can be viewed but not
                // edited here.
                WriteLiteral(@"
                                    <div class=""card"">
                                        <div class=""card-body"">
                                            <div class=""form-group has-feedback-pending"">
                                                <label for=""Name"">Name *</label>
                                                <input type=""text"" id=""Name"" name=""Name"" ng-model=""role.Name"" class=""form-control"" n-in-use=""nInUse"" n-maxlength=""256"" n-maxlength-text=""Name length must be between 1 and 256 characters"" required ng-focus ng-disabled=""role.RoleId===0"" />
                                                <div class=""invalid-feedback"" ng-show=""RoleForm.$error.required && !RoleForm.$focused"">
                                                    Name is required
                                                </div>
                                                <div class=""form-control-feedback-pending"" ng-class=""{'form-control-feedback-pending-show': RoleForm.$pending}"">
                    ");
                WriteLiteral(@"                                <i class=""far fa-spin fa-code-commit""></i>
                                                </div>
                                                <div class=""small text-black-50"">Name of the Role</div>
                                            </div>
                                            <div class=""form-group"">
                                                <label for=""Description"">Description</label>
                                                <textarea cols=""20"" rows=""2"" id=""Description"" name=""Description"" ng-model=""role.Description"" class=""form-control"" ng-disabled=""role.RoleId===0""></textarea>
                                                <div class=""small text-black-50"">Description of the Role</div>
                                            </div>
                                            <div class=""small text-black-50"">
                                                <i>Fields marked with * are mandatory</i>
                        ");
                WriteLiteral("                    </div>\r\n                                        </div>\r\n                                    </div>\r\n                                ");
            }
            );
            // Both form helpers join the context before any attribute is added. Every attribute
            // has to be on the context before RunAsync, because the helpers read the context at
            // that point.
            __Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.FormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_FormTagHelper);
            __Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.TagHelpers.RenderAtEndOfFormTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_TagHelpers_RenderAtEndOfFormTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_2);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_3);
            // Nothing is written between Begin and End, and the value is added in minimized style,
            // so novalidate appears as a bare attribute. It switches off the browser's own
            // constraint checks and leaves error display to AngularJS and the was-validated class.
            BeginWriteTagHelperAttribute();
            __tagHelperStringValueBuffer = EndWriteTagHelperAttribute();
            __tagHelperExecutionContext.AddHtmlAttribute("novalidate", Html.Raw(__tagHelperStringValueBuffer), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.Minimized);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_4);
            // Runs the form helpers once all five attributes are added, in the order id, name,
            // class, novalidate and ng-class. The same if-and-write pattern as the script element
            // then emits the form.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n                            </div>\r\n\r\n                            <div class=\"col-12 col-md-4 n-card-container mt-3 mt-md-0\">\r\n");
                                // Chooses the side cards with the same WindowsAuth comparison used
                                // for init. Under Windows authentication the Users card appears,
                                // plus the AD groups card when ViewBag.UseActiveDirectoryGroups is
                                // true. Otherwise only the Policies card appears, and its NgShow
                                // of roleAvailable && !addRole hides it while a new role is being
                                // added.
                                if (_servicesSettingsModelSnapshot.Value.Authenticationtype == "WindowsAuth")
                                {
                                    Write(await Html.PartialAsync("Cards/UsersCard", new Gallerel.WebClientCore.Models.Cards.StandardEditCard() { Title = "Users", NgShow="roleAvailable || addRole", JSManager = "usersManager" , NgModel = "role.Users" }));
                                    // ViewBag.UseActiveDirectoryGroups is read through dynamic
                                    // binding as the if condition, so it has to hold a bool for
                                    // the check to be evaluated.
                                    if (ViewBag.UseActiveDirectoryGroups)
                                    {
                                        Write(await Html.PartialAsync("Cards/ActiveDirectoryGroupsCard", new Gallerel.WebClientCore.Models.Cards.StandardEditCard() { Title = "Windows AD Groups", NgShow = "roleAvailable || addRole", JSManager = "activeDirectoryGroupsManager", NgModel = "role.ActiveDirectoryGroups" }));
                                    }
                                }
                                else
                                {
                                    Write(await Html.PartialAsync("Cards/PoliciesCard", new Gallerel.WebClientCore.Models.Cards.StandardEditCard() { Title = "Policies", NgShow = "roleAvailable && !addRole", NgModel = "policies" }));
                                }
            WriteLiteral("                            </div>\r\n                        </div>\r\n                    </div>\r\n");
                    // Log pane, under the same check as its tab link. The header has Name plus six
                    // permit columns, and both body rows fill seven cells through colspan. The
                    // main permit p100 sits in the first row. The second row holds five dependent
                    // permits, each disabled when p100's value is false.
                    if (Html.IsPartActive(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.Log))
                    {
            WriteLiteral(@"                        <div id=""permissions-log-tab"" class=""tab-pane"">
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
                                            <thead>
                                                <tr>
                                     ");
            WriteLiteral(@"               <th>Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-views-access.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-view-context.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-view-body.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-view-transformed.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-resend.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-log-repair.html'""></th>
                                ");
            WriteLiteral(@"                </tr>
                                            </thead>
                                            <tr>
                                                <td>
                                                    Log Views
                                                </td>
                                                <td class=""table-col-permit"">
                                                    <div>");
                                                         // The main permit uses selectDirectorMainPermits,
                                                         // while the dependent permits in the next row use
                                                         // selectDirectorPermits. It has no Disabled
                                                         // expression, so it stays editable in every state.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p100.value", SelectDirector="selectDirectorMainPermits", IconHelper="nPermissions" , Placeholder = "Set permit", AppendTo = "body" }));
            WriteLiteral(@"</div>
                                                </td>
                                                <td colspan=""5""></td>
                                            </tr>
                                            <tr>
                                                <td colspan=""2"">
                                                    Permissions
                                                </td>
                                                <td class=""table-col-permit"">
                                                    <div>");
                                                         // Disabled is an AngularJS expression that uses
                                                         // loose equality. In JavaScript, null == false and
                                                         // undefined == false are both false, so an unset
                                                         // p100 leaves this select enabled; only an explicit
                                                         // false disables it.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p1101.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p100.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p1100.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p100.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p1104.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p100.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p1102.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p100.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         // p1103 has a chained condition. It is disabled when
                                                         // p100 or p1102 is false. With p100 allowed and
                                                         // p1102 false, the selects for p1101, p1100, p1104
                                                         // and p1102 stay editable and only p1103 is locked.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p1103.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p100.value.value == false || staticPermissions.p1102.value.value == false" }));
            WriteLiteral(@"</div>
                                                </td>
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
                                        <div class=""col-12 col-md-4"">
                                            ");
                                       // The filter and include-deleted parts both bind to
                                       // filtersLog, so they edit one shared filter object for the
                                       // Log views list.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "filtersLog" }));
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-md-4 mt-2 mt-sm-0"">
                                            ");
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "filtersLog", DisplayName = "Log Views" }));
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-md-4 mt-2 mt-sm-0 text-right"">
                                            <button class=""btn btn-secondary"" ng-click=""openEditLogViews()""><i class=""fas fa-fw fa-gear""></i> Edit</button>
                                        </div>
                                    </div>
                                </div>
                                ");
                           // Renders the per-view permission list for the Log view type. The
                           // Monitor pane renders the same part with MessageViewType.Monitoring.
                           Write(await Html.PartialAsync("Parts/PermissionsPart", new Gallerel.WebClientCore.Models.Parts.PermissionsPart() { ViewType = Gallerel.Libraries.Model.Config.MessageViewType.Log }));
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n");
                    }
                    if (Html.IsPartActive(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.GlobalMonitoring))
                    {
            // Monitor pane, under the same check as its tab link. Like the Log pane, it has seven
            // columns. Main permit p200 gates five dependent permits, and each of those is
            // disabled only by p200 being false; none has a chained condition like p1103.
            WriteLiteral(@"                        <div id=""permissions-monitor-tab"" class=""tab-pane"">
                            <div class=""card mb-3"" id=""accordionGlobalMonitorViews"">
                                <div class=""card-header"">
                                    <a data-toggle=""collapse"" data-parent=""#accordionGlobalMonitorViews"" href=""#globalMonitorViews"">
                                        <i class=""fas fa-fw fa-globe""></i> Global permissions
                                        <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                                    </a>
                                </div>
                                <div class=""collapse show"" id=""globalMonitorViews"" style=""height:auto;"">
                                    <div class=""table-responsive"">
                                        <table class=""table table-sm table-hover border-bottom m-0"">
                                            <thead>
                                                <tr>
            ");
            WriteLiteral(@"                                        <th>Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-views-access.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-execute-action.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-view-metrics.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-view-history.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-view-repository.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-monitor-view-articles.html'""></th>
                                                </tr>
                                            </thead>
                                            <tr>
                                                <td>
         ");
            WriteLiteral("                                           Monitor Views\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         // Main Monitor Views permit. It uses the main-permit
                                                         // select director and has no Disabled expression.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p200.value", SelectDirector="selectDirectorMainPermits", IconHelper="nPermissions" , Placeholder = "Set permit", AppendTo = "body" }));
            WriteLiteral(@"</div>
                                                </td>
                                                <td colspan=""5""></td>
                                            </tr>
                                            <tr>
                                                <td colspan=""2"">
                                                    Permissions
                                                </td>
                                                <td class=""table-col-permit"">
                                                    <div>");
                                                         // One of five dependents, disabled when p200's value
                                                         // is exactly false. The order across the row is
                                                         // p2100, p2104, p2101, p2102, p2103, which the
                                                         // header columns have to match.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p2100.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p200.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p2104.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p200.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p2101.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p200.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p2102.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p200.value.value == false" }));
            WriteLiteral("</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p2103.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p200.value.value == false" }));
            WriteLiteral(@"</div>
                                                </td>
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
                                        <div class=""col-12 col-md-4"">
                                            ");
                                       // Filter and include-deleted parts share filtersMonitor,
                                       // one filter object for the Monitor views list.
                                       Write(await Html.PartialAsync("Parts/Filters/Filter", new Gallerel.WebClientCore.Models.Parts.Filters.FilterPart() { NgModel = "filtersMonitor" }));
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-md-4 mt-2 mt-sm-0"">
                                            ");
                                       Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new Gallerel.WebClientCore.Models.Parts.Filters.IncludeDeletedPart() { NgModel = "filtersMonitor", DisplayName = "Monitor Views" }));
            WriteLiteral(@"
                                        </div>
                                        <div class=""col-12 col-md-4 mt-2 mt-sm-0 text-right"">
                                            <button class=""btn btn-secondary"" ng-click=""openEditMonitorViews()""><i class=""fas fa-fw fa-gear""></i> Edit</button>
                                        </div>
                                    </div>
                                </div>
                                ");
                           Write(await Html.PartialAsync("Parts/PermissionsPart", new Gallerel.WebClientCore.Models.Parts.PermissionsPart() { ViewType = Gallerel.Libraries.Model.Config.MessageViewType.Monitoring }));
            WriteLiteral("\r\n                            </div>\r\n                        </div>\r\n");
                    }
                    // C4 pane, under the same check as its tab link and modal. The header has four
                    // columns, and each body row fills four cells. All four global permits are
                    // disabled when p300, the access permit set in the Repository tab, is false.
                    // p5600, p5601 and p551 are also disabled when p550 is false.
                    if (Html.IsPartActive(GallerelFeatures.Mapify))
                    {
            WriteLiteral(@"                        <div id=""c4TabContent"" class=""tab-pane"">
                            <div class=""card mb-3"" id=""accordionGlobalC4DiagramSets"">
                                <div class=""card-header"">
                                    <a data-toggle=""collapse"" data-parent=""#accordionGlobalC4DiagramSets"" href=""#globalC4DiagramSets"">
                                        <i class=""fas fa-fw fa-globe""></i> Global permissions
                                        <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                                    </a>
                                </div>
                                <div class=""collapse show"" id=""globalC4DiagramSets"" style=""height:auto;"">
                                    <div class=""table-responsive"">
                                        <table class=""table table-sm table-hover border-bottom m-0"">
                                            <thead>
                                                <tr>
            ");
            WriteLiteral(@"                                        <th>Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-access.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-create.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-modify.html'""></th>
                                                </tr>
                                            </thead>
                                            <tbody>
                                                <tr>
                                                    <td>
                                                        C4 Diagram Sets
                                                    </td>
                                ");
            WriteLiteral("                    <td class=\"table-col-permit\">\r\n                                                        <div>");
                                                         // p550 depends only on p300 and is the gate for the
                                                         // other C4 permits in this table.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p550.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false" }));
            WriteLiteral("</div>\r\n                                                    </td>\r\n                                                    <td class=\"table-col-permit\">\r\n                                                        <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p5600.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false || staticPermissions.p550.value.value == false" }));
            WriteLiteral("</div>\r\n                                                    </td>\r\n                                                    <td class=\"table-col-permit\">\r\n                                                        <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p5601.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false || staticPermissions.p550.value.value == false" }));
            WriteLiteral("</div>\r\n                                                    </td>\r\n                                                </tr>\r\n                                                <tr>\r\n                                                    <td>\r\n                                                        Logging\r\n                                                    </td>\r\n                                                    <td class=\"table-col-permit\">\r\n                                                        <div>");
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p551.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false || staticPermissions.p550.value.value == false" }));
            WriteLiteral(@"</div>
                                                    </td>
                                                    <td colspan=""2""></td>
                                                </tr>
                                            </tbody>
                                        </table>
                                    </div>
                                </div>
                            </div>
                            <div class=""card"">
                                <div class=""card-header"">
                                    <i class=""far fa-fw fa-chart-diagram""></i> C4 Diagram Sets
                                </div>
                                    <div class=""p-3 bg-dark"">
                                        <div class=""row justify-content-lg-end"">
                                            <div class=""col-12 col-md-4 mt-2 mt-sm-0 text-right"">
                                                <button class=""btn btn-secondary"" ng-click=""openEditC4DiagramSets()""");
            // The list area has three states. A spinner shows while tableControlC4.loading is
            // true. An empty message shows once the list has loaded with zero items. The table
            // shows when loading is done and at least one item exists. When the list is neither
            // loading nor loaded and has no items, none of the three shows.
            WriteLiteral(@"><i class=""fas fa-fw fa-gear""></i> Edit</button>
                                            </div>
                                        </div>
                                    </div>
                                    <div class=""p-3 text-center ng-hide"" ng-show=""tableControlC4.loading"">
                                    <i class=""far fa-spin fa-circle-notch""></i> Loading&hellip;
                                </div>
                                <div class=""p-3 text-center text-muted ng-hide"" ng-show=""tableControlC4.loaded && !tableControlC4.loading && tableControlC4.items.length === 0"">
                                    <i class=""far fa-fw fa-inbox""></i> No C4 Diagram Sets are assigned to this role.
                                </div>
                                <div class=""ng-hide"" ng-show=""!tableControlC4.loading && tableControlC4.items.length > 0"">
                                    <table class=""table table-sm table-hover border-bottom m-0"">
                        ");
            // One row for each assigned set, ordered by Name. Each row shows the set's p560 and
            // p5601 values, with an icon from nPermissions.getIcon next to each display name.
            WriteLiteral(@"                <thead>
                                            <tr>
                                                <th>Name</th>
                                                <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-access.html'""></th>
                                                <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-modify.html'""></th>
                                            </tr>
                                        </thead>
                                        <tbody>
                                            <tr ng-repeat=""set in tableControlC4.items | orderBy:'Name'"">
                                                <td><i class=""far fa-fw fa-chart-diagram""></i> {{set.Name}}</td>
                                                <td class=""table-col-permit"">
                                                    <div><span class=""d-inline mr-1"" ng-bind-html=""nPermissions.getIcon(set.p560.value.value)""></span>{");
            // The previous literal ended with a single brace, and this one begins with another.
            // Together they write {{set.p560.value.displayName}} as one AngularJS binding in the
            // output.
            WriteLiteral("{set.p560.value.displayName}}</div>\r\n                                                </td>\r\n                                                <td class=\"table-col-permit\">\r\n                                                    <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(set.p5601.value.value)\"></span>{{set.p5601.value.displayName}}</div>\r\n                                                </td>\r\n                                            </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n");
                    }
                    // Repository pane, behind the same IsEnabled gate as its tab link. It holds
                    // one four-column table. The access row comes first, followed by sections for
                    // the repository types and, optionally, articles.
                    if (_activePartsSettings.Helper.IsEnabled(GallerelFeatures.Repository))
                    {
            WriteLiteral(@"                        <div id=""permissions-repository-tab"" class=""tab-pane"">
                            <div class=""card mb-3"" id=""accordionGlobalRepository"">
                                <div class=""card-header"">
                                    <a data-toggle=""collapse"" data-parent=""#accordionGlobalRepository"" href=""#globalRepository"">
                                        <i class=""fas fa-fw fa-globe""></i> Global permissions
                                        <div class=""accordion-icon""><i class=""accordion-close fas fa-fw fa-chevron-right""></i><i class=""accordion-open fas fa-fw fa-chevron-down""></i></div>
                                    </a>
                                </div>
                                <div class=""collapse show"" id=""globalRepository"" style=""height:auto;"">
                                    <div class=""table-responsive"">
                                        <table class=""table table-sm table-hover border-bottom m-0"">
                                            <thead>
                                                <tr>
            ");
            WriteLiteral(@"                                        <th title=""Repository entities that can be governed by this role. Permissions on child entities are effective only when Repository Access is allowed."">Name</th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-access.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-create.html'""></th>
                                                    <th class=""table-col-permit"" ng-include=""'permissions-table/col-repository-modify.html'""></th>
                                                </tr>
                                            </thead>
                                            <tbody>
                                                <tr>
                                                    <td class=""bg-light font-weight-bold"" colspan=""4"">
                                                        <i class=""fal fa-fw fa-sitemap""></i> Repository
     ");
            WriteLiteral(@"                                               </td>
                                                </tr>
                                                <tr>
                                                    <td class=""pl-2"" title=""Top-level access to Repository pages and data for this role. Without access, inherited child permissions do not grant entry."">
                                                        Access
                                                    </td>
                                                    <td class=""table-col-permit"">
                                                        <div>");
                                                         // Repository access permit p300. It has no Disabled
                                                         // expression. The C4 global permits above are
                                                         // disabled when its value is false.
                                                         Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p300.value", SelectDirector="selectDirectorPermits", IconHelper="nPermissions", Placeholder = "Set permit", AppendTo = "body" }));
            WriteLiteral("</div>\r\n                                                    </td>\r\n                                                    <td colspan=\"2\"></td>\r\n                                                </tr>\r\n");
                                                    // Writes one heading row and one global permission
                                                    // part for each repository type that
                                                    // OrderedActiveParts returns for the scoped
                                                    // settings, in that order. ConfidentialContent is
                                                    // skipped here.
                                                    foreach (var repoType in Html.OrderedActiveParts(_scopedSettings.Settings))
                                                    {
                                                        if(repoType != Gallerel.Libraries.Model.Config.RepositoryTypes.ConfidentialContent)
                                                        {
            WriteLiteral("                                                    <tr>\r\n                                                        <td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\">\r\n                                                            <i");
            // Builds the icon's class from three pieces, matching the count argument 3: far, fa-fw
            // and the class text that Html.GetIcon returns for the type.
            BeginWriteAttribute("class", " class=\"", 40962, "\"", 41009, 3);
            WriteAttributeValue("", 40970, "far", 40970, 3, true);
            WriteAttributeValue(" ", 40973, "fa-fw", 40974, 6, true);
WriteAttributeValue(" ", 40979, Html.GetIcon(repoType), 40980, 29, false);
            EndWriteAttribute();
            WriteLiteral("></i>\r\n                                                            ");
                                                       Write(Html.GetDisplayName(repoType));
            WriteLiteral("\r\n                                                        </td>\r\n                                                    </tr>\r\n");
                                                            // Every case assigns objectType and the default
                                                            // throws, so the variable is definitely assigned
                                                            // before the partial call. If OrderedActiveParts
                                                            // returns a type that no case lists,
                                                            // NotImplementedException is thrown and the rest of
                                                            // the page is not rendered.
                                                            Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes objectType;
                                                            switch (repoType)
                                                            {
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.TradingPartner:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryTradingPartnerGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.IntegrationType:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryIntegrationTypeGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.Service:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryServiceGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.DiagramSet:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryDiagramSetGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.EndPoint:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryEndpointGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.Metadata:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryMetadataGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.TransportType:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryTransportTypeGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.CustomField:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryCustomFieldGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.File:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryFileGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.ConfidentialContent:
                                                                    objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryConfidentialContentGlobal;
                                                                    break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.Integration: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_Integrations; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.System: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_Systems; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.Contract: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_Contracts; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.MessageType: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_MessageTypes; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.BPM: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_BPMs; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.Domain: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_Domains; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.Map: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_Maps; break;
                                                                case Gallerel.Libraries.Model.Config.RepositoryTypes.C4Diagram: objectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.Repository_C4DiagramSets; break;
                                                                default:
                                                                    throw new NotImplementedException("Unknown repository type");
                                                            }

                                                            // Writes the permission rows for the mapped object
                                                            // type into the current tbody. The part receives
                                                            // only BaseObjectType.
                                                            Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart() { BaseObjectType = objectType }));
                                                        }
                                                    }
                                                     // Everything in this block depends on the
                                                     // RepositoryArticles part. That covers the Articles
                                                     // rows, the optional Custom Fields rows and the
                                                     // Custom Metadata rows, so without that part none of
                                                     // the three appear.
                                                     if (Html.IsPartActive(Gallerel.Libraries.Models.Generic.ProductSecurity.IntegrationManager.IntegrationManagerLight.RepositoryArticles))
                                                     {
            WriteLiteral("                                                    <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i class=\"fal fa-fw fa-newspaper\"></i> Articles</td></tr>\r\n");
                                                    Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart() { BaseObjectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryArticleGlobal }));
                                                         // ViewBag.DisableCustomFields is negated through
                                                         // dynamic binding, so it has to hold a bool. Custom
                                                         // Fields rows appear only when it is false.
                                                         if (!ViewBag.DisableCustomFields)
                                                         {
            WriteLiteral("                                                        <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i class=\"far fa-fw fa-paint-roller\"></i> Custom Fields</td></tr>\r\n");
                                                        Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart() { BaseObjectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryConfidentialCustomFieldGlobal }));
                                                         }
            WriteLiteral("                                                    <tr><td class=\"bg-light pl-3 font-weight-bold\" colspan=\"4\"><i class=\"far fa-fw fa-tags\"></i> Custom Metadata</td></tr>\r\n");
                                                    Write(await Html.PartialAsync("Parts/PermissionsRepositoryGlobalPart", new Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart() { BaseObjectType = Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.RepositoryMetadataCustomFieldGlobal }));
                                                     }
            // Closes the repository tbody, table and card, and then the pane's div.
            WriteLiteral(@"                                            </tbody>
                                        </table>
                                    </div>
                                </div>
                            </div>
");
            WriteLiteral("                        </div>\r\n");
                    }
            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n\r\n    ");
// Footer outside the tab card. CloseLink is the server-computed URL of the Admin controller's
// Roles action. The part receives roleAvailable || addRole as its show expression, the same one
// the card uses, and !roleAvailable && !addRole as the missing case.
Write(await Html.PartialAsync("Panels/Footers/SaveAndCloseWithDeleteAndRestorePanel", new Gallerel.WebClientCore.Models.Panels.Footers.SaveAndCloseWithDeleteAndRestorePanel() { CloseLink = Url.Action("Roles", "Admin"), ModelName = "role", NgIsAdd = "addRole" , NgShow = "roleAvailable || addRole" , NgMissing = "!roleAvailable && !addRole" }));
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Injected when the page is activated. Its Authenticationtype decides the init flag and
        /// the side cards. IOptionsSnapshot values are computed once per request scope, so changed
        /// configuration is seen from the next request on.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.Extensions.Options.IOptionsSnapshot<Gallerel.Libraries.AspNetCore.SettingsModels.ServicesSettingsModel> _servicesSettingsModelSnapshot { get; private set; } = default!;
        /// <summary>
        /// Helper.IsEnabled on these settings gates only the Repository tab and pane. The other
        /// optional sections go through Html.IsPartActive.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.WebClientCore.DependencyInjection.DependencyInjectionExtensions.ActivePartsSettings _activePartsSettings { get; private set; } = default!;
        /// <summary>
        /// Settings from this object go to OrderedActiveParts, which decides which repository
        /// types, and in what order, get sections in the Repository pane.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        /// <summary>
        /// Used only to compute the footer's CloseLink.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Renders every partial and also supplies the feature checks, repository icons, display
        /// names and ordered repository types that this page relies on.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
