#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
#nullable restore
    using Gallerel.WebClientCore;

#nullable disable
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/BPMSearchGroupList.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts_BPMSearchGroupList : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<dynamic>
    {
        #pragma warning disable 1998
        public async override global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div class=\"bpm-search-groups ng-hide\" ng-show=\"!bpmSearch.collapsed && (bpmSearch.groupSearch.result === bpmSearch.groupSearch.results.none || bpmSearch.groupSearch.result === bpmSearch.groupSearch.results.groups)\">\r\n    <div class=\"alert alert-warning ng-hide text-center\" ng-show=\"bpmSearch.groupSearch.result === bpmSearch.groupSearch.results.none\">\r\n        <span class=\"n-no-result-icon my-1\"><i class=\"fad fa-fw fa-telescope fa-2x\" style=\"--fa-secondary-color: #f39655;--fa-secondary-opacity: 1;\"></i></span>\r\n        <div ng-if=\"!bpmSearch.groupSearch.bpmHasNoServices\">\r\n            <h5 class=\"alert-heading\">No Events found</h5>\r\n            <p class=\"m-0\">No Events in this BPM\'s Services match the search. Adjust the search above and search again.</p>\r\n        </div>\r\n        <div ng-if=\"bpmSearch.groupSearch.bpmHasNoServices\">\r\n            <h5 class=\"alert-heading\">This BPM has no Services</h5>\r\n            <p class=\"m-0\">Only Events in the Services of the BPM\'s steps can be shown in it. Add Services to the BPM, then search again.</p>\r\n        </div>\r\n    </div>\r\n\r\n    <div class=\"card mb-3 ng-hide\" ng-show=\"bpmS" +
                "earch.groupSearch.result === bpmSearch.groupSearch.results.groups\">\r\n        <div class=\"card-header d-flex justify-content-between align-items-center flex-wrap\" style=\"gap:0.5rem\">\r\n            <h6 class=\"m-0\"><i class=\"far fa-fw fa-layer-group\"></i> {{bpmSearch.groupSearch.totalGroups}} groups found</h6>\r\n            <span class=\"small text-black-50\">Choose the group to show in the BPM</span>\r\n        </div>\r\n        <div class=\"table-responsive\">\r\n            <table class=\"table table-sm table-hover mb-0\">\r\n                <thead>\r\n                    <tr>\r\n                        <th></th>\r\n                        <th ng-repeat=\"value in bpmSearch.groupSearch.groups[0].values track by $index\" ng-bind=\"bpmSearch.groupSearch.fieldName($index)\"></th>\r\n                        <th class=\"text-right\">Events</th>\r\n                        <th>First Log Date Time</th>\r\n                        <th>Last Log Date Time</th>\r\n                    </tr>\r\n                </thead>\r\n                <tbody>\r\n                    <" +
                "tr class=\"clickable\" ng-repeat=\"group in bpmSearch.groupSearch.groups\"\r\n                        ng-class=\"[bpmSearch.groupSearch.rowClasses(group), {\'font-weight-bold\': bpmSearch.groupSearch.isSelected(group)}]\"\r\n                        ng-click=\"bpmSearch.groupSearch.select(group)\" title=\"Show this group in the BPM\">\r\n                        <td style=\"width:1%\">\r\n                            <span ng-show=\"bpmSearch.groupSearch.isSelected(group)\" title=\"Shown in the BPM\"><i class=\"fas fa-fw fa-caret-right\"></i></span>\r\n                        </td>\r\n                        <td ng-repeat=\"value in group.values track by $index\" ng-bind=\"value\"></td>\r\n                        <td class=\"text-right\" ng-bind=\"group.numberOfEvents\"></td>\r\n                        <td class=\"text-nowrap\" ng-bind=\"nCommon.fromOffsetToLocalFormatted(group.firstLogDateTime)\"></td>\r\n                        <td class=\"text-nowrap\" ng-bind=\"nCommon.fromOffsetToLocalFormatted(group.lastLogDateTime" +
                ")\"></td>\r\n                    </tr>\r\n                </tbody>\r\n            </table>\r\n        </div>\r\n        <div class=\"card-footer py-1 d-flex align-items-center ng-hide\" style=\"gap:0.5rem\" ng-show=\"bpmSearch.groupSearch.numberOfPages > 1\">\r\n            <ul class=\"pagination pagination-sm m-0\">\r\n                <li class=\"page-item\" ng-class=\"{\'disabled\': bpmSearch.groupSearch.pageNumber <= 1}\">\r\n                    <button type=\"button\" class=\"page-link\" ng-click=\"bpmSearch.groupSearch.goToPage(bpmSearch.groupSearch.pageNumber - 1)\" title=\"Previous page\">«</button>\r\n                </li>\r\n                <li class=\"page-item disabled\">\r\n                    <span class=\"page-link\">Page {{bpmSearch.groupSearch.pageNumber}} of {{bpmSearch.groupSearch.numberOfPages}}</span>\r\n                </li>\r\n                <li class=\"page-item\" ng-class=\"{\'disabled\': bpmSearch.groupSearch.pageNumber >= bpmSearch.groupSearch.numberOfPages}\">\r\n         " +
                "           <button type=\"button\" class=\"page-link\" ng-click=\"bpmSearch.groupSearch.goToPage(bpmSearch.groupSearch.pageNumber + 1)\" title=\"Next page\">»</button>\r\n                </li>\r\n            </ul>\r\n            <span class=\"ng-hide\" ng-show=\"bpmSearch.groupSearch.loading\"><i class=\"far fa-fw fa-spin fa-code-commit\"></i></span>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IUrlHelper Url { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IViewComponentHelper Component { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IJsonHelper Json { get; private set; } = default!;
        #nullable disable
        #nullable restore
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public IHtmlHelper<dynamic> Html { get; private set; } = default!;
        #nullable disable
    }
}
#pragma warning restore 1591
