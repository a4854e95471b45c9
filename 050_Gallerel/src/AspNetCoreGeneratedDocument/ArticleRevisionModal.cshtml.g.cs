#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #line hidden
    using global::System;
    using global::System.Net;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Builder;
    using global::Microsoft.AspNetCore.Hosting;
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    #nullable restore
    using Gallerel.Libraries.Authorization.Policies;
    #line default
    using global::Microsoft.AspNetCore.Http;
    using global::Microsoft.AspNetCore.Mvc;
#line hidden
    using global::Microsoft.AspNetCore.Mvc.ModelBinding;
    using global::Gallerel.WebClientCore;
    using global::Gallerel.WebClientCore.Extensions;
    using global::Gallerel.WebClientCore.Models;
    using global::Gallerel.WebClientCore.Models.Cards;
    using global::Microsoft.AspNetCore.Mvc.Razor;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/ArticleRevisionModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals_ArticleRevisionModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<global::Gallerel.WebClientCore.Models.Cards.ArticleHistoryCard>
    {
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
            WriteLiteral("<div class=\"modal\" id=\"ArticleRevisionModal\" tabindex=\"-1\" role=\"dialog\" aria-labelledby=\"articleRevisionModal\" style=\"z-index: 1051;\" data-testid=\"article-revision-modal\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            <div class=\"modal-header\">\r\n                <h5 class=\"modal-title\" id=\"articleRevisionModal\">\r\n                    <i class=\"far fa-fw fa-clock-rotate-left\"></i> Revision {{");
#nullable restore
#line 10 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                       Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".selected.RevisionNumber}}\r\n                    <span class=\"badge badge-secondary ml-1 ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 931, "\"", 995, 4);
#nullable restore
#line 11 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 941, Model.History, 941, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 957, ".showReason(", 957, 12, true);
#nullable restore
#line 11 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 969, Model.History, 969, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 985, ".selected)", 985, 10, true);
            EndWriteAttribute();
            WriteLiteral(">{{");
#nullable restore
#line 11 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                                Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".reasonLabel(");
#nullable restore
#line 11 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                                                         Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".selected.Reason)}}</span>\r\n                </h5>\r\n                <div class=\"btn-group btn-group-sm align-self-center ml-auto mr-2 ng-hide\" role=\"group\" aria-label=\"Browse revisions\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 1228, "\"", 1269, 4);
#nullable restore
#line 13 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 1238, Model.History, 1238, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1254, ".position()", 1254, 11, true);
            WriteAttributeValue(" ", 1265, ">", 1266, 2, true);
            WriteAttributeValue(" ", 1267, "0", 1268, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    <button type=\"button\" class=\"btn btn-secondary\"");
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 1340, "\"", 1379, 3);
            WriteAttributeValue("", 1354, "!", 1354, 1, true);
#nullable restore
#line 14 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 1355, Model.History, 1355, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1371, ".older()", 1371, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", " ng-click=\"", 1380, "\"", 1419, 2);
#nullable restore
#line 14 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 1391, Model.History, 1391, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1407, ".openOlder()", 1407, 12, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", "\r\n                            title=\"", 1420, "\"", 1516, 5);
            WriteAttributeValue("", 1457, "Older:", 1457, 6, true);
            WriteAttributeValue(" ", 1463, "Revision", 1464, 9, true);
            WriteAttributeValue(" ", 1472, "{{", 1473, 3, true);
#nullable restore
#line 15 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 1475, Model.History, 1475, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1491, ".older().RevisionNumber}}", 1491, 25, true);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Older revision\">\r\n                        <i class=\"far fa-fw fa-chevron-left\"></i>\r\n                    </button>\r\n                    <span class=\"btn btn-secondary disabled text-nowrap\" data-testid=\"article-revision-position\">{{");
#nullable restore
#line 18 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                                    Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".position()}} of {{");
#nullable restore
#line 18 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                                                      Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".revisions.length}}</span>\r\n                    <button type=\"button\" class=\"btn btn-secondary\"");
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 1907, "\"", 1946, 3);
            WriteAttributeValue("", 1921, "!", 1921, 1, true);
#nullable restore
#line 19 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 1922, Model.History, 1922, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1938, ".newer()", 1938, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", " ng-click=\"", 1947, "\"", 1986, 2);
#nullable restore
#line 19 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 1958, Model.History, 1958, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1974, ".openNewer()", 1974, 12, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", "\r\n                            title=\"", 1987, "\"", 2083, 5);
            WriteAttributeValue("", 2024, "Newer:", 2024, 6, true);
            WriteAttributeValue(" ", 2030, "Revision", 2031, 9, true);
            WriteAttributeValue(" ", 2039, "{{", 2040, 3, true);
#nullable restore
#line 20 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 2042, Model.History, 2042, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2058, ".newer().RevisionNumber}}", 2058, 25, true);
            EndWriteAttribute();
            WriteLiteral(" aria-label=\"Newer revision\">\r\n                        <i class=\"far fa-fw fa-chevron-right\"></i>\r\n                    </button>\r\n                </div>\r\n                <button type=\"button\" class=\"close ml-0\" data-dismiss=\"modal\" aria-label=\"Close\">\r\n                    <span><i class=\"fas fa-xmark\"></i></span>\r\n                </button>\r\n            </div>\r\n            <div class=\"modal-body break-word\">\r\n                <p class=\"small text-black-50 mb-2\">\r\n                    Written {{");
