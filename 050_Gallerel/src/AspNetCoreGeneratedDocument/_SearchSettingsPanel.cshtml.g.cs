#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    #nullable restore
    [global::Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Parts/_SearchSettingsPanel.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Parts__SearchSettingsPanel : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Parts.SearchSettingsPart>
    {
        #line hidden
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"

    var ngSettings = this.Model.NgSettings;
    var idPrefix = this.Model.IdPrefix;
    var testIdPrefix = this.Model.TestIdPrefix;

#line default
#line hidden
#nullable disable
            WriteLiteral("<div class=\"n-search-settings border bg-light px-3 py-2 ng-hide\"");
            BeginWriteAttribute("id", " id=\"", 1021, "\"", 1039, 2);
#nullable restore
#line (3,59)-(3,70) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1026, idPrefix, 1026, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1031, "Settings", 1031, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-show", " ng-show=\"", 1040, "\"", 1063, 1);
#nullable restore
#line (3,92)-(3,109) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1050, Model.NgShow, 1050, 13, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-init", " ng-init=\"", 1064, "\"", 1098, 3);
            WriteAttributeValue("", 1074, "picker", 1074, 6, true);
            WriteAttributeValue(" ", 1080, "=", 1081, 2, true);
            WriteAttributeValue(" ", 1082, Model.NgPicker, 1083, 15, false);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (4,34)-(4,51) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-settings\">\r\n    <div class=\"n-search-settings-grid\">\r\n        <div class=\"n-search-settings-heading\"");
            BeginWriteAttribute("id", " id=\"", 1221, "\"", 1242, 2);
#nullable restore
#line (6,48)-(6,59) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1226, idPrefix, 1226, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1231, "FindHeading", 1231, 11, true);
            EndWriteAttribute();
            WriteLiteral(">Find</div>\r\n        <div class=\"n-search-settings-options\" role=\"group\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 1315, "\"", 1349, 2);
#nullable restore
#line (7,63)-(7,74) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1333, idPrefix, 1333, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1338, "FindHeading", 1338, 11, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 1527, "\"", 1542, 2);
#nullable restore
#line (9,106)-(9,117) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1532, idPrefix, 1532, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1537, "Regex", 1537, 5, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 1543, "\"", 1564, 2);
#nullable restore
#line (9,137)-(9,149) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1554, ngSettings, 1554, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1558, ".regex", 1558, 6, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 1565, "\"", 1592, 1);
#nullable restore
#line (9,169)-(9,181) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1577, Model.NgChange, 1577, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (9,199)-(9,216) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-regex\" />\r\n                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 1677, "\"", 1693, 2);
#nullable restore
#line (10,54)-(10,65) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 1683, idPrefix, 1683, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 1688, "Regex", 1688, 5, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The text is a regular expression (.NET syntax), for example INT\\d{4}. A regular expression matches upper and lower case exactly; write (?i) in it to ignore case.\">Regular expression</label>\r\n            </div>\r\n            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 2087, "\"", 2106, 2);
#nullable restore
#line (12,106)-(12,117) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2092, idPrefix, 2092, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2097, "WholeWord", 2097, 9, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 2107, "\"", 2132, 2);
#nullable restore
#line (12,146)-(12,158) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2118, ngSettings, 2118, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2122, ".wholeWord", 2122, 10, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 2133, "\"", 2160, 1);
#nullable restore
#line (12,169)-(12,181) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2145, Model.NgChange, 2145, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 2161, "\"", 2185, 2);
#nullable restore
#line (12,192)-(12,204) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2175, ngSettings, 2175, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2179, ".regex", 2179, 6, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (12,217)-(12,234) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-whole-word\" />\r\n                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 2275, "\"", 2295, 2);
#nullable restore
#line (13,54)-(13,65) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2281, idPrefix, 2281, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2286, "WholeWord", 2286, 9, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Letters, digits and _ count as word characters: Order does not match OrderNumber or Order_Id. Not used with a regular expression.\">Whole word</label>\r\n            </div>\r\n            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 2649, "\"", 2668, 2);
#nullable restore
#line (15,106)-(15,117) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2654, idPrefix, 2654, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2659, "MatchCase", 2659, 9, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 2669, "\"", 2694, 2);
#nullable restore
#line (15,148)-(15,160) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2680, ngSettings, 2680, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2684, ".matchCase", 2684, 10, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 2695, "\"", 2722, 1);
#nullable restore
#line (15,171)-(15,183) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2707, Model.NgChange, 2707, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 2723, "\"", 2747, 2);
#nullable restore
#line (15,194)-(15,206) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2737, ngSettings, 2737, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2741, ".regex", 2741, 6, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (15,219)-(15,236) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-match-case\" />\r\n                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 2837, "\"", 2857, 2);
#nullable restore
#line (16,54)-(16,65) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 2843, idPrefix, 2843, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 2848, "MatchCase", 2848, 9, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Only occurrences with the same upper and lower case. A regular expression matches upper and lower case exactly; write (?i) in it to ignore case.\">Match case</label>\r\n            </div>\r\n        </div>\r\n");
#nullable restore
#line 19 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
         if (Model.ShowSearchIn)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"n-search-settings-heading\"");
            BeginWriteAttribute("id", " id=\"", 3163, "\"", 3188, 2);
