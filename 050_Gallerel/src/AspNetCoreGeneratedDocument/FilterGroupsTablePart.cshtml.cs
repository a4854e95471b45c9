/*
 * Renders the markup of an editable table of search clauses whose behaviour runs in the browser
 * through AngularJS expressions. The server only inserts a few model strings into attributes and
 * writes everything else as fixed text: the name of the client-side helper object, the name of the
 * clause collection, an id prefix and a simple-mode expression. ExecuteAsync streams, in order, a
 * header row, one repeated row per clause, a footer with add buttons and a query preview.
 * IsPostGroup and EditPlaceholder are decided on the server and control which columns and settings
 * panels exist at all. Every per-row decision, such as which value picker shows, brackets or the
 * inactive state, is left to the browser. The only awaited step is the field picker, which is
 * rendered through a shared partial using the injected Html helper.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using global::System;
    using global::System.Collections.Generic;
    using global::System.Linq;
    using global::System.Net.Http;
    using global::System.Threading;
    using global::System.Threading.Tasks;
    using global::Microsoft.Extensions.Configuration;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    using WebOptimizer;
    using Gallerel.Libraries.Models.Generic;
    using Microsoft.Extensions.Caching.Memory;
    using System.Security.Claims;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.OutputCaching;
    using Microsoft.AspNetCore.Authentication.OpenIdConnect;
    using Microsoft.AspNetCore.Antiforgery;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Gallerel.Libraries.Model;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Helpers;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Select2;
    using Gallerel.WebClientCore.Models.Search;
    using static Microsoft.AspNetCore.Razor.TagHelpers.TagHelperOutput;

    /// <summary>
    /// Registers the page under its view path, so that a request for the shared
    /// Parts/FilterGroupsTablePart view resolves to this class. The generic argument of RazorPage
    /// makes Model a FilterGroupsTablePart, and every Model member used below is read from that
    /// type.
    /// </summary>
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/FilterGroupsTablePart.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_FilterGroupsTablePart : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.FilterGroupsTablePart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole fragment from top to bottom, and the order of the Write and
        /// WriteLiteral calls is the order of the resulting HTML. Moving one call therefore moves
        /// or splits an element. Each BeginWriteAttribute names an attribute and gives the number
        /// of parts that follow, and EndWriteAttribute closes it. Parts flagged true are written as
        /// they stand. Parts flagged false are model values that go through HTML encoding. The
        /// count also matters: an attribute with exactly one part is left out entirely when that
        /// part is null.
        /// </summary>
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {

// simpleMode is placed verbatim inside several client expressions below, so it is read by the
// browser as an expression and not as a fixed word. Defaulting null to the text false keeps those
// expressions valid. For example, the border rule becomes {'border-top': !(false)}, which always
// applies the border, and the row style becomes (false) ? null : helper.rowColorStyle(filterKey),
// which always colours rows.
var simpleMode = Model.SimpleMode ?? "false";

            WriteLiteral("<div class=\"table-responsive mb-0\"");
            // The simple-mode expression decides whether the outer wrapper gets the clauses-simple
            // class. With the default, the attribute reads {'clauses-simple': false}, so the class
            // is absent until the model supplies an expression that evaluates true in the browser.
            BeginWriteAttribute("ng-class", " ng-class=\"", 385, "\"", 429, 3);
            WriteAttributeValue("", 396, "{\'clauses-simple\':", 396, 18, true);
            WriteAttributeValue(" ", 414, simpleMode, 415, 13, false);
            WriteAttributeValue("", 428, "}", 428, 1, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"clauses-container\"");
            // The container id is NameIdPrefix followed by _ClausesTable. For example, a prefix of
            // Main gives Main_ClausesTable. Distinct prefixes let two tables sit on one page
            // without clashing ids, and the same prefix is reused for every per-row id further
            // down.
            BeginWriteAttribute("id", " id=\"", 467, "\"", 506, 2);
            WriteAttributeValue("", 472, Model.NameIdPrefix, 472, 21, false);
            WriteAttributeValue("", 493, "_ClausesTable", 493, 13, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t<div");
            // The header block has the advanced-only class, so its visibility follows whatever
            // styling hides advanced parts. When IsPostGroup is true, the extra postgroup class
            // matches the one added to the row container later, so header and rows can share
            // column widths.
            BeginWriteAttribute("class", " class=\"", 516, "\"", 593, 3);
            WriteAttributeValue("", 524, "clauses", 524, 7, true);
            WriteAttributeValue(" ", 531, "clauses-advanced-only", 532, 22, true);
            WriteAttributeValue(" ", 553, Model.IsPostGroup ? "postgroup" : "", 554, 39, false);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div class=\"clause\">\r\n                <div class=\"grouping text-nowrap p-1\" \r\n                    ");
            // The Brackets header cell appears only when the helper reports nesting, meaning
            // groupDepth above zero, or when its first group holds more than one entry. A table
            // with a single flat group of one entry therefore shows no bracket column header.
            BeginWriteAttribute("ng-show", "                    ng-show=\"", 767, "\"", 882, 4);
            WriteAttributeValue("", 796, Model.FilterGroupHelper, 796, 26, false);
            WriteAttributeValue("", 822, ".groupDepth>0||", 822, 15, true);
            WriteAttributeValue("", 837, Model.FilterGroupHelper, 837, 26, false);
            WriteAttributeValue("", 863, ".groups[0].length>1", 863, 19, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
            WriteLiteral("\t\t\t\t    Brackets\r\n");
            WriteLiteral("\t\t\t    </div>\r\n\t\t\t    <div class=\"logical\">And/Or</div>\r\n\t\t\t    <div class=\"add-remove\"></div>\r\n\t\t\t    <div class=\"field\">Field</div>\r\n");
            // The post-group operator column is added here only when IsPostGroup is true. The same
            // flag gates the matching cell in each row further down, so header and rows always
            // have the same column count.
            if (Model.IsPostGroup)
            {
                WriteLiteral("\t\t\t\t    <div class=\"postGroupOperator\" title=\"Operator after grouping\">Post-Group Op</div>\r\n");
            }
            WriteLiteral("\t\t\t    <div class=\"operator\">Operator</div>\r\n\t\t\t    <div class=\"value\">Value</div>\r\n            </div>\r\n\t\t</div>\r\n");
            WriteLiteral("        <div");
            // The row container carries the draggable class alongside clauses. It shares the
            // postgroup class rule with the header so both lay out the same columns.
            BeginWriteAttribute("class", " class=\"", 1807, "\"", 1872, 3);
            WriteAttributeValue("", 1815, "draggable", 1815, 9, true);
            WriteAttributeValue(" ", 1824, "clauses", 1825, 8, true);
            WriteAttributeValue(" ", 1832, Model.IsPostGroup ? "postgroup" : "", 1833, 39, false);
            EndWriteAttribute();
            // The top border is drawn only when the simple-mode expression is false. With the
            // default, this becomes !(false), which means the border is always shown.
            BeginWriteAttribute("ng-class", " ng-class=\"", 1873, "\"", 1916, 4);
            WriteAttributeValue("", 1884, "{\'border-top\':", 1884, 14, true);
            WriteAttributeValue(" ", 1898, "!(", 1899, 3, true);
            WriteAttributeValue("", 1901, simpleMode, 1901, 13, false);
            WriteAttributeValue("", 1914, ")}", 1914, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div");
            // Repeats one clause row per entry in the collection named by Model.JSManager, with
            // filterKey as the key and filter as the entry. For example, a JSManager of vm gives
            // (filterKey, filter) in vm.filters. The row-level bindings below take filterKey,
            // while the insert, remove and picker bindings take $index.
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 1936, "\"", 1997, 5);
            WriteAttributeValue("", 1948, "(filterKey,", 1948, 11, true);
            WriteAttributeValue(" ", 1959, "filter)", 1960, 8, true);
            WriteAttributeValue(" ", 1967, "in", 1968, 3, true);
            WriteAttributeValue(" ", 1970, Model.JSManager, 1971, 18, false);
            WriteAttributeValue("", 1989, ".filters", 1989, 8, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"clause clause-row\"");
            // Row colouring comes from rowColorStyle(filterKey), but only outside simple mode.
            // When the simple-mode expression is true, ng-style receives null and no inline style
            // is applied.
            BeginWriteAttribute("ng-style", "\r\n\t\t\t\tng-style=\"", 2024, "\"", 2116, 8);
            WriteAttributeValue("", 2040, "(", 2040, 1, true);
            WriteAttributeValue("", 2041, simpleMode, 2041, 13, false);
            WriteAttributeValue("", 2054, ")", 2054, 1, true);
            WriteAttributeValue(" ", 2055, "?", 2056, 2, true);
            WriteAttributeValue(" ", 2057, "null", 2058, 5, true);
            WriteAttributeValue(" ", 2062, ":", 2063, 2, true);
            WriteAttributeValue(" ", 2064, Model.FilterGroupHelper, 2065, 26, false);
            WriteAttributeValue("", 2091, ".rowColorStyle(filterKey)", 2091, 25, true);
            EndWriteAttribute();
            // data-idx and data-did expose the row key and the filter's _did value as plain DOM
            // attributes. They are written as fixed text, and Angular fills them in through
            // interpolation.
            WriteLiteral("\r\n\t\t\t\tdata-idx=\"{{filterKey}}\"\r\n\t\t\t\tdata-did=\"{{filter._did}}\"");
            // Two classes are toggled per row. clauses-inactive applies only outside simple mode
            // and when the helper judges the filter inactive. clause-no-field applies whenever
            // filter.Field is falsy, for example null or an empty string, regardless of mode.
            BeginWriteAttribute("ng-class", "\r\n\t\t\t\tng-class=\"", 2179, "\"", 2316, 9);
            WriteAttributeValue("", 2195, "{\'clauses-inactive\':", 2195, 20, true);
            WriteAttributeValue(" ", 2215, "!(", 2216, 3, true);
            WriteAttributeValue("", 2218, simpleMode, 2218, 13, false);
            WriteAttributeValue("", 2231, ")", 2231, 1, true);
            WriteAttributeValue(" ", 2232, "&&", 2233, 3, true);
            WriteAttributeValue(" ", 2235, Model.FilterGroupHelper, 2236, 26, false);
            WriteAttributeValue("", 2262, ".isInactive(filter),", 2262, 20, true);
            WriteAttributeValue(" ", 2282, "\'clause-no-field\':", 2283, 19, true);
            WriteAttributeValue(" ", 2301, "!filter.Field}", 2302, 15, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\r\n\t\t\t\t<div class=\"grouping\"");
            // Nested repeat over the bracket layers returned by filteredLayers(), with
            // groupingValue as the layer and groupingKey as its key. Each layer is a candidate
            // bracket column for this row.
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 2347, "\"", 2434, 5);
            WriteAttributeValue("", 2359, "(groupingKey,", 2359, 13, true);
            WriteAttributeValue(" ", 2372, "groupingValue)", 2373, 15, true);
            WriteAttributeValue(" ", 2387, "in", 2388, 3, true);
            WriteAttributeValue(" ", 2390, Model.FilterGroupHelper, 2391, 26, false);
            WriteAttributeValue("", 2417, ".filteredLayers()", 2417, 17, true);
            EndWriteAttribute();
            WriteLiteral("\r\n\t\t\t\t\tdata-layer=\"{{groupingValue}}\" data-idx=\"{{filterKey}}\"");
            // A layer's bracket cell is created only when hasGroupContainer(layer, row) is true.
            // Because this is ng-if and not ng-show, cells for other layers are absent from the
            // DOM rather than hidden.
            BeginWriteAttribute("ng-if", "\r\n\t\t\t\t\tng-if=\"", 2497, "\"", 2580, 2);
            WriteAttributeValue("", 2511, Model.FilterGroupHelper, 2511, 26, false);
            WriteAttributeValue("", 2537, ".hasGroupContainer(groupingValue,filterKey)", 2537, 43, true);
            EndWriteAttribute();
            WriteLiteral("\r\n\t\t\t\t\t");
            // Bracket controls appear only for rows after the first, since filterKey>0 is
            // required. The translateY(-50%) shift lifts them so they sit between this row and the
            // one above. The strip holds a remove link, an operator toggle and a grip for resizing
            // the bracket.
            WriteLiteral("\t\t\t\t>\r\n\t\t\t\t\t<div class=\"grouping-container\">\r\n\t\t\t\t\t\t<div ng-if=\"filterKey>0\" class=\"d-flex flex-row justify-content-between align-items-center\" style=\"transform:translateY(-50%); z-index:1; gap:2px;\">\r\n\t\t\t\t\t\t\t<a");
            // Removing a bracket passes both the layer and the row key, so the helper can locate
            // which bracket on which row to remove.
            BeginWriteAttribute("ng-click", " ng-click=\"", 2912, "\"", 2987, 3);
            WriteAttributeValue("", 2923, Model.FilterGroupHelper, 2923, 26, false);
            WriteAttributeValue("", 2949, ".removeGroup(groupingValue,", 2949, 27, true);
            WriteAttributeValue(" ", 2976, "filterKey)", 2977, 11, true);
            EndWriteAttribute();
            WriteLiteral("\r\n\t\t\t\t\t\t\t   title=\"Remove this bracket\" class=\"item-link\">\r\n\t\t\t\t\t\t\t\t<i class=\"fas fa-fw fa-xmark text-danger\"></i>\r\n\t\t\t\t\t\t\t</a>\r\n\t\t\t\t\t\t\t<div class=\"btn btn-light\" style=\"min-width:60px;\"");
            // Clicking the operator button calls toggleGroupOperator for this layer and row. The
            // label comes from getGroupOperator with the same two arguments, so the button always
            // shows the helper's current value after a toggle.
            BeginWriteAttribute("ng-click", " ng-click=\"", 3174, "\"", 3256, 2);
            WriteAttributeValue("", 3185, Model.FilterGroupHelper, 3185, 26, false);
            WriteAttributeValue("", 3211, ".toggleGroupOperator(groupingValue,filterKey)", 3211, 45, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t{{");
            // The helper name is written through Write and is therefore HTML-encoded. Unlike the
            // attribute values, it lands inside an Angular {{ }} interpolation in element text.
            Write(Model.FilterGroupHelper);
            WriteLiteral(".getGroupOperator(groupingValue,filterKey)}}\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div class=\"bg-light px-2 grouping-resize-grip d-flex align-items-center h-100\" style=\"cursor:grab;\">\r\n\t\t\t\t\t\t\t\t<i class=\"far fa-fw fa-arrows-up-down\"></i>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n\t\t\t\t</div>\r\n\r\n                <div class=\"logical\" ng-class=\"{\'border-0\':filterKey>0}\">\r\n\t\t\t\t\t<div style=\"transform: translateY(-50%);\">\r\n\t\t\t\t\t\t<div class=\"wrap\"");
            // The and/or button shows only for rows after the first, and only when
            // hasGroupContainer(0, $index) is false. Where a layer-0 bracket container exists on
            // the row, its own operator button is shown and the row-level one is left out.
            BeginWriteAttribute("ng-if", " ng-if=\"", 3723, "\"", 3801, 5);
            WriteAttributeValue("", 3731, "filterKey>0", 3731, 11, true);
            WriteAttributeValue(" ", 3742, "&&", 3743, 3, true);
            WriteAttributeValue(" ", 3745, "!", 3746, 2, true);
            WriteAttributeValue("", 3747, Model.FilterGroupHelper, 3747, 26, false);
            WriteAttributeValue("", 3773, ".hasGroupContainer(0,$index)", 3773, 28, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t<div class=\"btn btn-light\" style=\"min-width:60px;\"");
            // The button toggles the row's logical operator through the helper and displays
            // filter.LogicalOperator.DisplayName. LogicalOperator must therefore be an object with
            // a DisplayName property; otherwise the button renders empty.
            BeginWriteAttribute("ng-click", "\r\n\t\t\t\t\t\t\t\t ng-click=\"", 3862, "\"", 3939, 2);
            WriteAttributeValue("", 3883, Model.FilterGroupHelper, 3883, 26, false);
            WriteAttributeValue("", 3909, ".toggleLogicalOperator(filter)", 3909, 30, true);
            EndWriteAttribute();
            // The drag grip span has no binding of its own. Only its drag-grip class and the grab
            // cursor mark it, alongside the draggable class on the container written earlier.
            WriteLiteral(">{{filter.LogicalOperator.DisplayName}}</div>\r\n\t\t\t\t\t\t</div>\r\n\t\t\t\t\t</div>\r\n                </div>\r\n\t\t\t\t\r\n\t\t\t\t<div class=\"add-remove text-nowrap\">\r\n\t\t\t\t\t<span style=\"cursor:grab;\" class=\"bg-light px-2 d-inline-block drag-grip\">\r\n\t\t\t\t\t\t<i class=\"fas fa-fw fa-arrows-up-down\"></i>\r\n\t\t\t\t\t</span>\r\n                    <a");
            // Inserts a new blank clause at this row's $index, placing it before the current row
            // as the title says.
            BeginWriteAttribute("ng-click", " ng-click=\"", 4254, "\"", 4306, 2);
            WriteAttributeValue("", 4265, Model.FilterGroupHelper, 4265, 26, false);
            WriteAttributeValue("", 4291, ".insert($index)", 4291, 15, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Insert a new search clause before this\" class=\"item-link\">\r\n                        <i class=\"fas fa-fw fa-plus text-success\"></i>\r\n                    </a>\r\n                    <a");
            // The second argument, true, makes insert copy the current clause instead of creating
            // a blank one. The copy lands before this row, at the same $index.
            BeginWriteAttribute("ng-click", " ng-click=\"", 4495, "\"", 4553, 3);
            WriteAttributeValue("", 4506, Model.FilterGroupHelper, 4506, 26, false);
            WriteAttributeValue("", 4532, ".insert($index,", 4532, 15, true);
            WriteAttributeValue(" ", 4547, "true)", 4548, 6, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Copy this search clause and place the copy before this\" class=\"item-link\">\r\n                        <i class=\"fas fa-fw fa-copy text-info\"></i>\r\n                    </a>\r\n                    <a");
            // Removes the clause at $index from the collection. Any $index-based ids in later rows
            // then shift down by one as Angular re-renders.
            BeginWriteAttribute("ng-click", " ng-click=\"", 4755, "\"", 4807, 2);
            WriteAttributeValue("", 4766, Model.FilterGroupHelper, 4766, 26, false);
            WriteAttributeValue("", 4792, ".remove($index)", 4792, 15, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Remove clause\" class=\"item-link\">\r\n                        <i class=\"fas fa-fw fa-xmark text-danger\"></i>\r\n                    </a>\r\n                    <span");
            // The warning icon is shown through ng-show using the same isInactive check that
            // drives the clauses-inactive row class. It appears in simple mode too, because this
            // binding does not test the simple-mode expression.
            BeginWriteAttribute("ng-show", " ng-show=\"", 4974, "\"", 5029, 2);
            WriteAttributeValue("", 4984, Model.FilterGroupHelper, 4984, 26, false);
            WriteAttributeValue("", 5010, ".isInactive(filter)", 5010, 19, true);
            EndWriteAttribute();
            // The dashed-square icon appears only when filter.IncludeEvenIfEmptyString is truthy,
            // marking a clause that is kept even with an empty value.
            WriteLiteral("\r\n\t\t\t\t\t\t\ttitle=\"This search clause is not in use. Please specify the Field, Operator, and Value to use it in the search operation.\">\r\n                        <i class=\"far fa-fw fa-triangle-exclamation text-danger\"></i>\r\n                    </span>\r\n                    <span ng-show=\"filter.IncludeEvenIfEmptyString\"\r\n                          title=\"This search clause has been forcibly included (as empty string) even if it contains no value.\">\r\n                        <i class=\"far fa-fw fa-square-dashed text-info\"></i>\r\n                    </span>\r\n                </div>\r\n\r\n                <div class=\"field\">\r\n                    ");
            // Awaits the shared DisplayField partial and writes its HTML in place, so the field
            // picker is emitted before any of the markup that follows. Its model binds directly to
            // filters[$index].Field on the collection rather than to the loop variable. The
            // open/close and change callbacks name the helper and pass $index or the row's filter,
            // matching the callbacks of the other pickers.
            Write(await Html.PartialAsync("Parts/Select2/DisplayField", new DisplayFieldPart()
                    {
                        NgModel = $"{Model.JSManager}.filters[$index].Field",
                        SelectDirector = $"{Model.FilterGroupHelper}.selectDirectorField",
                        Placeholder = "Select Field",
                        OnOpenClose = $"{Model.FilterGroupHelper}.onOpenClose($index, isOpen)",
                        AppendTo = Model.AppendTo,
                        OnChange = $"{Model.FilterGroupHelper}.onFieldChanged(filter)"
                    }));
            WriteLiteral("\r\n");
            WriteLiteral("                    <label class=\"clause-field-label\"");
            // The label's for attribute is NameIdPrefix plus ClauseValue and the row index. For
            // example, row 2 with prefix Main yields MainClauseValue2, which matches the id of the
            // text input or textarea in the value column. The label text comes from
            // getFieldDisplayName(filter.Field).
            BeginWriteAttribute("for", " for=\"", 6300, "\"", 6348, 2);
            WriteAttributeValue("", 6306, Model.NameIdPrefix, 6306, 21, false);
            WriteAttributeValue("", 6327, "ClauseValue{{$index}}", 6327, 21, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-bind", "\r\n                           ng-bind=\"", 6349, "\"", 6447, 2);
            WriteAttributeValue("", 6387, Model.FilterGroupHelper, 6387, 26, false);
            WriteAttributeValue("", 6413, ".getFieldDisplayName(filter.Field)", 6413, 34, true);
            EndWriteAttribute();
            WriteLiteral("></label>\r\n                </div>\r\n");
            // Post-group operator picker, present only when IsPostGroup is true. It binds
            // filter.PostGroupOperator and shares onOpenClose and onOperatorChanged with the main
            // operator picker, so the helper must tell the two apart by inspecting the filter.
            if (Model.IsPostGroup)
            {
                WriteLiteral("                    <div class=\"postGroupOperator\">\r\n                        <ui-select ng-model=\"filter.PostGroupOperator\" theme=\"bootstrap\"");
                BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\tuis-open-close=\"", 6667, "\"", 6749, 3);
                WriteAttributeValue("", 6695, Model.FilterGroupHelper, 6695, 26, false);
                WriteAttributeValue("", 6721, ".onOpenClose($index,", 6721, 20, true);
                WriteAttributeValue(" ", 6741, "isOpen)", 6742, 8, true);
                EndWriteAttribute();
                // append-to-parent has a single part. If Model.AppendTo is null, the whole
                // attribute is omitted rather than written empty, and the picker falls back to its
                // default placement. The same holds for every append-to-parent below.
                BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 6750, "\"", 6795, 1);
                WriteAttributeValue("", 6780, Model.AppendTo, 6780, 15, false);
                EndWriteAttribute();
                BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\tng-change=\"", 6796, "\"", 6870, 2);
                WriteAttributeValue("", 6818, Model.FilterGroupHelper, 6818, 26, false);
                WriteAttributeValue("", 6844, ".onOperatorChanged(filter)", 6844, 26, true);
                EndWriteAttribute();
                // Choices come from the same filter.MathematicalOperators list as the main picker,
                // narrowed by propsFilter to entries with IsPostGroup true, then by the typed
                // search on DisplayName. The no-choice message is styled d-none, so it stays
                // hidden in the rendered output.
                WriteLiteral(">\r\n                            <ui-select-match placeholder=\"Select Operator\">{{$select.selected.DisplayName}}</ui-select-match>\r\n                            <ui-select-choices repeat=\"item in filter.MathematicalOperators | propsFilter: { IsPostGroup:true } | propsFilter: { DisplayName: $select.search }\" refresh-delay=\"200\">\r\n                                <span ng-bind-html=\"item.DisplayName | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span>\r\n                            </ui-select-choices>\r\n                            <ui-select-no-choice class=\"d-none\">\r\n                                There is no Operator; Select a Field first!<span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n                            </ui-select-no-choice>\r\n                        </ui-select>\r\n                    </div>\r\n");
            }
            // The main operator picker binds filter.MathematicalOperator. Its choices are the
            // entries whose IsPostGroup is false, so one operator list is split between the two
            // pickers without overlap.
            WriteLiteral("                <div class=\"operator\">\r\n                    <ui-select ng-model=\"filter.MathematicalOperator\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\tuis-open-close=\"", 7946, "\"", 8027, 3);
            WriteAttributeValue("", 7973, Model.FilterGroupHelper, 7973, 26, false);
            WriteAttributeValue("", 7999, ".onOpenClose($index,", 7999, 20, true);
            WriteAttributeValue(" ", 8019, "isOpen)", 8020, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\tappend-to-parent=\"", 8028, "\"", 8072, 1);
            WriteAttributeValue("", 8057, Model.AppendTo, 8057, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\tng-change=\"", 8073, "\"", 8146, 2);
            WriteAttributeValue("", 8094, Model.FilterGroupHelper, 8094, 26, false);
            WriteAttributeValue("", 8120, ".onOperatorChanged(filter)", 8120, 26, true);
            EndWriteAttribute();
            // The has-error class binding begins at the end of this literal and continues in the
            // next one. Together the two writes produce {'has-error':filter.$isInvalid} on the
            // value column wrapper.
            WriteLiteral(">\r\n                        <ui-select-match placeholder=\"Select Operator\">{{$select.selected.DisplayName}}</ui-select-match>\r\n                        <ui-select-choices repeat=\"item in filter.MathematicalOperators | propsFilter: { IsPostGroup:false } | propsFilter: { DisplayName: $select.search }\" refresh-delay=\"200\">\r\n                            <span ng-bind-html=\"item.DisplayName | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span>\r\n                        </ui-select-choices>\r\n                        <ui-select-no-choice class=\"d-none\">\r\n                            There is no Operator; Select a Field first! <span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n                        </ui-select-no-choice>\r\n                    </ui-select>\r\n                </div>\r\n                <div class=\"value\">\r\n                    <div class=\"d-flex flex-column w-100\" ng-class=\"{\'has-error\':filter.$isI");
            // The value column holds a set of pickers, each gated by ng-if on filter.ShowSelect2
            // plus one type flag such as ShowDirection. Only the flags the helper sets decide
            // which pickers exist. The single-choice pickers bind filter.Select2Value, while the
            // multiple ones bind filter.Select2Values.
            WriteLiteral(@"nvalid}"">
						<div class=""d-flex flex-row flex-nowrap w-100"" style=""gap:4px"">
                            <div ng-if=""filter.ShowSelect2 && filter.ShowDirection"" class=""flex-grow-1 w-100"">
								<!-- DIRECTION -->
								<ui-select ng-model=""filter.Select2Value"" theme=""bootstrap""");
            // Each picker reports opening and closing to the helper along with the row index.
            // Every ui-select in the table uses the same onOpenClose call, so the helper sees one
            // stream of open/close events keyed by row.
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 9460, "\"", 9544, 3);
            WriteAttributeValue("", 9490, Model.FilterGroupHelper, 9490, 26, false);
            WriteAttributeValue("", 9516, ".onOpenClose($index,", 9516, 20, true);
            WriteAttributeValue(" ", 9536, "isOpen)", 9537, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 9545, "\"", 9592, 1);
            WriteAttributeValue("", 9577, Model.AppendTo, 9577, 15, false);
            EndWriteAttribute();
            // Every value picker calls onValueChanged(filter) on change. The free-text input and
            // textarea below call it as well, giving the helper a single entry point for value
            // edits.
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 9593, "\"", 9666, 2);
            WriteAttributeValue("", 9617, Model.FilterGroupHelper, 9617, 26, false);
            WriteAttributeValue("", 9643, ".onValueChanged(filter)", 9643, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Direction\" allow-clear=\"true\"><div class=\"d-inline mr-2\" ng-if=\"$select.selected != null\" ng-bind-html=\"directionHelper.getIcon($select.selected.Value)\"></div>{{$select.selected.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            // The choices come from selectDirectorDirections.values, filtered by the search text.
            // A plain string filter in AngularJS matches the text against every property of each
            // item, so typing 3 can match an item whose Value is 3 as well as a name containing 3.
            BeginWriteAttribute("repeat", " repeat=\"", 9947, "\"", 10047, 7);
            WriteAttributeValue("", 9956, "item", 9956, 4, true);
            WriteAttributeValue(" ", 9960, "in", 9961, 3, true);
            WriteAttributeValue(" ", 9963, Model.FilterGroupHelper, 9964, 26, false);
            WriteAttributeValue("", 9990, ".selectDirectorDirections.values", 9990, 32, true);
            WriteAttributeValue(" ", 10022, "|", 10023, 2, true);
            WriteAttributeValue(" ", 10024, "filter:", 10025, 8, true);
            WriteAttributeValue(" ", 10032, "$select.search", 10033, 15, true);
            EndWriteAttribute();
            // Multiple-direction variant bound to Select2Values. Each chip shows the direction
            // icon and Name, and the choices use the same source and all-property search as the
            // single picker.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"d-inline mr-2\" ng-bind-html=\"directionHelper.getIcon(item.Value)\"></div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t\t<ui-select-no-choice class=\"d-none\">\r\n\t\t\t\t\t\t\t\t\t\tThere is no Direction <span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-no-choice>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowDirections\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- DIRECTIONS -->\r\n\t\t\t\t\t\t\t\t<ui-select multiple ng-model=\"filter.Select2Values\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 10913, "\"", 10997, 3);
            WriteAttributeValue("", 10943, Model.FilterGroupHelper, 10943, 26, false);
            WriteAttributeValue("", 10969, ".onOpenClose($index,", 10969, 20, true);
            WriteAttributeValue(" ", 10989, "isOpen)", 10990, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 10998, "\"", 11045, 1);
            WriteAttributeValue("", 11030, Model.AppendTo, 11030, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 11046, "\"", 11119, 2);
            WriteAttributeValue("", 11070, Model.FilterGroupHelper, 11070, 26, false);
            WriteAttributeValue("", 11096, ".onValueChanged(filter)", 11096, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Directions\" allow-clear=\"true\"><span ng-if=\"$item != null\" class=\"icon-direction-wrapper-small\" ng-bind-html=\"directionHelper.getIcon($item.Value)\"></span>{{$item.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 11385, "\"", 11485, 7);
            WriteAttributeValue("", 11394, "item", 11394, 4, true);
            WriteAttributeValue(" ", 11398, "in", 11399, 3, true);
            WriteAttributeValue(" ", 11401, Model.FilterGroupHelper, 11402, 26, false);
            WriteAttributeValue("", 11428, ".selectDirectorDirections.values", 11428, 32, true);
            WriteAttributeValue(" ", 11460, "|", 11461, 2, true);
            WriteAttributeValue(" ", 11462, "filter:", 11463, 8, true);
            WriteAttributeValue(" ", 11470, "$select.search", 11471, 15, true);
            EndWriteAttribute();
            // Single event-direction picker bound to Select2Value. It uses
            // selectDirectorEventDirections and eventDirectionHelper icons, and searches across
            // all item properties like the direction picker.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"directionHelper.getIcon(item.Value)\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowEventDirection\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- EVENT DIRECTION -->\r\n\t\t\t\t\t\t\t\t<ui-select ng-model=\"filter.Select2Value\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 12106, "\"", 12190, 3);
            WriteAttributeValue("", 12136, Model.FilterGroupHelper, 12136, 26, false);
            WriteAttributeValue("", 12162, ".onOpenClose($index,", 12162, 20, true);
            WriteAttributeValue(" ", 12182, "isOpen)", 12183, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 12191, "\"", 12238, 1);
            WriteAttributeValue("", 12223, Model.AppendTo, 12223, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 12239, "\"", 12312, 2);
            WriteAttributeValue("", 12263, Model.FilterGroupHelper, 12263, 26, false);
            WriteAttributeValue("", 12289, ".onValueChanged(filter)", 12289, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Event Direction\" allow-clear=\"true\"><div class=\"d-inline mr-2\" ng-if=\"$select.selected != null\" ng-bind-html=\"eventDirectionHelper.getIcon($select.selected.Value)\"></div>{{$select.selected.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 12604, "\"", 12709, 7);
            WriteAttributeValue("", 12613, "item", 12613, 4, true);
            WriteAttributeValue(" ", 12617, "in", 12618, 3, true);
            WriteAttributeValue(" ", 12620, Model.FilterGroupHelper, 12621, 26, false);
            WriteAttributeValue("", 12647, ".selectDirectorEventDirections.values", 12647, 37, true);
            WriteAttributeValue(" ", 12684, "|", 12685, 2, true);
            WriteAttributeValue(" ", 12686, "filter:", 12687, 8, true);
            WriteAttributeValue(" ", 12694, "$select.search", 12695, 15, true);
            EndWriteAttribute();
            // Multiple event-direction picker bound to Select2Values, with the same source and
            // search behaviour as the single event-direction picker.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"d-inline mr-2\" ng-bind-html=\"eventDirectionHelper.getIcon(item.Value)\"></div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t\t<ui-select-no-choice class=\"d-none\">\r\n\t\t\t\t\t\t\t\t\t\tThere is no Event Direction <span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-no-choice>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowEventDirections\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- EVENT DIRECTIONS -->\r\n\t\t\t\t\t\t\t\t<ui-select multiple ng-model=\"filter.Select2Values\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 13597, "\"", 13681, 3);
            WriteAttributeValue("", 13627, Model.FilterGroupHelper, 13627, 26, false);
            WriteAttributeValue("", 13653, ".onOpenClose($index,", 13653, 20, true);
            WriteAttributeValue(" ", 13673, "isOpen)", 13674, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 13682, "\"", 13729, 1);
            WriteAttributeValue("", 13714, Model.AppendTo, 13714, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 13730, "\"", 13803, 2);
            WriteAttributeValue("", 13754, Model.FilterGroupHelper, 13754, 26, false);
            WriteAttributeValue("", 13780, ".onValueChanged(filter)", 13780, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Event Directions\" allow-clear=\"true\"><span ng-if=\"$item != null\" class=\"icon-direction-wrapper-small\" ng-bind-html=\"eventDirectionHelper.getIcon($item.Value)\"></span>{{$item.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 14080, "\"", 14185, 7);
            WriteAttributeValue("", 14089, "item", 14089, 4, true);
            WriteAttributeValue(" ", 14093, "in", 14094, 3, true);
            WriteAttributeValue(" ", 14096, Model.FilterGroupHelper, 14097, 26, false);
            WriteAttributeValue("", 14123, ".selectDirectorEventDirections.values", 14123, 37, true);
            WriteAttributeValue(" ", 14160, "|", 14161, 2, true);
            WriteAttributeValue(" ", 14162, "filter:", 14163, 8, true);
            WriteAttributeValue(" ", 14170, "$select.search", 14171, 15, true);
            EndWriteAttribute();
            // Single processing-state picker bound to Select2Value. Its choices come from
            // selectDirectorProcessingStates and its icons from processingStateHelper.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"eventDirectionHelper.getIcon(item.Value)\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowProcessingState\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- PROCESSING STATE -->\r\n\t\t\t\t\t\t\t\t<ui-select ng-model=\"filter.Select2Value\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 14813, "\"", 14897, 3);
            WriteAttributeValue("", 14843, Model.FilterGroupHelper, 14843, 26, false);
            WriteAttributeValue("", 14869, ".onOpenClose($index,", 14869, 20, true);
            WriteAttributeValue(" ", 14889, "isOpen)", 14890, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 14898, "\"", 14945, 1);
            WriteAttributeValue("", 14930, Model.AppendTo, 14930, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 14946, "\"", 15019, 2);
            WriteAttributeValue("", 14970, Model.FilterGroupHelper, 14970, 26, false);
            WriteAttributeValue("", 14996, ".onValueChanged(filter)", 14996, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Processing State\" allow-clear=\"true\"><div class=\"d-inline mr-2\" ng-if=\"$select.selected != null\" ng-bind-html=\"processingStateHelper.getIcon($select.selected.Value)\"></div>{{$select.selected.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 15313, "\"", 15419, 7);
            WriteAttributeValue("", 15322, "item", 15322, 4, true);
            WriteAttributeValue(" ", 15326, "in", 15327, 3, true);
            WriteAttributeValue(" ", 15329, Model.FilterGroupHelper, 15330, 26, false);
            WriteAttributeValue("", 15356, ".selectDirectorProcessingStates.values", 15356, 38, true);
            WriteAttributeValue(" ", 15394, "|", 15395, 2, true);
            WriteAttributeValue(" ", 15396, "filter:", 15397, 8, true);
            WriteAttributeValue(" ", 15404, "$select.search", 15405, 15, true);
            EndWriteAttribute();
            // Multiple processing-state picker bound to Select2Values, sharing the source and
            // search of the single processing-state picker.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"d-inline mr-2\" ng-bind-html=\"processingStateHelper.getIcon(item.Value)\"></div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t\t<ui-select-no-choice class=\"d-none\">\r\n\t\t\t\t\t\t\t\t\t\tThere is no Processing State <span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-no-choice>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowProcessingStates\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- PROCESSING STATES -->\r\n\t\t\t\t\t\t\t\t<ui-select multiple ng-model=\"filter.Select2Values\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 16311, "\"", 16395, 3);
            WriteAttributeValue("", 16341, Model.FilterGroupHelper, 16341, 26, false);
            WriteAttributeValue("", 16367, ".onOpenClose($index,", 16367, 20, true);
            WriteAttributeValue(" ", 16387, "isOpen)", 16388, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 16396, "\"", 16443, 1);
            WriteAttributeValue("", 16428, Model.AppendTo, 16428, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 16444, "\"", 16517, 2);
            WriteAttributeValue("", 16468, Model.FilterGroupHelper, 16468, 26, false);
            WriteAttributeValue("", 16494, ".onValueChanged(filter)", 16494, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Processing States\" allow-clear=\"true\"><span ng-if=\"$item != null\" class=\"icon-direction-wrapper-small\" ng-bind-html=\"processingStateHelper.getIcon($item.Value)\"></span>{{$item.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 16796, "\"", 16902, 7);
            WriteAttributeValue("", 16805, "item", 16805, 4, true);
            WriteAttributeValue(" ", 16809, "in", 16810, 3, true);
            WriteAttributeValue(" ", 16812, Model.FilterGroupHelper, 16813, 26, false);
            WriteAttributeValue("", 16839, ".selectDirectorProcessingStates.values", 16839, 38, true);
            WriteAttributeValue(" ", 16877, "|", 16878, 2, true);
            WriteAttributeValue(" ", 16879, "filter:", 16880, 8, true);
            WriteAttributeValue(" ", 16887, "$select.search", 16888, 15, true);
            EndWriteAttribute();
            // Single mapify-type picker. Its icon comes from the item's own icon property instead
            // of a helper call.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"processingStateHelper.getIcon(item.Value)\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowMapifyType\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- Mapify Type -->\r\n\t\t\t\t\t\t\t\t<ui-select ng-model=\"filter.Select2Value\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 17521, "\"", 17605, 3);
            WriteAttributeValue("", 17551, Model.FilterGroupHelper, 17551, 26, false);
            WriteAttributeValue("", 17577, ".onOpenClose($index,", 17577, 20, true);
            WriteAttributeValue(" ", 17597, "isOpen)", 17598, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 17606, "\"", 17653, 1);
            WriteAttributeValue("", 17638, Model.AppendTo, 17638, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 17654, "\"", 17727, 2);
            WriteAttributeValue("", 17678, Model.FilterGroupHelper, 17678, 26, false);
            WriteAttributeValue("", 17704, ".onValueChanged(filter)", 17704, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Mapify Type\" allow-clear=\"true\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"d-inline mr-2\" ng-if=\"$select.selected != null\" ng-bind-html=\"$select.selected.icon\"></div>{{$select.selected.Name}}\r\n                                    </ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            // The filter here is the object {Name: $select.search}, so only Name is matched.
            // Typing 3 finds items with 3 in their name but not an item whose Value alone is 3,
            // which differs from the direction pickers.
            BeginWriteAttribute("repeat", " repeat=\"", 18034, "\"", 18145, 10);
            WriteAttributeValue("", 18043, "item", 18043, 4, true);
            WriteAttributeValue(" ", 18047, "in", 18048, 3, true);
            WriteAttributeValue(" ", 18050, Model.FilterGroupHelper, 18051, 26, false);
            WriteAttributeValue("", 18077, ".selectDirectorMapifyTypes.values", 18077, 33, true);
            WriteAttributeValue(" ", 18110, "|", 18111, 2, true);
            WriteAttributeValue(" ", 18112, "filter:", 18113, 8, true);
            WriteAttributeValue(" ", 18120, "{", 18121, 2, true);
            WriteAttributeValue(" ", 18122, "Name:", 18123, 6, true);
            WriteAttributeValue(" ", 18128, "$select.search", 18129, 15, true);
            WriteAttributeValue(" ", 18143, "}", 18144, 2, true);
            EndWriteAttribute();
            // Multiple mapify-type picker bound to Select2Values, with the same Name-only search
            // as the single variant.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.icon\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowMapifyTypes\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- Mapify Types -->\r\n\t\t\t\t\t\t\t\t<ui-select multiple ng-model=\"filter.Select2Values\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 18744, "\"", 18828, 3);
            WriteAttributeValue("", 18774, Model.FilterGroupHelper, 18774, 26, false);
            WriteAttributeValue("", 18800, ".onOpenClose($index,", 18800, 20, true);
            WriteAttributeValue(" ", 18820, "isOpen)", 18821, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 18829, "\"", 18876, 1);
            WriteAttributeValue("", 18861, Model.AppendTo, 18861, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 18877, "\"", 18950, 2);
            WriteAttributeValue("", 18901, Model.FilterGroupHelper, 18901, 26, false);
            WriteAttributeValue("", 18927, ".onValueChanged(filter)", 18927, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <ui-select-match placeholder=\"Select Mapify Type\" allow-clear=\"true\">\r\n                                        <span ng-if=\"$item != null\" class=\"icon-direction-wrapper-small\" ng-bind-html=\"$item.icon\"></span> {{$item.Name}}\r\n                                    </ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 19299, "\"", 19410, 10);
            WriteAttributeValue("", 19308, "item", 19308, 4, true);
            WriteAttributeValue(" ", 19312, "in", 19313, 3, true);
            WriteAttributeValue(" ", 19315, Model.FilterGroupHelper, 19316, 26, false);
            WriteAttributeValue("", 19342, ".selectDirectorMapifyTypes.values", 19342, 33, true);
            WriteAttributeValue(" ", 19375, "|", 19376, 2, true);
            WriteAttributeValue(" ", 19377, "filter:", 19378, 8, true);
            WriteAttributeValue(" ", 19385, "{", 19386, 2, true);
            WriteAttributeValue(" ", 19387, "Name:", 19388, 6, true);
            WriteAttributeValue(" ", 19393, "$select.search", 19394, 15, true);
            WriteAttributeValue(" ", 19408, "}", 19409, 2, true);
            EndWriteAttribute();
            // Single item picker with a loading spinner enabled. Its placeholder, choices and
            // loaders all come from getItemPicker(filter), so different fields can supply
            // different pickers on the same row.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<div>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.icon\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlight: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowItemPicker\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- Exact Match, or a Custom Metadata Item Link, Image or Shared File -->\r\n\t\t\t\t\t\t\t\t<ui-select ng-model=\"filter.Select2Value\" theme=\"bootstrap\"\r\n\t\t\t\t\t\t\t\t\t\tspinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\"");
            BeginWriteAttribute("uis-open-close", "\r\n\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 20143, "\"", 20225, 3);
            WriteAttributeValue("", 20171, Model.FilterGroupHelper, 20171, 26, false);
            WriteAttributeValue("", 20197, ".onOpenClose($index,", 20197, 20, true);
            WriteAttributeValue(" ", 20217, "isOpen)", 20218, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", "\r\n\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 20226, "\"", 20271, 1);
            WriteAttributeValue("", 20256, Model.AppendTo, 20256, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\tng-change=\"", 20272, "\"", 20344, 2);
            WriteAttributeValue("", 20295, Model.FilterGroupHelper, 20295, 26, false);
            WriteAttributeValue("", 20321, ".onValueChanged(filter)", 20321, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                    <ui-select-match");
            // The placeholder attribute is written as an interpolation of
            // getItemPicker(filter).placeholder, so its text is resolved in the browser and
            // changes when the field changes.
            BeginWriteAttribute("placeholder", " placeholder=\"", 20400, "\"", 20478, 3);
            WriteAttributeValue("", 20414, "{{", 20414, 2, true);
            WriteAttributeValue("", 20416, Model.FilterGroupHelper, 20416, 26, false);
            WriteAttributeValue("", 20442, ".getItemPicker(filter).placeholder}}", 20442, 36, true);
            EndWriteAttribute();
            WriteLiteral(" allow-clear=\"true\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"d-flex justify-content-between align-items-center w-100\" ng-if=\"$select.selected != null\" style=\"gap:8px; min-width:0;\">\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"d-flex align-items-center flex-grow-1\" style=\"gap:6px; min-width:0; overflow:hidden;\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"$select.selected.Icon\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-truncate d-inline-block\" style=\"min-width:0;\">{{$select.selected.Name}}</span>\r\n\t\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t\t<sup class=\"badge badge-light badge-50 badge-sm flex-shrink-0\">{{$select.selected.TypeName}}, Id: {{$select.selected.Id}}</sup>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            // Choices are tracked by item.PickerKey. Angular's repeat requires those keys to be
            // unique within the list; a repeated key stops the list from rendering.
            BeginWriteAttribute("repeat", " repeat=\"", 21163, "\"", 21268, 7);
            WriteAttributeValue("", 21172, "item", 21172, 4, true);
            WriteAttributeValue(" ", 21176, "in", 21177, 3, true);
            WriteAttributeValue(" ", 21179, Model.FilterGroupHelper, 21180, 26, false);
            WriteAttributeValue("", 21206, ".getItemPicker(filter).director.values", 21206, 38, true);
            WriteAttributeValue(" ", 21244, "track", 21245, 6, true);
            WriteAttributeValue(" ", 21250, "by", 21251, 3, true);
            WriteAttributeValue(" ", 21253, "item.PickerKey", 21254, 15, true);
            EndWriteAttribute();
            // Unlike the fixed-list pickers, the item pickers fetch their options. refresh calls
            // director.load with the select state 200 ms after typing stops, and
            // data-when-scrolled calls loadMore when the list is scrolled, so results arrive in
            // pages.
            BeginWriteAttribute("refresh", "\r\n\t\t\t\t\t\t\t\t\t\trefresh=\"", 21269, "\"", 21361, 2);
            WriteAttributeValue("", 21290, Model.FilterGroupHelper, 21290, 26, false);
            WriteAttributeValue("", 21316, ".getItemPicker(filter).director.load($select)", 21316, 45, true);
            EndWriteAttribute();
            WriteLiteral("\r\n\t\t\t\t\t\t\t\t\t\trefresh-delay=\"200\"\r\n\t\t\t\t\t\t\t\t\t\tdata-when-scrolled=\"");
            Write(Model.FilterGroupHelper);
            WriteLiteral(".getItemPicker(filter).director.loadMore()\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"d-flex justify-content-between align-items-center w-100\" style=\"gap:8px; min-width:0;\">\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"d-flex align-items-center flex-grow-1\" style=\"gap:6px; min-width:0; overflow:hidden;\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Icon\"></span>\r\n                                                <span class=\"text-truncate\" ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t\t<sup class=\"badge badge-light badge-50 badge-sm flex-shrink-0\">{{item.TypeName}}, Id: {{item.Id}}</sup>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t\t<ui-select-no-choice class=\"d-none\">\r\n\t\t\t\t\t\t\t\t\t\tThere is nothing <span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-no-choice>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowItemPickers\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- Exact Matche");
            // Multiple item picker bound to Select2Values. Each chip shows icon, name, and type
            // and id in both a badge and a tooltip, and choices use the same director, track key
            // and paged loading as the single picker.
            WriteLiteral("s, or Custom Metadata Item Links, Images or Shared Files -->\r\n\t\t\t\t\t\t\t\t<ui-select multiple ng-model=\"filter.Select2Values\" theme=\"bootstrap\"\r\n\t\t\t\t\t\t\t\t\t\tspinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\"");
            BeginWriteAttribute("uis-open-close", "\r\n\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 22706, "\"", 22788, 3);
            WriteAttributeValue("", 22734, Model.FilterGroupHelper, 22734, 26, false);
            WriteAttributeValue("", 22760, ".onOpenClose($index,", 22760, 20, true);
            WriteAttributeValue(" ", 22780, "isOpen)", 22781, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", "\r\n\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 22789, "\"", 22834, 1);
            WriteAttributeValue("", 22819, Model.AppendTo, 22819, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\tng-change=\"", 22835, "\"", 22907, 2);
            WriteAttributeValue("", 22858, Model.FilterGroupHelper, 22858, 26, false);
            WriteAttributeValue("", 22884, ".onValueChanged(filter)", 22884, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match");
            BeginWriteAttribute("placeholder", " placeholder=\"", 22936, "\"", 23022, 3);
            WriteAttributeValue("", 22950, "{{", 22950, 2, true);
            WriteAttributeValue("", 22952, Model.FilterGroupHelper, 22952, 26, false);
            WriteAttributeValue("", 22978, ".getItemPicker(filter).placeholderMultiple}}", 22978, 44, true);
            EndWriteAttribute();
            WriteLiteral(" allow-clear=\"true\">\r\n\t\t\t\t\t\t\t\t\t\t<span class=\"d-inline-flex align-items-center\" ng-if=\"$item != null\" style=\"gap:8px; max-width:100%; line-height:1;\" title=\"{{$item.TypeName}}, Id: {{$item.Id}}\">\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"d-inline-flex align-items-center flex-grow-1\" style=\"gap:6px; min-width:0; max-width:100%; overflow:hidden;\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"$item.Icon\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t\t<span class=\"text-truncate d-inline-block\" style=\"min-width:0;\">{{$item.Name}}</span>\r\n\t\t\t\t\t\t\t\t\t\t\t</span>\r\n\t\t\t\t\t\t\t\t\t\t\t<span class=\"badge badge-light badge-50 badge-sm flex-shrink-0\" style=\"line-height:1;\">{{$item.TypeName}}, Id: {{$item.Id}}</span>\r\n\t\t\t\t\t\t\t\t\t\t</span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 23744, "\"", 23849, 7);
            WriteAttributeValue("", 23753, "item", 23753, 4, true);
            WriteAttributeValue(" ", 23757, "in", 23758, 3, true);
            WriteAttributeValue(" ", 23760, Model.FilterGroupHelper, 23761, 26, false);
            WriteAttributeValue("", 23787, ".getItemPicker(filter).director.values", 23787, 38, true);
            WriteAttributeValue(" ", 23825, "track", 23826, 6, true);
            WriteAttributeValue(" ", 23831, "by", 23832, 3, true);
            WriteAttributeValue(" ", 23834, "item.PickerKey", 23835, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("refresh", "\r\n\t\t\t\t\t\t\t\t\t\trefresh=\"", 23850, "\"", 23942, 2);
            WriteAttributeValue("", 23871, Model.FilterGroupHelper, 23871, 26, false);
            WriteAttributeValue("", 23897, ".getItemPicker(filter).director.load($select)", 23897, 45, true);
            EndWriteAttribute();
            WriteLiteral("\r\n\t\t\t\t\t\t\t\t\t\trefresh-delay=\"200\"\r\n\t\t\t\t\t\t\t\t\t\tdata-when-scrolled=\"");
            Write(Model.FilterGroupHelper);
            // Single picker for a custom metadata option, bound to Select2Value. Its choices come
            // from getFixedValuesSelectDirector(filter) and are searched by Name only.
            WriteLiteral(".getItemPicker(filter).director.loadMore()\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"d-flex justify-content-between align-items-center w-100\" style=\"gap:8px; min-width:0;\">\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"d-flex align-items-center flex-grow-1\" style=\"gap:6px; min-width:0; overflow:hidden;\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Icon\"></span>\r\n                                                <span class=\"text-truncate\" ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\"></span>\r\n\t\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t\t<sup class=\"badge badge-light badge-50 badge-sm flex-shrink-0\">{{item.TypeName}}, Id: {{item.Id}}</sup>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowCustomMetaDataOption\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- Custom Metadata Select or Check Box option -->\r\n\t\t\t\t\t\t\t\t<ui-select ng-model=\"filter.Select2Value\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", "\r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 24949, "\"", 25032, 3);
            WriteAttributeValue("", 24978, Model.FilterGroupHelper, 24978, 26, false);
            WriteAttributeValue("", 25004, ".onOpenClose($index,", 25004, 20, true);
            WriteAttributeValue(" ", 25024, "isOpen)", 25025, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", "\r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 25033, "\"", 25079, 1);
            WriteAttributeValue("", 25064, Model.AppendTo, 25064, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 25080, "\"", 25153, 2);
            WriteAttributeValue("", 25104, Model.FilterGroupHelper, 25104, 26, false);
            WriteAttributeValue("", 25130, ".onValueChanged(filter)", 25130, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Value\" allow-clear=\"true\">{{$select.selected.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 25301, "\"", 25423, 10);
            WriteAttributeValue("", 25310, "item", 25310, 4, true);
            WriteAttributeValue(" ", 25314, "in", 25315, 3, true);
            WriteAttributeValue(" ", 25317, Model.FilterGroupHelper, 25318, 26, false);
            WriteAttributeValue("", 25344, ".getFixedValuesSelectDirector(filter).values", 25344, 44, true);
            WriteAttributeValue(" ", 25388, "|", 25389, 2, true);
            WriteAttributeValue(" ", 25390, "filter:", 25391, 8, true);
            WriteAttributeValue(" ", 25398, "{", 25399, 2, true);
            WriteAttributeValue(" ", 25400, "Name:", 25401, 6, true);
            WriteAttributeValue(" ", 25406, "$select.search", 25407, 15, true);
            WriteAttributeValue(" ", 25421, "}", 25422, 2, true);
            EndWriteAttribute();
            // Multiple custom metadata option picker bound to Select2Values, with the same
            // fixed-value source and Name-only search as the single variant.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t\t<ui-select-no-choice class=\"d-none\">\r\n\t\t\t\t\t\t\t\t\t\tThere is no Value <span ng-show=\"$select.search!=\'\'\">matching</span> <span class=\"ui-select-highlight\">{{$select.search}}</span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-no-choice>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div ng-if=\"filter.ShowSelect2 && filter.ShowCustomMetaDataOptions\" class=\"flex-grow-1 w-100\">\r\n\t\t\t\t\t\t\t\t<!-- Custom Metadata Select or Check Box options -->\r\n\t\t\t\t\t\t\t\t<ui-select multiple ng-model=\"filter.Select2Values\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", "\r\n\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 26232, "\"", 26315, 3);
            WriteAttributeValue("", 26261, Model.FilterGroupHelper, 26261, 26, false);
            WriteAttributeValue("", 26287, ".onOpenClose($index,", 26287, 20, true);
            WriteAttributeValue(" ", 26307, "isOpen)", 26308, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", "\r\n\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 26316, "\"", 26362, 1);
            WriteAttributeValue("", 26347, Model.AppendTo, 26347, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 26363, "\"", 26436, 2);
            WriteAttributeValue("", 26387, Model.FilterGroupHelper, 26387, 26, false);
            WriteAttributeValue("", 26413, ".onValueChanged(filter)", 26413, 23, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"Select Values\" allow-clear=\"true\">{{$item.Name}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 26574, "\"", 26696, 10);
            WriteAttributeValue("", 26583, "item", 26583, 4, true);
            WriteAttributeValue(" ", 26587, "in", 26588, 3, true);
            WriteAttributeValue(" ", 26590, Model.FilterGroupHelper, 26591, 26, false);
            WriteAttributeValue("", 26617, ".getFixedValuesSelectDirector(filter).values", 26617, 44, true);
            WriteAttributeValue(" ", 26661, "|", 26662, 2, true);
            WriteAttributeValue(" ", 26663, "filter:", 26664, 8, true);
            WriteAttributeValue(" ", 26671, "{", 26672, 2, true);
            WriteAttributeValue(" ", 26673, "Name:", 26674, 6, true);
            WriteAttributeValue(" ", 26679, "$select.search", 26680, 15, true);
            WriteAttributeValue(" ", 26694, "}", 26695, 2, true);
            EndWriteAttribute();
            // The generic tag picker appears only when ShowSelect2 is set and none of the twelve
            // specific picker flags is, so it covers every remaining select case. Adding a new
            // flagged picker requires adding its flag to this negated list as well, or two pickers
            // will show at once.
            WriteLiteral(" refresh-delay=\"200\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"float-right align-top\"><sup class=\"badge badge-light badge-50 badge-sm align-top mt-1\">Id: {{item.Value}}</sup></div>\r\n\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div class=\"d-flex flex-row flex-nowrap flex-grow-1\" \r\n\t\t\t\t\t\t\t\t\tng-if=\"filter.ShowSelect2 && !filter.ShowDirections && !filter.ShowDirection && !filter.ShowEventDirections && \r\n\t\t\t\t\t\t\t\t\t!filter.ShowEventDirection && !filter.ShowProcessingStates && !filter.ShowProcessingState && !filter.ShowMapifyType && !filter.ShowMapifyTypes && !filter.ShowItemPicker && !filter.ShowItemPickers &&\r\n\t\t\t\t\t\t\t\t\t!filter.ShowCustomMetaDataOption && !filter.ShowCustomMetaDataOptions\">\r\n\t\t\t\t\t\t\t\t<!-- GENERIC DROPDOWN / IN-NOTIN -->\r\n\t\t\t\t\t\t\t\t<div class=\"flex-grow-1\">\r\n\t\t\t\t\t\t\t\t\t<ui-select multiple");
            // Free text typed into the picker is turned into a tag by
            // selectDirectorValues.tagTransform(filter). This lets the user enter values that are
            // not in the offered list.
            BeginWriteAttribute("tagging", " \r\n\t\t\t\t\t\t\t\t\t\t\t\ttagging=\"", 27627, "\"", 27719, 2);
            WriteAttributeValue("", 27651, Model.FilterGroupHelper, 27651, 26, false);
            WriteAttributeValue("", 27677, ".selectDirectorValues.tagTransform(filter)", 27677, 42, true);
            EndWriteAttribute();
            // The tokens that end a tag come from getSeparator(filter.Separator), evaluated in the
            // browser. Changing the separator in the settings panel below therefore changes how
            // typed text is split into tags.
            BeginWriteAttribute("tagging-tokens", " \r\n\t\t\t\t\t\t\t\t\t\t\t\ttagging-tokens=\"", 27720, "\"", 27812, 3);
            WriteAttributeValue("", 27751, "{{", 27751, 2, true);
            WriteAttributeValue("", 27753, Model.FilterGroupHelper, 27753, 26, false);
            WriteAttributeValue("", 27779, ".getSeparator(filter.Separator)}}", 27779, 33, true);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\t\t\tng-model=\"filter.Select2Values\" theme=\"bootstrap\"");
            BeginWriteAttribute("uis-open-close", " \r\n\t\t\t\t\t\t\t\t\t\t\t\tuis-open-close=\"", 27877, "\"", 27962, 3);
            WriteAttributeValue("", 27908, Model.FilterGroupHelper, 27908, 26, false);
            WriteAttributeValue("", 27934, ".onOpenClose($index,", 27934, 20, true);
            WriteAttributeValue(" ", 27954, "isOpen)", 27955, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("append-to-parent", " \r\n\t\t\t\t\t\t\t\t\t\t\t\tappend-to-parent=\"", 27963, "\"", 28011, 1);
            WriteAttributeValue("", 27996, Model.AppendTo, 27996, 15, false);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\t\t\tng-change=\"", 28012, "\"", 28086, 2);
            WriteAttributeValue("", 28037, Model.FilterGroupHelper, 28037, 26, false);
            WriteAttributeValue("", 28063, ".onValueChanged(filter)", 28063, 23, true);
            EndWriteAttribute();
            // The placeholder reads Values when filter.Placeholder is null or empty, otherwise Ex:
            // followed by the placeholder; a placeholder of 1,2 shows Ex: 1,2. Choices are tracked
            // by item.Value, so two entries with the same value cannot both be listed.
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t\t<ui-select-match placeholder=\"{{filter.Placeholder==null||filter.Placeholder==\'\'?\'Values\':\'Ex: \'+filter.Placeholder}}\" \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\ttitle=\"{{filter.Placeholder}}\" allow-clear=\"true\">{{$item.Value}}</ui-select-match>\r\n\t\t\t\t\t\t\t\t\t\t<ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 28349, "\"", 28440, 7);
            WriteAttributeValue("", 28358, "item", 28358, 4, true);
            WriteAttributeValue(" ", 28362, "in", 28363, 3, true);
            WriteAttributeValue(" ", 28365, Model.FilterGroupHelper, 28366, 26, false);
            WriteAttributeValue("", 28392, ".selectDirectorValues.values", 28392, 28, true);
            WriteAttributeValue(" ", 28420, "track", 28421, 6, true);
            WriteAttributeValue(" ", 28426, "by", 28427, 3, true);
            WriteAttributeValue(" ", 28429, "item.Value", 28430, 11, true);
            EndWriteAttribute();
            // refresh-delay is 0 here, so the tag choices refresh at once instead of after the 200
            // ms used by the other pickers. The separator settings button is marked advanced-only.
            WriteLiteral(" refresh-delay=\"0\">\r\n\t\t\t\t\t\t\t\t\t\t\t<span ng-bind-html=\"item.Value | highlightHtmlSafe: $select.search\" class=\"ui-select-longwords\"></span>\r\n\t\t\t\t\t\t\t\t\t\t</ui-select-choices>\r\n\t\t\t\t\t\t\t\t\t</ui-select>\r\n\t\t\t\t\t\t\t\t</div>\r\n                                <div class=\"clauses-advanced-only\"> <!-- this is to prevent the button group from growing vertically -->\r\n\t\t\t\t\t\t\t\t    <div class=\"btn-group\">\r\n\t\t\t\t\t\t\t\t\t    <a");
            // The dropdown trigger id is NameIdPrefix plus SeparatorCustomize and the row index.
            // The EditPlaceholder panel further down reuses this id, but only under
            // !filter.ShowSelect2, while this one requires ShowSelect2, so a row never renders
            // both.
            BeginWriteAttribute("id", " id=\"", 28839, "\"", 28893, 2);
            WriteAttributeValue("", 28844, Model.NameIdPrefix, 28844, 21, false);
            WriteAttributeValue("", 28865, "SeparatorCustomize{{$index}}", 28865, 28, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"btn btn-secondary separator-customize dropdown-toggle\" \r\n\t\t\t\t\t\t\t\t\t\t    data-boundary=\"window\" data-toggle=\"dropdown\" data-display=\"dynamic\" aria-haspopup=\"true\" aria-expanded=\"true\" \r\n\t\t\t\t\t\t\t\t\t\t    title=\"Click the button to customize the split character to use in the search\"");
            // The gear button and the panel's OK button both call toggleDropdown with the row
            // index and the click event. The helper therefore opens and closes the same dropdown
            // from either control.
            BeginWriteAttribute("ng-click", " \r\n\t\t\t\t\t\t\t\t\t\t    ng-click=\"", 29178, "\"", 29262, 3);
            WriteAttributeValue("", 29205, Model.FilterGroupHelper, 29205, 26, false);
            WriteAttributeValue("", 29231, ".toggleDropdown($index,", 29231, 23, true);
            WriteAttributeValue(" ", 29254, "$event)", 29255, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t\t    <i class=\"fal fa-gears\"></i>\r\n\t\t\t\t\t\t\t\t\t    </a>\r\n\t\t\t\t\t\t\t\t\t    <div class=\"dropdown-menu dropdown-menu-right customize-split-separator p-3\" style=\"max-width:320px;\">\r\n\t\t\t\t\t\t\t\t\t\t    <div class=\"form-group customize-split-separator\">\r\n\t\t\t\t\t\t\t\t\t\t\t    <label for=\"Separator{{$index}}\">Specify the split separator character</label>\r\n\t\t\t\t\t\t\t\t\t\t\t    <div class=\"input-group\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t    <input");
            // The separator field is capped at five characters in both the Angular validator and
            // the browser. Five is exactly the length of the words SPACE and ENTER that the help
            // text asks for.
            BeginWriteAttribute("name", " name=\"", 29671, "\"", 29718, 2);
            WriteAttributeValue("", 29678, Model.NameIdPrefix, 29678, 21, false);
            WriteAttributeValue("", 29699, "Separator{{$index}}", 29699, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 29719, "\"", 29764, 2);
            WriteAttributeValue("", 29724, Model.NameIdPrefix, 29724, 21, false);
            WriteAttributeValue("", 29745, "Separator{{$index}}", 29745, 19, true);
            EndWriteAttribute();
            // Clear sets the separator to an empty string, not null. The help text names a comma
            // as the default.
            WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    type=\"text\" class=\"form-control\" ng-model=\"filter.Separator\" title=\"Separator\"\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    ng-maxlength=\"5\" maxlength=\"5\" size=\"5\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t    <div class=\"input-group-append\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <button class=\"btn btn-secondary input-group-addon-btn\" title=\"Clear\" ng-click=\"filter.Separator=\'\'\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <i class=\"fas fa-xmark\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    </button>\r\n\t\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t\t\t    <div class=\"small\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t    Specify the character to split the string (comma is the default). To separate by space, write SPACE. To separate by newline, write ENTER.\r\n\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t\t    </div>\r\n");
            // The placeholder editor inside the separator panel is emitted only when
            // EditPlaceholder is true. When it is false the panel offers the separator setting
            // alone.
            if (Model.EditPlaceholder)
            {
                WriteLiteral("\t\t\t\t\t\t\t\t\t\t\t    <div class=\"form-group customize-split-separator\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t    <label");
                BeginWriteAttribute("for", " for=\"", 30589, "\"", 30643, 2);
                WriteAttributeValue("", 30595, Model.NameIdPrefix, 30595, 21, false);
                WriteAttributeValue("", 30616, "PlaceholderSelect{{$index}}", 30616, 27, true);
                EndWriteAttribute();
                WriteLiteral(">Change placeholder</label>\r\n\t\t\t\t\t\t\t\t\t\t\t\t    <div class=\"input-group\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <input");
                BeginWriteAttribute("name", " name=\"", 30739, "\"", 30794, 2);
                WriteAttributeValue("", 30746, Model.NameIdPrefix, 30746, 21, false);
                WriteAttributeValue("", 30767, "PlaceholderSelect{{$index}}", 30767, 27, true);
                EndWriteAttribute();
                BeginWriteAttribute("id", " \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    id=\"", 30795, "\"", 30869, 2);
                WriteAttributeValue("", 30821, Model.NameIdPrefix, 30821, 21, false);
                WriteAttributeValue("", 30842, "PlaceholderSelect{{$index}}", 30842, 27, true);
                EndWriteAttribute();
                // Placeholder edits are capped at 256 characters. Clear sets filter.Placeholder to
                // null, which returns the tag picker to its Values placeholder.
                WriteLiteral(" type=\"text\" class=\"form-control\" \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    ng-model=\"filter.Placeholder\" title=\"Placeholder\" ng-maxlength=\"256\" maxlength=\"256\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    <div class=\"input-group-append\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <button class=\"btn btn-secondary input-group-addon-btn\" title=\"Clear\" ng-click=\"filter.Placeholder=null\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t\t    <i class=\"fas fa-xmark text-danger\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    </button>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t\t\t\t    <div class=\"small\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    The placeholder is a short hint that describes the expected value of an input field\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t    (e.g. a sample value or a short description of the expected format).\r\n\t\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t\t\t    </div>\r\n");
            }
            WriteLiteral("\t\t\t\t\t\t\t\t\t\t    <div class=\"customize-split-separator-close mt-2\">\r\n\t\t\t\t\t\t\t\t\t\t\t    <button class=\"float-right btn btn-success\"");
            // The OK button does not save anything itself. The fields are bound directly to the
            // filter through ng-model, so it only toggles the dropdown closed through the helper.
            BeginWriteAttribute("ng-click", " \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t    ng-click=\"", 31742, "\"", 31829, 3);
            WriteAttributeValue("", 31772, Model.FilterGroupHelper, 31772, 26, false);
            WriteAttributeValue("", 31798, ".toggleDropdown($index,", 31798, 23, true);
            WriteAttributeValue(" ", 31821, "$event)", 31822, 8, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"fas fa-fw fa-check\"></i> OK\r\n\t\t\t\t\t\t\t\t\t\t\t    </button>\r\n\t\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t\t    </div>\r\n\t\t\t\t\t\t\t\t    </div>\r\n                                </div>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div class=\"btn btn-outline-primary\"");
            BeginWriteAttribute("name", " name=\"", 32057, "\"", 32100, 2);
            WriteAttributeValue("", 32064, Model.NameIdPrefix, 32064, 21, false);
            WriteAttributeValue("", 32085, "value{{$index}}", 32085, 15, true);
            EndWriteAttribute();
            // The calendar button is created only when showDatePicker(filter) is true. Its name
            // follows the same NameIdPrefix plus value and index pattern as the text input.
            BeginWriteAttribute("ng-if", "\r\n\t\t\t\t\t\t\t\t\tng-if=\"", 32101, "\"", 32168, 2);
            WriteAttributeValue("", 32119, Model.FilterGroupHelper, 32119, 26, false);
            WriteAttributeValue("", 32145, ".showDatePicker(filter)", 32145, 23, true);
            EndWriteAttribute();
            // ng-init runs each time ng-if creates the button. loadDatePicker(filter) is therefore
            // called again whenever showDatePicker turns true after having been false.
            BeginWriteAttribute("ng-init", " \r\n\t\t\t\t\t\t\t\t\tng-init=\"", 32169, "\"", 32239, 2);
            WriteAttributeValue("", 32190, Model.FilterGroupHelper, 32190, 26, false);
            WriteAttributeValue("", 32216, ".loadDatePicker(filter)", 32216, 23, true);
            EndWriteAttribute();
            // The plain text input exists only while the filter is neither a select nor multiline.
            // Its textarea counterpart below shares the same name and id, and only one of the two
            // is in the DOM at a time because of the ng-if on MultilineInput.
            WriteLiteral(">\r\n\t\t\t\t\t\t\t\t<i class=\"far fa-calendar-days\"></i>\r\n\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t<div class=\"input-group\" ng-if=\"!filter.ShowSelect2\">\r\n\t\t\t\t\t\t\t\t<input \r\n\t\t\t\t\t\t\t\t\t\tng-if=\"!filter.MultilineInput\" \r\n\t\t\t\t\t\t\t\t\t\ttype=\"text\" class=\"form-control\"");
            BeginWriteAttribute("name", " name=\"", 32468, "\"", 32511, 2);
            WriteAttributeValue("", 32475, Model.NameIdPrefix, 32475, 21, false);
            WriteAttributeValue("", 32496, "value{{$index}}", 32496, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 32512, "\"", 32559, 2);
            WriteAttributeValue("", 32517, Model.NameIdPrefix, 32517, 21, false);
            WriteAttributeValue("", 32538, "ClauseValue{{$index}}", 32538, 21, true);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\tng-model=\"filter.Value\"");
            BeginWriteAttribute("value", " \r\n\t\t\t\t\t\t\t\t\t\tvalue=\"", 32596, "\"", 32616, 0);
            EndWriteAttribute();
            // Typing is blocked while no field is chosen, when filter.Field is null, or while the
            // helper says the chosen operator needs no value.
            BeginWriteAttribute("ng-disabled", " \r\n\t\t\t\t\t\t\t\t\t\tng-disabled=\"", 32617, "\"", 32713, 3);
            WriteAttributeValue("", 32643, "filter.Field==null||", 32643, 20, true);
            WriteAttributeValue("", 32663, Model.FilterGroupHelper, 32663, 26, false);
            WriteAttributeValue("", 32689, ".noValueRequired(filter)", 32689, 24, true);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\tfilter=\"filter\" \r\n\t\t\t\t\t\t\t\t\t\t");
            // A keydown handler is attached only when Model.OnKeyDown is set. Its text is placed
            // inside the ng-keydown attribute as given, so it must be a complete client
            // expression.
            if (Model.OnKeyDown != null)
            {
                WriteLiteral("ng-keydown=\"" + Model.OnKeyDown + "\"");
            }
            // The hint reads Ex: followed by the placeholder whenever filter.Placeholder is not
            // null, and the title shows the raw placeholder text.
            WriteLiteral("\t\t\t\t\t\t\t\t\t\tplaceholder=\"{{filter.Placeholder!=null ? \'Ex: \'+filter.Placeholder : \'\'}}\" \r\n\t\t\t\t\t\t\t\t\t\ttitle=\"{{filter.Placeholder}}\"");
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\tng-change=\"", 32975, "\"", 33047, 2);
            WriteAttributeValue("", 32998, Model.FilterGroupHelper, 32998, 26, false);
            WriteAttributeValue("", 33024, ".onValueChanged(filter)", 33024, 23, true);
            EndWriteAttribute();
            // The multiline textarea replaces the text input when filter.MultilineInput is true.
            // It keeps the same model, disabling rule and change callback, and shows five rows.
            WriteLiteral("\r\n\t\t\t\t\t\t\t\t/>\r\n\t\t\t\t\t\t\t\t<textarea \r\n\t\t\t\t\t\t\t\t\t\tng-if=\"filter.MultilineInput\" \r\n\t\t\t\t\t\t\t\t\t\tclass=\"form-control\"");
            BeginWriteAttribute("name", " name=\"", 33154, "\"", 33197, 2);
            WriteAttributeValue("", 33161, Model.NameIdPrefix, 33161, 21, false);
            WriteAttributeValue("", 33182, "value{{$index}}", 33182, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("id", " id=\"", 33198, "\"", 33245, 2);
            WriteAttributeValue("", 33203, Model.NameIdPrefix, 33203, 21, false);
            WriteAttributeValue("", 33224, "ClauseValue{{$index}}", 33224, 21, true);
            EndWriteAttribute();
            // ng-trim is false, so leading and trailing spaces and newlines typed into the
            // textarea reach filter.Value unchanged. This matters when newlines act as separators.
            WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\tng-model=\"filter.Value\"\r\n\t\t\t\t\t\t\t\t\t\tng-trim=\"false\"");
            BeginWriteAttribute("ng-disabled", "\r\n\t\t\t\t\t\t\t\t\t\tng-disabled=\"", 33309, "\"", 33404, 3);
            WriteAttributeValue("", 33334, "filter.Field==null||", 33334, 20, true);
            WriteAttributeValue("", 33354, Model.FilterGroupHelper, 33354, 26, false);
            WriteAttributeValue("", 33380, ".noValueRequired(filter)", 33380, 24, true);
            EndWriteAttribute();
            WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\tfilter=\"filter\" \r\n\t\t\t\t\t\t\t\t\t\tplaceholder=\"{{filter.Placeholder!=null ? \'Ex: \'+filter.Placeholder : \'\'}}\" \r\n\t\t\t\t\t\t\t\t\t\ttitle=\"{{filter.Placeholder}}\"\r\n\t\t\t\t\t\t\t\t\t\trows=\"5\"");
            BeginWriteAttribute("ng-change", "\r\n\t\t\t\t\t\t\t\t\t\tng-change=\"", 33584, "\"", 33656, 2);
            WriteAttributeValue("", 33607, Model.FilterGroupHelper, 33607, 26, false);
            WriteAttributeValue("", 33633, ".onValueChanged(filter)", 33633, 23, true);
            EndWriteAttribute();
            // The toggle button flips filter.MultilineInput. The text input and textarea then
            // swap, and the value carries over because both bind filter.Value.
            WriteLiteral("\r\n\t\t\t\t\t\t\t\t></textarea>\r\n\t\t\t\t\t\t\t\t<div class=\"input-group-append\">\t\r\n\t\t\t\t\t\t\t\t\t<div class=\"btn btn-secondary btn-sm input-group-btn d-flex align-items-center\" title=\"Toggle multi-line text box\" \r\n\t\t\t\t\t\t\t\t\t\t\tng-click=\"filter.MultilineInput = !filter.MultilineInput\">\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"fas fa-text-height\"></i>\r\n\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t</div>\r\n");
            // A second settings dropdown, holding only the placeholder editor, is added for
            // free-text rows when EditPlaceholder is true. It shows only while filter.ShowSelect2
            // is false.
            if (Model.EditPlaceholder)
            {
                WriteLiteral("\t\t\t\t\t\t\t\t<div class=\"btn-group clauses-advanced-only\" style=\"min-width:64px\" ng-if=\"!filter.ShowSelect2\">\r\n\t\t\t\t\t\t\t\t\t<a");
                BeginWriteAttribute("id", " id=\"", 34170, "\"", 34224, 2);
                WriteAttributeValue("", 34175, Model.NameIdPrefix, 34175, 21, false);
                WriteAttributeValue("", 34196, "SeparatorCustomize{{$index}}", 34196, 28, true);
                EndWriteAttribute();
                WriteLiteral(" \r\n\t\t\t\t\t\t\t\t\t\tclass=\"btn btn-secondary separator-customize dropdown-toggle\" \r\n\t\t\t\t\t\t\t\t\t\tdata-boundary=\"window\" data-toggle=\"dropdown\" data-display=\"dynamic\" \r\n\t\t\t\t\t\t\t\t\t\taria-haspopup=\"true\" aria-expanded=\"true\" title=\"Customize\"");
                BeginWriteAttribute("ng-click", " \r\n\t\t\t\t\t\t\t\t\t\tng-click=\"", 34452, "\"", 34532, 3);
                WriteAttributeValue("", 34475, Model.FilterGroupHelper, 34475, 26, false);
                WriteAttributeValue("", 34501, ".toggleDropdown($index,", 34501, 23, true);
                WriteAttributeValue(" ", 34524, "$event)", 34525, 8, true);
                EndWriteAttribute();
                WriteLiteral(">\r\n\t\t\t\t\t\t\t\t\t\t<i class=\"fal fa-gears\"></i>\r\n\t\t\t\t\t\t\t\t\t</a>\r\n\t\t\t\t\t\t\t\t\t<div class=\"dropdown-menu dropdown-menu-right customize-split-separator p-3\" style=\"max-width:320px;\">\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"form-group customize-split-separator\">\r\n\t\t\t\t\t\t\t\t\t\t\t<label");
                BeginWriteAttribute("for", " for=\"", 34783, "\"", 34837, 2);
                WriteAttributeValue("", 34789, Model.NameIdPrefix, 34789, 21, false);
                WriteAttributeValue("", 34810, "PlaceholderSelect{{$index}}", 34810, 27, true);
                EndWriteAttribute();
                WriteLiteral(">Change placeholder</label>\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"input-group\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t<input");
                BeginWriteAttribute("name", " name=\"", 34923, "\"", 34978, 2);
                WriteAttributeValue("", 34930, Model.NameIdPrefix, 34930, 21, false);
                WriteAttributeValue("", 34951, "PlaceholderSelect{{$index}}", 34951, 27, true);
                EndWriteAttribute();
                BeginWriteAttribute("id", " \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tid=\"", 34979, "\"", 35048, 2);
                WriteAttributeValue("", 35000, Model.NameIdPrefix, 35000, 21, false);
                WriteAttributeValue("", 35021, "PlaceholderSelect{{$index}}", 35021, 27, true);
                EndWriteAttribute();
                WriteLiteral(" type=\"text\" class=\"form-control\" \r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\tng-model=\"filter.Placeholder\" title=\"Placeholder\" ng-maxlength=\"256\" maxlength=\"256\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t<div class=\"input-group-append\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t<button class=\"btn btn-secondary input-group-addon-btn\" title=\"Clear\" ng-click=\"filter.Placeholder=null\">\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t\t<i class=\"fas fa-xmark\"></i>\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t</button>\r\n\t\t\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t\t<div class=\"small\">\r\n\t\t\t\t\t\t\t\t\t\t\t\tThe placeholder is a short hint that describes the expected value of an input field\r\n\t\t\t\t\t\t\t\t\t\t\t\t\t(e.g. a sample value or a short description of the expected format).\r\n\t\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t\t\t<div class=\"customize-split-separator-close mt-2\"><button class=\"float-right btn btn-success\"");
                BeginWriteAttribute("ng-click", " ng-click=\"", 35811, "\"", 35879, 3);
                WriteAttributeValue("", 35822, Model.FilterGroupHelper, 35822, 26, false);
                WriteAttributeValue("", 35848, ".toggleDropdown($index,", 35848, 23, true);
                WriteAttributeValue(" ", 35871, "$event)", 35872, 8, true);
                EndWriteAttribute();
                WriteLiteral("><i class=\"fas fa-fw fa-check\"></i> OK</button></div>\r\n\t\t\t\t\t\t\t\t\t</div>\r\n\t\t\t\t\t\t\t\t</div>\r\n");
            }
            // The invalid-feedback block is always in the DOM. The d-block class is added only
            // while filter.$isInvalid is true, which displays filter.$invalidMessage below the
            // value.
            WriteLiteral("\t\t\t\t\t\t</div>\r\n                        <div class=\"invalid-feedback\" ng-class=\"{\'d-block\':filter.$isInvalid}\">\r\n                            {{filter.$invalidMessage}}\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n            \r\n\t\t\t</div>\r\n        </div>\r\n\t\t<div class=\"border-top clauses clauses-advanced-only\">\r\n            <div class=\"clause add-clause clause-row\">\r\n");
            WriteLiteral("\r\n                <div class=\"align-middle p-2\">\r\n                    <div class=\"wrap\">\r\n                        <small class=\"text-nowrap\">\r\n                            <span");
            // Add new bracket calls addGroup with layer 0. It is in the footer row, which carries
            // the advanced-only class.
            BeginWriteAttribute("ng-click", " ng-click=\"", 37650, "\"", 37699, 2);
            WriteAttributeValue("", 37661, Model.FilterGroupHelper, 37661, 26, false);
            WriteAttributeValue("", 37687, ".addGroup(0)", 37687, 12, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Add a new bracket group\" class=\"clickable\">\r\n                                <i class=\"fas text-success fa-plus\"></i>\r\n                                Add new bracket\r\n                            </span>\r\n                        </small>\r\n                        <small class=\"text-nowrap\">\r\n                            <span");
            // Add new clause calls insert with no index. The row buttons, by contrast, pass $index
            // to insert before a given row.
            BeginWriteAttribute("ng-click", " ng-click=\"", 38033, "\"", 38079, 2);
            WriteAttributeValue("", 38044, Model.FilterGroupHelper, 38044, 26, false);
            WriteAttributeValue("", 38070, ".insert()", 38070, 9, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"item-link\" title=\"Add a new search clause\">\r\n                                <i class=\"fas fa-plus text-success\"></i> Add new clause\r\n                            </span>\r\n                        </small>\r\n                    </div>\r\n                </div>\r\n\r\n");
            WriteLiteral("            </div>\r\n\t\t</div>\r\n    </div>\r\n");
            WriteLiteral("\t<div");
            // The query preview is shown only while validQuery() is true. The ng-hide class
            // written into the markup keeps it hidden until Angular first evaluates that check.
            BeginWriteAttribute("ng-show", " ng-show=\"", 39213, "\"", 39262, 2);
            WriteAttributeValue("", 39223, Model.FilterGroupHelper, 39223, 26, false);
            WriteAttributeValue("", 39249, ".validQuery()", 39249, 13, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"clauses-query small text-black-50 ng-hide\"");
            // The preview's margins depend on simple mode: (expr) ? 'mt-2' : 'mb-2 mx-2'. With the
            // default, this becomes (false) ? ..., which gives the bottom and side margins.
            BeginWriteAttribute("ng-class", "\r\n\t\t ng-class=\"", 39313, "\"", 39366, 8);
            WriteAttributeValue("", 39328, "(", 39328, 1, true);
            WriteAttributeValue("", 39329, simpleMode, 39329, 13, false);
            WriteAttributeValue("", 39342, ")", 39342, 1, true);
            WriteAttributeValue(" ", 39343, "?", 39344, 2, true);
            WriteAttributeValue(" ", 39345, "\'mt-2\'", 39346, 7, true);
            WriteAttributeValue(" ", 39352, ":", 39353, 2, true);
            WriteAttributeValue(" ", 39354, "\'mb-2", 39355, 6, true);
            WriteAttributeValue(" ", 39360, "mx-2\'", 39361, 6, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n\t\tQuery: <span");
            // The query text is produced by displayQuery() and inserted as HTML through
            // ng-bind-html rather than as plain text.
            BeginWriteAttribute("ng-bind-html", " ng-bind-html=\"", 39384, "\"", 39440, 2);
            WriteAttributeValue("", 39399, Model.FilterGroupHelper, 39399, 26, false);
            WriteAttributeValue("", 39425, ".displayQuery()", 39425, 15, true);
            EndWriteAttribute();
            WriteLiteral("></span>\r\n\t</div>\r\n</div>");
        }
        #pragma warning restore 1998
        /// <summary>
        /// The properties below are set by dependency injection when the page is activated.
        /// default! only satisfies nullable analysis until injection has run.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<Gallerel.WebClientCore.Models.Parts.FilterGroupsTablePart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
