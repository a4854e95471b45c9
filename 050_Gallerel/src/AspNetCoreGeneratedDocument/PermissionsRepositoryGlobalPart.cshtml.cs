/*
 * Renders two table rows of group-wide permits for one kind of entity: an Access row, and a
 * Permissions for all row holding the create and modify defaults. The model does not carry permit
 * values. NgModelX10, NgModelX200 and NgModelX201 are AngularJS expression paths that are written
 * into attributes and interpolations, so the client scope must define them. ReadOnly switches
 * every cell between a label and a Permit selector. In selector form, the two default cells depend
 * on the access value and on staticPermissions.p300.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Microsoft.AspNetCore.Razor.Runtime.TagHelpers;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.Libraries;
    using Gallerel.Libraries.Model;
    using Gallerel.Libraries.Model.Config;
    using Gallerel.WebClientCore.Controllers;
    using Gallerel.Libraries.Core;
    using Newtonsoft.Json;
#line 1 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System;

#line default
#line hidden
#nullable restore
#line 2 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Collections.Concurrent;

#line default
#line hidden
#nullable restore
#line 4 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.ComponentModel;

#line default
#line hidden
#nullable restore
#line 5 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 6 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 7 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 8 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 9 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 10 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Linq.Expressions;

#line default
#line hidden
#nullable restore
#line 11 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Net;

#line default
#line hidden
#nullable restore
#line 12 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Net.Http;

#line default
#line hidden
#nullable restore
#line 13 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Net.Http.Headers;

#line default
#line hidden
#nullable restore
#line 14 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 15 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Runtime.Loader;

#line default
#line hidden
#nullable restore
#line 16 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Security.Cryptography;

#line default
#line hidden
#nullable restore
#line 17 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Security.Claims;

#line default
#line hidden
#nullable restore
#line 18 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Security.Principal;

#line default
#line hidden
#nullable restore
#line 19 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 20 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Text.Json;

#line default
#line hidden
#nullable restore
#line 21 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Text.Json.Serialization;

#line default
#line hidden
#nullable restore
#line 22 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 23 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Threading.Tasks;

#line default
#line hidden
#nullable restore
#line 24 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 25 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 26 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using System.Xml.Serialization;

#line default
#line hidden
#nullable restore
#line 28 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore;

#line default
#line hidden
#nullable restore
#line 29 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore.Models;

#line default
#line hidden
#nullable restore
#line 30 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore.Extensions;

#line default
#line hidden
#nullable restore
#line 32 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries;

#line default
#line hidden
#nullable restore
#line 33 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 34 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 35 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries.Model;

#line default
#line hidden
#nullable restore
#line 36 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 37 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries.Model.Config;

#line default
#line hidden
#nullable restore
#line 38 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 39 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 40 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 41 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 42 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 43 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 44 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.WebClientCore.Controllers;

#line default
#line hidden
#nullable restore
#line 45 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 46 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 47 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 48 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Gallerel.Libraries.Core;

#line default
#line hidden
#nullable restore
#line 51 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using WebOptimizer;

#line default
#line hidden
#nullable restore
#line 52 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 53 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Microsoft.AspNetCore.Mvc.ViewFeatures;

#line default
#line hidden
#nullable restore
#line 54 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Microsoft.Extensions.Configuration;

#line default
#line hidden
#nullable restore
#line 61 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using Microsoft.Extensions.Caching.Memory;

#line default
#line hidden
#nullable restore
#line 62 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"

#line default
#line hidden
#nullable restore
#line 71 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\_Imports.razor"
using LazyCache;

#line default
#line hidden
#nullable restore
    /// <summary>
    /// Maps this class to /Views/Shared/Parts/PermissionsRepositoryGlobalPart.cshtml and types it
    /// to PermissionsRepositoryGlobalPart, of which it reads ReadOnly and the three model paths.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/PermissionsRepositoryGlobalPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_PermissionsRepositoryGlobalPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Output begins and ends with tr elements and has no table of its own, so it makes valid
        /// markup only inside a table body that the caller opens. Each row spans four columns: 1 +
        /// 1 + 2 for Access, and 2 + 1 + 1 for the defaults row.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The title on the first cell is the hover text for the Access label; the permit cell
            // follows it.
            WriteLiteral("<tr>\r\n    <td class=\"pl-4\" title=\"Access controls visibility and navigation for this entity group.\">\r\n        Access\r\n    </td>\r\n    <td class=\"table-col-permit\">\r\n");
#nullable restore
#line (7,13)-(13,16) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        // In read-only form each cell shows nothing until its path holds a value; in edit form a
        // selector is always written.
        if (Model.ReadOnly)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            // Builds ng-if from two parts: the model path and a literal !=null. With a path such
            // as perm.x10 the result is ng-if="perm.x10!=null". The loose != hides the label for
            // both null and undefined.
            BeginWriteAttribute("ng-if", " ng-if=\"", 297, "\"", 330, 2);
#nullable restore
#line (9,24)-(9,48) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
// The path is written as a non-literal value and HTML-encoded; the browser decodes it again before
// AngularJS reads the attribute.
WriteAttributeValue("", 305, Model.NgModelX10, 305, 19, false);

#line default
#line hidden
#nullable disable
            // The literal !=null is appended right after the path with no space, so the path must
            // be a complete expression on its own.
            WriteAttributeValue("", 324, "!=null", 324, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span class=\"d-inline mr-1\"");
            // Three parts make ng-bind-html="nPermissions.getPermitIcon(path)": the literal call
            // opener, the path, and the closing parenthesis. The count 3 must match the number of
            // WriteAttributeValue calls before EndWriteAttribute.
            BeginWriteAttribute("ng-bind-html", " ng-bind-html=\"", 377, "\"", 439, 3);
            WriteAttributeValue("", 392, "nPermissions.getPermitIcon(", 392, 27, true);
#nullable restore
#line (10,83)-(10,107) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
WriteAttributeValue("", 419, Model.NgModelX10, 419, 19, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 438, ")", 438, 1, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n                {{");
#nullable restore
#line (11,23)-(11,35) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
                // Writes the path between the braces, so the label reads {{path.displayName}}. The
                // path is therefore expected to name a permit object, not its boolean value.
                Write(Model.NgModelX10);

#line default
#line hidden
#nullable disable
            WriteLiteral(".displayName}}\r\n            </div>\r\n");
#nullable restore
#line (13,17)-(19,20) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div>\r\n                ");
#nullable restore
#line (15,17)-(17,47) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
// Access selector: disabled while staticPermissions.p300.value.value == false. The comparison is
// loose, so a missing or null p300 value keeps it enabled; only false locks it.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = Model.NgModelX10, SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = "staticPermissions.p300.value.value == false" })
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 19 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        }

#line default
#line hidden
#nullable disable
            // Closes the Access row with an empty two-column cell, then starts the defaults row.
            // Its label cell spans two columns, so the two permit cells fall in columns three and
            // four.
            WriteLiteral("    </td>\r\n    <td colspan=\"2\"></td>\r\n</tr>\r\n<tr>\r\n    <td class=\"pl-4\" colspan=\"2\" title=\"Create and Modify defaults for all items of this type. Inherited means no explicit assignment is stored here.\">\r\n        Permissions for all\r\n    </td>\r\n    <td class=\"table-col-permit\">\r\n");
#nullable restore
#line (26,13)-(32,16) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        if (Model.ReadOnly)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            // Same ng-if shape as the Access cell, here over NgModelX200.
            BeginWriteAttribute("ng-if", " ng-if=\"", 1429, "\"", 1463, 2);
#nullable restore
#line (28,24)-(28,49) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
WriteAttributeValue("", 1437, Model.NgModelX200, 1437, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1457, "!=null", 1457, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span class=\"d-inline mr-1\"");
            BeginWriteAttribute("ng-bind-html", " ng-bind-html=\"", 1510, "\"", 1573, 3);
            WriteAttributeValue("", 1525, "nPermissions.getPermitIcon(", 1525, 27, true);
#nullable restore
#line (29,83)-(29,108) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
WriteAttributeValue("", 1552, Model.NgModelX200, 1552, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1572, ")", 1572, 1, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n                {{");
#nullable restore
#line (30,23)-(30,36) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
                // Label for the first default permit, built as {{path.displayName}} like the
                // Access label.
                Write(Model.NgModelX200);

#line default
#line hidden
#nullable disable
            WriteLiteral(".displayName}}\r\n            </div>\r\n");
#nullable restore
#line (32,17)-(41,20) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div>\r\n                ");
#nullable restore
#line (34,17)-(36,78) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
// First default selector: disabled when staticPermissions.p300.value.value===false or when the
// access path's .value===false. These tests are strict, unlike the Access cell's ==, so a null or
// undefined access value does not lock it. For example, p300 true with an access value of null
// leaves the selector open, while an access value of false closes it. NgModelX10 is inserted by
// string interpolation, so it must still parse once .value is appended.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = Model.NgModelX200, SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = $"staticPermissions.p300.value.value===false||{Model.NgModelX10}.value===false" })
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                </div>\r\n");
#nullable restore
#line 41 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        }

#line default
#line hidden
#nullable disable
            // Closes the first default cell and opens the second.
            WriteLiteral("    </td>\r\n    <td class=\"table-col-permit\">\r\n");
#nullable restore
#line (44,13)-(50,16) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        if (Model.ReadOnly)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div");
            BeginWriteAttribute("ng-if", " ng-if=\"", 2370, "\"", 2404, 2);
#nullable restore
#line (46,24)-(46,49) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
// Same ng-if shape again, here over NgModelX201.
WriteAttributeValue("", 2378, Model.NgModelX201, 2378, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2398, "!=null", 2398, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <span class=\"d-inline mr-1\"");
            BeginWriteAttribute("ng-bind-html", " ng-bind-html=\"", 2451, "\"", 2514, 3);
            WriteAttributeValue("", 2466, "nPermissions.getPermitIcon(", 2466, 27, true);
#nullable restore
#line (47,83)-(47,108) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
WriteAttributeValue("", 2493, Model.NgModelX201, 2493, 20, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2513, ")", 2513, 1, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n                {{");
#nullable restore
#line (48,23)-(48,36) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
                Write(Model.NgModelX201);

#line default
#line hidden
#nullable disable
            WriteLiteral(".displayName}}\r\n            </div>\r\n");
#nullable restore
#line (50,17)-(59,20) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        }
        else
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div>\r\n                ");
#nullable restore
#line (52,17)-(54,78) 3 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
// Second default selector: the same strict gate as the first, keyed on p300 and NgModelX10 rather
// than on NgModelX200. The two defaults can therefore be set independently of each other.
Write(await Html.PartialAsync("Parts/Select2/Permit", new Gallerel.WebClientCore.Models.Parts.Select2.PermitPart() { NgModel = Model.NgModelX201, SelectDirector = "selectDirectorPermits", IconHelper = "nPermissions", Placeholder = "Set permit", AppendTo = "body", Disabled = $"staticPermissions.p300.value.value===false||{Model.NgModelX10}.value===false" })
);

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n");
#nullable restore
#line 59 "C:\dev\Gallerel.Net\web\Gallerel.WebClientCore\Views\Shared\Parts\PermissionsRepositoryGlobalPart.cshtml"
        }

#line default
#line hidden
#nullable disable
            // Closes the defaults row; nothing follows, so the caller closes the table.
            WriteLiteral("    </td>\r\n</tr>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Set when the page is activated, before ExecuteAsync runs; the private setter keeps other
        /// code from replacing it.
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
        /// Html, typed to this page's model, renders the Permit selector partial for each editable
        /// cell.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.PermissionsRepositoryGlobalPart> Html { get; private set; }
    }
}
#pragma warning restore 1591
