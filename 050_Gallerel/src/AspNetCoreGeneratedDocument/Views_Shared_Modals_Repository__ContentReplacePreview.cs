/*
 * Renders the find-and-replace panel of the content search as fixed markup. The page takes no
 * model and writes no server values, and all data comes from an AngularJS scope through
 * replace.active, replace.preview, replace.result, replace.selected and scope functions. The panel
 * moves through a prompt, a loading line, a preview and a result. The preview lists documents,
 * their fields and each occurrence with a checkbox, and the result lists one outcome per document.
 * Selection lives in replace.selected, keyed by occurrence.key. Document checkboxes derive their
 * checked or mixed state from documentSelection(doc) and change it through toggleDocument(doc).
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
    using global::Microsoft.AspNetCore.Mvc.Razor.TagHelpers;
    using global::Gallerel.Libraries.Authorization.Policies;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Helpers;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Panels;
    using global::Gallerel.WebClientCore.ViewComponents;
    #line hidden
    // As the view's lookup key, this Identifier path changes if the .cshtml is moved or renamed,
    // and every caller that renders the view by path must follow.
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/Repository/_ContentReplacePreview.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    #nullable restore
    internal sealed class Views_Shared_Modals_Repository__ContentReplacePreview : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<object>
    #nullable disable
    {
        #pragma warning disable 1998
        /// <summary>
        /// Only WriteLiteral calls follow, so every request gets the same HTML and the client alone
        /// decides which blocks show. How the markup is split between literals has no effect on the
        /// output.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            // The prompt shows only when none of preview, result, loading, state.warning and
            // state.error is set, so it never sits beside another message. The loading line is
            // aria-live polite, so screen readers announce it when it appears.
            WriteLiteral("<div class=\"ng-hide\" ng-show=\"replace.active\" data-testid=\"content-replace\">\r\n    <div class=\"p-2 border border-top-0 small text-muted ng-hide\" ng-show=\"!replace.preview && !replace.result && !replace.loading && !state.warning && !state.error\" data-testid=\"content-replace-prompt\">\r\n        Type what to replace and its replacement, then press Enter to preview. Nothing changes until you choose Replace.\r\n    </div>\r\n    <div class=\"p-2 border border-top-0 small ng-hide\" ng-show=\"replace.loading\" aria-live=\"polite\"><i class=\"far fa-fw fa-spin fa-code-commit\"></i> Finding occurrences…</div>\r\n\r\n");
            // Counts choose singular or plural with === 1, so 0 reads "0 occurrences" and "0
            // documents". The selected count comes from selectedOccurrenceCount(), not from the
            // preview, so it follows each checkbox change. The truncation badge shows when the
            // preview has Truncated set, and its title says only listed documents can be changed.
            WriteLiteral("    <div class=\"ng-hide\" ng-show=\"replace.preview && !replace.loading\" data-testid=\"content-replace-preview\">\r\n        <div class=\"d-flex flex-wrap justify-content-between align-items-center p-2 border border-top-0 small\" aria-live=\"polite\" data-testid=\"content-replace-summary\">\r\n            <span>\r\n                <strong>{{replace.preview.OccurrenceCount}}</strong> {{replace.preview.OccurrenceCount === 1 ? \'occurrence\' : \'occurrences\'}} in\r\n                <strong>{{replace.preview.Documents.length}}</strong> {{replace.preview.Documents.length === 1 ? \'document\' : \'documents\'}} ·\r\n                <strong data-testid=\"content-replace-selected-count\">{{selectedOccurrenceCount()}}</strong> selected\r\n                <span class=\"badge badge-warning ml-1\" ng-show=\"replace.preview.Truncated\" title=\"The preview stops at the ContentSearchMaxResults system parameter; only the listed documents can be changed\" data-testid=\"content-replace-truncated\">More documents match: narrow the search</span>\r\n            " +
                "</span>\r\n");
            // Select all and Select none call selectAllOccurrences(true or false) and show only
            // when there is an occurrence. ArticleId must be unique among documents, since the
            // repeater tracks by it and it builds checkbox ids. The document checkbox hides for a
            // Refusal or empty keys, and shows 'all' as checked and 'some' as mixed. An occurrence
            // id joins ArticleId, field index ($parent.$index) and occurrence index, e.g.
            // contentReplaceOcc42_1_0 for the first occurrence in article 42's second field.
            // Manual matches get no checkbox, so they cannot be selected. The stale note shows
            // while isPreviewCurrent() is false.
            WriteLiteral("            <span ng-show=\"replace.preview.OccurrenceCount > 0\">\r\n                <button type=\"button\" class=\"btn btn-link btn-sm p-0\" ng-click=\"selectAllOccurrences(true)\" data-testid=\"content-replace-select-all\">Select all</button> ·\r\n                <button type=\"button\" class=\"btn btn-link btn-sm p-0\" ng-click=\"selectAllOccurrences(false)\" data-testid=\"content-replace-select-none\">Select none</button>\r\n            </span>\r\n        </div>\r\n\r\n        <div class=\"alert alert-light border mt-2 mb-0\" ng-show=\"replace.preview.Documents.length === 0\" data-testid=\"content-replace-empty\">\r\n            <i class=\"far fa-fw fa-magnifying-glass\"></i> <strong>Nothing to replace.</strong> Titles, tags, metadata and generated sections are never changed.\r\n        </div>\r\n\r\n        <ul class=\"list-unstyled mb-0 mt-2 n-content-search-results\" role=\"list\" data-testid=\"content-replace-documents\">\r\n            <li class=\"n-content-search-hit border rounded mb-2 p-2\" ng-repeat=\"doc in replace.preview.Documents track by doc.Articl" +
                "eId\" data-testid=\"content-replace-document-{{doc.ArticleId}}\">\r\n                <div class=\"d-flex justify-content-between align-items-start\">\r\n                    <div class=\"min-w-0 d-flex align-items-start\">\r\n                        <div class=\"custom-control custom-checkbox custom-success-checkbox-light mr-1\" ng-show=\"!doc.Refusal && doc.keys.length > 0\">\r\n                            <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\" id=\"contentReplaceDoc{{doc.ArticleId}}\"\r\n                                   ng-checked=\"documentSelection(doc) === \'all\'\" ng-click=\"toggleDocument(doc)\" n-indeterminate=\"documentSelection(doc) === \'some\'\" data-testid=\"content-replace-document-check\" />\r\n                            <label class=\"custom-control-label\" for=\"contentReplaceDoc{{doc.ArticleId}}\"><span class=\"sr-only\">Replace in {{doc.Title}}</span></label>\r\n                        </div>\r\n                        <div class=\"min-w-0\">\r\n                            <span class=\"badge bad" +
                "ge-light border mr-1\" title=\"{{doc.kindLabel}}\"><i class=\"{{doc.kindIcon}}\"></i> {{doc.kindLabel}}</span>\r\n                            <a class=\"font-weight-bold n-content-search-title\" ng-href=\"{{doc.readerHref}}\" target=\"_blank\" rel=\"noopener\" title=\"Open {{doc.Title}} in a new tab\">{{doc.Title}}</a>\r\n                            <span class=\"badge badge-light badge-pill ml-1\" data-testid=\"content-replace-document-count\">{{doc.OccurrenceCount}} {{doc.OccurrenceCount === 1 ? \'occurrence\' : \'occurrences\'}}</span>\r\n                            <span class=\"badge badge-secondary ml-1 ng-hide\" ng-show=\"doc.Refusal\" title=\"{{doc.Refusal}}\" data-testid=\"content-replace-refusal\">{{doc.Refusal}}</span>\r\n                            <div class=\"small text-warning-dark ng-hide\" ng-show=\"doc.IncludedByCount > 0\" data-testid=\"content-replace-impact\">\r\n                                <i class=\"far fa-fw fa-triangle-exclamation\"></i> Included by {{doc.IncludedByCount}} {{doc.IncludedByCount === 1 ? \'document\' : \'documents\'}}; th" +
                "ey show the change too.\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"mt-1 small\" ng-repeat=\"field in doc.Fields track by field.Key\">\r\n                    <div class=\"text-muted font-weight-bold\" ng-show=\"doc.IsProfileBased\">{{field.Name}}</div>\r\n                    <ul class=\"list-unstyled mb-0\">\r\n                        <li class=\"n-content-replace-occurrence d-flex align-items-start\" ng-repeat=\"occurrence in field.Occurrences track by occurrence.key\" data-testid=\"content-replace-occurrence\">\r\n                            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\" ng-show=\"!doc.Refusal\">\r\n                                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\" id=\"contentReplaceOcc{{doc.ArticleId}}_{{$parent.$index}}_{{$index}}\"\r\n                                       ng-model=\"replace.selected[occurrence.ke" +
                "y]\" ng-change=\"onOccurrenceToggled()\" data-testid=\"content-replace-occurrence-check\" />\r\n                                <label class=\"custom-control-label\" for=\"contentReplaceOcc{{doc.ArticleId}}_{{$parent.$index}}_{{$index}}\"><span class=\"sr-only\">Replace at {{occurrence.location}}</span></label>\r\n                            </div>\r\n                            <div class=\"min-w-0 flex-grow-1\">\r\n                                <div class=\"text-muted\">{{occurrence.location}}</div>\r\n                                <div class=\"n-content-search-excerpt n-content-replace-before\" ng-bind-html=\"occurrence.beforeHtml\" data-testid=\"content-replace-before\"></div>\r\n                                <div class=\"n-content-search-excerpt n-content-replace-after\" ng-bind-html=\"occurrence.afterHtml\" data-testid=\"content-replace-after\"></div>\r\n                            </div>\r\n                        </li>\r\n                    </ul>\r\n                    <ul class=\"list-unstyled mb-0\" ng-show=\"field.Manu" +
                "alMatches.length > 0\">\r\n                        <li class=\"n-content-replace-manual\" ng-repeat=\"manual in field.ManualMatches track by $index\" data-testid=\"content-replace-manual\">\r\n                            <div class=\"text-muted\"><i class=\"far fa-fw fa-hand\"></i> {{manual.location}} · {{manual.Reason}}\r\n                                <a ng-href=\"{{manual.editHref}}\" target=\"_blank\" rel=\"noopener\" ng-show=\"!doc.Refusal\" data-testid=\"content-replace-manual-edit\">Open in the editor at line {{manual.Line}}</a>\r\n                            </div>\r\n                            <div class=\"n-content-search-excerpt\" ng-bind-html=\"manual.html\"></div>\r\n                        </li>\r\n                    </ul>\r\n                </div>\r\n            </li>\r\n        </ul>\r\n\r\n        <div class=\"small text-muted border-top pt-2 mt-2 ng-hide\" ng-show=\"replace.preview.OccurrenceCount > 0 && !isPreviewCurrent()\" data-testid=\"content-replace-stale\">The search or the replacement changed:" +
                " preview again.</div>\r\n    </div>\r\n\r\n");
            // The result block shows once replace.result is set. It holds the total ReplacedCount
            // with the same singular rule, a Preview again button calling previewAgain(), and one
            // row per document tracked by ArticleId. A document without a Title is named by its
            // id, e.g. "#42".
            WriteLiteral("    <div class=\"ng-hide\" ng-show=\"replace.result\" data-testid=\"content-replace-result\">\r\n        <div class=\"alert alert-success py-2 mt-2 mb-2\" aria-live=\"polite\">\r\n            <i class=\"far fa-fw fa-check\"></i> Replaced <strong>{{replace.result.ReplacedCount}}</strong> {{replace.result.ReplacedCount === 1 ? \'occurrence\' : \'occurrences\'}}.\r\n            <button type=\"button\" class=\"btn btn-link btn-sm p-0 align-baseline ml-2\" ng-click=\"previewAgain()\" data-testid=\"content-replace-preview-again\">Preview again</button>\r\n        </div>\r\n        <ul class=\"list-unstyled mb-0\" role=\"list\">\r\n            <li class=\"border rounded mb-1 p-2 small d-flex justify-content-between align-items-center\" ng-repeat=\"doc in replace.result.Documents track by doc.ArticleId\" data-testid=\"content-replace-result-{{doc.ArticleId}}\">\r\n                <span class=\"min-w-0\">\r\n                    <span class=\"badge badge-light border mr-1\"><i class=\"{{doc.kindIcon}}\"></i> {{doc.kindLabel}}</span>\r\n      " +
                "              <a ng-href=\"{{doc.readerHref}}\" ng-show=\"doc.readerHref\" target=\"_blank\" rel=\"noopener\">{{doc.Title || (\'#\' + doc.ArticleId)}}</a>\r\n");
            // This unlinked title shows exactly when the link before it is hidden, so each row
            // names its document once. The outcome badge takes the success style for Replaced,
            // warning for Skipped and danger for Failed, and stays plain for any other value. The
            // count after it shows only when ReplacedCount is above zero.
            WriteLiteral("                    <span ng-show=\"!doc.readerHref\" data-testid=\"content-replace-result-unlinked\">{{doc.Title || (\'#\' + doc.ArticleId)}}</span>\r\n                    <span class=\"text-muted ml-1\" ng-show=\"doc.Message\">{{doc.Message}}</span>\r\n                </span>\r\n                <span class=\"badge ml-2\" ng-class=\"{\'badge-success\': doc.Outcome === \'Replaced\', \'badge-warning\': doc.Outcome === \'Skipped\', \'badge-danger\': doc.Outcome === \'Failed\'}\" data-testid=\"content-replace-outcome\">\r\n                    {{doc.Outcome}}<span ng-show=\"doc.ReplacedCount > 0\"> {{doc.ReplacedCount}}</span>\r\n                </span>\r\n            </li>\r\n        </ul>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// RazorInject properties are set from dependency injection before ExecuteAsync. Html is
        /// typed to object, matching the page's model type.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<object> Html { get; private set; }
    }
}
#pragma warning restore 1591