#nullable restore
#line (21,52)-(21,63) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3168, idPrefix, 3168, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3173, "SearchInHeading", 3173, 15, true);
            EndWriteAttribute();
            WriteLiteral(">Search in</div>\r\n            <div class=\"n-search-settings-options\" role=\"group\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 3270, "\"", 3308, 2);
#nullable restore
#line (22,67)-(22,78) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3288, idPrefix, 3288, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3293, "SearchInHeading", 3293, 15, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (22,140)-(22,157) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-search-in\">\r\n                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 3526, "\"", 3541, 2);
#nullable restore
#line (24,110)-(24,121) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3531, idPrefix, 3531, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3536, "Names", 3536, 5, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 3542, "\"", 3569, 2);
#nullable restore
#line (24,141)-(24,153) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3553, ngSettings, 3553, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3557, ".searchNames", 3557, 12, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 3570, "\"", 3597, 1);
#nullable restore
#line (24,173)-(24,185) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3582, Model.NgChange, 3582, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (24,203)-(24,220) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-names\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 3686, "\"", 3702, 2);
#nullable restore
#line (25,58)-(25,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3692, idPrefix, 3692, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3697, "Names", 3697, 5, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The title or name of an item\">Titles / Names</label>\r\n                </div>\r\n                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 3971, "\"", 3993, 2);
#nullable restore
#line (27,110)-(27,121) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 3976, idPrefix, 3976, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 3981, "Descriptions", 3981, 12, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 3994, "\"", 4028, 2);
#nullable restore
#line (27,141)-(27,153) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4005, ngSettings, 4005, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4009, ".searchDescriptions", 4009, 19, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 4029, "\"", 4056, 1);
#nullable restore
#line (27,176)-(27,188) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4041, Model.NgChange, 4041, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (27,206)-(27,223) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-descriptions\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 4152, "\"", 4175, 2);
#nullable restore
#line (28,58)-(28,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4158, idPrefix, 4158, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4163, "Descriptions", 4163, 12, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The description of an item\">Descriptions</label>\r\n                </div>\r\n                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 4440, "\"", 4458, 2);
#nullable restore
#line (30,110)-(30,121) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4445, idPrefix, 4445, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4450, "Metadata", 4450, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 4459, "\"", 4489, 2);
#nullable restore
#line (30,141)-(30,153) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4470, ngSettings, 4470, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4474, ".searchMetadata", 4474, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 4490, "\"", 4517, 1);
#nullable restore
#line (30,172)-(30,184) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4502, Model.NgChange, 4502, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (30,202)-(30,219) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-metadata\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 4609, "\"", 4628, 2);
#nullable restore
#line (31,58)-(31,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4615, idPrefix, 4615, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4620, "Metadata", 4620, 8, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The Custom Metadata and Custom Field values of an item\">Custom Metadata</label>\r\n                </div>\r\n                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 4924, "\"", 4938, 2);
#nullable restore
#line (33,110)-(33,121) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4929, idPrefix, 4929, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4934, "Tags", 4934, 4, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 4939, "\"", 4965, 2);
#nullable restore
#line (33,137)-(33,149) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4950, ngSettings, 4950, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4954, ".searchTags", 4954, 11, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 4966, "\"", 4993, 1);
#nullable restore
#line (33,162)-(33,174) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 4978, Model.NgChange, 4978, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (33,192)-(33,209) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-tags\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 5081, "\"", 5096, 2);
#nullable restore
#line (34,58)-(34,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 5087, idPrefix, 5087, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5092, "Tags", 5092, 4, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The Tags of an item\">Tags</label>\r\n                </div>\r\n");
#nullable restore
#line 36 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
                 if (Model.ShowArticleContent)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"n-search-settings-nested\">\r\n                        <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                            <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 5619, "\"", 5636, 2);
