/*
 * Renders a modal dialog for picking a Service, with one tab for adding a new Service and one tab
 * listing existing Services in an AngularJS table. The server side only emits markup and attribute
 * expressions. Model values such as JSManager and ModalId are spliced into Angular attributes and
 * element ids. Permission checks decide whether names become links, and a feature check adds icon
 * spans. All filtering, paging, selection and saving happen in the client controller named in the
 * outer div. The tag helper fields below are shared by the two anchor renderings inside
 * ExecuteAsync and are reused one after the other, never nested. When Model is null, only the
 * leading HTML comment is written.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.AspNetCore.Mvc.TagHelpers;
    using global::Gallerel.Libraries.Model.Config.Permissions;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.Models.Parts;
    using global::Gallerel.WebClientCore.Models.Parts.Filters;
    using global::Gallerel.WebClientCore.Models.Parts.Tables;

    #line default
    #line hidden
    #nullable restore
    /// <summary>
    /// Razor page typed to SelectServiceModal. The Identifier metadata is the view path the view
    /// engine uses to find this class when the partial or view is requested.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/Repository/SelectServiceModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_Repository_SelectServiceModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.SelectServiceModal>
    {
        /// <summary>
        /// Static href for the Service name link. HtmlString keeps the braces unencoded, so
        /// AngularJS can interpolate {{item.ServiceId}} in the browser. UrlResolutionTagHelper
        /// expands the leading ~ to the application base path: with base "/app" it yields
        /// "/app/Repository/Service/{{item.ServiceId}}", which Angular then turns into, say,
        /// "/app/Repository/Service/42".
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_0 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/Service/{{item.ServiceId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Same pattern as the Service link but for the owning System. The client fills
        /// {{item.System.SystemId}}, and the link is only rendered inside the System cell, which
        /// itself appears only when item.System is not null.
        /// </summary>
        private static readonly global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute __tagHelperAttribute_1 = new global::Microsoft.AspNetCore.Razor.TagHelpers.TagHelperAttribute("href", new global::Microsoft.AspNetCore.Html.HtmlString("~/Repository/System/{{item.System.SystemId}}"), global::Microsoft.AspNetCore.Razor.TagHelpers.HtmlAttributeValueStyle.DoubleQuotes);
        /// <summary>
        /// Holds the execution context of the anchor tag helper currently being rendered. Begin
        /// assigns it and End replaces it, so it is only meaningful between those two calls.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperExecutionContext __tagHelperExecutionContext = null!;
        private string __tagHelperStringValueBuffer = null!;
        /// <summary>
        /// Runs every tag helper added to the current context; here that is only the URL resolution
        /// helper.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner __tagHelperRunner = new global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperRunner();
        /// <summary>
        /// Backing field for the lazily created scope manager; it stays null when the page never
        /// renders a permitted link.
        /// </summary>
        private global::Microsoft.AspNetCore.Razor.Runtime.TagHelpers.TagHelperScopeManager __backed__tagHelperScopeManager = null;
        /// <summary>
        /// Creates the scope manager on first use and wires it to the page's writing-scope
        /// callbacks, so tag helper bodies can be buffered instead of written straight into the
        /// response.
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
        /// Reassigned from CreateTagHelper for each link, so the two anchors never share helper
        /// state.
        /// </summary>
        private global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper;
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole modal in document order. Each Write or WriteLiteral appends to the page
        /// output, so reordering statements reorders the HTML. Partials are awaited one by one, so
        /// their markup lands exactly where the call sits.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<!-- MODAL SELECT SERVICE -->\r\n");
#nullable restore
#line 2 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
 // A null model produces no dialog at all. Callers must supply a model for the modal to exist in
 // the page.
 if (Model != null){

#line default
#line hidden
#nullable disable
            WriteLiteral("    <div ng-controller=\"selectServiceModalController\"");
            // Opens the ng-init attribute and declares 13 value parts. That count must match the
            // WriteAttributeValue calls up to EndWriteAttribute. Together they build a JavaScript
            // call: with JSManager "vm", ModalId "selSvc", FiltersDisabled true and the toggle
            // permission granted, the value is vm.setModal(init('selSvc',vm,true,true)), with line
            // breaks between the pieces.
            BeginWriteAttribute("ng-init", " \r\n\t\t ng-init=\"", 172, "\"", 611, 13);
#nullable restore
#line 4 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
// Non-literal parts such as this one (last argument false) are HTML-encoded when written; literal
// parts like ".setModal(" go out unchanged.
WriteAttributeValue("\r\n            ", 187, Model.JSManager, 201, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 219, ".setModal(", 219, 10, true);
            WriteAttributeValue("\r\n                ", 229, "init(", 247, 23, true);
            // The quote opens a JavaScript string literal around ModalId. The matching closing
            // quote and the comma come from the literal two calls later.
            WriteAttributeValue("\r\n                    ", 252, "\'", 274, 23, true);
#nullable restore
#line 7 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 275, Model.ModalId, 275, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 291, "\',", 291, 2, true);
            // JSManager appears a second time as a bare identifier, passing the manager object
            // itself into init.
            WriteAttributeValue("\r\n                    ", 293, Model.JSManager, 315, 18, false);
            WriteAttributeValue("", 333, ",", 333, 1, true);
            // bool.ToString gives "True" or "False". Lower-casing turns it into the JavaScript
            // literals true or false, which Angular's expression parser accepts.
            WriteAttributeValue("\r\n                    ", 334, Model.FiltersDisabled.ToString().ToLower(), 356, 45, false);
            WriteAttributeValue("", 401, ",", 401, 1, true);
#nullable restore
#line 10 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
// The permission result becomes the fourth init argument as a JavaScript boolean. This permission
// is checked against the injected scoped settings, like the link checks further down.
WriteAttributeValue(" \r\n                    ", 402, Html.IsPermitted(PermissionObjectTypes.System_MenuItem_Feature_Toggle, _scopedSettings.Settings) ? "true" : "false", 425, 152, false);

#line default
#line hidden
#nullable disable
            // These two parentheses close init( and setModal( in that order; removing either
            // leaves an unparsable ng-init expression.
            WriteAttributeValue("\r\n                ", 577, ")", 595, 19, true);
            WriteAttributeValue("\r\n            ", 596, ")", 610, 15, true);
            EndWriteAttribute();
            // Closes the controller div's start tag and opens the modal element. Its id comes from
            // ModalId, so several instances of this modal on one page need distinct ModalId
            // values.
            WriteLiteral(">\r\n        <div class=\"modal\"");
            BeginWriteAttribute("id", " id=\"", 641, "\"", 660, 1);
#nullable restore
#line 12 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 646, Model.ModalId, 646, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            // modal.isMaximized lives on the Angular scope. It switches the dialog between the
            // fullscreen and non-fullscreen classes without any server round trip.
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\" tabindex=\"-1\" role=\"dialog\"");
            // aria-labelledby also takes ModalId, the same value written as the dialog's id.
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 785, "\"", 817, 1);
#nullable restore
#line 12 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 803, Model.ModalId, 803, 14, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" >\r\n            <div class=\"modal-dialog modal-xl\">\r\n                <div class=\"modal-content\">\r\n                    ");
#nullable restore
#line 15 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
               // The header partial gets the full SelectServiceModal, so it can read the same
               // ModalId and JSManager the dialog uses.
               Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                    <div class=\"modal-body\">\r\n\r\n                        ");
#nullable restore
#line 18 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                   // The message panel is bound to the client-side "apiCalls" object, separate
                   // from the "tableData" panel used for the list further down.
                   Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        <div>\r\n                            <div class=\"card\">\r\n                                <div class=\"card-header\">\r\n                                    <nav>\r\n                                        <div class=\"nav nav-tabs card-header-tabs\">\r\n                                            <a class=\"nav-item nav-link\" data-toggle=\"tab\"");
            // Tab link href is "#" + ModalId + "add-tab" with no separator: ModalId "selSvc" gives
            // "#selSvcadd-tab". Bootstrap's data-toggle="tab" finds the pane by this selector, so
            // it must stay identical to the pane id written later.
            BeginWriteAttribute("href", " href=\"", 1568, "\"", 1599, 3);
            WriteAttributeValue("", 1575, "#", 1575, 1, true);
#nullable restore
#line 24 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 1576, Model.ModalId, 1576, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1592, "add-tab", 1592, 7, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-plus\"></i> Add Service</a>\r\n                                            <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            // Link to the select tab. It carries the active styling, and its pane is written with
            // class active, so the list of existing Services is what opens first.
            BeginWriteAttribute("href", " href=\"", 1757, "\"", 1791, 3);
            WriteAttributeValue("", 1764, "#", 1764, 1, true);
#nullable restore
#line 25 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 1765, Model.ModalId, 1765, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1781, "select-tab", 1781, 10, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-clipboard-list\"></i> Select existing Service</a>\r\n                                        </div>\r\n                                    </nav>\r\n                                </div>\r\n                                <div class=\"tab-content\">\r\n                                    <div");
            // Pane id built from the same two pieces as the add-tab link href; both must change
            // together.
            BeginWriteAttribute("id", " id=\"", 2097, "\"", 2125, 2);
#nullable restore
#line 29 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 2102, Model.ModalId, 2102, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2118, "add-tab", 2118, 7, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\">\r\n                                        <div class=\"card-body\">\r\n                                            ");
#nullable restore
#line 31 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                       // The add form partial gets the model plus a copied
                                       // ViewData that also carries BaseId (the ModalId, giving
                                       // its element ids a unique prefix) and
                                       // ShowEditRepositoryItems. The copy keeps these two entries
                                       // out of this page's own ViewData.
                                       Write(await Html.PartialAsync("Parts/ServiceMainPart", Model, new global::Microsoft.AspNetCore.Mvc.ViewFeatures.ViewDataDictionary(ViewData){
                                            {"BaseId", Model.ModalId},
                                            {"ShowEditRepositoryItems", true}
                                        }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                        </div>
                                    </div>
                                    <div");
            // Id of the select pane; it pairs with the "select-tab" link href in the same way the
            // add pane pairs with its link.
            BeginWriteAttribute("id", " id=\"", 2553, "\"", 2584, 2);
#nullable restore
#line 36 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 2558, Model.ModalId, 2558, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2574, "select-tab", 2574, 10, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\">\r\n\r\n                                        <div class=\"p-3 bg-dark\">\r\n                                            <div class=\"row justify-content-between\">\r\n                                                <div class=\"col-12 col-sm-6 col-lg-4\">\r\n                                                    ");
#nullable restore
#line 41 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                               // All four filter partials bind to the same object,
                                               // tableControl.table.all.filters. Any filter change
                                               // edits the one object the table reads its filters
                                               // from.
                                               Write(await Html.PartialAsync("Parts/Filters/Filter", new FilterPart() { NgModel = "tableControl.table.all.filters" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                </div>
                                                <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                                    ");
#nullable restore
#line 44 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                               // The direction filter uses the
                                               // "selectDirectorDirections" director. Its disabled
                                               // flag lives on that director, and directionHelper
                                               // supplies the icons that the table's direction
                                               // column also uses.
                                               Write(await Html.PartialAsync("Parts/Filters/Direction", new DirectionPart() { NgModel = "tableControl.table.all.filters", SelectDirector = "selectDirectorDirections", IconHelper = "directionHelper", DisabledParameter = "selectDirectorDirections.disabled" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                </div>
                                                <div class=""col-12 col-sm-6 col-lg-4 mt-2 mt-sm-0"">
                                                    ");
#nullable restore
#line 47 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                               // System filter bound to the "selectDirectorSystems"
                                               // director, with its disabled flag taken from that
                                               // director as well.
                                               Write(await Html.PartialAsync("Parts/Filters/System", new SystemPart() { NgModel = "tableControl.table.all.filters", SelectDirector = "selectDirectorSystems", DisabledParameter = "selectDirectorSystems.disabled" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                </div>
                                                <div class=""col-12 col-sm-6 col-lg-4 mt-2"">
                                                    ");
#nullable restore
#line 50 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                               // Sets filters.includeDeleted. The table's
                                               // Deleted/Available column has ng-if on that same
                                               // flag, so the column appears only while deleted
                                               // Services are included.
                                               Write(await Html.PartialAsync("Parts/Filters/IncludeDeleted", new IncludeDeletedPart() { NgModel = "tableControl.table.all.filters", DisplayName = "Services" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                                </div>
                                            </div>
                                        </div>

                                        ");
#nullable restore
#line 55 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                   // Loading and error panel for the table data. It is told which
                                   // scope variable holds the item count, so it can report how
                                   // many items are loading.
                                   Write(await Html.PartialAsync("Panels/ApiMessageTablePanel", new ApiMessagePanel() { JSManager = "tableData", ShowLoadingNumberOfItemsVariable= "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            // The table stays hidden until showCount is above zero. Rows come from ng-table's
            // $data, and an occupied item gets a highlighted row. This markup is written in three
            // consecutive literals that break mid-word; the output is plain concatenation, so
            // where the splits fall does not matter.
            WriteLiteral(@"

                                    <div class=""ng-hide"" ng-show=""tableControl.table.all.showCount > 0"">
                                        <div class=""table-responsive"">
                                            <table ng-table=""tableControl.table.all.ngTable"" class=""table table-sm table-hover border-bottom"" template-pagination=""custom-ng-table/pager-card.html"">
                                                <tbody>
                                                    <tr ng-repeat=""item in $data"" ng-class=""{'bg-secondary':item.occupied}"">
                                                        <td data-title=""''"" ng-if=""tableControl.table.all.filters.includeDeleted"" sortable=""'IsDeleted'"" class=""table-col-deleted"">
                                                            <span class=""badge badge-danger"" ng-show=""item.IsDeleted"" title=""This Service is deleted""><i class=""fal fa-fw fa-trash-can""></i> Deleted</span>
                                                            <span class=""ba");
            // The checkbox column is removed when disableCheckboxes is set. An occupied item shows
            // a check icon in place of the checkbox, and its input is also disabled, so it cannot
            // be picked twice.
            WriteLiteral(@"dge badge-success"" ng-show=""!item.IsDeleted"" title=""This Service is available""><i class=""far fa-fw fa-check""></i> Available</span>
                                                        </td>
                                                        <td class=""table-col-checkbox"" header-class=""'table-col-checkbox'"" ng-if=""!disableCheckboxes"">
                                                            <div title=""This Service is already in use"" class=""text-success text-left"" ng-show=""item.occupied""><i class=""far fa-fw fa-clipboard-check""></i></div>
                                                            <div class=""custom-control custom-checkbox custom-success-checkbox-light"" ng-hide=""item.occupied"">
                                                                <input class=""custom-control-input"" id=""selectServicesTableChecked_{{$index}}"" name=""selectServicesTableChecked_{{$index}}"" ng-model=""item.checked"" type=""checkbox"" ng-change=""tableControl.checkboxChange(item, false)"" ng-disabled=""item.occupie");
            // Checkbox id and name use $index, which repeats across table pages but is unique
            // among the rows rendered at one time. The label's for attribute must use the same
            // pattern, or clicking the styled box does nothing.
            WriteLiteral(@"d"" />
                                                                <label class=""custom-control-label"" for=""selectServicesTableChecked_{{$index}}""></label>
                                                            </div>
                                                        </td>
                                                        <td class=""table-col-direction"" header-class=""'table-col-direction'"" sortable=""'Direction'"">
                                                            <div><span ng-bind-html=""directionHelper.getIcon(item.Direction)""></span></div>
                                                        </td>
                                                        <td data-title=""'Name'"" sortable=""'Name'"" class=""break-word"">
");
#nullable restore
#line 83 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                             // The component type icon span is only emitted when
                                                             // this feature part is active. On the client it is
                                                             // further limited to items that carry an icon
                                                             // reference.
                                                             if (Html.IsPartActive(GallerelFeatures.Mapify))
                                                             {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                                <span ng-if=\"item.ComponentTypeIconReference || item.IconReference\" class=\"d-inline-block mr-1 align-middle\" title=\"{{item.ComponentTypeName}}\">\r\n                                                                    <component-type-icon type=\"item\" size=\"16\"></component-type-icon>\r\n                                                                </span>\r\n");
#nullable restore
#line 88 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                             }

#line default
#line hidden
#nullable disable
#nullable restore
#line 89 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                              // Users with Service menu permission get the name as
                                                              // a link to the Service page. Everyone else gets
                                                              // plain text.
                                                              if (Html.IsPermitted(PermissionObjectTypes.System_MenuItem_Repository_Services, _scopedSettings.Settings))
                                                             {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                                ");
            // Starts a tag helper scope for an anchor whose body callback writes the Angular
            // expression {{item.Name}}. The callback runs later, only when the output content is
            // requested.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "57555eaccb59109a46bfa4d95c191eea477567b4931fa44499ed9673e564395321165", async() => {
                WriteLiteral("{{item.Name}}");
            }
            );
            // A fresh URL resolution helper is created and added before the href attribute, so the
            // runner sees both when it executes.
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_0);
            // Running the helper rewrites the ~ in the href to an absolute application path.
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            // If no helper replaced the anchor's content, SetOutputContentAsync runs the body
            // callback to fill it. Without this step the link would be empty.
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            // End pops this scope and returns the outer context. It must follow the Write, since
            // after End the field no longer refers to this anchor.
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 90 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                             }
                                                             else
                                                             {

#line default
#line hidden
#nullable disable
            // Same name without a link, still interpolated by Angular on the client.
            WriteLiteral("                                                                <span>{{item.Name}}</span>\r\n");
#nullable restore
#line 93 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                             }

#line default
#line hidden
#nullable disable
            // The System cell renders only when item.System is present, which keeps the
            // item.System.* bindings below from being evaluated for Services that have no System.
            // A deleted System gets a warning badge rather than being hidden.
            WriteLiteral("                                                        </td>\r\n                                                        <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                                                            <div valrito-read-more valrito-text=\"{{item.Description}}\"></div>\r\n                                                        </td>\r\n                                                        <td data-title=\"\'System\'\" sortable=\"\'System.Name\'\" class=\"break-word\">\r\n                                                            <div ng-if=\"item.System!=null\" title=\"System of the Service\">\r\n                                                                <span class=\"badge badge-warning\" ng-show=\"item.System.IsDeleted\" title=\"This System is deleted\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> Deleted</span>\r\n");
#nullable restore
#line 101 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                                 // Same feature gate as for the Service icon, this
                                                                 // time reading the icon fields from item.System.
                                                                 if (Html.IsPartActive(GallerelFeatures.Mapify))
                                                                 {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                                    <span ng-if=\"item.System.ComponentTypeIconReference || item.System.IconReference\" class=\"d-inline-block mr-1 align-middle\" title=\"{{item.System.ComponentTypeName}}\">\r\n                                                                        <component-type-icon type=\"item.System\" size=\"16\"></component-type-icon>\r\n                                                                    </span>\r\n");
#nullable restore
#line 106 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                                 }

#line default
#line hidden
#nullable disable
#nullable restore
#line 107 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                                  // A separate permission, for the Systems menu,
                                                                  // decides whether the System name is a link. A user
                                                                  // may therefore see a linked Service name next to a
                                                                  // plain System name, or the other way round.
                                                                  if (Html.IsPermitted(PermissionObjectTypes.System_MenuItem_Repository_Systems, _scopedSettings.Settings))
                                                                 {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                                    ");
            // Same Begin, Add, Run, Write, End sequence as the Service link, with the System href
            // attribute and a {{item.System.Name}} body.
            __tagHelperExecutionContext = __tagHelperScopeManager.Begin("a", global::Microsoft.AspNetCore.Razor.TagHelpers.TagMode.StartTagAndEndTag, "57555eaccb59109a46bfa4d95c191eea477567b4931fa44499ed9673e564395325502", async() => {
                WriteLiteral("{{item.System.Name}}");
            }
            );
            __Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper = CreateTagHelper<global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers.UrlResolutionTagHelper>();
            __tagHelperExecutionContext.Add(__Microsoft_AspNetCore_Mvc_Razor_TagHelpers_UrlResolutionTagHelper);
            __tagHelperExecutionContext.AddHtmlAttribute(__tagHelperAttribute_1);
            await __tagHelperRunner.RunAsync(__tagHelperExecutionContext);
            if (!__tagHelperExecutionContext.Output.IsContentModified)
            {
                await __tagHelperExecutionContext.SetOutputContentAsync();
            }
            Write(__tagHelperExecutionContext.Output);
            __tagHelperExecutionContext = __tagHelperScopeManager.End();
            WriteLiteral("\r\n");
#nullable restore
#line 108 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                                 }
                                                                 else
                                                                 {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                                                    <span>{{item.System.Name}}</span>\r\n");
#nullable restore
#line 111 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                                                 }

#line default
#line hidden
#nullable disable
            // The per-row Use button is hidden for occupied items and hands the row item to
            // saveWithUseButton on the controller.
            WriteLiteral(@"                                                            </div>
                                                        </td>

                                                        <td class=""table-col-action text-right align-middle pr-3 "">
                                                            <button class=""btn btn-success btn-xs"" ng-hide=""item.occupied"" ng-click=""saveWithUseButton(item)""><i class=""fas fa-fw fa-check""></i> Use</button>
                                                        </td>
                                                    </tr>
                                                </tbody>
                                            </table>
                                        </div>
                                        <div class=""pl-2"">
                                            ");
#nullable restore
#line 122 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                       // Pagination summary labelled with "Service", bound to the
                                       // same ngTable and pagination state as the table above.
                                       Write(await Html.PartialAsync("Parts/Tables/TablePaginationCount", new TablePaginationCountPart("Service") { NgModel = "tableControl.table.all.pagination", NgTable = "tableControl.table.all.ngTable" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        </div>\r\n                                    </div>\r\n                                        ");
#nullable restore
#line 126 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
                                   // No-results panel reading the same showCount variable that
                                   // hides the table. It sits outside the ng-show block, so it can
                                   // appear exactly when the table does not.
                                   Write(await Html.PartialAsync("Parts/TableNoResults", new TableNoResultsPart() { NgModel = "tableData", DisplayName = "Services", Id = "services", NumberOfItems = "tableControl.table.all.showCount" }));

#line default
#line hidden
#nullable disable
            WriteLiteral(@"
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>
                    <div class=""modal-footer"">
                        <div class=""btn-group"">
                            <button");
            // The "Add & Use" button appears only when the manager's selectMode is 1. With
            // JSManager "vm" the expression is vm.selectMode===1. It stays disabled while
            // settingsPristine is true, so the add form must be changed first.
            BeginWriteAttribute("ng-if", " ng-if=\"", 13577, "\"", 13618, 2);
#nullable restore
#line 138 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 13585, Model.JSManager, 13585, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 13603, ".selectMode===1", 13603, 15, true);
            EndWriteAttribute();
            WriteLiteral(" ng-disabled=\"settingsPristine === true\" class=\"btn btn-success\" ng-click=\"saveAndClose()\"><i class=\"fas fa-fw fa-check\"></i> Add &amp; Use</button>\r\n                            <button");
            // The multi-select "Use" button needs selectMode 2 and enabled checkboxes. The space
            // prefixes on the following parts produce "vm.selectMode===2 && !disableCheckboxes"
            // for JSManager "vm".
            BeginWriteAttribute("ng-if", " ng-if=\"", 13804, "\"", 13867, 4);
#nullable restore
#line 139 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 13812, Model.JSManager, 13812, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 13830, ".selectMode===2", 13830, 15, true);
            WriteAttributeValue(" ", 13845, "&&", 13846, 3, true);
            WriteAttributeValue(" ", 13848, "!disableCheckboxes", 13849, 19, true);
            EndWriteAttribute();
            // Disables that button while the manager has no selection: for "vm" the value is
            // "vm.items.selected === null". Both footer buttons call saveAndClose, while Cancel
            // only closes the modal.
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 13868, "\"", 13924, 4);
#nullable restore
#line 139 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
WriteAttributeValue("", 13882, Model.JSManager, 13882, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 13900, ".items.selected", 13900, 15, true);
            WriteAttributeValue(" ", 13915, "===", 13916, 4, true);
            WriteAttributeValue(" ", 13919, "null", 13920, 5, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"btn btn-success rounded-left\" ng-click=\"saveAndClose()\"><i class=\"fas fa-fw fa-check\"></i> Use</button>\r\n                            <button class=\"btn btn-primary\" ng-click=\"modal.close()\"><i class=\"fas fa-fw fa-times\"></i> Cancel</button>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n");
#nullable restore
#line 145 "C:\_git\Gallerel\WebClientCore\Views\Shared\Modals\Repository\SelectServiceModal.cshtml"
}

#line default
#line hidden
#nullable disable
        }
        #pragma warning restore 1998
        /// <summary>
        /// Filled by the view activator before ExecuteAsync runs. The default! initializer only
        /// keeps the compiler quiet until then. These settings are passed to every IsPermitted
        /// check on this page.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        /// <summary>
        /// Typed HTML helper used for all partial rendering and for the permission and feature
        /// checks. The view activator injects it and contextualizes it for the current view before
        /// rendering.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.SelectServiceModal> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
