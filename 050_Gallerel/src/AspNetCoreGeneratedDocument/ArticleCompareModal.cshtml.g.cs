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
    using Gallerel.WebClientCore.Models.Modals;
    using Gallerel.WebClientCore.Models.Panels;
#line (1,2)-(9,1) "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"

    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.WebClientCore.Models.Parts;
    using Gallerel.WebClientCore.Models.Parts.Filters;

#line default
#line hidden
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/ArticleCompareModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_ArticleCompareModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.StandardViewModal>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div ng-controller=\"articleCompareModalController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 728, "\"", 807, 6);
            WriteAttributeValue("", 738, 
#nullable restore
#line 3 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
             Model.JSManager

#line default
#line hidden
#nullable disable
            , 738, 18, false);
            WriteAttributeValue("", 756, ".setModal(init('", 756, 16, true);
            WriteAttributeValue("", 772, 
#nullable restore
#line 3 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                                                    Model.ModalId

#line default
#line hidden
#nullable disable
            , 772, 14, false);
            WriteAttributeValue("", 786, "',", 786, 2, true);
            WriteAttributeValue(" ", 788, 
#nullable restore
#line 3 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                                                                      Model.JSManager

#line default
#line hidden
#nullable disable
            , 789, 16, false);
            WriteAttributeValue("", 805, "))", 805, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"modal n-compare\"");
            BeginWriteAttribute("id", " id=\"", 843, "\"", 862, 1);
            WriteAttributeValue("", 848, 
#nullable restore
#line 4 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                                   Model.ModalId

#line default
#line hidden
#nullable disable
            , 848, 14, false);
            EndWriteAttribute();
            WriteLiteral(" ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n         tabindex=\"-1\" role=\"dialog\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 997, "\"", 1036, 2);
            WriteAttributeValue("", 1015, 
#nullable restore
#line 5 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                                                            Model.ModalId

#line default
#line hidden
#nullable disable
            , 1015, 16, false);
            WriteAttributeValue("", 1031, "Label", 1031, 5, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"article-compare-modal\">\r\n        <div class=\"modal-dialog modal-xl\">\r\n            <div class=\"modal-content\">\r\n                ");
#nullable restore
#line 8 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
           Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                <div class=\"modal-body\">\r\n                    ");
