#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using WebOptimizer;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Models.Modals;

    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/_ManageTagsModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals__ManageTagsModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.ManageTagsModal>
    {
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.ManageTagsModal> Html { get; private set; }
        #pragma warning disable 1998
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
var manage = Model.Manager;
var sd = Model.SelectDirector;
var standardModal = new StandardEditModal {
    ModalId = Model.ModalId,
    Title = "Manage Tags" + "{{" + manage + ".items.length == 1 ? ' for ' + " + manage + ".items[0].name : ''}}",
    Icon = "<i class=\"far fa-fw fa-hashtag\"></i>"
};

            WriteLiteral("<div ng-controller=\"manageTagsModalController\"");
            BeginWriteAttribute("ng-init", " ng-init=\"", 4716, "\"", 4767, 6);
            WriteAttributeValue("", 4726, manage, 4726, 4, false);
            WriteAttributeValue("", 4730, ".setModal(init(\'", 4730, 16, true);
            WriteAttributeValue("", 4746, Model.ModalId, 4746, 14, false);
            WriteAttributeValue("", 4760, "\',", 4760, 2, true);
            WriteAttributeValue(" ", 4762, manage, 4763, 2, false);
            WriteAttributeValue("", 4765, "))", 4765, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n    <div class=\"modal\"");
            BeginWriteAttribute("id", " id=\"", 4793, "\"", 4812, 1);
            WriteAttributeValue("", 4798, Model.ModalId, 4798, 14, false);
            EndWriteAttribute();
            WriteLiteral(@" tabindex=""-1"" role=""dialog""");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 4841, "\"", 4880, 2);
            WriteAttributeValue("", 4859, Model.ModalId, 4859, 16, false);
            WriteAttributeValue("", 4875, "Label", 4875, 5, true);
            EndWriteAttribute();
            WriteLiteral(" style=\"z-index: 1051;\" data-testid=\"manage-tags-modal\"\r\n         ng-class=\"{ 'modal-fullscreen': modal.isMaximized, 'modal-no-fullscreen': !modal.isMaximized }\">\r\n        <div class=\"modal-dialog modal-lg\">\r\n            <div class=\"modal-content\">\r\n                ");
Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", standardModal));
            WriteLiteral("\r\n                <div class=\"modal-body\">\r\n");
            WriteLiteral("                    <div");
            BeginWriteAttribute("ng-if", " ng-if=\"", 5353, "\"", 5383, 4);
            WriteAttributeValue("", 5361, manage, 5361, 4, false);
            WriteAttributeValue("", 5365, ".items.length", 5365, 13, true);
            WriteAttributeValue(" ", 5378, "==", 5379, 3, true);
            WriteAttributeValue(" ", 5381, "1", 5382, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <div class=\"card card-body\"");
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 5438, "\"", 5497, 7);
            WriteAttributeValue("", 5450, "entry", 5450, 5, true);
            WriteAttributeValue(" ", 5455, "in", 5456, 3, true);
            WriteAttributeValue(" ", 5458, manage, 5459, 4, false);
            WriteAttributeValue("", 5463, ".individual", 5463, 11, true);
            WriteAttributeValue(" ", 5474, "track", 5475, 6, true);
            WriteAttributeValue(" ", 5480, "by", 5481, 3, true);
            WriteAttributeValue(" ", 5483, "entry.item.id", 5484, 14, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
WriteTagSelect("entry", "Tags", false);
            WriteLiteral("                        </div>\r\n                    </div>\r\n\r\n                    <div class=\"card\"");
            BeginWriteAttribute("ng-if", " ng-if=\"", 5662, "\"", 5691, 4);
            WriteAttributeValue("", 5670, manage, 5670, 4, false);
            WriteAttributeValue("", 5674, ".items.length", 5674, 13, true);
            WriteAttributeValue(" ", 5687, ">", 5688, 2, true);
            WriteAttributeValue(" ", 5689, "1", 5690, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                        <div class=\"card-header\">\r\n                            <div class=\"nav nav-tabs card-header-tabs\">\r\n                                <a class=\"nav-item nav-link active\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 5904, "\"", 5940, 3);
            WriteAttributeValue("", 5911, "#", 5911, 1, true);
            WriteAttributeValue("", 5912, Model.ModalId, 5912, 16, false);
            WriteAttributeValue("", 5928, "-consolidate", 5928, 12, true);
            EndWriteAttribute();
            WriteLiteral(" data-manage-tags-tab=\"consolidate\">\r\n                                    <span class=\"fa-layers fa-fw\">\r\n                                        <i class=\"far fa-arrow-up-to-line\" data-fa-transform=\"down-6 shrink-0.5\"></i>\r\n                                        <i class=\"far fa-arrow-down-to-line\" data-fa-transform=\"up-6 shrink-0.5\"></i>\r\n                                    </span>\r\n                                    Consolidate\r\n                                </a>\r\n                                <a class=\"nav-item nav-link\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 6495, "\"", 6527, 3);
            WriteAttributeValue("", 6502, "#", 6502, 1, true);
            WriteAttributeValue("", 6503, Model.ModalId, 6503, 16, false);
            WriteAttributeValue("", 6519, "-grouped", 6519, 8, true);
            EndWriteAttribute();
            WriteLiteral(" data-manage-tags-tab=\"grouped\"><i class=\"fad fa-diagram-nested fa-fw\"></i> Grouped</a>\r\n                                <a class=\"nav-item nav-link\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 6695, "\"", 6730, 3);
            WriteAttributeValue("", 6702, "#", 6702, 1, true);
            WriteAttributeValue("", 6703, Model.ModalId, 6703, 16, false);
            WriteAttributeValue("", 6719, "-individual", 6719, 11, true);
            EndWriteAttribute();
            WriteLiteral(" data-manage-tags-tab=\"individual\"><i class=\"far fa-list fa-fw\"></i> Individual</a>\r\n                            </div>\r\n                        </div>\r\n                        <div class=\"card-body\">\r\n                            <div class=\"tab-content\">\r\n                                <div");
            BeginWriteAttribute("id", " id=\"", 7024, "\"", 7057, 2);
            WriteAttributeValue("", 7029, Model.ModalId, 7029, 16, false);
            WriteAttributeValue("", 7045, "-consolidate", 7045, 12, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane active\" data-testid=\"manage-tags-consolidate\">\r\n                                    <p>\r\n                                        Set each tag for <strong>all</strong> {{");
            Write(manage);
            WriteLiteral(".items.length}} selected ");
            Write(Model.EntityNamePlural);
            WriteLiteral(":\r\n                                        <strong>All</strong> puts it on every one, <strong>None</strong> takes it off every one, and\r\n                                        <strong>As is</strong> leaves each item as it is. Tags not listed are not touched.\r\n                                    </p>\r\n                                    <table class=\"table table-sm mb-2\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 7669, "\"", 7711, 4);
            WriteAttributeValue("", 7679, manage, 7679, 4, false);
            WriteAttributeValue("", 7683, ".consolidate.rows.length", 7683, 24, true);
            WriteAttributeValue(" ", 7707, ">", 7708, 2, true);
            WriteAttributeValue(" ", 7709, "0", 7710, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <thead>\r\n                                            <tr>\r\n                                                <th>Tag</th>\r\n                                                <th class=\"text-nowrap\">Has it</th>\r\n                                                <th>Set to</th>\r\n                                            </tr>\r\n                                        </thead>\r\n                                        <tbody>\r\n                                            <tr");
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 8223, "\"", 8286, 7);
            WriteAttributeValue("", 8235, "row", 8235, 3, true);
            WriteAttributeValue(" ", 8238, "in", 8239, 3, true);
            WriteAttributeValue(" ", 8241, manage, 8242, 4, false);
            WriteAttributeValue("", 8246, ".consolidate.rows", 8246, 17, true);
            WriteAttributeValue(" ", 8263, "track", 8264, 6, true);
            WriteAttributeValue(" ", 8269, "by", 8270, 3, true);
            WriteAttributeValue(" ", 8272, "row.tag.TagId", 8273, 14, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"manage-tags-row\">\r\n                                                <td><span class=\"badge badge-info\">{{row.tag.Name}}</span></td>\r\n                                                <td class=\"text-nowrap\">{{row.count}} of {{");
            Write(manage);
            WriteLiteral(".items.length}}</td>\r\n                                                <td class=\"text-nowrap\">\r\n                                                    <div class=\"custom-control custom-radio custom-control-inline\">\r\n                                                        <input type=\"radio\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 8845, "\"", 8888, 2);
            WriteAttributeValue("", 8850, Model.ModalId, 8850, 16, false);
            WriteAttributeValue("", 8866, "-all-{{row.tag.TagId}}", 8866, 22, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 8889, "\"", 8930, 2);
            WriteAttributeValue("", 8896, Model.ModalId, 8896, 16, false);
            WriteAttributeValue("", 8912, "-{{row.tag.TagId}}", 8912, 18, true);
            EndWriteAttribute();
            WriteLiteral("\r\n                                                               value=\"all\" ng-model=\"row.choice\" />\r\n                                                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 9125, "\"", 9169, 2);
            WriteAttributeValue("", 9131, Model.ModalId, 9131, 16, false);
            WriteAttributeValue("", 9147, "-all-{{row.tag.TagId}}", 9147, 22, true);
            EndWriteAttribute();
            WriteLiteral(">All</label>\r\n                                                    </div>\r\n                                                    <div class=\"custom-control custom-radio custom-control-inline\" ng-if=\"row.mixed && row.count > 0\">\r\n                                                        <input type=\"radio\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 9500, "\"", 9544, 2);
            WriteAttributeValue("", 9505, Model.ModalId, 9505, 16, false);
            WriteAttributeValue("", 9521, "-keep-{{row.tag.TagId}}", 9521, 23, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 9545, "\"", 9586, 2);
            WriteAttributeValue("", 9552, Model.ModalId, 9552, 16, false);
            WriteAttributeValue("", 9568, "-{{row.tag.TagId}}", 9568, 18, true);
            EndWriteAttribute();
            WriteLiteral("\r\n                                                               value=\"keep\" ng-model=\"row.choice\" />\r\n                                                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 9782, "\"", 9827, 2);
            WriteAttributeValue("", 9788, Model.ModalId, 9788, 16, false);
            WriteAttributeValue("", 9804, "-keep-{{row.tag.TagId}}", 9804, 23, true);
            EndWriteAttribute();
            WriteLiteral(">As is</label>\r\n                                                    </div>\r\n                                                    <div class=\"custom-control custom-radio custom-control-inline\">\r\n                                                        <input type=\"radio\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 10125, "\"", 10169, 2);
            WriteAttributeValue("", 10130, Model.ModalId, 10130, 16, false);
            WriteAttributeValue("", 10146, "-none-{{row.tag.TagId}}", 10146, 23, true);
            EndWriteAttribute();
            BeginWriteAttribute("name", " name=\"", 10170, "\"", 10211, 2);
            WriteAttributeValue("", 10177, Model.ModalId, 10177, 16, false);
            WriteAttributeValue("", 10193, "-{{row.tag.TagId}}", 10193, 18, true);
            EndWriteAttribute();
            WriteLiteral("\r\n                                                               value=\"none\" ng-model=\"row.choice\" />\r\n                                                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 10407, "\"", 10452, 2);
            WriteAttributeValue("", 10413, Model.ModalId, 10413, 16, false);
            WriteAttributeValue("", 10429, "-none-{{row.tag.TagId}}", 10429, 23, true);
            EndWriteAttribute();
            WriteLiteral(">None</label>\r\n                                                    </div>\r\n                                                </td>\r\n                                            </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n                                    <p class=\"text-black-50\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 10790, "\"", 10833, 4);
            WriteAttributeValue("", 10800, manage, 10800, 4, false);
            WriteAttributeValue("", 10804, ".consolidate.rows.length", 10804, 24, true);
            WriteAttributeValue(" ", 10828, "==", 10829, 3, true);
            WriteAttributeValue(" ", 10831, "0", 10832, 2, true);
            EndWriteAttribute();
            WriteLiteral(">None of the selected ");
            Write(Model.EntityNamePlural);
            WriteLiteral(" has a tag yet.</p>\r\n                                    <label");
            BeginWriteAttribute("for", " for=\"", 10942, "\"", 10968, 2);
            WriteAttributeValue("", 10948, Model.ModalId, 10948, 16, false);
            WriteAttributeValue("", 10964, "-add", 10964, 4, true);
            EndWriteAttribute();
            WriteLiteral(">Add a Tag to all</label>\r\n                                    <ui-select");
            BeginWriteAttribute("id", " id=\"", 11042, "\"", 11067, 2);
            WriteAttributeValue("", 11047, Model.ModalId, 11047, 16, false);
            WriteAttributeValue("", 11063, "-add", 11063, 4, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 11068, "\"", 11102, 2);
            WriteAttributeValue("", 11079, manage, 11079, 4, false);
            WriteAttributeValue("", 11083, ".consolidate.picked", 11083, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("on-select", " on-select=\"", 11103, "\"", 11135, 2);
            WriteAttributeValue("", 11115, manage, 11115, 4, false);
            WriteAttributeValue("", 11119, ".addToAll($item)", 11119, 16, true);
            EndWriteAttribute();
            WriteLiteral(" theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\">\r\n                                        <ui-select-match placeholder=\"Select a Tag\" allow-clear=\"true\">{{$select.selected.Name}}</ui-select-match>\r\n                                        <ui-select-choices");
            BeginWriteAttribute("repeat", " repeat=\"", 11444, "\"", 11493, 7);
            WriteAttributeValue("", 11453, "item", 11453, 4, true);
            WriteAttributeValue(" ", 11457, "in", 11458, 3, true);
            WriteAttributeValue(" ", 11460, sd, 11461, 5, false);
            WriteAttributeValue("", 11466, ".values", 11466, 7, true);
            WriteAttributeValue(" ", 11473, "track", 11474, 6, true);
            WriteAttributeValue(" ", 11479, "by", 11480, 3, true);
            WriteAttributeValue(" ", 11482, "item.TagId", 11483, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("refresh", " refresh=\"", 11494, "\"", 11523, 2);
            WriteAttributeValue("", 11504, sd, 11504, 5, false);
            WriteAttributeValue("", 11509, ".load($select)", 11509, 14, true);
            EndWriteAttribute();
            WriteLiteral(" refresh-delay=\"200\" data-when-scrolled=\"");
            Write(sd);
            WriteLiteral(".loadMore()\">\r\n                                            <span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span>\r\n                                        </ui-select-choices>\r\n                                    </ui-select>\r\n                                    <div class=\"d-flex justify-content-between px-1 mt-3\">\r\n");
WriteAffectedItems(manage + ".items");
WriteSaveButton(manage + ".consolidate", manage + ".saveConsolidate()", manage + ".consolidatePristine()");
            WriteLiteral("                                    </div>\r\n                                </div>\r\n\r\n                                <div");
            BeginWriteAttribute("id", " id=\"", 12301, "\"", 12330, 2);
            WriteAttributeValue("", 12306, Model.ModalId, 12306, 16, false);
            WriteAttributeValue("", 12322, "-grouped", 12322, 8, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\" data-testid=\"manage-tags-grouped\">\r\n                                    <p>\r\n                                        The selected ");
            Write(Model.EntityNamePlural);
            WriteLiteral(" grouped by the tags they have today. Edit a group's tags to change\r\n                                        every item in it.\r\n                                    </p>\r\n                                    <hr />\r\n                                    <div class=\"card mb-3\"");
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 12774, "\"", 12822, 7);
            WriteAttributeValue("", 12786, "grp", 12786, 3, true);
            WriteAttributeValue(" ", 12789, "in", 12790, 3, true);
            WriteAttributeValue(" ", 12792, manage, 12793, 4, false);
            WriteAttributeValue("", 12797, ".grouped", 12797, 8, true);
            WriteAttributeValue(" ", 12805, "track", 12806, 6, true);
            WriteAttributeValue(" ", 12811, "by", 12812, 3, true);
            WriteAttributeValue(" ", 12814, "grp.key", 12815, 8, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <div class=\"card-header clickable collapsed\" data-toggle=\"collapse\" data-target=\"#");
            Write(Model.ModalId);
            WriteLiteral("-group-{{$index}}\" ng-click=\"grp.opened = true\">\r\n                                            <div class=\"card-title mb-0\">\r\n                                                <div class=\"float-right accordion-icon collapseClosed ml-2\"><i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i></div>\r\n                                                <div class=\"float-right accordion-icon collapseOpened ml-2\"><i class=\"fa fa-chevron-down fa-fw fa-w-10\"></i></div>\r\n                                                <span class=\"badge badge-secondary mr-2 mt-1 float-right\">{{grp.items.length}} selected</span>\r\n");
WriteTagBadges("grp.original");
            WriteLiteral("                                            </div>\r\n                                        </div>\r\n                                        <div class=\"collapse\"");
            BeginWriteAttribute("id", " id=\"", 13801, "\"", 13839, 2);
            WriteAttributeValue("", 13806, Model.ModalId, 13806, 16, false);
            WriteAttributeValue("", 13822, "-group-{{$index}}", 13822, 17, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <div class=\"card-body\">\r\n");
WriteTagSelect("grp", "Tags of the group", true);
            WriteLiteral("                                            </div>\r\n                                            <div class=\"card-footer d-flex justify-content-between\">\r\n");
WriteAffectedItems("grp.items");
WriteSaveButton("grp", manage + ".saveSection(grp)", manage + ".sectionPristine(grp)");
            WriteLiteral("                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n\r\n                                <div");
            BeginWriteAttribute("id", " id=\"", 14604, "\"", 14636, 2);
            WriteAttributeValue("", 14609, Model.ModalId, 14609, 16, false);
            WriteAttributeValue("", 14625, "-individual", 14625, 11, true);
            EndWriteAttribute();
            WriteLiteral(" class=\"tab-pane\" data-testid=\"manage-tags-individual\">\r\n                                    <p>Each selected item's own tags.</p>\r\n                                    <hr />\r\n                                    <div class=\"card mb-3\"");
            BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 14871, "\"", 14930, 7);
            WriteAttributeValue("", 14883, "entry", 14883, 5, true);
            WriteAttributeValue(" ", 14888, "in", 14889, 3, true);
            WriteAttributeValue(" ", 14891, manage, 14892, 4, false);
            WriteAttributeValue("", 14896, ".individual", 14896, 11, true);
            WriteAttributeValue(" ", 14907, "track", 14908, 6, true);
            WriteAttributeValue(" ", 14913, "by", 14914, 3, true);
            WriteAttributeValue(" ", 14916, "entry.item.id", 14917, 14, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                        <div class=\"card-header clickable collapsed\" data-toggle=\"collapse\" data-target=\"#");
            Write(Model.ModalId);
            WriteLiteral("-item-{{$index}}\" ng-click=\"entry.opened = true\">\r\n                                            <div class=\"card-title mb-0\">\r\n                                                <div class=\"float-right accordion-icon collapseClosed ml-2\"><i class=\"fa fa-chevron-right fa-fw fa-w-10\"></i></div>\r\n                                                <div class=\"float-right accordion-icon collapseOpened ml-2\"><i class=\"fa fa-chevron-down fa-fw fa-w-10\"></i></div>\r\n                                                <span class=\"mr-2\">{{entry.item.name}}</span>\r\n");
