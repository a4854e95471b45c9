/*
 * Renders the Document Profile picker for an AngularJS form. It reads an id prefix and an optional
 * append-to-parent selector from the model, builds a reader base URL under the Repository
 * controller for the Text document type, and checks whether the request's settings permit editing
 * Document Profiles. The markup holds a label, a view link, an edit link written only when that
 * permission holds, a ui-select bound to documentProfile.selectedProfileId, and a notice for
 * shipped profiles. Scope functions such as canUseDocumentProfiles, onDocumentProfileChanged,
 * getProfileTitle and isSelectedProfileShipped must exist on the host page's Angular controller.
 */
#pragma warning disable 1591
[assembly: global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemAttribute(typeof(AspNetCoreGeneratedDocument.Views_Shared_Admin_Repository__DocumentProfileSelector), @"mvc.1.0.view", @"/Views/Shared/Admin/Repository/_DocumentProfileSelector.cshtml")]
namespace AspNetCoreGeneratedDocument
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Html;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::Microsoft.Extensions.Configuration;
    using global::Microsoft.Extensions.DependencyInjection;
    using global::Microsoft.Extensions.Logging;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Helpers;
    using System.Runtime.CompilerServices;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Admin/Repository/_DocumentProfileSelector.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Admin_Repository__DocumentProfileSelector : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.DocumentProfileSelectorPart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Output is appended in call order, so the order of the Write calls below is the order of
        /// the HTML. All values are computed before the first write, so the Settings check throws
        /// before any markup is produced.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // A null model or prefix gives an empty prefix. The label's for and the ui-select's id
            // are built the same way, so they always match. For example, prefix "Edit" gives
            // "EditDocumentProfileSelect" for both.
            var idPrefix = Model?.IdPrefix ?? string.Empty;
            // Null or empty leaves out the append-to-parent attribute (see the check further
            // down).
            var appendToParent = Model?.AppendToParent;
            // The result is the Url.Action string for the Repository controller with an empty
            // action, then "/", then the route name of the Text document type. The links below
            // append "/{{id}}" for viewing and "/{{id}}/Edit" for editing.
            var documentProfileReaderBaseUrl = Url.Action("", "Repository") + "/" + ArticleDocumentTypeInfo.RouteName(Gallerel.Libraries.Model.Config.ArticleDocumentType.Text);
            // With no Settings on the scoped object, rendering stops with
            // InvalidOperationException instead of skipping the permission check.
            var settings = _scopedSettings.Settings ?? throw new InvalidOperationException("The current request has no Settings.");
            // The result decides server-side whether the edit link is written at all. It is not
            // merely hidden on the client.
            var hasDocumentProfileEditPermission = Html.IsPermitted(Gallerel.Libraries.Model.Config.Permissions.PermissionObjectTypes.DocumentProfiles, settings);

            // The ng-hide class keeps the whole group hidden until Angular evaluates
            // canUseDocumentProfiles() as true.
            WriteLiteral("<div class=\"form-group ng-hide\" ng-show=\"canUseDocumentProfiles()\">\r\n    <div class=\"d-flex align-items-center mb-2\">\r\n        <label class=\"mb-0 flex-grow-1\"");
            // The for value has two parts: the prefix, written with encoding because it is not
            // literal (false), then the literal text "DocumentProfileSelect".
            BeginWriteAttribute("for", " for=\"", 1271, "\"", 1309, 2);
            WriteAttributeValue("", 1277, idPrefix, 1277, 11, false);
            WriteAttributeValue("", 1288, "DocumentProfileSelect", 1288, 21, true);
            EndWriteAttribute();
            WriteLiteral(">Document Profile</label>\r\n        <a class=\"item-link ml-1 ng-hide\" ng-show=\"documentProfile.selectedProfileId\"");
            // ng-href is used instead of href so the browser never follows the raw {{...}}
            // template before Angular binds it. The link stays hidden until a profile is selected.
            BeginWriteAttribute("ng-href", " ng-href=\"", 1422, "\"", 1483, 2);
            WriteAttributeValue("", 1432, documentProfileReaderBaseUrl, 1432, 13, false);
            WriteAttributeValue("", 1445, "/{{documentProfile.selectedProfileId}}", 1445, 38, true);
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\" title=\"Open the Document Profile in the reader (new tab)\" aria-label=\"Open the Document Profile in the reader\"><i class=\"far fa-fw fa-eye\"></i></a>\r\n");
            // Without permission, the edit link is left out of the HTML entirely.
            if (hasDocumentProfileEditPermission)
            {
                WriteLiteral("            <a class=\"item-link ml-1 ng-hide\" ng-show=\"documentProfile.selectedProfileId\"");
                BeginWriteAttribute("ng-href", " ng-href=\"", 1783, "\"", 1849, 2);
                WriteAttributeValue("", 1793, documentProfileReaderBaseUrl, 1793, 13, false);
                WriteAttributeValue("", 1806, "/{{documentProfile.selectedProfileId}}/Edit", 1806, 43, true);
                EndWriteAttribute();
                WriteLiteral(" target=\"_blank\" title=\"Edit the Document Profile (new tab)\" aria-label=\"Edit the Document Profile\"><i class=\"far fa-fw fa-pen\"></i></a>\r\n");
            }
            WriteLiteral("    </div>\r\n    <ui-select");
            // Same two-part value as the label's for attribute, so clicking the label targets this
            // select.
            BeginWriteAttribute("id", " id=\"", 2025, "\"", 2062, 2);
            WriteAttributeValue("", 2030, idPrefix, 2030, 11, false);
            WriteAttributeValue("", 2041, "DocumentProfileSelect", 2041, 21, true);
            EndWriteAttribute();
            WriteLiteral(" ng-model=\"documentProfile.selectedProfileId\" ng-change=\"onDocumentProfileChanged()\" uis-open-close=\"onDocumentProfileSelectToggled(isOpen)\" theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\" ");
            // Both null and "" skip the attribute, and the ui-select then uses its default
            // placement.
            if (!string.IsNullOrEmpty(appendToParent))
            {
                WriteLiteral("append-to-parent=\"");
                // Write encodes the selector text before it goes inside the quoted attribute.
                Write(appendToParent);
                WriteLiteral("\"");
            }
            // The Replace chain first turns CRLF into LF, then every LF into CRLF, so output line
            // endings are CRLF whatever the source used. "item.id as item" stores only the profile
            // id in the model. allow-clear lets the user return to no profile, which means a
            // free-form Article. Choices are filtered by title against the search text.
            WriteLiteral(@">
        <ui-select-match placeholder=""No profile (free-form Article)"" allow-clear=""true"">
            <span ng-bind=""getProfileTitle($select.selected)""></span>
        </ui-select-match>
        <ui-select-choices repeat=""item.id as item in documentProfile.profiles | filter: { title: $select.search }"">
            <span ng-bind-html=""item.title | highlightHtmlSafe: $select.search"" class=""ui-select-longwords""></span>
        </ui-select-choices>
        <ui-select-no-choice class=""d-none"">
            Could not find any Document Profile <span ng-show=""$select.search!=''"">like</span> <span class=""ui-select-highlight"">{{$select.search}}</span>
        </ui-select-no-choice>
    </ui-select>
    <div class=""small text-black-50"">Compose this Article from a Document Profile's fixed snippets and editable content sections. Leave empty for a free-form Article.</div>
".Replace("\r\n", "\n").Replace("\n", "\r\n"));
            // Shown only while isSelectedProfileShipped() is true. The data-testid lets tests
            // locate the notice.
            WriteLiteral(@"    <div class=""alert alert-warning mt-2 mb-0 ng-hide"" role=""alert"" ng-show=""isSelectedProfileShipped()"" data-testid=""shipped-profile-notice"">
        <i class=""far fa-fw fa-lock""></i>
        <strong>Shipped by Gallerel.</strong> This Document Profile is part of Gallerel: it cannot be edited, and an upgrade can change its sections. To customize the sections, clone the profile and use the clone here.
    </div>
</div>
".Replace("\r\n", "\n").Replace("\n", "\r\n"));
        }
        #pragma warning restore 1998
        /// <summary>
        /// These properties are assigned by the page activator before ExecuteAsync runs. default!
        /// only silences nullable warnings. _scopedSettings is read once, for the Settings check.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.DocumentProfileSelectorPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
