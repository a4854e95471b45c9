/*
 * Renders the body of a reindex dialog as HTML: a fixed resource warning, optional search-field
 * notices, and an AngularJS ng-table of message types with a checkbox per row plus a master
 * checkbox. The server fixes only the structure from the ReindexModal model: ForSearchFields adds
 * the info block and the search-field label, and ModalId prefixes every checkbox id so each label
 * binds to its own input. Everything in double braces, the row data, sorting and the selection
 * count are filled in on the client by the reindexControl scope once the markup arrives.
 */
namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using scg = global::System.Collections.Generic;
    using Gallerel.WebClientCore.Extensions;
    
    
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/MessageTypesToReindexPart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute()]
    internal sealed class Views_Shared_Parts_MessageTypesToReindexPart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.ReindexModal>
    {

        #pragma warning disable 1998
        /// <summary>
        /// Writes the markup strictly top to bottom, so the order of the Write calls is the order
        /// of the HTML; no step awaits anything.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
WriteLiteral("<div class=\"alert alert-warning\" role=\"alert\">\r\n    <i class=\"fa fa-triangle-exclamation text-warning\"></i> The reindex operation is resource-intensive and may disturb other services while it runs<br />\r\n</div>\r\n");

// ForSearchFields is tested twice, once here and once inside the paragraph below, so both
// search-field pieces appear or neither does.
if (Model.ForSearchFields)
{
    // The ng-hide class keeps the notice hidden until Angular evaluates isAnyGlobal; ng-show
    // removes that class only when the value is truthy, so the notice does not flash before the
    // client starts.
    WriteLiteral("    <div class=\"alert alert-info ng-hide\" role=\"alert\" ng-show=\"isAnyGlobal\">\r\n        <i class=\"far fa-fw fa-globe\"></i> ");
#nullable restore
#line (5,44)-(5,98) 5 "Z:\source\ServiceControl\src\Gallerel.WebClientCore\Views\Shared\Parts\MessageTypesToReindexPart.cshtml"
// Write encodes a plain string result, while an IHtmlContent result is written as is; the helper
// is given the URL of the Admin MessageTypes action.
Write(Html.ReindexGlobalExpressionsInfo(Url.Action("MessageTypes", "Admin")));

#line default
#line hidden
#nullable disable
    WriteLiteral("\r\n        <br/><br/>The Message Types listed below are linked to Expressions which are not marked as Global.\r\n    </div>\r\n");
}
WriteLiteral("<p>\r\n    Invoke a background reindex operation for selected Message Types ");

if (Model.ForSearchFields)
{
    // The braces are written literally and resolved by Angular from searchField on the client
    // scope.
    WriteLiteral("<span>for Search Field <b>{{searchField.Name}}</b></span>");
}
WriteLiteral("</p>\r\n\r\n<div class=\"table-responsive\">\r\n    <table ng-table=\"reindexControl.table\" class=\"table border table-sm\" template-pagination=\"custom-ng-table/pager-none.html\">\r\n        <thead>\r\n            <tr>\r\n                <th class=\"table-col-checkbox\">\r\n                    <div class=\"custom-control custom-checkbox\">\r\n                        <input class=\"custom-control-input\"");
// The id is ModalId followed by the literal suffix; for example ModalId "reindexModal" gives
// "reindexModalMasterChecked". The name and the label's for attribute below repeat the same pair,
// and the label only toggles the box if they match.
BeginWriteAttribute("id", " id=\"", 1257, "\"", 1291, 2);
WriteAttributeValue("", 1262, Model.ModalId, 1262, 16, false);
WriteAttributeValue("", 1278, "MasterChecked", 1278, 13, true);
EndWriteAttribute();
BeginWriteAttribute("name", " name=\"", 1292, "\"", 1328, 2);
WriteAttributeValue("", 1299, Model.ModalId, 1299, 16, false);
WriteAttributeValue("", 1315, "MasterChecked", 1315, 13, true);
EndWriteAttribute();
WriteLiteral(" ng-model=\"reindexControl.tableControl.masterCheckbox\" type=\"checkbox\" ng-change=\"reindexControl.tableControl.checkboxMasterChange()\" />\r\n                        <label class=\"custom-control-label\"");
BeginWriteAttribute("for", " for=\"", 1526, "\"", 1561, 2);
WriteAttributeValue("", 1532, Model.ModalId, 1532, 16, false);
WriteAttributeValue("", 1548, "MasterChecked", 1548, 13, true);
EndWriteAttribute();
// Clicking a sortable header sorts ascending unless that column is already ascending, in which
// case it sorts descending: asc becomes desc, while desc or unsorted becomes asc. The three
// retention columns have no sorting.
WriteLiteral("></label>\r\n                    </div>\r\n                </th>\r\n                <th class=\"text-left sortable\" ng-class=\"{\'sort-asc\': reindexControl.table.isSortBy(\'Name\', \'asc\'),\'sort-desc\': reindexControl.table.isSortBy(\'Name\', \'desc\')}\"\r\n                    ng-click=\"reindexControl.table.sorting({\'Name\' : reindexControl.table.isSortBy(\'Name\', \'asc\') ? \'desc\' : \'asc\'})\" title=\"Sort by Name\">\r\n                    <div class=\"sort-indicator\">Name</div>\r\n                </th>\r\n                <th class=\"text-left sortable\" ng-class=\"{\'sort-asc\': reindexControl.table.isSortBy(\'Description\', \'asc\'),\'sort-desc\': reindexControl.table.isSortBy(\'Description\', \'desc\')}\"\r\n                    ng-click=\"reindexControl.table.sorting({\'Description\' : reindexControl.table.isSortBy(\'Description\', \'asc\') ? \'desc\' : \'asc\'})\" title=\"Sort by Description\">\r\n                    <div class=\"sort-indicator\">Description</div>\r\n                </th>\r\n\r\n                <th class=\"text-left\">\r\n                    Days to keep Events\r\n                </th>\r\n\r\n                <th class=\"text-left\">\r\n                    Days to keep Context\r\n                </th>\r\n                <th class=\"text-left\">\r\n                    Days to keep Bodies\r\n                </th>\r\n            </tr>\r\n        </thead>\r\n\r\n        <tbody>\r\n             \r\n            <tr ng-repeat=\"messageType in $data\">\r\n                <td class=\"table-col-checkbox\">\r\n                    <div class=\"custom-control custom-checkbox\">\r\n                        <input class=\"custom-control-input\"");
// $index stays in braces and is filled per row by ng-repeat, so ModalId "m" on the third row gives
// "mReindexChecked_2", one unique id per row.
BeginWriteAttribute("id", " id=\"", 3113, "\"", 3159, 2);
WriteAttributeValue("", 3118, Model.ModalId, 3118, 16, false);
WriteAttributeValue("", 3134, "ReindexChecked_{{$index}}", 3134, 25, true);
EndWriteAttribute();
BeginWriteAttribute("name", " name=\"", 3160, "\"", 3208, 2);
WriteAttributeValue("", 3167, Model.ModalId, 3167, 16, false);
WriteAttributeValue("", 3183, "ReindexChecked_{{$index}}", 3183, 25, true);
EndWriteAttribute();
// Each row's checkbox is bound to messageType.checked, and every change is passed to
// checkboxChange with that row.
WriteLiteral(" \r\n\t\t\t\t\t\t\t   ng-model=\"messageType.checked\" type=\"checkbox\" ng-change=\"reindexControl.tableControl.checkboxChange(messageType)\" />\r\n                        <label class=\"custom-control-label\"");
BeginWriteAttribute("for", " for=\"", 3400, "\"", 3447, 2);
WriteAttributeValue("", 3406, Model.ModalId, 3406, 16, false);
WriteAttributeValue("", 3422, "ReindexChecked_{{$index}}", 3422, 25, true);
EndWriteAttribute();
// Rows come from ng-table's $data; each item keeps its record under data, and IsDeleted adds a
// warning icon in front of the name.
WriteLiteral("></label>\r\n                    </div>\r\n                </td>\r\n\r\n                <td data-title=\"\'Name\'\" sortable=\"\'Name\'\">\r\n                    <span ng-if=\"messageType.data.IsDeleted\" title=\"This Message Type is deleted\" class=\"text-warning\"><i class=\"fa fa-triangle-exclamation\"></i></span>\r\n                    ");
#nullable restore
#line (68,21)-(68,152) 5 "Z:\source\ServiceControl\src\Gallerel.WebClientCore\Views\Shared\Parts\MessageTypesToReindexPart.cshtml"
// The action URL is built with an empty id, and the record's id and name are passed as brace
// placeholders for Angular to fill on each row.
Write(Html.AddExternalLinkJsonId(Url.Action("MessageType", "Repository", new { id = "" }), "{{messageType.data.MessageTypeId}}", "{{messageType.data.Name}}"));

#line default
#line hidden
#nullable disable
WriteLiteral("\r\n                </td>\r\n                <td data-title=\"\'Description\'\" sortable=\"\'Description\'\">\r\n                    <div valrito-read-more valrito-text=\"{{messageType.data.Description}}\"></div>\r\n                </td>\r\n\r\n");
// Each retention cell tests strictly against null, so 0 is shown as "0"; only null shows the
// infinity icon meaning the item is never removed.
WriteLiteral("                <td data-title=\"DaysToKeepEvents\">\r\n                    <span ng-if=\"messageType.data.DaysToKeepEvents !== null\">{{messageType.data.DaysToKeepEvents}}</span>\r\n                    <span ng-if=\"messageType.data.DaysToKeepEvents === null\" title=\"Never remove Events\"><i class=\"far fa-fw fa-infinity\"></i></span>\r\n                </td>\r\n                <td data-title=\"DaysToKeepContext\">\r\n                    <span ng-if=\"messageType.data.DaysToKeepContext !== null\">{{messageType.data.DaysToKeepContext}}</span>\r\n                    <span ng-if=\"messageType.data.DaysToKeepContext === null\" title=\"Never remove Context\"><i class=\"far fa-fw fa-infinity\"></i></span>\r\n                </td>\r\n                <td data-title=\"DaysToKeepBodies\">\r\n                    <span ng-if=\"messageType.data.DaysToKeepBodies !== null\">{{messageType.data.DaysToKeepBodies}}</span>\r\n                    <span ng-if=\"messageType.data.DaysToKeepBodies === null\" title=\"Never remove Bodies\"><i class=\"far fa-fw fa-infinity\"></i></span>\r\n                </td>\r\n            </tr>\r\n        </tbody>\r\n    </table>\r\n    <div class=\"small my-3\">\r\n        {{reindexControl.tableControl.itemsChecked}} of {{reindexControl.tableControl.items.length}} Message Types selected\r\n    </div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The injected properties are assigned when the page is activated, before ExecuteAsync
        /// runs; Url and Html are the ones this page calls.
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
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.ReindexModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