#nullable restore
#line 10 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
               Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel() { JSManager = "apiCalls" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n");
#nullable restore
#line 14 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"

#line default
#line hidden
#nullable disable
            WriteLiteral(@"                    <div class=""alert alert-info d-flex align-items-center py-2 ng-hide"" ng-show=""compare.stale"" role=""status"" data-testid=""compare-stale"">
                        <span><i class=""far fa-fw fa-clock-rotate-left""></i> This document changed since you opened the compare.</span>
                        <button type=""button"" class=""btn btn-sm btn-secondary ml-auto"" ng-click=""updateCompare()"" data-testid=""compare-stale-update"">
                            <i class=""far fa-fw fa-rotate""></i> Update
                        </button>
                    </div>
                    <div class=""row no-gutters"">
                        <div class=""col-12 col-lg-6 pr-lg-1"">
                            ");
#nullable restore
#line 23 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                       Write(await Html.PartialAsync("Parts/_ArticleCompareSide", new ArticleCompareSidePart() {Side = "compare.left", Key = "left", Label = "Left"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                        <div class=\"col-12 col-lg-6 pl-lg-1 mt-2 mt-lg-0\">\r\n                            ");
#nullable restore
#line 26 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                       Write(await Html.PartialAsync("Parts/_ArticleCompareSide", new ArticleCompareSidePart() {Side = "compare.right", Key = "right", Label = "Right"}));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                        </div>\r\n                    </div>\r\n                    <div class=\"card mt-2\">\r\n                        <div class=\"card-header\">\r\n                            <div class=\"d-flex align-items-center flex-wrap\">\r\n                                <nav class=\"ng-hide\" ng-show=\"compare.targets.length > 1\">\r\n                                    <div class=\"nav nav-tabs card-header-tabs\" role=\"tablist\" aria-label=\"Compare\">\r\n                                        <a class=\"nav-item nav-link bg-dark-active\"");
            BeginWriteAttribute("href", " href=\"", 3326, "\"", 3333, 0);
            EndWriteAttribute();
            WriteLiteral(" role=\"tab\" ng-repeat=\"target in compare.targets track by target.key\"\r\n                                           ng-class=\"{\'active\': compare.target.key === target.key}\" aria-selected=\"{{compare.target.key === target.key}}\"\r\n                                           ng-click=\"compare.select(target)\">{{target.label}}</a>\r\n                                    </div>\r\n                                </nav>\r\n                                <span class=\"text-muted small ng-hide\" ng-show=\"compare.targets.length <= 1\">Removed lines are what the left has and the right does not.</span>\r\n                                <div class=\"ml-auto d-flex align-items-center\">\r\n                                    <div class=\"btn-group btn-group-sm\" role=\"group\" aria-label=\"View\">\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-class=\"{\'active\': compare.view === \'side-by-side\'}\" ng-click=\"compare.setView(\'side-by-side\')\" data-testid=\"compare-view-side-by-side\">\r\n                        ");
            WriteLiteral("                    <i class=\"far fa-fw fa-table-columns\"></i> Side by side\r\n                                        </button>\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-class=\"{\'active\': compare.view === \'inline\'}\" ng-click=\"compare.setView(\'inline\')\" data-testid=\"compare-view-inline\">\r\n                                            <i class=\"far fa-fw fa-bars\"></i> Inline\r\n                                        </button>\r\n                                    </div>\r\n");
            WriteLiteral("                                    <div class=\"btn-group btn-group-sm ml-2\" role=\"group\" aria-label=\"Changes\">\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"goToChange(-1)\" ng-disabled=\"!changeCount()\" title=\"Previous change\" data-testid=\"compare-prev-change\">\r\n                                            <i class=\"far fa-fw fa-chevron-up\"></i>\r\n                                        </button>\r\n                                        <span class=\"btn btn-secondary disabled n-compare-change-count\" title=\"Changes: the one on screen of all\" data-testid=\"compare-change-count\">{{changes.index < 0 ? \'-\' : changes.index + 1}} / {{changeCount()}}</span>\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"goToChange(1)\" ng-disabled=\"!changeCount()\" title=\"Next change\" data-testid=\"compare-next-change\">\r\n                                            <i class=\"far fa-fw fa-chevron-down\"></i>\r\n                              ");
            WriteLiteral("          </button>\r\n                                    </div>\r\n                                    <div class=\"btn-group btn-group-sm ml-2\" role=\"group\" aria-label=\"Diff options\">\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-class=\"{\'active\': compare.ignoreWhitespace}\" ng-click=\"toggleIgnoreWhitespace()\" aria-pressed=\"{{compare.ignoreWhitespace}}\"\r\n                                                title=\"Ignore whitespace - differences in spaces and tabs are not marked (inline: Lines and Words)\" data-testid=\"compare-ignore-whitespace\">\r\n                                            <i class=\"far fa-fw fa-text-slash\"></i>\r\n                                        </button>\r\n                                        <button type=\"button\" class=\"btn btn-secondary ng-hide\" ng-show=\"compare.view === \'side-by-side\'\" ng-class=\"{\'active\': compare.showInvisibles}\" ng-click=\"toggleInvisibles()\" aria-pressed=\"{{compare.showInvisibles}}\"\r\n                                         ");
            WriteLiteral(@"       title=""Show hidden characters - spaces, tabs and line ends are drawn in the panes"" data-testid=""compare-show-invisibles"">
                                            <i class=""far fa-fw fa-flashlight""></i>
                                        </button>
                                    </div>
");
            WriteLiteral("                                    <div class=\"n-compare-controls ml-3 ng-hide\" ng-show=\"compare.view === \'side-by-side\'\">\r\n                                        ");
#nullable restore
#line 60 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
                                   Write(await Html.PartialAsync("Parts/_SplitOrientationButton", new SplitOrientationButtonPart() { Style = SplitOrientationButtonStyle.Link, CssClass = "mr-2", NgClick = "compare.horizontal = !compare.horizontal", TestId = "compare-rotate" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n                                        <a class=\"item-link d-inline-block\"");
            BeginWriteAttribute("href", " href=\"", 8106, "\"", 8113, 0);
            EndWriteAttribute();
            WriteLiteral(" title=\"Maximize\" ng-show=\"!modal.isMaximized\" ng-click=\"modal.maximize()\"><i class=\"far fa-fw fa-expand\"></i></a>\r\n                                        <a class=\"item-link d-inline-block\"");
            BeginWriteAttribute("href", " href=\"", 8305, "\"", 8312, 0);
            EndWriteAttribute();
            WriteLiteral(" title=\"Restore\" ng-show=\"modal.isMaximized\" ng-click=\"modal.restore()\"><i class=\"far fa-fw fa-compress\"></i></a>\r\n                                    </div>\r\n                                    <div class=\"btn-group btn-group-sm ml-2 ng-hide\" ng-show=\"compare.view === \'inline\'\" role=\"group\" aria-label=\"Diff granularity\">\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-class=\"{\'active\': compare.mode === \'lines\'}\" ng-click=\"compare.setMode(\'lines\')\" title=\"Lines - the diff over each line\">\r\n                                            <i class=\"far fa-fw fa-line-height\"></i> Lines\r\n                                        </button>\r\n                                        <button type=\"button\" class=\"btn btn-secondary\" ng-class=\"{\'active\': compare.mode === \'words\'}\" ng-click=\"compare.setMode(\'words\')\"\r\n                                                ng-disabled=\"!compare.allows(\'words\')\" title=\"Words - the diff over each word; not for texts above 40 kB\">\r\n             ");
            WriteLiteral(@"                               <i class=""far fa-fw fa-text""></i> Words
                                        </button>
                                        <button type=""button"" class=""btn btn-secondary"" ng-class=""{'active': compare.mode === 'chars'}"" ng-click=""compare.setMode('chars')""
                                                ng-disabled=""!compare.allows('chars')"" title=""Characters - the diff over each character; not for texts above 10 kB"">
                                            <i class=""far fa-fw fa-text-width""></i> Chars
                                        </button>
                                    </div>
                                </div>
                            </div>
                        </div>
                        <div class=""card-body p-0"">
                            <p class=""m-3 ng-hide"" ng-show=""!compare.ready""><i class=""far fa-fw fa-spin fa-code-commit""></i> Loading both sides...</p>
");
            WriteLiteral("                            <p class=\"m-0 px-3 py-2 border-bottom ng-hide\" ng-show=\"compare.ready && compare.diff.identical\" data-testid=\"compare-identical\"><i class=\"fa fa-fw fa-check text-success\"></i> Identical.</p>\r\n");
            WriteLiteral("                            <div class=\"n-compare-merge ng-hide\" ng-show=\"compare.version > 0 && compare.view === \'side-by-side\'\" data-testid=\"compare-merge-view\"\r\n                                 n-merge-view left=\"compare.target.before\" right=\"compare.target.after\" newer-on-left=\"compare.newerOnLeft\" version=\"compare.version\" horizontal=\"compare.horizontal\" collapse-identical=\"!compare.diff.identical\" refresh-token=\"refreshToken\"\r\n                                 ignore-whitespace=\"compare.ignoreWhitespace\" show-invisibles=\"compare.showInvisibles\" api=\"compare.panes\"></div>\r\n                            <pre class=\"n-revision-diff diff-container m-0 p-3 ng-hide\" ng-show=\"compare.ready && compare.view === \'inline\'\" data-testid=\"compare-inline-diff\"\r\n                                 ng-bind-html=\"compare.diff.html\"></pre>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n                <div class=\"modal-footer\">\r\n                    <button type=\"button\" class=\"btn btn-secon");
            WriteLiteral("dary mr-auto\" ng-click=\"compare.swap()\" ng-disabled=\"!compare.ready\" data-testid=\"compare-swap\">\r\n                        <i class=\"far fa-fw fa-right-left\"></i> Swap sides\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"modal.close(true)\"><i class=\"fa fa-xmark\"></i> Close</button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n    ");
#nullable restore
#line 87 "/Users/jdoe/Source/Repos/gallerel/src/Gallerel.Dashboard/Views/Shared/Modals/ArticleCompareModal.cshtml"
Write(await Html.PartialAsync("Modals/ArticleLinkPickerModal", new StandardViewModal() { ModalId = Model.ModalId + "Picker", Title = "Choose the document to compare", JSManager = "picker" }));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.StandardViewModal> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