WriteTagBadges("entry.original");
            WriteLiteral("                                            </div>\r\n                                        </div>\r\n                                        <div class=\"collapse\"");
            BeginWriteAttribute("id", " id=\"", 15863, "\"", 15900, 2);
            WriteAttributeValue("", 15868, Model.ModalId, 15868, 16, false);
            WriteAttributeValue("", 15884, "-item-{{$index}}", 15884, 16, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                                            <div class=\"card-body\">\r\n");
WriteTagSelect("entry", "Tags of the item", true);
            WriteLiteral("                                            </div>\r\n                                            <div class=\"card-footer d-flex justify-content-end\">\r\n");
WriteSaveButton("entry", manage + ".saveSection(entry)", manage + ".sectionPristine(entry)");
            WriteLiteral("                                            </div>\r\n                                        </div>\r\n                                    </div>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n                </div>\r\n");
            WriteLiteral("                <div");
            BeginWriteAttribute("ng-if", " ng-if=\"", 16833, "\"", 16863, 4);
WriteAttributeValue("", 16841, manage, 16841, 4, false);
            WriteAttributeValue("", 16845, ".items.length", 16845, 13, true);
            WriteAttributeValue(" ", 16858, "==", 16859, 3, true);
            WriteAttributeValue(" ", 16861, "1", 16862, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    ");
Write(await Html.PartialAsync("Modals/Footers/SaveAndCloseFooter"));
            WriteLiteral("\r\n                </div>\r\n                <div");
            BeginWriteAttribute("ng-if", " ng-if=\"", 16994, "\"", 17024, 4);
WriteAttributeValue("", 17002, manage, 17002, 4, false);
            WriteAttributeValue("", 17006, ".items.length", 17006, 13, true);
            WriteAttributeValue(" ", 17019, "!=", 17020, 3, true);
            WriteAttributeValue(" ", 17022, "1", 17023, 2, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n                    ");
Write(await Html.PartialAsync("Modals/Footers/CloseOrCancelFooter"));
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");

void WriteTagSelect(string section, string label, bool whenOpened = false)
{
    WriteLiteral("        <label class=\"sr-only\">");
              Write(label);
    WriteLiteral("</label>\r\n        <ui-select multiple");
    BeginWriteAttribute("ng-if", " ng-if=\"", 1826, "\"", 1878, 1);
WriteAttributeValue("", 1834, whenOpened ? section + ".opened" : "true", 1834, 44, false);
    EndWriteAttribute();
    BeginWriteAttribute("ng-model", " ng-model=\"", 1879, "\"", 1905, 2);
WriteAttributeValue("", 1890, section, 1890, 10, false);
    WriteAttributeValue("", 1900, ".tags", 1900, 5, true);
    EndWriteAttribute();
    WriteLiteral(" theme=\"bootstrap\" spinner-enabled=\"true\" spinner-class=\"far fa-spin fa-code-commit ui-select-spin\">\r\n            <ui-select-match placeholder=\"Add Tags\">{{$item.Name}}</ui-select-match>\r\n            <ui-select-choices");
    BeginWriteAttribute("repeat", " repeat=\"", 2124, "\"", 2173, 7);
    WriteAttributeValue("", 2133, "item", 2133, 4, true);
    WriteAttributeValue(" ", 2137, "in", 2138, 3, true);
    WriteAttributeValue(" ", 2140, sd, 2141, 5, false);
    WriteAttributeValue("", 2146, ".values", 2146, 7, true);
    WriteAttributeValue(" ", 2153, "track", 2154, 6, true);
    WriteAttributeValue(" ", 2159, "by", 2160, 3, true);
    WriteAttributeValue(" ", 2162, "item.TagId", 2163, 11, true);
    EndWriteAttribute();
    BeginWriteAttribute("refresh", " refresh=\"", 2174, "\"", 2203, 2);
    WriteAttributeValue("", 2184, sd, 2184, 5, false);
    WriteAttributeValue("", 2189, ".load($select)", 2189, 14, true);
    EndWriteAttribute();
    WriteLiteral(" refresh-delay=\"200\" data-when-scrolled=\"");
                                               Write(sd);
    WriteLiteral(".loadMore()\">\r\n                <span ng-bind-html=\"item.Name | highlightHtmlSafe: $select.search\" ng-attr-title=\"{{item.Description}}\" class=\"ui-select-longwords\"></span>\r\n            </ui-select-choices>\r\n        </ui-select>\r\n");
}

void WriteTagBadges(string tags)
{
    WriteLiteral("        <span class=\"badge badge-info mr-1\"");
    BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 2567, "\"", 2610, 6);
    WriteAttributeValue("", 2579, "tag", 2579, 3, true);
    WriteAttributeValue(" ", 2582, "in", 2583, 3, true);
    WriteAttributeValue(" ", 2585, tags, 2586, 5, false);
    WriteAttributeValue(" ", 2591, "track", 2592, 6, true);
    WriteAttributeValue(" ", 2597, "by", 2598, 3, true);
    WriteAttributeValue(" ", 2600, "tag.TagId", 2601, 10, true);
    EndWriteAttribute();
    WriteLiteral(">{{tag.Name}}</span>\r\n        <span class=\"text-black-50\"");
    BeginWriteAttribute("ng-if", " ng-if=\"", 2668, "\"", 2691, 3);
    WriteAttributeValue("", 2676, "!", 2676, 1, true);
    WriteAttributeValue("", 2677, tags, 2677, 7, false);
    WriteAttributeValue("", 2684, ".length", 2684, 7, true);
    EndWriteAttribute();
    WriteLiteral("><i class=\"far fa-fw fa-hashtag\"></i> No tags</span>\r\n");
}

void WriteAffectedItems(string items)
{
    WriteLiteral("        <div class=\"flex-grow-1 overflow-hidden\" data-testid=\"manage-tags-affected\">\r\n            {{");
Write(items);
    WriteLiteral(".length}} affected ");
        Write(Model.EntityNamePlural);
    WriteLiteral("<br />\r\n            <span class=\"expandOnHover\">\r\n");
                if (string.IsNullOrEmpty(Model.ItemHref))
                {
    WriteLiteral("                    <span class=\"badge badge-secondary mr-1\"");
    BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 3284, "\"", 3327, 6);
    WriteAttributeValue("", 3296, "item", 3296, 4, true);
    WriteAttributeValue(" ", 3300, "in", 3301, 3, true);
    WriteAttributeValue(" ", 3303, items, 3304, 6, false);
    WriteAttributeValue(" ", 3310, "track", 3311, 6, true);
    WriteAttributeValue(" ", 3316, "by", 3317, 3, true);
    WriteAttributeValue(" ", 3319, "item.id", 3320, 8, true);
    EndWriteAttribute();
    WriteLiteral(">{{item.name}}</span>\r\n");
                }
                else
                {
    WriteLiteral("                    <a class=\"badge badge-secondary mr-1\" target=\"_blank\" rel=\"noopener\"");
    BeginWriteAttribute("ng-repeat", " ng-repeat=\"", 3499, "\"", 3542, 6);
    WriteAttributeValue("", 3511, "item", 3511, 4, true);
    WriteAttributeValue(" ", 3515, "in", 3516, 3, true);
    WriteAttributeValue(" ", 3518, items, 3519, 6, false);
    WriteAttributeValue(" ", 3525, "track", 3526, 6, true);
    WriteAttributeValue(" ", 3531, "by", 3532, 3, true);
    WriteAttributeValue(" ", 3534, "item.id", 3535, 8, true);
    EndWriteAttribute();
    BeginWriteAttribute("ng-href", " ng-href=\"", 3543, "\"", 3568, 1);
WriteAttributeValue("", 3553, Model.ItemHref, 3553, 15, false);
    EndWriteAttribute();
    WriteLiteral(">{{item.name}}</a>\r\n");
                }
    WriteLiteral("            </span>\r\n        </div>\r\n");
}

