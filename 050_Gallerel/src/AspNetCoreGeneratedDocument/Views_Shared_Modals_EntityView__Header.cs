/*
 * Builds the top of the entity view: a deleted-item notice, a title card with links and actions,
 * and a body that switches on vm.state. Only the administrator check and the nested partials run
 * on the server. Everything else is an Angular template filled from vm.item, vm.current,
 * vm.pageLinks, vm.extraLinks and vm.infoFields. Because the administrator branch is chosen when
 * the page renders, only one notice text is ever sent; the browser only decides, through
 * vm.item.IsDeleted, whether that notice appears.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Gallerel.WebClientCore.Extensions;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System.Threading.Tasks;
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/EntityView/_Header.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_EntityView__Header : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public override async Task ExecuteAsync()
        {
            // ng-if removes the notice from the DOM entirely while vm.item.IsDeleted is falsy, and
            // brings it back when the controller loads a deleted item.
            WriteLiteral(@"<div class=""alert alert-danger mb-3"" ng-if=""vm.item.IsDeleted"">
    <div class=""row"">
        <div class=""col alert-icon-col"">
            <i class=""fal fa-fw fa-trash-can""></i>
        </div>
        <div class=""col"">
            <strong>This item has been deleted.</strong>
");
#nullable restore
#line 8 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
            
#line default
#line hidden
#nullable disable
#nullable restore
#line 8 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
             // Chosen once on the server for the current user. Deletion is known only in the
             // browser, so the chosen text serves every item the modal later shows.
             if (Html.IsAdministrator())
            {

#line default
#line hidden
#nullable disable
            // Administrators are told how to bring the item back.
            WriteLiteral("                <p class=\"m-0\">Open the Edit page and perform a Restore operation to use it again</p>\r\n");
#nullable restore
#line 11 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
            }
            else
            {

#line default
#line hidden
#nullable disable
            // Users who are not administrators get this text instead.
            WriteLiteral("                <p class=\"m-0\">Contact an administrator if you believe this in error</p>\r\n");
#nullable restore
#line 15 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
            }

#line default
#line hidden
#nullable disable
            // The title shows the current item's icon, name and id from vm.current. The created
            // and changed line appears only when vm.item.Created is truthy.
            WriteLiteral("        </div>\r\n    </div>\r\n</div>\r\n\r\n<div class=\"card mb-2\">\r\n    <div class=\"card-header d-flex flex-wrap align-items-start n-flex-gap-1\">\r\n        <div class=\"mr-auto\">\r\n            <h5 class=\"my-0\">\r\n                <span ng-bind-html=\"vm.current.info.icon\"></span> {{vm.current.name}}\r\n                <sup class=\"badge badge-light badge-50 badge-sm ml-1\">Id: {{vm.current.id}}</sup>\r\n            </h5>\r\n            <div ng-if=\"vm.item.Created\">\r\n                ");
#nullable restore
#line 25 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
           // The helper is given the Angular expression path "vm.item" as a string, not a server
           // value. If the controller renames vm.item, this string has to change with it.
           Write(Html.CreatedChanged("vm.item"));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n");
            // The page-link group renders only when vm.pageLinks is non-empty, while extra links
            // render as loose buttons. In both, links with isEdit are green and the rest grey, and
            // every link opens in a new tab.
            WriteLiteral("        <div class=\"d-flex flex-wrap align-items-start n-flex-gap-1\">\r\n            <div class=\"btn-group\" role=\"group\" aria-label=\"Pages\" ng-if=\"vm.pageLinks.length > 0\">\r\n                <a class=\"btn btn-sm\" ng-repeat=\"link in vm.pageLinks\" ng-class=\"link.isEdit ? \'btn-success\' : \'btn-secondary\'\" ng-href=\"{{link.url}}\" target=\"_blank\">\r\n                    <span ng-bind-html=\"link.icon\"></span> {{link.label}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n                </a>\r\n            </div>\r\n            <a class=\"btn btn-sm\" ng-repeat=\"link in vm.extraLinks\" ng-class=\"link.isEdit ? \'btn-success\' : \'btn-secondary\'\" ng-href=\"{{link.url}}\" target=\"_blank\">\r\n                <span ng-bind-html=\"link.icon\"></span> {{link.label}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup>\r\n            </a>\r\n            ");
#nullable restore
#line 38 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
       // The Mapify and Mermaid buttons receive Angular expressions as strings, and these are
       // evaluated in the browser. The Mapify button shows only when vm.canOpenInMapify() is true.
       // openMermaidModal is called without "vm.", so it must be defined on the scope itself.
       Write(await Html.PartialAsync("Parts/_MapifyMermaidButtons", new Gallerel.WebClientCore.Models.Parts.MapifyMermaidButtonsPart() { ButtonClass = "btn-sm", MapifyNgIf = "vm.canOpenInMapify()", MapifyNgClick = "vm.openInMapify(vm.current.mapType, vm.current.id, vm.current.name)", MermaidNgClick = "openMermaidModal(vm.current.mapType, vm.current.id)" }));

#line default
#line hidden
#nullable disable
            // ng-switch shows one block for each of loading, forbidden, notFound, error, nodeOnly
            // and ready. Any other value of vm.state leaves the card body empty.
            WriteLiteral(@"
        </div>
    </div>
    <div class=""card-body"" ng-switch=""vm.state"">
        <div ng-switch-when=""loading"">
            <i class=""far fa-fw fa-spinner fa-spin""></i> Loading...
        </div>
        <div ng-switch-when=""forbidden"" class=""text-black-50"">
            <i class=""far fa-fw fa-lock""></i> You don't have permission to view this {{vm.current.info.name}}.
        </div>
        <div ng-switch-when=""notFound"" class=""text-black-50"">
            <i class=""far fa-fw fa-circle-question""></i> This {{vm.current.info.name}} could not be found.
        </div>
        <div ng-switch-when=""error"" class=""text-danger"">
            <i class=""far fa-fw fa-triangle-exclamation""></i> The {{vm.current.info.name}} could not be loaded.
        </div>
        <div ng-switch-when=""nodeOnly"" class=""text-black-50"">
            <i class=""far fa-fw fa-circle-info""></i> A {{vm.current.info.name}} has no page of its own.
        </div>
        <div ng-switch-when=""ready"">
            <div class=""reposit");
            // Continues the class name from the previous write, so the two writes together give
            // repository-item-description. The description and web-site rows appear only when
            // those values are truthy, and the web site opens in a new tab.
            WriteLiteral("ory-item-description\" ng-if=\"vm.item.Description\">\r\n                <span title=\"Description\"><i class=\"far fa-fw fa-quote-right\"></i></span>\r\n                <span valrito-read-more valrito-text=\"{{vm.item.Description}}\"></span>\r\n            </div>\r\n            <div class=\"repository-item-other\" ng-if=\"vm.item.WebSite\">\r\n                <span title=\"Web Site\"><i class=\"far fa-fw fa-globe\"></i></span>\r\n                <a ng-href=\"{{vm.item.WebSite}}\" target=\"_blank\">{{vm.item.WebSite}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n            </div>\r\n");
            // Adds one row for each entry in vm.infoFields, and each row exposes `field` to the
            // value partial below.
            WriteLiteral("            <div class=\"repository-item-other\" ng-repeat=\"field in vm.infoFields\">\r\n");
            // Fields of kind 'tags' show only a hashtag icon, with the label as its tooltip. Every
            // other kind shows the label text followed by a colon, with the help tooltip when
            // field.help is set.
            WriteLiteral("                <span ng-if=\"field.kind === \'tags\'\" title=\"{{field.label}}\"><i class=\"far fa-fw fa-hashtag\"></i></span>\r\n                <span class=\"text-black-50\" ng-if=\"field.kind !== \'tags\'\" ng-class=\"{\'informational-alt-title\': field.help}\" ng-attr-title=\"{{field.help || undefined}}\">{{field.label}}:</span>\r\n                ");
#nullable restore
#line 70 "C:\repositories\MyGit\gallerel-open-source-bootstrap\WebClientCore\Views\Shared\Modals\EntityView\_Header.cshtml"
           // Uses the same value partial as the section fields, here bound to the `field` from
           // vm.infoFields.
           Write(await Html.PartialAsync("Modals/EntityView/_PropertyValue"));

#line default
#line hidden
#nullable disable
            // Closes the ready block, the switch body and the card.
            WriteLiteral("\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Needed by the helpers that check the user's rights, such as the administrator check
        /// above.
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<dynamic> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