#nullable restore
#line (39,128)-(39,139) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 5624, idPrefix, 5624, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5629, "Content", 5629, 7, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 5637, "\"", 5666, 2);
#nullable restore
#line (39,159)-(39,171) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 5648, ngSettings, 5648, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5652, ".searchContent", 5652, 14, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 5667, "\"", 5694, 1);
#nullable restore
#line (39,194)-(39,206) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 5679, Model.NgChange, 5679, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (39,224)-(39,241) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-content\" />\r\n                            <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 5793, "\"", 5811, 2);
#nullable restore
#line (40,66)-(40,77) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 5799, idPrefix, 5799, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5804, "Content", 5804, 7, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The content of Articles, Snippets, Templates and Document Profiles, including the sections of profile-based Articles\">Article content</label>\r\n                        </div>\r\n                        <div class=\"n-search-settings-options n-search-settings-sub\" role=\"group\" aria-label=\"In Article content, match inside\" data-testid=\"");
            Write(
#nullable restore
#line (42,205)-(42,222) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-elements\">\r\n                            <span class=\"text-muted n-search-settings-sub-label\">match inside:</span>\r\n                            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 6481, "\"", 6496, 2);
#nullable restore
#line (44,132)-(44,143) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 6486, idPrefix, 6486, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6491, "Icons", 6491, 5, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 6497, "\"", 6525, 2);
#nullable restore
#line (44,152)-(44,164) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 6508, ngSettings, 6508, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6512, ".includeIcons", 6512, 13, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 6526, "\"", 6553, 1);
#nullable restore
#line (44,183)-(44,195) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 6538, Model.NgChange, 6538, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 6554, "\"", 6587, 3);
            WriteAttributeValue("", 6568, "!", 6568, 1, true);
#nullable restore
#line (44,206)-(44,218) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 6569, ngSettings, 6569, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6573, ".searchContent", 6573, 14, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (44,231)-(44,248) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-include-icons\" />\r\n                                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 6696, "\"", 6712, 2);
#nullable restore
#line (45,70)-(45,81) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 6702, idPrefix, 6702, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 6707, "Icons", 6707, 5, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Icon shortcodes such as :fa-link: and {ndx}/ icon tokens: searching 'link' finds the fa-link icon\">Icons</label>\r\n                            </div>\r\n                            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 7077, "\"", 7093, 2);
#nullable restore
#line (47,132)-(47,143) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7082, idPrefix, 7082, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7087, "Images", 7087, 6, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 7094, "\"", 7123, 2);
#nullable restore
#line (47,153)-(47,165) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7105, ngSettings, 7105, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7109, ".includeImages", 7109, 14, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 7124, "\"", 7151, 1);
#nullable restore
#line (47,185)-(47,197) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7136, Model.NgChange, 7136, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 7152, "\"", 7185, 3);
            WriteAttributeValue("", 7166, "!", 7166, 1, true);
#nullable restore
#line (47,208)-(47,220) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7167, ngSettings, 7167, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7171, ".searchContent", 7171, 14, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (47,233)-(47,250) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-include-images\" />\r\n                                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 7295, "\"", 7312, 2);
#nullable restore
#line (48,70)-(48,81) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7301, idPrefix, 7301, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7306, "Images", 7306, 6, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The alternative text, the name and the Title of images\">Images</label>\r\n                            </div>\r\n                            <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                                <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 7635, "\"", 7650, 2);
#nullable restore
#line (50,132)-(50,143) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7640, idPrefix, 7640, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7645, "Files", 7645, 5, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 7651, "\"", 7679, 2);
#nullable restore
#line (50,151)-(50,163) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7662, ngSettings, 7662, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7666, ".includeFiles", 7666, 13, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 7680, "\"", 7707, 1);
#nullable restore
#line (50,181)-(50,193) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7692, Model.NgChange, 7692, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            BeginWriteAttribute("ng-disabled", " ng-disabled=\"", 7708, "\"", 7741, 3);
            WriteAttributeValue("", 7722, "!", 7722, 1, true);
#nullable restore
#line (50,204)-(50,216) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7723, ngSettings, 7723, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7727, ".searchContent", 7727, 14, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (50,229)-(50,246) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-include-files\" />\r\n                                <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 7850, "\"", 7866, 2);
#nullable restore
#line (51,70)-(51,81) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 7856, idPrefix, 7856, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 7861, "Files", 7861, 5, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"The label, the name and the Title of links to files\">Files</label>\r\n                            </div>\r\n                        </div>\r\n                    </div>\r\n");
#nullable restore
#line 55 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line 57 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 58 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
         if (Model.ShowIncludeDeleted || Model.ShowExcludeDefaults)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"n-search-settings-heading\"");
            BeginWriteAttribute("id", " id=\"", 8219, "\"", 8243, 2);
