/*
 * Renders a permissions panel for C4 diagram sets as HTML that AngularJS binds on the client. The
 * model's ReadOnly flag picks, for each global permission cell (p550, p5600, p5601, p551), one of
 * two forms: a plain icon-and-name display or an editable permit dropdown from the
 * "Parts/Select2/Permit" partial. Editable dropdowns bind to staticPermissions.pNNN.value. Each
 * one carries a client-side Disabled expression, so p550 depends on p300, and p5600, p5601 and
 * p551 depend on both p300 and p550. A second card lists per-set permissions from
 * tableControlC4.items, and offers an Edit button only when ReadOnly is false. Output is written
 * in the same order as the calls, so reordering WriteLiteral and Write calls reorders the markup.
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
    #line default
    // Registers the page under this view path, which is how partial lookups such as
    // "Parts/C4SetPermissions" resolve to this class.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/_C4SetPermissions.cshtml")]
    #nullable restore
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts__C4SetPermissions : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.C4SetPermissionsPart>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Builds the whole fragment in one pass, and awaits only when the editable branch renders
        /// a partial. Model must be set before this runs, because every ReadOnly test dereferences
        /// it.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // Opens the global card and its table. The three header cells are filled on the client
            // by ng-include of the access, create and modify column templates. The C4 Diagram Sets
            // row then supplies one permit cell per header, in that order.
            WriteLiteral("<div class=\"card mb-3\" id=\"accordionGlobalC4DiagramSets\">\r\n    <div class=\"card-header\">\r\n        <a data-toggle=\"collapse\" data-parent=\"#accordionGlobalC4DiagramSets\" href=\"#globalC4DiagramSets\">\r\n            <i class=\"fas fa-fw fa-globe\"></i> Global permissions\r\n            <div class=\"accordion-icon\"><i class=\"accordion-close fas fa-fw fa-chevron-right\"></i><i class=\"accordion-open fas fa-fw fa-chevron-down\"></i></div>\r\n        </a>\r\n    </div>\r\n    <div class=\"collapse show\" id=\"globalC4DiagramSets\" style=\"height:auto;\">\r\n        <div class=\"table-responsive\">\r\n            <table class=\"table table-sm table-hover border-bottom m-0\">\r\n                <thead>\r\n                    <tr>\r\n                        <th>Name</th>\r\n                        <th class=\"table-col-permit\" ng-include=\"\'permissions-table/col-repository-access.html\'\"></th>\r\n                        <th class=\"table-col-permit\" ng-include=\"\'permissions-table/col-repository-create.html\'\"></th>\r\n                        <th class=\"table-col-permit\" ng-include=\"\'permissions-table/col-repository-modify.html\'\"></th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody>\r\n                    <tr>\r\n                        <td>\r\n                            C4 Diagram Sets\r\n                        </td>\r\n                        <td class=\"table-col-permit\">\r\n");
            #nullable restore
#line (17,34)-(17,45) 76 "Views/Shared/Parts/_C4SetPermissions.cshtml"
     // Read-only display of p550. The ng-if drops the div entirely when the scope has no p550
     // entry, so a missing permission renders as an empty cell, not as broken bindings.
     if (Model.ReadOnly) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div ng-if=\"staticPermissions.p550!=null\"><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(staticPermissions.p550.value.value)\"></span>{{staticPermissions.p550.value.displayName}}</div>\r\n");
#nullable restore
#line (19,34)-(19,41) 143 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    } else {

#line default
#line hidden
#nullable disable
            // The partial's output is written between this opening div and the closing one, so
            // these three writes must stay together.
            WriteLiteral("                                <div>");
#nullable restore
#line (20,38)-(25,91) 144 "Views/Shared/Parts/_C4SetPermissions.cshtml"
// Every PermitPart field is an Angular expression or option passed as a string and evaluated in
// the browser, not in C#. The dropdown is disabled whenever p300's value is false.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p550.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line (26,34)-(26,42) 289 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Closes the access cell and opens the create cell.
            WriteLiteral("                        </td>\r\n                        <td class=\"table-col-permit\">\r\n");
#nullable restore
#line (29,34)-(29,45) 361 "Views/Shared/Parts/_C4SetPermissions.cshtml"
     // Same read-only or edit split as above, applied to p5600.
     if (Model.ReadOnly) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div ng-if=\"staticPermissions.p5600!=null\"><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(staticPermissions.p5600.value.value)\"></span>{{staticPermissions.p5600.value.displayName}}</div>\r\n");
#nullable restore
#line (31,34)-(31,41) 431 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    } else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div>");
#nullable restore
#line (32,38)-(37,104) 432 "Views/Shared/Parts/_C4SetPermissions.cshtml"
// The condition is stricter than the one for p550: the dropdown is disabled if either p300 or p550
// is false. For example, with p300 true and p550 false, the user still cannot set p5600.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p5600.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false || staticPermissions.p550.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line (38,34)-(38,42) 595 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Closes the create cell and opens the modify cell for p5601.
            WriteLiteral("                        </td>\r\n                        <td class=\"table-col-permit\">\r\n");
#nullable restore
#line (41,34)-(41,45) 670 "Views/Shared/Parts/_C4SetPermissions.cshtml"
     if (Model.ReadOnly) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div ng-if=\"staticPermissions.p5601!=null\"><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(staticPermissions.p5601.value.value)\"></span>{{staticPermissions.p5601.value.displayName}}</div>\r\n");
#nullable restore
#line (43,34)-(43,41) 740 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    } else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div>");
#nullable restore
#line (44,38)-(49,104) 741 "Views/Shared/Parts/_C4SetPermissions.cshtml"
// Uses the same p300-and-p550 gate as p5600.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p5601.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false || staticPermissions.p550.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line (50,34)-(50,42) 905 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Starts the Logging row. Its tooltip notes that the C4 view of a log search also
            // needs Log access.
            WriteLiteral("                        </td>\r\n                    </tr>\r\n                    <tr>\r\n                        <td title=\"Using the C4 view of a log search also needs access to Log\">\r\n                            Logging\r\n                        </td>\r\n                        <td class=\"table-col-permit\">\r\n");
#nullable restore
#line (58,34)-(58,45) 1059 "Views/Shared/Parts/_C4SetPermissions.cshtml"
     // Same split for p551, the only permit in the Logging row.
     if (Model.ReadOnly) {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div ng-if=\"staticPermissions.p551!=null\"><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(staticPermissions.p551.value.value)\"></span>{{staticPermissions.p551.value.displayName}}</div>\r\n");
#nullable restore
#line (60,34)-(60,41) 1129 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    } else {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <div>");
#nullable restore
#line (61,38)-(66,103) 1130 "Views/Shared/Parts/_C4SetPermissions.cshtml"
// Logging's permit is gated on p300 and p550 as well, so it cannot be edited while C4 access
// itself is off.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = "staticPermissions.p551.value", SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false || staticPermissions.p550.value.value == false" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("</div>\r\n");
#nullable restore
#line (67,34)-(67,42) 1292 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // The colspan of 2 fills the create and modify columns, which the Logging row does not
            // use. The markup then closes the global card and opens the per-set card.
            WriteLiteral("                        </td>\r\n                        <td colspan=\"2\"></td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n    </div>\r\n</div>\r\n<div class=\"card\">\r\n    <div class=\"card-header\">\r\n        <i class=\"far fa-fw fa-chart-diagram\"></i> C4 Diagram Sets\r\n    </div>\r\n");
#nullable restore
#line (79,10)-(79,21) 1549 "Views/Shared/Parts/_C4SetPermissions.cshtml"
     // The Edit button, which calls openEditC4DiagramSets() on the client scope, appears only in
     // editable mode.
     if (!Model.ReadOnly) {

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"p-3 bg-dark\">\r\n            <div class=\"row justify-content-lg-end\">\r\n                <div class=\"col-12 col-md-4 mt-2 mt-sm-0 text-right\">\r\n                    <button class=\"btn btn-secondary\" ng-click=\"openEditC4DiagramSets()\"><i class=\"fas fa-fw fa-gear\"></i> Edit</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line (87,10)-(87,11) 1886 "Views/Shared/Parts/_C4SetPermissions.cshtml"
    }

#line default
#line hidden
#nullable disable
            // Loading and empty-state messages come from tableControlC4. The ng-hide class keeps
            // them hidden until Angular evaluates ng-show, which avoids a flash of every state at
            // load. The empty message shows only after loaded is true and loading is false.
            WriteLiteral("    <div class=\"p-3 text-center ng-hide\" ng-show=\"tableControlC4.loading\">\r\n        <i class=\"far fa-spin fa-circle-notch\"></i> Loading&hellip;\r\n    </div>\r\n    <div class=\"p-3 text-center text-muted ng-hide\" ng-show=\"tableControlC4.loaded && !tableControlC4.loading && tableControlC4.items.length === 0\">\r\n        <i class=\"far fa-fw fa-inbox\"></i> No C4 Diagram Sets are assigned to ");
#nullable restore
#line (95,55)-(95,102) 2362 "Views/Shared/Parts/_C4SetPermissions.cshtml"
// The wording follows ReadOnly. Read-only mode describes the sets reached through a user's roles;
// editable mode describes a single role.
Write(Model.ReadOnly ? "the roles of this user" : "this role");

#line default
#line hidden
#nullable disable
            // The per-set table is display-only in both modes. It has access and modify columns
            // only, shows p560 and p5601 for each set, and the client sorts it by Name.
            WriteLiteral(".\r\n    </div>\r\n    <div class=\"ng-hide\" ng-show=\"!tableControlC4.loading && tableControlC4.items.length > 0\">\r\n        <table class=\"table table-sm table-hover border-bottom m-0\">\r\n            <thead>\r\n                <tr>\r\n                    <th>Name</th>\r\n                    <th class=\"table-col-permit\" ng-include=\"\'permissions-table/col-repository-access.html\'\"></th>\r\n                    <th class=\"table-col-permit\" ng-include=\"\'permissions-table/col-repository-modify.html\'\"></th>\r\n                </tr>\r\n            </thead>\r\n            <tbody>\r\n                <tr ng-repeat=\"set in tableControlC4.items | orderBy:\'Name\'\">\r\n                    <td><i class=\"far fa-fw fa-chart-diagram\"></i> {{set.Name}}</td>\r\n                    <td class=\"table-col-permit\">\r\n                        <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(set.p560.value.value)\"></span>{{set.p560.value.displayName}}</div>\r\n                    </td>\r\n                    <td class=\"table-col-permit\">\r\n            " +
"            <div><span class=\"d-inline mr-1\" ng-bind-html=\"nPermissions.getIcon(set.p5601.value.value)\"></span>{{set.p5601.value.displayName}}</div>\r\n                    </td>\r\n                </tr>\r\n            </tbody>\r\n        </table>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are filled by Razor activation before ExecuteAsync runs. The default!
        /// initialisers only quiet nullable analysis and never serve as real values.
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
        /// Html is typed to this page's model and provides the PartialAsync calls used by the
        /// editable branch.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.C4SetPermissionsPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