#nullable restore
#line 30 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                       Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".selected.Created | utcToLocal:\'YYYY-MM-DD HH:mm\'}} by {{");
#nullable restore
#line 30 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                    Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".selected.CreatedBy}}, before the change.\r\n                    Title then: <strong>{{");
#nullable restore
#line 31 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                   Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".selected.Title}}</strong><span");
            BeginWriteAttribute("ng-show", " ng-show=\"", 2801, "\"", 2857, 2);
#nullable restore
#line 31 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 2811, Model.History, 2811, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2827, ".selected.DocumentProfileTitle", 2827, 30, true);
            EndWriteAttribute();
            WriteLiteral(">, Document Profile: {{");
#nullable restore
#line 31 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                                   Write(Model.History);

#line default
#line hidden
#nullable disable
            WriteLiteral(".selected.DocumentProfileTitle}}</span>.\r\n                    Removed lines are what the revision has and the current text does not.\r\n                </p>\r\n                <div class=\"card\">\r\n                    <div class=\"card-header ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 3141, "\"", 3186, 4);
#nullable restore
#line 34 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 3151, Model.History, 3151, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3167, ".targets.length", 3167, 15, true);
            WriteAttributeValue(" ", 3182, ">", 3183, 2, true);
            WriteAttributeValue(" ", 3184, "1", 3185, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <nav>\r\n                            <div class=\"nav nav-tabs card-header-tabs\" role=\"tablist\" aria-label=\"Compare\">\r\n                                <a class=\"nav-item nav-link bg-dark-active\"");
            BeginWriteAttribute("href", " href=\"", 3405, "\"", 3412, 0);
            EndWriteAttribute();
            WriteLiteral(" role=\"tab\"");
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 3424, "\"", 3490, 7);
            WriteAttributeValue("", 3436, "target", 3436, 6, true);
            WriteAttributeValue(" ", 3442, "in", 3443, 3, true);
            WriteAttributeValue(" ", 3445, Model.History, 3446, 16, false);
            WriteAttributeValue("", 3462, ".targets", 3462, 8, true);
            WriteAttributeValue(" ", 3470, "track", 3471, 6, true);
            WriteAttributeValue(" ", 3476, "by", 3477, 3, true);
            WriteAttributeValue(" ", 3479, "target.key", 3480, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-class", "\r\n                                   ng-class=\"", 3491, "\"", 3592, 5);
            WriteAttributeValue("", 3538, "{\'active\':", 3538, 10, true);
            WriteAttributeValue(" ", 3548, Model.History, 3549, 16, false);
            WriteAttributeValue("", 3565, ".target.key", 3565, 11, true);
            WriteAttributeValue(" ", 3576, "===", 3577, 4, true);
            WriteAttributeValue(" ", 3580, "target.key}", 3581, 12, true);
            EndWriteAttribute();
            BeginWriteAttribute("aria-selected", "\r\n                                   aria-selected=\"", 3593, "\"", 3691, 5);
            WriteAttributeValue("", 3645, "{{", 3645, 2, true);
            WriteAttributeValue("", 3647, Model.History, 3647, 16, false);
            WriteAttributeValue("", 3663, ".target.key", 3663, 11, true);
            WriteAttributeValue(" ", 3674, "===", 3675, 4, true);
            WriteAttributeValue(" ", 3678, "target.key}}", 3679, 13, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", "\r\n                                   ng-click=\"", 3692, "\"", 3770, 2);
#nullable restore
#line 39 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 3739, Model.History, 3739, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3755, ".select(target)", 3755, 15, true);
            EndWriteAttribute();
            WriteLiteral(">{{target.label}}</a>\r\n                            </div>\r\n                        </nav>\r\n                    </div>\r\n                    <div class=\"card-body\">\r\n                        <p class=\"mb-0\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 3974, "\"", 4014, 2);
#nullable restore
#line 43 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 3984, Model.History, 3984, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4000, ".isIdentical()", 4000, 14, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"fa fa-fw fa-check text-success\"></i> Identical to the current text.</p>\r\n                        <pre class=\"n-revision-diff diff-container mb-0 ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 4179, "\"", 4220, 3);
            WriteAttributeValue("", 4189, "!", 4189, 1, true);
#nullable restore
#line 44 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 4190, Model.History, 4190, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4206, ".isIdentical()", 4206, 14, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-bind-html", " ng-bind-html=\"", 4221, "\"", 4261, 2);
#nullable restore
#line 44 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 4236, Model.History, 4236, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4252, ".diffHtml", 4252, 9, true);
            EndWriteAttribute();
            WriteLiteral("></pre>\r\n                    </div>\r\n                </div>\r\n            </div>\r\n            <div class=\"modal-footer\">\r\n");