#nullable restore
#line (60,52)-(60,63) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 8224, idPrefix, 8224, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 8229, "IncludeHeading", 8229, 14, true);
            EndWriteAttribute();
            WriteLiteral(">Include/Exclude</div>\r\n            <div class=\"n-search-settings-options\" role=\"group\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 8331, "\"", 8368, 2);
#nullable restore
#line (61,67)-(61,78) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 8349, idPrefix, 8349, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 8354, "IncludeHeading", 8354, 14, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n");
#nullable restore
#line 63 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
                 if (Model.ShowIncludeDeleted)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                        <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 8629, "\"", 8653, 2);
#nullable restore
#line (65,114)-(65,125) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 8634, idPrefix, 8634, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 8639, "IncludeDeleted", 8639, 14, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 8654, "\"", 8684, 2);
#nullable restore
#line (65,145)-(65,157) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 8665, ngSettings, 8665, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 8669, ".includeDeleted", 8669, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 8685, "\"", 8712, 1);
#nullable restore
#line (65,177)-(65,189) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 8697, Model.NgChange, 8697, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (65,207)-(65,224) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-include-deleted\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 8815, "\"", 8840, 2);
#nullable restore
#line (66,58)-(66,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 8821, idPrefix, 8821, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 8826, "IncludeDeleted", 8826, 14, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Also find deleted items\">Include Deleted</label>\r\n                    </div>\r\n");
#nullable restore
#line 68 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 69 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
                 if (Model.ShowExcludeDefaults)
                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                    <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                        <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 9336, "\"", 9361, 2);
#nullable restore
#line (71,114)-(71,125) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 9341, idPrefix, 9341, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9346, "ExcludeDefaults", 9346, 15, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 9362, "\"", 9393, 2);
#nullable restore
#line (71,146)-(71,158) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 9373, ngSettings, 9373, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9377, ".excludeDefaults", 9377, 16, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 9394, "\"", 9421, 1);
#nullable restore
#line (71,179)-(71,191) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 9406, Model.NgChange, 9406, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (71,209)-(71,226) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-exclude-defaults\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 9525, "\"", 9551, 2);
#nullable restore
#line (72,58)-(72,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 9531, idPrefix, 9531, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9536, "ExcludeDefaults", 9536, 15, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Leaves out what Gallerel ships and you cannot or should not change: the Articles, Snippets, Templates and Document Profiles shipped by Gallerel, the system Stylesheets, the built-in Component Types, the Admin Log View, the Administrators Role and the Message Type Unknown. Untick it to find them too.\">Exclude Gallerel Defaults</label>\r\n                    </div>\r\n");
#nullable restore
#line 74 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
                }

#line default
#line hidden
#nullable disable
            WriteLiteral("            </div>\r\n");
#nullable restore
#line 76 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 77 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
         if (Model.ShowResultParts)
        {

#line default
#line hidden
#nullable disable
            WriteLiteral("            <div class=\"n-search-settings-heading\"");
            BeginWriteAttribute("id", " id=\"", 10183, "\"", 10204, 2);
#nullable restore
#line (79,52)-(79,63) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 10188, idPrefix, 10188, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10193, "ShowHeading", 10193, 11, true);
            EndWriteAttribute();
            WriteLiteral(">Show</div>\r\n            <div class=\"n-search-settings-options\" role=\"group\"");
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 10281, "\"", 10315, 2);
#nullable restore
#line (80,67)-(80,78) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 10299, idPrefix, 10299, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10304, "ShowHeading", 10304, 11, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (80,129)-(80,146) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-show\">\r\n                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 10528, "\"", 10554, 2);
#nullable restore
#line (82,110)-(82,121) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 10533, idPrefix, 10533, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10538, "ShowDescriptions", 10538, 16, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 10555, "\"", 10587, 2);
#nullable restore
#line (82,145)-(82,157) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 10566, ngSettings, 10566, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10570, ".showDescriptions", 10570, 17, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 10588, "\"", 10615, 1);
#nullable restore
#line (82,180)-(82,192) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 10600, Model.NgChange, 10600, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (82,210)-(82,227) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-show-descriptions\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 10716, "\"", 10743, 2);
#nullable restore
#line (83,58)-(83,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 10722, idPrefix, 10722, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10727, "ShowDescriptions", 10727, 16, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Show the description of every item that is found, also when descriptions are not searched\">Descriptions</label>\r\n                </div>\r\n                <div class=\"custom-control custom-checkbox custom-success-checkbox-light\">\r\n                    <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 11071, "\"", 11089, 2);
#nullable restore
#line (85,110)-(85,121) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 11076, idPrefix, 11076, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11081, "ShowTags", 11081, 8, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-model", " ng-model=\"", 11090, "\"", 11114, 2);
#nullable restore
#line (85,137)-(85,149) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 11101, ngSettings, 11101, 4, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11105, ".showTags", 11105, 9, true);
            EndWriteAttribute();
            BeginWriteAttribute("ng-change", " ng-change=\"", 11115, "\"", 11142, 1);
