/*
 * Renders one side of a two-document comparison as markup whose AngularJS bindings all hang off a
 * scope object named by Model.Side. The same template can therefore serve either side, with
 * Model.Key setting the data-testid suffixes and Model.Label setting the visible caption. The
 * server writes no document data itself. Title, type, revision list, timestamps and sizes are read
 * at runtime from that scope object (its article, options, choice, olderOption, newerOption,
 * position, count and loading members) and from the shared compare and documentTypes helpers. The
 * header row links the document and offers a picker for another document. The second row steps or
 * jumps through revisions, and all of its controls lock while the side's loading flag is true. A
 * status strip underneath shows whether the current text or a numbered revision is on display.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Authorization;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Forms;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Components.Web.Virtualization;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.ModelBinding;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.RazorPages;
    using Microsoft.AspNetCore.Mvc.TagHelpers;
#nullable restore
#line (2,1)-(4,4) "Views/Shared/Parts/ArticleCompareSide.cshtml"

  using Gallerel.WebClientCore.Extensions;
#nullable restore
#line default
#line hidden
#nullable disable

#nullable restore
#line (5,1)-(12,8) "Views/Shared/Parts/ArticleCompareSide.cshtml"

  // One compare side: header with the document title, its type, a "Change" picker and the Older/Newer revision pickers.
#nullable restore
#line default
#line hidden
#nullable disable

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/_ArticleCompareSide.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts__ArticleCompareSide : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.ArticleCompareSidePart>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole fragment in one forward pass, so literal chunks and attribute pieces
        /// appear in the output exactly in call order. It is declared async to satisfy the base
        /// class but awaits nothing, which is why the async-without-await warning is switched off
        /// around it.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line (14,3)-(20,1) "Views/Shared/Parts/ArticleCompareSide.cshtml"


    // The side name is spliced unquoted into every Angular expression below. Side "left", for
    // example, turns the pieces into "left.article.Title" and "compare.older(left)". It must
    // therefore be an identifier the client scope actually exposes, or every binding on this side
    // evaluates to nothing.
    string side = Model.Side;

#line default
#line hidden
#nullable disable
            // Every test id on this side derives from this prefix. Key "a" yields compare-side-a
            // on the root, then compare-side-a-title, -change, -older, -newer, -revision-select,
            // -revision and -size further down.
            WriteLiteral("<div class=\"n-compare-side\" data-testid=\"compare-side-");
#nullable restore
#line 21 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                Write(Model.Key);

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n    <div class=\"n-compare-side-header bg-dark text-white rounded-top p-2\">\r\n        <div class=\"d-flex align-items-center\">\r\n            <span class=\"small text-uppercase text-white-50 mr-2\">");
#nullable restore
#line 24 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                            // The label is HTML-encoded by Write. The same value
                                                            // is reused below to build the revision group's
                                                            // aria-label.
                                                            Write(Model.Label);

#line default
#line hidden
#nullable disable
            WriteLiteral("</span>\r\n            <i");
            // The three pieces join with no separator, so side "left" produces
            // ng-class="documentTypes.iconClass(left.article.DocumentType)". The icon therefore
            // follows the document type loaded on the client, not anything known at render time.
            BeginWriteAttribute("ng-class", " ng-class=\"", 796, "\"", 857, 3);
            WriteAttributeValue("", 807, "documentTypes.iconClass(", 807, 24, true);
#nullable restore
#line 25 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 831, side, 831, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 835, ".article.DocumentType)", 835, 22, true);
            EndWriteAttribute();
            WriteLiteral("></i>\r\n            <a class=\"text-white font-weight-bold ml-1 text-truncate\"");
            // The second side piece carries a space prefix, so the result reads
            // "{{documentTypes.repositoryHref(left.article.DocumentType,
            // left.article.ArticleId)}}". ng-href keeps the browser from following the raw braces
            // before Angular has interpolated them.
            BeginWriteAttribute("ng-href", " ng-href=\"", 934, "\"", 1027, 5);
            WriteAttributeValue("", 944, "{{documentTypes.repositoryHref(", 944, 31, true);
#nullable restore
#line 26 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 975, side, 975, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 979, ".article.DocumentType,", 979, 22, true);
            WriteAttributeValue(" ", 1001, 
#nullable restore
#line 26 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                           side

#line default
#line hidden
#nullable disable
            , 1002, 4, false);
            WriteAttributeValue("", 1006, ".article.ArticleId)}}", 1006, 21, true);
            EndWriteAttribute();
            // With rel="noopener", the tab opened through target _blank gets no window.opener
            // reference back to this page.
            WriteLiteral("\r\n               target=\"_blank\" rel=\"noopener\" title=\"Open this document in a new tab\"");
            // The title is set through ng-bind on an otherwise empty anchor, so no raw braces show
            // before Angular compiles the page.
            BeginWriteAttribute("ng-bind", " ng-bind=\"", 1115, "\"", 1143, 2);
#nullable restore
#line 27 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 1125, side, 1125, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1129, ".article.Title", 1129, 14, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"compare-side-");
#nullable restore
#line 27 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                                                               Write(Model.Key);

#line default
#line hidden
#nullable disable
            // This interpolation spans a literal, the side name and the next literal. Side "left"
            // gives {{documentTypes.displayName(left.article.DocumentType)}}.
            WriteLiteral("-title\"></a>\r\n            <span class=\"badge badge-secondary ml-2 text-nowrap\">{{documentTypes.displayName(");
#nullable restore
#line 28 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                        Write(side);

#line default
#line hidden
#nullable disable
            // The Change dropdown is opened by Bootstrap through data-toggle, and the menu is
            // aligned to the right edge of the header.
            WriteLiteral(@".article.DocumentType)}}</span>
            <div class=""btn-group btn-group-sm ml-auto"">
                <button type=""button"" class=""btn btn-secondary dropdown-toggle"" data-toggle=""dropdown"" aria-haspopup=""true"" aria-expanded=""false""
                        title=""Put another document on this side"" data-testid=""compare-side-");
#nullable restore
#line 31 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                      Write(Model.Key);

#line default
#line hidden
#nullable disable
            WriteLiteral("-change\">\r\n                    <i class=\"far fa-fw fa-folder-open\"></i> Change\r\n                </button>\r\n                <div class=\"dropdown-menu dropdown-menu-right\">\r\n");
            WriteLiteral("                    <a class=\"dropdown-item dropdown-item-link\"");
            BeginWriteAttribute("href", " href=\"", 1951, "\"", 1958, 0);
            EndWriteAttribute();
            // The expression reads "kind in kindsFor(left) track by kind.documentType", so
            // kindsFor receives the side object itself rather than its name. Because entries are
            // tracked by documentType, two kinds with the same documentType would make ngRepeat
            // raise a duplicates error instead of rendering.
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 1959, "\"", 2020, 8);
            WriteAttributeValue("", 1971, "kind", 1971, 4, true);
            WriteAttributeValue(" ", 1975, "in", 1976, 3, true);
            WriteAttributeValue(" ", 1978, "kindsFor(", 1979, 10, true);
#nullable restore
#line 36 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 1988, side, 1988, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1992, ")", 1992, 1, true);
            WriteAttributeValue(" ", 1993, "track", 1994, 6, true);
            WriteAttributeValue(" ", 1999, "by", 2000, 3, true);
            WriteAttributeValue(" ", 2002, "kind.documentType", 2003, 18, true);
            EndWriteAttribute();
            // The attribute prefix includes a line break and indentation, reproducing the template
            // layout. The click calls changeDocument(left, kind.documentType), passing the side
            // object and the chosen type.
            BeginWriteAttribute("ng-click", "\r\n                       ng-click=\"", 2021, "\"", 2095, 4);
            WriteAttributeValue("", 2056, "changeDocument(", 2056, 15, true);
#nullable restore
#line 37 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2071, side, 2071, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2075, ",", 2075, 1, true);
            WriteAttributeValue(" ", 2076, "kind.documentType)", 2077, 19, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <i ng-class=\"kind.icon\"></i> {{kind.name}}...\r\n                    </a>\r\n");
            // The second header row holds the Older and Newer stepping buttons and the searchable
            // revision list.
            WriteLiteral("                </div>\r\n            </div>\r\n        </div>\r\n        <div class=\"d-flex align-items-center mt-2\">\r\n            <div class=\"btn-group btn-group-sm\" role=\"group\"");
            // Label "Left" would produce aria-label="Left: browse revisions", which gives screen
            // readers a name for the button group.
            BeginWriteAttribute("aria-label", " aria-label=\"", 2370, "\"", 2413, 4);
#nullable restore
#line 43 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2383, Model.Label, 2383, 12, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2395, ":", 2395, 1, true);
            WriteAttributeValue(" ", 2396, "browse", 2397, 7, true);
            WriteAttributeValue(" ", 2403, "revisions", 2404, 10, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                <button type=\"button\" class=\"btn btn-secondary\"");
            // Pieces join to "!left.olderOption || left.loading". The button is off whenever no
            // older option exists, such as at the oldest revision, and also while this side is
            // loading.
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 2480, "\"", 2527, 6);
            WriteAttributeValue("", 2494, "!", 2494, 1, true);
#nullable restore
#line 44 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2495, side, 2495, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2499, ".olderOption", 2499, 12, true);
            WriteAttributeValue(" ", 2511, "||", 2512, 3, true);
            WriteAttributeValue(" ", 2514, 
#nullable restore
#line 44 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                             side

#line default
#line hidden
#nullable disable
            , 2515, 4, false);
            WriteAttributeValue("", 2519, ".loading", 2519, 8, true);
            EndWriteAttribute();
            // compare.older receives the side object, so one controller function serves both
            // sides.
            BeginWriteAttribute("ng-click", " ng-click=\"", 2528, "\"", 2558, 3);
            WriteAttributeValue("", 2539, "compare.older(", 2539, 14, true);
#nullable restore
#line 44 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2553, side, 2553, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2557, ")", 2557, 1, true);
            EndWriteAttribute();
            // The tooltip previews the target revision, for example "Older:
            // {{left.olderOption.label}}". When olderOption is unset it interpolates to just
            // "Older:".
            BeginWriteAttribute("title", "\r\n                        title=\"", 2559, "\"", 2625, 4);
            WriteAttributeValue("", 2592, "Older:", 2592, 6, true);
            WriteAttributeValue(" ", 2598, "{{", 2599, 3, true);
#nullable restore
#line 45 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2601, side, 2601, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2605, ".olderOption.label}}", 2605, 20, true);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Older revision\" data-testid=\"compare-side-");
#nullable restore
#line 45 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                 Write(Model.Key);

#line default
#line hidden
#nullable disable
            WriteLiteral("-older\">\r\n                    <i class=\"far fa-fw fa-chevron-left\"></i>\r\n                </button>\r\n                <button type=\"button\" class=\"btn btn-secondary\"");
            // Mirrors the Older button: "!left.newerOption || left.loading" disables it at the
            // newest end and during loading.
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 2856, "\"", 2903, 6);
            WriteAttributeValue("", 2870, "!", 2870, 1, true);
#nullable restore
#line 47 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2871, side, 2871, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2875, ".newerOption", 2875, 12, true);
            WriteAttributeValue(" ", 2887, "||", 2888, 3, true);
            WriteAttributeValue(" ", 2890, 
#nullable restore
#line 47 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                              side

#line default
#line hidden
#nullable disable
            , 2891, 4, false);
            WriteAttributeValue("", 2895, ".loading", 2895, 8, true);
            EndWriteAttribute();
            // compare.newer receives the side object, just as compare.older does.
            BeginWriteAttribute("ng-click", " ng-click=\"", 2904, "\"", 2934, 3);
            WriteAttributeValue("", 2915, "compare.newer(", 2915, 14, true);
#nullable restore
#line 47 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2929, side, 2929, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2933, ")", 2933, 1, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", "\r\n                        title=\"", 2935, "\"", 3001, 4);
            WriteAttributeValue("", 2968, "Newer:", 2968, 6, true);
            WriteAttributeValue(" ", 2974, "{{", 2975, 3, true);
#nullable restore
#line 48 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 2977, side, 2977, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2981, ".newerOption.label}}", 2981, 20, true);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Newer revision\" data-testid=\"compare-side-");
#nullable restore
#line 48 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                 Write(Model.Key);

#line default
#line hidden
#nullable disable
            WriteLiteral("-newer\">\r\n                    <i class=\"far fa-fw fa-chevron-right\"></i>\r\n                </button>\r\n            </div>\r\n");
            // The select's model is the side's choice. on-select passes the side object and the
            // picked option ($item) to compare.choose. The open/close hook onRevisionListToggled
            // is not tied to a side and only receives isOpen.
            WriteLiteral("            <ui-select");
            BeginWriteAttribute("ng-model", " ng-model=\"", 3332, "\"", 3354, 2);
#nullable restore
#line 52 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 3343, side, 3343, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3347, ".choice", 3347, 7, true);
            EndWriteAttribute();
            BeginWriteAttribute("on-select", " on-select=\"", 3355, "\"", 3394, 4);
            WriteAttributeValue("", 3367, "compare.choose(", 3367, 15, true);
#nullable restore
#line 52 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 3382, side, 3382, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3386, ",", 3386, 1, true);
            WriteAttributeValue(" ", 3387, "$item)", 3388, 7, true);
            EndWriteAttribute();
            WriteLiteral(" uis-open-close=\"onRevisionListToggled(isOpen)\" theme=\"bootstrap\" class=\"flex-fill ml-2 n-compare-revision-select\"");
            // The list is locked while loading, like the step buttons, so a new revision cannot be
            // chosen while the previous one is still being fetched.
            BeginWriteAttribute("ng-disabled", "\r\n                       ng-disabled=\"", 3509, "\"", 3559, 2);
#nullable restore
#line 53 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 3547, side, 3547, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3551, ".loading", 3551, 8, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"compare-side-");
#nullable restore
#line 53 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                                                        Write(Model.Key);

#line default
#line hidden
#nullable disable
            // allow-clear="false" means the select always keeps a selection once one is set. The
            // match shows only the selected option's label.
            WriteLiteral("-revision-select\">\r\n                <ui-select-match placeholder=\"Revision\" allow-clear=\"false\">{{$select.selected.label}}</ui-select-match>\r\n                <ui-select-choices");
            // Pieces join to "option in left.options | filter: { label: $select.search }". Typing
            // therefore narrows the list by the label property only, using AngularJS's
            // case-insensitive substring match.
            BeginWriteAttribute("repeat", " repeat=\"", 3775, "\"", 3842, 10);
            WriteAttributeValue("", 3784, "option", 3784, 6, true);
            WriteAttributeValue(" ", 3790, "in", 3791, 3, true);
            WriteAttributeValue(" ", 3793, 
#nullable restore
#line 54 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                         side

#line default
#line hidden
#nullable disable
            , 3794, 4, false);
            WriteAttributeValue("", 3798, ".options", 3798, 8, true);
            WriteAttributeValue(" ", 3806, "|", 3807, 2, true);
            WriteAttributeValue(" ", 3808, "filter:", 3809, 8, true);
            WriteAttributeValue(" ", 3816, "{", 3817, 2, true);
            WriteAttributeValue(" ", 3818, "label:", 3819, 7, true);
            WriteAttributeValue(" ", 3825, "$select.search", 3826, 15, true);
            WriteAttributeValue(" ", 3840, "}", 3841, 2, true);
            EndWriteAttribute();
            // The search text is highlighted in each label. Creation time and author appear only
            // for options that carry a revision, so an option without one shows just its label.
            WriteLiteral(">\r\n                    <div>\r\n                        <strong ng-bind-html=\"option.label | highlight: $select.search\"></strong>\r\n                        <small class=\"text-muted ml-1\" ng-if=\"option.revision\">{{option.revision.Created | utcToLocal:\'YYYY-MM-DD HH:mm\'}} &middot; {{option.revision.CreatedBy}}</small>\r\n                    </div>\r\n                </ui-select-choices>\r\n            </ui-select>\r\n");
            WriteLiteral("        </div>\r\n    </div>\r\n");
            // The status strip shows at most one of three mutually exclusive states: loading,
            // current text, or a numbered revision.
            WriteLiteral("    <div class=\"n-compare-side-revision small border border-top-0 rounded-bottom px-2 py-1\" data-testid=\"compare-side-");
#nullable restore
#line 62 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                                    Write(Model.Key);

#line default
#line hidden
#nullable disable
            WriteLiteral("-revision\">\r\n        <span");
            BeginWriteAttribute("ng-show", " ng-show=\"", 4521, "\"", 4543, 2);
#nullable restore
#line 63 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 4531, side, 4531, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4535, ".loading", 4535, 8, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-spin fa-code-commit\"></i> Loading...</span>\r\n        <span");
            // Pieces join to "!left.loading && left.choice && !left.choice.revision": a choice
            // without a revision stands for the current text. While choice is still unset, neither
            // this span nor the revision span is shown.
            BeginWriteAttribute("ng-show", " ng-show=\"", 4626, "\"", 4689, 10);
            WriteAttributeValue("", 4636, "!", 4636, 1, true);
#nullable restore
#line 64 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 4637, side, 4637, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4641, ".loading", 4641, 8, true);
            WriteAttributeValue(" ", 4649, "&&", 4650, 3, true);
            WriteAttributeValue(" ", 4652, 
#nullable restore
#line 64 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                       side

#line default
#line hidden
#nullable disable
            , 4653, 4, false);
            WriteAttributeValue("", 4657, ".choice", 4657, 7, true);
            WriteAttributeValue(" ", 4664, "&&", 4665, 3, true);
            WriteAttributeValue(" ", 4667, "!", 4668, 2, true);
#nullable restore
#line 64 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 4669, side, 4669, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4673, ".choice.revision", 4673, 16, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <i class=\"far fa-fw fa-file-lines\"></i> <strong>Current text</strong>\r\n            <span class=\"text-muted\"");
            // The "changed ... by ..." note appears only when the article has a Changed value.
            // Otherwise the strip shows just "Current text".
            BeginWriteAttribute("ng-show", " ng-show=\"", 4812, "\"", 4842, 2);
#nullable restore
#line 66 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 4822, side, 4822, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4826, ".article.Changed", 4826, 16, true);
            EndWriteAttribute();
            WriteLiteral(">&middot; changed {{");
#nullable restore
#line 66 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                     Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".article.Changed | utcToLocal:\'YYYY-MM-DD HH:mm\'}} by {{");
#nullable restore
#line 66 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                                   Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".article.ChangedBy}}</span>\r\n        </span>\r\n        <span");
            // Shown when loading has finished and the chosen option carries a revision. This
            // complements the current-text span above.
            BeginWriteAttribute("ng-show", " ng-show=\"", 4986, "\"", 5033, 6);
            WriteAttributeValue("", 4996, "!", 4996, 1, true);
#nullable restore
#line 67 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 4997, side, 4997, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5001, ".loading", 5001, 8, true);
            WriteAttributeValue(" ", 5009, "&&", 5010, 3, true);
            WriteAttributeValue(" ", 5012, 
#nullable restore
#line 67 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                       side

#line default
#line hidden
#nullable disable
            , 5013, 4, false);
            WriteAttributeValue("", 5017, ".choice.revision", 5017, 16, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <i class=\"far fa-fw fa-clock-rotate-left\"></i> <strong>Revision {{");
#nullable restore
#line 68 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                            Write(side);

#line default
#line hidden
#nullable disable
            // Renders for example "(3 of 12)" from the side's position and count.
            WriteLiteral(".choice.revision.RevisionNumber}}</strong>\r\n            <span class=\"text-muted\">({{");
#nullable restore
#line 69 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                             Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".position}} of {{");
#nullable restore
#line 69 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                      Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".count}})</span>\r\n            <span class=\"badge badge-secondary ml-1\"");
            // compare.showReason decides per revision whether the reason badge appears. The text
            // comes from compare.reasonLabel applied to the revision's Reason.
            BeginWriteAttribute("ng-show", " ng-show=\"", 5298, "\"", 5348, 3);
            WriteAttributeValue("", 5308, "compare.showReason(", 5308, 19, true);
#nullable restore
#line 70 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 5327, side, 5327, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5331, ".choice.revision)", 5331, 17, true);
            EndWriteAttribute();
            WriteLiteral(">{{compare.reasonLabel(");
#nullable restore
#line 70 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".choice.revision.Reason)}}</span>\r\n            <span class=\"text-muted\">&middot; {{");
#nullable restore
#line 71 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                          Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".choice.revision.Created | utcToLocal:\'YYYY-MM-DD HH:mm\'}} by {{");
#nullable restore
#line 71 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                                 Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral(".choice.revision.CreatedBy}}</span>\r\n        </span>\r\n");
            // The ng-hide class keeps this size note hidden until Angular evaluates ng-show. It
            // then appears only when compare.ready is set and this side is not loading.
            WriteLiteral("        <span class=\"text-muted float-right ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 5758, "\"", 5798, 5);
            WriteAttributeValue("", 5768, "compare.ready", 5768, 13, true);
            WriteAttributeValue(" ", 5781, "&&", 5782, 3, true);
            WriteAttributeValue(" ", 5784, "!", 5785, 2, true);
#nullable restore
#line 74 "Views/Shared/Parts/ArticleCompareSide.cshtml"
WriteAttributeValue("", 5786, side, 5786, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5790, ".loading", 5790, 8, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Size of the text on this side (Characters diff needs at most 10 kB, Words at most 40 kB)\"\r\n              data-testid=\"compare-side-");
#nullable restore
#line 75 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                   Write(Model.Key);

#line default
#line hidden
#nullable disable
            // The size shown is compare.sizeLabel applied to compare.textOf(left), meaning the
            // text this side currently has loaded.
            WriteLiteral("-size\"><i class=\"far fa-fw fa-weight-hanging\"></i> {{compare.sizeLabel(compare.textOf(");
#nullable restore
#line 75 "Views/Shared/Parts/ArticleCompareSide.cshtml"
                                                                                                    Write(side);

#line default
#line hidden
#nullable disable
            WriteLiteral("))}}</span>\r\n");
            WriteLiteral("    </div>\r\n");
            WriteLiteral("</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked with RazorInject are assigned by the framework before ExecuteAsync
        /// runs. The markup above reads none of them directly.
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
        /// The HTML helper is typed to the same model as the page, ArticleCompareSidePart.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.ArticleCompareSidePart> Html { get; private set; }
    }
}
#pragma warning restore 1591