#nullable restore
#line 49 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                 if (Html.IsAdministrator())
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <button type=\"button\" class=\"btn btn-danger mr-auto\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 4520, "\"", 4559, 2);
#nullable restore
#line 51 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 4531, Model.History, 4531, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4547, ".askDelete()", 4547, 12, true);
            EndWriteAttribute();
            WriteLiteral("><i class=\"far fa-fw fa-trash-can\"></i> Delete</button>\r\n");
#nullable restore
#line 52 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button type=\"button\" class=\"btn btn-secondary\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 4699, "\"", 4765, 4);
#nullable restore
#line 53 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 4710, Model.History, 4710, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4726, ".openCompare(", 4726, 13, true);
#nullable restore
#line 53 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 4739, Model.History, 4739, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4755, ".selected)", 4755, 10, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"This revision and the current text side by side, with every other revision a step away\" data-testid=\"article-revision-compare\">\r\n                    <i class=\"far fa-fw fa-code-compare\"></i> Compare side by side\r\n                </button>\r\n");
#nullable restore
#line 56 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                 if (Model.CanClone)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <button type=\"button\" class=\"btn btn-success\"");
            BeginWriteAttribute("ng-click", " ng-click=\"", 5136, "\"", 5203, 4);
#nullable restore
#line 58 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5147, Model.History, 5147, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5163, ".askDuplicate(", 5163, 14, true);
#nullable restore
#line 58 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5177, Model.History, 5177, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5193, ".selected)", 5193, 10, true);
            EndWriteAttribute();
            BeginWriteAttribute("title", " title=\"", 5204, "\"", 5301, 16);
            WriteAttributeValue("", 5212, "A", 5212, 1, true);
            WriteAttributeValue(" ", 5213, "new", 5214, 4, true);
            WriteAttributeValue(" ", 5217, 
#nullable restore
#line 58 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                              Model.DisplayName

#line default
#line hidden
#nullable disable
            , 5218, 18, false);
            WriteAttributeValue(" ", 5236, "that", 5237, 5, true);
            WriteAttributeValue(" ", 5241, "starts", 5242, 7, true);
            WriteAttributeValue(" ", 5248, "from", 5249, 5, true);
            WriteAttributeValue(" ", 5253, "this", 5254, 5, true);
            WriteAttributeValue(" ", 5258, "revision\'s", 5259, 11, true);
            WriteAttributeValue(" ", 5269, "text;", 5270, 6, true);
            WriteAttributeValue(" ", 5275, "this", 5276, 5, true);
            WriteAttributeValue(" ", 5280, "one", 5281, 4, true);
            WriteAttributeValue(" ", 5284, "is", 5285, 3, true);
            WriteAttributeValue(" ", 5287, "left", 5288, 5, true);
            WriteAttributeValue(" ", 5292, "as", 5293, 3, true);
            WriteAttributeValue(" ", 5295, "it", 5296, 3, true);
            WriteAttributeValue(" ", 5298, "is", 5299, 3, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"article-revision-clone\">\r\n                        <i class=\"fal fa-fw fa-clone\"></i> Clone from this revision\r\n                    </button>\r\n");
#nullable restore
#line 61 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 64 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                 if (Model.CanRestore)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <button class=\"btn btn-success\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 5587, "\"", 5696, 8);
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5597, Model.History, 5597, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5613, ".canRestore()", 5613, 13, true);
            WriteAttributeValue(" ", 5626, "&&", 5627, 3, true);
            WriteAttributeValue(" ", 5629, 
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                 Model.History

#line default
#line hidden
#nullable disable
            , 5630, 16, false);
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5646, ".target.part", 5646, 12, true);

#line default
#line hidden
#nullable disable
            WriteAttributeValue(" ", 5658, "&&", 5659, 3, true);
            WriteAttributeValue(" ", 5661, 
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                                                                                                     Model.History

#line default
#line hidden
#nullable disable
            , 5662, 16, false);
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5678, ".target.restorable", 5678, 18, true);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", " ng-click=\"", 5697, "\"", 5760, 4);
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5708, Model.History, 5708, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5724, ".askRestore(", 5724, 12, true);
#nullable restore
#line 66 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5736, Model.History, 5736, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5752, ".target)", 5752, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <i class=\"far fa-fw fa-rotate-left\"></i> Restore this part\r\n                    </button>\r\n                    <button class=\"btn btn-success\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 5930, "\"", 5969, 2);
#nullable restore
#line 69 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5940, Model.History, 5940, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5956, ".canRestore()", 5956, 13, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-click", " ng-click=\"", 5970, "\"", 6014, 2);
#nullable restore
#line 69 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
WriteAttributeValue("", 5981, Model.History, 5981, 16, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5997, ".askRestore(null)", 5997, 17, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <i class=\"far fa-fw fa-rotate-left\"></i> Restore whole document\r\n                    </button>\r\n");
#nullable restore
#line 72 "C:\Projects\Gallerel\05-Sources\Gallerel.WebClientCore\Views\Shared\Modals\ArticleRevisionModal.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                <button class=\"btn btn-secondary\" data-dismiss=\"modal\"><i class=\"fa fa-xmark\"></i> Close</button>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<global::Gallerel.WebClientCore.Models.Cards.ArticleHistoryCard> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