void WriteSaveButton(string section, string ngClick, string pristine)
{
    WriteLiteral("        <div class=\"ml-2\">\r\n            <button type=\"button\" class=\"btn text-nowrap\" data-testid=\"manage-tags-save-section\"");
    BeginWriteAttribute("ng-class", "\r\n                    ng-class=\"", 3971, "\"", 4080, 10);
    WriteAttributeValue("", 4003, "{\'btn-success\':", 4003, 15, true);
    WriteAttributeValue(" ", 4018, section, 4019, 10, false);
    WriteAttributeValue("", 4029, ".status", 4029, 7, true);
    WriteAttributeValue(" ", 4036, "!=", 4037, 3, true);
    WriteAttributeValue(" ", 4039, "3,", 4040, 3, true);
    WriteAttributeValue(" ", 4042, "\'btn-danger\':", 4043, 14, true);
    WriteAttributeValue(" ", 4056, section, 4057, 10, false);
    WriteAttributeValue("", 4067, ".status", 4067, 7, true);
    WriteAttributeValue(" ", 4074, "==", 4075, 3, true);
    WriteAttributeValue(" ", 4077, "3}", 4078, 3, true);
    EndWriteAttribute();
    BeginWriteAttribute("ng-disabled", "\r\n                    ng-disabled=\"", 4081, "\"", 4151, 6);
    WriteAttributeValue("", 4116, section, 4116, 10, false);
    WriteAttributeValue("", 4126, ".status", 4126, 7, true);
    WriteAttributeValue(" ", 4133, "==", 4134, 3, true);
    WriteAttributeValue(" ", 4136, "1", 4137, 2, true);
    WriteAttributeValue(" ", 4138, "||", 4139, 3, true);
    WriteAttributeValue(" ", 4141, pristine, 4142, 9, false);
    EndWriteAttribute();
    BeginWriteAttribute("ng-click", " ng-click=\"", 4152, "\"", 4171, 1);
WriteAttributeValue("", 4163, ngClick, 4163, 8, false);
    EndWriteAttribute();
    WriteLiteral(">\r\n                <span");
    BeginWriteAttribute("ng-show", " ng-show=\"", 4196, "\"", 4224, 3);
    WriteAttributeValue("", 4206, "!", 4206, 1, true);
WriteAttributeValue("", 4207, section, 4207, 10, false);
    WriteAttributeValue("", 4217, ".status", 4217, 7, true);
    EndWriteAttribute();
    WriteLiteral("><i class=\"fas fa-fw fa-check\"></i> Save</span>\r\n                <span");
    BeginWriteAttribute("ng-show", " ng-show=\"", 4295, "\"", 4327, 4);
WriteAttributeValue("", 4305, section, 4305, 10, false);
    WriteAttributeValue("", 4315, ".status", 4315, 7, true);
    WriteAttributeValue(" ", 4322, "==", 4323, 3, true);
    WriteAttributeValue(" ", 4325, "1", 4326, 2, true);
    EndWriteAttribute();
    WriteLiteral("><i class=\"far fa-fw fa-spin fa-code-commit\"></i> Saving...</span>\r\n                <span");
    BeginWriteAttribute("ng-show", " ng-show=\"", 4417, "\"", 4449, 4);
WriteAttributeValue("", 4427, section, 4427, 10, false);
    WriteAttributeValue("", 4437, ".status", 4437, 7, true);
    WriteAttributeValue(" ", 4444, "==", 4445, 3, true);
    WriteAttributeValue(" ", 4447, "2", 4448, 2, true);
    EndWriteAttribute();
    WriteLiteral("><i class=\"fas fa-fw fa-check\"></i> Saved!</span>\r\n                <span");
    BeginWriteAttribute("ng-show", " ng-show=\"", 4522, "\"", 4554, 4);
WriteAttributeValue("", 4532, section, 4532, 10, false);
    WriteAttributeValue("", 4542, ".status", 4542, 7, true);
    WriteAttributeValue(" ", 4549, "==", 4550, 3, true);
    WriteAttributeValue(" ", 4552, "3", 4553, 2, true);
    EndWriteAttribute();
    WriteLiteral("><i class=\"far fa-fw fa-triangle-exclamation\"></i> Error!</span>\r\n            </button>\r\n        </div>\r\n");
}
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