#nullable restore
#line (85,162)-(85,174) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 11127, Model.NgChange, 11127, 15, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"");
            Write(
#nullable restore
#line (85,192)-(85,209) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-show-tags\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 11235, "\"", 11254, 2);
#nullable restore
#line (86,58)-(86,69) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 11241, idPrefix, 11241, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11246, "ShowTags", 11246, 8, true);
            EndWriteAttribute();
            WriteLiteral(" title=\"Show the Tags of every item that is found, also when Tags are not searched\">Tags</label>\r\n                </div>\r\n            </div>\r\n");
#nullable restore
#line 89 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
        }

#line default
#line hidden
#nullable disable
            WriteLiteral("        <div class=\"n-search-settings-heading n-search-settings-kinds-heading\"");
            BeginWriteAttribute("id", " id=\"", 11610, "\"", 11632, 2);
#nullable restore
#line (90,100)-(90,111) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 11615, idPrefix, 11615, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11620, "KindsHeading", 11620, 12, true);
            EndWriteAttribute();
            WriteLiteral(">\r\n            <span>");
            Write(
#nullable restore
#line (91,19)-(91,36) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
this.Model.KindsLabel

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("</span>\r\n            <span class=\"n-search-settings-count-narrow\" aria-hidden=\"true\">{{picker.summary()}}</span>\r\n        </div>\r\n        <div class=\"n-search-settings-kinds\"");
            BeginWriteAttribute("id", " id=\"", 11845, "\"", 11864, 2);
#nullable restore
#line (93,47)-(93,58) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 11850, idPrefix, 11850, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11855, "KindsHost", 11855, 9, true);
            EndWriteAttribute();
            WriteLiteral(" n-search-kinds-keys data-testid=\"");
            Write(
#nullable restore
#line (93,101)-(93,118) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-kinds\">\r\n            <ui-select multiple theme=\"nSearchKinds\" ng-model=\"picker.model\" on-select=\"picker.toggle($item)\"\r\n                       close-on-select=\"false\" remove-selected=\"false\" reset-search-input=\"false\">\r\n                <ui-select-match placeholder=\"Type to find a kind...\"><div>{{$item.Name}}</div></ui-select-match>\r\n                <ui-select-choices repeat=\"kind in picker.kinds | filter: { Name: $select.search } track by kind.Key\" group-by=\"'Group'\">\r\n                    <div class=\"custom-control custom-checkbox custom-success-checkbox-light n-search-kind-row\">\r\n                        <input type=\"checkbox\" autocomplete=\"off\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 12589, "\"", 12616, 2);
#nullable restore
#line (98,30)-(98,41) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 12594, idPrefix, 12594, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 12599, "Kind-{{kind.Key}}", 12599, 17, true);
            EndWriteAttribute();
            WriteLiteral(" tabindex=\"-1\" ng-checked=\"picker.isSearched(kind)\" data-testid=\"");
            Write(
#nullable restore
#line (98,123)-(98,140) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
 testIdPrefix

#line default
#line hidden
#nullable disable
            );
            WriteLiteral("-kind-{{kind.Key}}\" />\r\n                        <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 12772, "\"", 12800, 2);
#nullable restore
#line (99,60)-(99,71) 1 "/Views/Shared/Parts/_SearchSettingsPanel.cshtml"
WriteAttributeValue("", 12778, idPrefix, 12778, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 12783, "Kind-{{kind.Key}}", 12783, 17, true);
            EndWriteAttribute();
            WriteLiteral(">{{kind.Name}}</label>\r\n                    </div>\r\n                </ui-select-choices>\r\n            </ui-select>\r\n            <span class=\"text-muted text-nowrap n-search-settings-count\" data-testid=\"search-kinds-summary\">{{picker.summary()}}</span>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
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
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Parts.SearchSettingsPart> Html { get; private set; } = default!;
    }
}
#pragma warning restore 1591
