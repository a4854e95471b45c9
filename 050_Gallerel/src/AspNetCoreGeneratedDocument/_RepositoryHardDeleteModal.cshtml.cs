/*
 * Renders the confirmation dialog for permanently deleting records that are already marked
 * deleted, as a page whose model is RepositoryHardDeleteModal. ExecuteAsync first turns ApiRoute,
 * EntityName and EntityNamePlural into flags and wording. It then writes one HTML tree in which
 * AngularJS, through repositoryHardDeleteModalController and the object named by Model.JSManager,
 * supplies everything counted: the ids, the refused items, the purged and detached children, the
 * effect counts, the views and the BPMs. The server decides which text, tabs and table rows exist.
 * The client decides which of them are visible, using state.step, state.impact, canPurge(),
 * effect(...) and the lists on state. Every element id is built from ModalId, so tab links, panes,
 * the label and the checkbox only match while that one value is used throughout.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using global::System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Mvc;
    using global::Microsoft.AspNetCore.Mvc.Rendering;
    using global::Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.WebClientCore;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Services;
    
    #line 1 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/_ViewImports.cshtml"
    using Microsoft.AspNetCore.Mvc.TagHelpers;
    
    #line default
    #line hidden
    
    #line 1 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 2 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore.Extensions;
    
    #line default
    #line hidden
    
    #line 3 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 4 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 5 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 6 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore.Models.Modals;
    
    #line default
    #line hidden
    
    #line 7 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore.Models.Panels;
    
    #line default
    #line hidden
    
    #line 8 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 9 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 11 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using WebOptimizer;
    
    #line default
    #line hidden
    
    #line 12 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using static Gallerel.WebClientCore.Extensions.AngularSafeHtml;
    
    #line default
    #line hidden
    
    #line 13 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 14 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore;
    
    #line default
    #line hidden
    
    #line 15 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 16 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore.Extensions;
    
    #line default
    #line hidden
    
    #line 17 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore.Models;
    
    #line default
    #line hidden
    
    #line 18 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 19 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 20 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using Gallerel.WebClientCore.Services;
    
    #line default
    #line hidden
    
    #line 21 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 22 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 1 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 2 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using System.Security.Cryptography.X509Certificates;
    
    #line default
    #line hidden
    
    #line 3 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 4 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    
    #line default
    #line hidden
    
    #line 5 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
    using System;
    
    #line default
    #line hidden
    
    /// <summary>
    /// The Identifier metadata is the view path under which the page is found at run time.
    /// CreateNewOnMetadataUpdate makes a fresh type stand in for this one when the page is updated
    /// while the application runs, instead of patching it in place.
    /// </summary>
    [Microsoft.AspNetCore.Razor.Hosting.RazorCompiledItemMetadataAttribute("Identifier", "/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml")]
    [global::System.Runtime.CompilerServices.CreateNewOnMetadataUpdateAttribute]
    internal sealed class Views_Shared_Modals__RepositoryHardDeleteModal : global::Microsoft.AspNetCore.Mvc.Razor.RazorPage<Gallerel.WebClientCore.Models.Modals.RepositoryHardDeleteModal>
    {
        #pragma warning disable 1998
        /// <summary>
        /// Writes the whole dialog in one pass, from top to bottom. There is no await between the
        /// writes except the three PartialAsync calls, so their output lands exactly where they
        /// stand in the markup. The model is read only at the start and in a few Write calls;
        /// nothing on the server changes after rendering, and all later changes come from the
        /// AngularJS scope.
        /// </summary>
        public override async global::System.Threading.Tasks.Task ExecuteAsync()
        {
#nullable restore
#line 1 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"

    // This one id is the prefix of every element id in the dialog: the modal itself, "{id}Label",
    // "{id}-impact-tab", "{id}-views-tab", "{id}-bpms-tab" and "{id}Acknowledge". Two dialogs on
    // one page with the same ModalId would have clashing tab targets and checkbox labels.
    string id = Model.ModalId;
    // The plural form is used in the running text, for example "A Log View that filtered only on
    // these ...". It is also the plural argument of the counted wording for the selection.
    string plural = Model.EntityNamePlural;
    // Only the "Systems" and "Services" routes own child records that are either removed with them
    // or detached from them. Every other route skips the sentence about children, while the purged
    // and detached lists remain in the markup for the client to show.
    bool ownsChildren = Model.ApiRoute is "Systems" or "Services";
    bool isSystem = Model.ApiRoute == "Systems";
    // Systems own Services and Contracts, and Services own only Contracts. So with ApiRoute
    // "Systems" the plural is "Services and Contracts" and the singular is "Service or Contract";
    // with "Services" they are "Contracts" and "Contract". For any other route these strings still
    // get the Contract forms, but the only text that uses them is in the purged and detached
    // headings.
    string children = isSystem ? "Services and Contracts" : "Contracts";
    string child = isSystem ? "Service or Contract" : "Contract";
    // Message Types and End Points carry Log Points. For these two routes the warning speaks of
    // Log Points, Metrics and Transport Contracts that are left empty, and the BPM tab link is not
    // written. isMessageType then splits the wording once more for the effects that only Message
    // Types have.
    bool purgesLogPoints = Model.ApiRoute is "MessageTypes" or "EndPoints";
    bool isMessageType = Model.ApiRoute == "MessageTypes";
    // Picks the article from the upper-cased first letter of EntityName, which is looked up among
    // the five vowels A, E, I, O and U. For example, "End Point" starts with E and gives "an End
    // Point", while "Message Type" gives "a Message Type" and "System" gives "a System". Only the
    // first letter is checked, and the check is per letter, not per sound. A null EntityName
    // throws inside FirstOrDefault before any markup is written.
    string anEntity = $"{(("AEIOU".IndexOf(char.ToUpperInvariant(Model.EntityName.FirstOrDefault())) >= 0) ? "an " : "a ")}{Model.EntityName}";
    (string Action, string Entity, string Icon, string What)[] effects =
    {
        ("Removed", "TransportContracts", "far fa-fw fa-file-contract", "Transport Contracts, with their End Point and Message Type links (the End Points and Message Types stay)"),
        ("Detached", "TransportContracts", "far fa-fw fa-link-slash", "Transport Contracts a remaining Contract still uses: they stay and lose the Service"),
        ("Removed", "ServiceRelations", "far fa-fw fa-arrow-right-arrow-left", "Service relations"),
        ("Removed", "BpmServices", "far fa-fw fa-diagram-project", "Services taken out of BPMs (the lanes and phases stay, see the BPMs tab)"),
        ("Removed", "BpmConnectors", "far fa-fw fa-arrow-right-long", "BPM connectors from or to those Services"),
        ("Removed", "IntegrationLandscapes", "far fa-fw fa-map", "Integration Landscapes"),
        ("Removed", "IntegrationLinks", "far fa-fw fa-link", "Integration links (the other side stays)"),
        ("Removed", "ResourceLinks", "far fa-fw fa-link", "Resource links (the Resources stay)"),
        ("Removed", "ViewFilters", "far fa-fw fa-rectangle-list", "Log and Monitor View filter rows (see the Views tab)"),
        ("Removed", "CustomMetadata", "far fa-fw fa-tags", "Custom Metadata values"),
        ("Removed", "ArticleLinks", "far fa-fw fa-book", "Article links (the Articles stay)"),
        ("Removed", "C4Suppressions", "far fa-fw fa-bell-slash", "C4 assistance suppressions"),
        ("Unbound", "C4Nodes", "far fa-fw fa-diagram-project", "C4 nodes: they stay on their diagrams, unbound"),
        ("Unbound", "C4Boundaries", "far fa-fw fa-object-group", "C4 boundaries: they stay on their diagrams, unbound"),
        ("Removed", "LogPoints", "far fa-fw fa-location-dot", "Log Points"),
        ("Removed", "Metrics", "far fa-fw fa-chart-line", "Metrics measured only on those Log Points"),
        ("Removed", "MetricValues", "far fa-fw fa-chart-column", "Metric Values of those Metrics"),
        ("Removed", "SearchFieldExpressions", "far fa-fw fa-magnifying-glass", "Search Field Expressions"),
        ("Removed", "SearchFieldExpressionLinks", "far fa-fw fa-link", "Message Type links of Search Field Expressions"),
        ("Removed", "StyleSheetLinks", "far fa-fw fa-palette", "Stylesheet links (the Stylesheets stay)"),
        ("Removed", "ReindexRequests", "far fa-fw fa-arrows-rotate", "Pending reindex requests"),
        ("Removed", "TagLinks", "far fa-fw fa-hashtag", "Tag links (the Tags stay)"),
        ("Unbound", "C4Flows", "far fa-fw fa-arrow-right-long", "C4 Flows that carry them: they stay on their diagrams without a Message Type"),
        ("Detached", "EndPointDefaults", "far fa-fw fa-link-slash", "End Points that used them as default Message Type: they stay without one"),
        ("Removed", "TransportContractLinks", "far fa-fw fa-link", "Transport Contract links"),
        ("Removed", "EmptiedTransportContracts", "far fa-fw fa-file-contract", "Transport Contracts left without a Message Type or End Point, with their Contract (listed above)"),
    };

#line default
#line hidden
            // The outer element is both the Bootstrap modal and the AngularJS controller scope, so
            // every {{...}} expression and ng-* attribute below is evaluated against
            // repositoryHardDeleteModalController.
            WriteLiteral("<div class=\"modal\"");
            // The id attribute has ModalId as its only value. If ModalId is null, the attribute is
            // dropped entirely instead of being written empty. The value is HTML-encoded.
            BeginWriteAttribute("id", " id=\"", 4764, "\"", 4772, 1);
#nullable restore
#line 106 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 4769, id, 4769, 3, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral(" ng-controller=\"repositoryHardDeleteModalController\"");
            // Builds the ng-init expression from four encoded values:
            // "{JSManager}.setModal(init('{id}', '{ApiRoute}', '{plural}', '{EntityName}'))". With
            // ModalId m1, ApiRoute Systems, plural Systems and EntityName System, the expression
            // calls init('m1', 'Systems', 'Systems', 'System') and hands its result to setModal on
            // the object that JSManager names. The browser decodes the HTML entities before
            // AngularJS parses the expression, so a single quote in any of these values ends its
            // string literal early.
            BeginWriteAttribute("ng-init", "\r\n     ng-init=\"", 4825, "\"", 4932, 13);
#nullable restore
#line 107 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
// JSManager is written as an AngularJS expression, not as a quoted string. It must therefore name
// an object that exists on the scope and has a setModal method.
WriteAttributeValue("", 4841, Model.JSManager, 4841, 18, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4859, ".setModal(init(\'", 4859, 16, true);
#nullable restore
#line 107 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 4875, id, 4875, 3, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4878, "\',", 4878, 2, true);
            // The leading space is a prefix, so the arguments come out as "', '" between the
            // values. This keeps init's argument list in the same order as id, ApiRoute, plural
            // and EntityName.
            WriteAttributeValue(" ", 4880, "\'", 4881, 2, true);
#nullable restore
#line 107 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 4882, Model.ApiRoute, 4882, 15, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4897, "\',", 4897, 2, true);
            WriteAttributeValue(" ", 4899, "\'", 4900, 2, true);
#nullable restore
#line 107 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 4901, plural, 4901, 7, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4908, "\',", 4908, 2, true);
            WriteAttributeValue(" ", 4910, "\'", 4911, 2, true);
#nullable restore
#line 107 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 4912, Model.EntityName, 4912, 17, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 4929, "\'))", 4929, 3, true);
            EndWriteAttribute();
            // modal.isMaximized chooses between the full-screen and normal classes, so exactly one
            // of the two is on the element at any time. tabindex -1 and role dialog let the modal
            // take focus without joining the tab order.
            WriteLiteral("\r\n     ng-class=\"{ \'modal-fullscreen\': modal.isMaximized, \'modal-no-fullscreen\': !modal.isMaximized }\"\r\n     tabindex=\"-1\" role=\"dialog\"");
            // Points the accessible name at the element whose id is ModalId followed by "Label".
            // ModalId m1, for example, gives "m1Label".
            BeginWriteAttribute("aria-labelledby", " aria-labelledby=\"", 5069, "\"", 5097, 2);
#nullable restore
#line 109 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 5087, id, 5087, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 5092, "Label", 5092, 5, true);
            EndWriteAttribute();
            WriteLiteral(" data-testid=\"repository-harddelete-modal\">\r\n    <div class=\"modal-dialog modal-xl\">\r\n        <div class=\"modal-content\">\r\n            ");
#nullable restore
#line 112 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
       // The header is rendered with the same model, so it sees the same ModalId and names as the
       // body. Its HTML is written without further encoding.
       Write(await Html.PartialAsync("Modals/Headers/DefaultHeader", Model));

#line default
#line hidden
#nullable disable
            WriteLiteral("\r\n            <div class=\"modal-body\">\r\n                ");
#nullable restore
#line 114 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
           // This panel is bound to the scope expression state.loading, so messages from loading
           // the impact appear above the review step. The result step later uses a second panel
           // bound to state.result.
           Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "state.loading" }));

#line default
#line hidden
#nullable disable
            // The review block starts with ng-hide, so it stays hidden until AngularJS has run and
            // both state.step is 'review' and state.impact is set. It shows two numbers:
            // state.purgeIds.length, the items that will really be purged, and state.ids.length,
            // everything selected. When some items are refused, the first is smaller than the
            // second.
            WriteLiteral("\r\n\r\n                <div class=\"ng-hide\" ng-show=\"state.step === \'review\' && state.impact\">\r\n                    <p class=\"mb-3\">\r\n                        Permanently delete <strong data-testid=\"repository-harddelete-count\">{{state.purgeIds.length}}</strong> of the\r\n                        {{state.ids.length}} selected deleted ");
#nullable restore
#line 119 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                        // The helper gets the count expression state.ids.length along with the
                        // singular EntityName and the plural, so that the noun can agree with a
                        // count that is known only in the browser.
                        Write(AngularSafeHtml.AngularSafeCounted(Html, "state.ids.length", Model.EntityName, plural));

#line default
#line hidden
#nullable disable
            WriteLiteral(".\r\n                    </p>\r\n\r\n                    <div class=\"alert alert-danger\" data-testid=\"repository-harddelete-warning\">\r\n                        <h6 class=\"alert-heading\"><i class=\"far fa-fw fa-triangle-exclamation\"></i> This cannot be undone</h6>\r\n                        <ul class=\"mb-0 pl-4\">\r\n");
#nullable restore
#line 125 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                             // The danger box has two shapes. The Log Point routes describe Log
                             // Points, Metrics and Log Events. All other routes describe children
                             // that are kept or removed, and re-creation through Repository
                             // Bindings. Exactly one branch runs for each rendering.
                             if (purgesLogPoints)
                            {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <li>Their Log Points and Metrics are removed with all Metric Values. A Transport Contract left without ");
#nullable restore
#line 127 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                                                          // anEntity ends the sentence, for example "without a
                                                                                                                                          // Message Type". The wording matches the purged
                                                                                                                                          // heading on the Impact tab, which lists the same
                                                                                                                                          // Contracts.
                                                                                                                                          Write(anEntity);

#line default
#line hidden
#nullable disable
            WriteLiteral(" is removed together with its Contract; those Contracts are listed below.</li>\r\n");
#nullable restore
#line 128 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                // Only Message Types have C4 Flows, default-Message-Type links
                                // from End Points, and Log Events that lose their type. End Points
                                // instead get the sentence saying that an End Point still
                                // receiving Log Events is created again.
                                if (isMessageType)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <li>C4 Flows that carry them stay on their diagrams without a Message Type, C4 nodes bound to them stay unbound, and End Points lose them as default Message Type. Their Log Events stay until the retention for events without a Message Type removes them.</li>\r\n");
#nullable restore
#line 130 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                }
                                else
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <li>Their Log Events stay until their Message Type\'s retention removes them. An End Point that still receives Log Events is created again.</li>\r\n");
#nullable restore
#line 132 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                <li>A Log View that filtered only on these ");
#nullable restore
#line 133 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                    Write(plural);

#line default
#line hidden
#nullable disable
            WriteLiteral(" is no longer restricted by them afterwards and <strong>shows more events</strong>. See the Views tab.</li>\r\n");
#nullable restore
#line 134 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                            }
                            else
                            {
                                // This sentence is only written for Systems and Services. With
                                // "Systems" it reads "Their deleted Services and Contracts are
                                // removed with them. Live ones are kept and lose the System".
                                if (ownsChildren)
                                {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                    <li>Their deleted ");
#nullable restore
#line 138 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                  Write(children);

#line default
#line hidden
#nullable disable
            WriteLiteral(" are removed with them. Live ones are kept and lose the ");
#nullable restore
#line 138 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                  Write(Model.EntityName);

#line default
#line hidden
#nullable disable
            WriteLiteral("; they are listed below.</li>\r\n");
#nullable restore
#line 139 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                }

#line default
#line hidden
#nullable disable
            // Every non-Log-Point route gets these closing lines, including routes without
            // children. The Views tab holds the detail for the Log View warning.
            WriteLiteral("                                <li>End Points, Message Types, Resources, Articles and Log Events are kept.</li>\r\n                                <li>A Log View that filtered only on these ");
#nullable restore
#line 141 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                    Write(plural);

#line default
#line hidden
#nullable disable
#nullable restore
#line 141 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                // Only Systems add " (or on their Services)",
                                                                                // because a System's Services can go with it, so a
                                                                                // view filtered only on those Services widens as
                                                                                // well. Every other route writes an empty string
                                                                                // here.
                                                                                Write(isSystem ? " (or on their Services)" : "");

#line default
#line hidden
#nullable disable
            WriteLiteral(" is no longer restricted by them afterwards and <strong>shows more events</strong>. See the Views tab.</li>\r\n                                <li>Logged events with a Repository Binding can create ");
#nullable restore
#line 142 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                 // The sentence ends with the article and the name,
                                                                                 // for example "can create a System of the same name
                                                                                 // again".
                                                                                 Write(anEntity);

#line default
#line hidden
#nullable disable
            WriteLiteral(" of the same name again.</li>\r\n");
#nullable restore
#line 143 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                            }

#line default
#line hidden
#nullable disable
            // The refused box is visible only while state.refused has items. Each item shows its
            // Name, or "Id n" when Name is empty. Only the four Reason values NotDeleted, InUse,
            // Protected and NotFound have text. Any other Reason shows just the name and the
            // colon. Items are tracked by Id, so two refused entries with the same Id stop
            // ngRepeat with a duplicate-key error.
            WriteLiteral("                        </ul>\r\n                    </div>\r\n\r\n                    <div class=\"alert alert-warning\" ng-show=\"state.refused.length > 0\" data-testid=\"repository-harddelete-refused\">\r\n                        <i class=\"far fa-fw fa-circle-info\"></i> These are not permanently deleted:\r\n                        <ul class=\"mb-0 pl-4\">\r\n                            <li ng-repeat=\"item in state.refused track by item.Id\">\r\n                                <span ng-show=\"item.Name\">{{item.Name}}</span><span ng-show=\"!item.Name\">Id {{item.Id}}</span>:\r\n                                <span ng-show=\"item.Reason === \'NotDeleted\'\">it is not deleted. Delete it first; only deleted ");
#nullable restore
#line 149 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                                                                                                                         // The plural ends the NotDeleted hint, for example
                                                                                                                                                                                                         // "only deleted Systems can be permanently deleted".
                                                                                                                                                                                                         Write(plural);

#line default
#line hidden
#nullable disable
            WriteLiteral(" can be permanently deleted.</span>\r\n                                <span ng-show=\"item.Reason === \'InUse\'\">a BPM uses it as a lane. Remove the lane first (see the BPMs tab).</span>\r\n                                <span ng-show=\"item.Reason === \'Protected\'\">it is the default ");
#nullable restore
#line 151 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                             // The Protected reason names the entity type, for
                                                                                             // example "it is the default System, which is never
                                                                                             // permanently deleted".
                                                                                             Write(Model.EntityName);

#line default
#line hidden
#nullable disable
            // The Impact tab link carries the active class, and its pane below does too, so Impact
            // is the pane shown first. Bootstrap switches panes through data-toggle and the
            // "#id-suffix" href, which must equal a pane id exactly.
            WriteLiteral(", which is never permanently deleted.</span>\r\n                                <span ng-show=\"item.Reason === \'NotFound\'\">it no longer exists.</span>\r\n                            </li>\r\n                        </ul>\r\n                    </div>\r\n\r\n                    <div class=\"card\">\r\n                        <div class=\"card-header\">\r\n                            <nav>\r\n                                <div class=\"nav nav-tabs card-header-tabs\" role=\"tablist\">\r\n                                    <a class=\"nav-item nav-link active bg-dark-active\" data-toggle=\"tab\"");
            // The href is "#" + ModalId + "-impact-tab", for example "#m1-impact-tab". It has to
            // match the pane id that is built from the same parts further down.
            BeginWriteAttribute("href", " href=\"", 9848, "\"", 9872, 3);
            WriteAttributeValue("", 9855, "#", 9855, 1, true);
#nullable restore
#line 157 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 9856, id, 9856, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 9861, "-impact-tab", 9861, 11, true);
            EndWriteAttribute();
            WriteLiteral(" role=\"tab\" data-testid=\"repository-harddelete-tab-impact\"><i class=\"far fa-fw fa-scale-unbalanced\"></i> Impact</a>\r\n                                    <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            // The Views link shows the client's view count, and a warning badge whenever
            // state.widens is truthy. This way the widening warning can be seen without opening
            // the tab.
            BeginWriteAttribute("href", " href=\"", 10087, "\"", 10110, 3);
            WriteAttributeValue("", 10094, "#", 10094, 1, true);
#nullable restore
#line 158 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 10095, id, 10095, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10100, "-views-tab", 10100, 10, true);
            EndWriteAttribute();
            WriteLiteral(" role=\"tab\" data-testid=\"repository-harddelete-tab-views\">\r\n                                        <i class=\"far fa-fw fa-rectangle-list\"></i> Views ({{state.views.length}})\r\n                                        <span class=\"badge badge-warning ml-1\" ng-show=\"state.widens\"><i class=\"far fa-fw fa-up-right-and-down-left-from-center\"></i></span>\r\n                                    </a>\r\n");
#nullable restore
#line 162 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                    // The BPM tab link is written only for routes that do not
                                    // purge Log Points. For Message Types and End Points, no link
                                    // to the BPM pane exists.
                                    if (!purgesLogPoints)
                                    {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                        <a class=\"nav-item nav-link bg-dark-active\" data-toggle=\"tab\"");
            BeginWriteAttribute("href", " href=\"", 10703, "\"", 10725, 3);
            WriteAttributeValue("", 10710, "#", 10710, 1, true);
#nullable restore
#line 164 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 10711, id, 10711, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 10716, "-bpms-tab", 10716, 9, true);
            EndWriteAttribute();
            WriteLiteral(" role=\"tab\" data-testid=\"repository-harddelete-tab-bpms\"><i class=\"far fa-fw fa-diagram-project\"></i> BPMs ({{state.bpms.length}})</a>\r\n");
#nullable restore
#line 165 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                    }

#line default
#line hidden
#nullable disable
            WriteLiteral("                                </div>\r\n                            </nav>\r\n                        </div>\r\n                        <div class=\"card-body p-0\">\r\n                            <div class=\"tab-content\">\r\n                                <div");
            // The pane id "{id}-impact-tab" is the target of the first tab link. Changing either
            // suffix alone breaks the tab switching.
            BeginWriteAttribute("id", " id=\"", 11153, "\"", 11174, 2);
#nullable restore
#line 171 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 11158, id, 11158, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 11163, "-impact-tab", 11163, 11, true);
            EndWriteAttribute();
            // The purged block is visible only when state.purged has items. The note says the
            // counts come from the live data at the time the dialog loaded, not from the moment of
            // the purge.
            WriteLiteral(" class=\"tab-pane active p-3\" role=\"tabpanel\">\r\n                                    <p class=\"text-black-50 small mb-2\">Counted on the live data just now.</p>\r\n\r\n                                    <div class=\"mb-3\" ng-show=\"state.purged.length > 0\" data-testid=\"repository-harddelete-purged\">\r\n");
#nullable restore
#line 175 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                         // The heading has two wordings. For Log Point routes it
                                         // lists Contracts whose Transport Contract is left empty,
                                         // using the client's count for singular or plural. For
                                         // other routes it lists deleted children, with the
                                         // counted wording built from child and children.
                                         if (purgesLogPoints)
                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <h6><i class=\"far fa-fw fa-trash-xmark\"></i> Removed with them: {{state.purged.length}} {{state.purged.length === 1 ? \'Contract\' : \'Contracts\'}} whose Transport Contract is left without ");
#nullable restore
#line 177 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                                                           Write(anEntity);

#line default
#line hidden
#nullable disable
            WriteLiteral("</h6>\r\n");
#nullable restore
#line 178 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                        }
                                        else
                                        {

#line default
#line hidden
#nullable disable
            WriteLiteral("                                            <h6><i class=\"far fa-fw fa-trash-xmark\"></i> Removed with them: {{state.purged.length}} deleted ");
#nullable restore
#line 181 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                          // For Systems with three purged children the heading
                                                                                                          // reads "3 deleted" followed by the counted form of
                                                                                                          // "Service or Contract" or "Services and Contracts",
                                                                                                          // chosen from state.purged.length.
                                                                                                          Write(AngularSafeHtml.AngularSafeCounted(Html, "state.purged.length", child, children));

#line default
#line hidden
#nullable disable
            WriteLiteral("</h6>\r\n");
#nullable restore
#line 182 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                        }

#line default
#line hidden
#nullable disable
            // At most 200 badges are drawn. With 250 purged items, 200 badges appear and the note
            // reads "and 50 more". The track key joins EntityType and EntityId, so a Service and a
            // Contract with the same id do not collide. The label is Service when EntityType is 2
            // and Contract for every other value.
            WriteLiteral("                                        <span class=\"badge badge-danger mr-1 mb-1\" ng-repeat=\"entity in state.purged | limitTo: 200 track by (entity.EntityType + \'-\' + entity.EntityId)\">\r\n                                            {{entity.EntityType === 2 ? \'Service\' : \'Contract\'}} {{entity.Name}}\r\n                                        </span>\r\n                                        <span class=\"small text-black-50\" ng-show=\"state.purged.length > 200\">and {{state.purged.length - 200}} more</span>\r\n                                    </div>\r\n                                    <div class=\"mb-3\" ng-show=\"state.detached.length > 0\" data-testid=\"repository-harddelete-detached\">\r\n                                        <h6><i class=\"far fa-fw fa-link-slash\"></i> Kept and detached: {{state.detached.length}} live ");
#nullable restore
#line 187 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                                                    // The detached heading builds both the noun and the
                                                                                                                                    // verb from state.detached.length. One item reads "1
                                                                                                                                    // live Contract loses the Service", and several read
                                                                                                                                    // "n live Contracts lose the Service".
                                                                                                                                    Write(AngularSafeHtml.AngularSafeCounted(Html, "state.detached.length", child, children));

#line default
#line hidden
#nullable disable
            WriteLiteral(" ");
#nullable restore
#line 187 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                                  Write(AngularSafeHtml.AngularSafeCounted(Html, "state.detached.length", "loses", "lose"));

#line default
#line hidden
#nullable disable
            WriteLiteral(" the ");
#nullable restore
#line 187 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                                                                  Write(Model.EntityName);

#line default
#line hidden
#nullable disable
            // Detached badges follow the same 200-item limit and the same composite track key as
            // the purged list. They are grey rather than red because these records are kept.
            WriteLiteral("</h6>\r\n                                        <span class=\"badge badge-secondary mr-1 mb-1\" ng-repeat=\"entity in state.detached | limitTo: 200 track by (entity.EntityType + \'-\' + entity.EntityId)\">\r\n                                            {{entity.EntityType === 2 ? \'Service\' : \'Contract\'}} {{entity.Name}}\r\n                                        </span>\r\n                                        <span class=\"small text-black-50\" ng-show=\"state.detached.length > 200\">and {{state.detached.length - 200}} more</span>\r\n                                    </div>\r\n\r\n                                    <table class=\"table table-sm table-striped mb-0\" data-testid=\"repository-harddelete-impact\">\r\n                                        <thead>\r\n                                            <tr><th>Changed</th><th class=\"text-right\">Count</th></tr>\r\n                                        </thead>\r\n                                        <tbody>\r\n");
#nullable restore
#line 197 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                            // Writes one table row for each entry of effects, in
                                            // array order, so the order of the array is the order
                                            // of the table. Every row is present in the HTML
                                            // whatever the route, and the client hides the rows
                                            // whose count is not above zero.
                                            foreach ((string action, string entity, string iconClass, string what) in effects)
                                            {
                                                // Builds the AngularJS call, for example
                                                // "effect('Removed', 'TransportContracts')". Action
                                                // and Entity sit inside single quotes, so neither
                                                // may contain a quote. A row is selected by the
                                                // pair, which is why TransportContracts appears
                                                // twice, once with Removed and once with Detached.
                                                string expression = $"effect('{action}', '{entity}')";

#line default
#line hidden
#nullable disable
            // Each row starts hidden through ng-hide. Its ng-show then becomes "effect('...',
            // '...') > 0", so a row appears only after AngularJS runs and only when that effect
            // counted at least one record.
            WriteLiteral("                                                <tr class=\"ng-hide\"");
            BeginWriteAttribute("ng-show", " ng-show=\"", 14437, "\"", 14457, 3);
#nullable restore
#line 200 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 14447, expression, 14447, 6, false);

#line default
#line hidden
#nullable disable
            // These two values add " >" and " 0" after the call, which completes the comparison. A
            // count of zero or below leaves the row hidden.
            WriteAttributeValue(" ", 14453, ">", 14454, 2, true);
            WriteAttributeValue(" ", 14455, "0", 14456, 2, true);
            EndWriteAttribute();
            // The test id joins the lower-cased action and entity, for example
            // "impact-removed-transportcontracts" and "impact-detached-transportcontracts". A
            // repeated pair in effects would give two rows with the same test id.
            WriteLiteral(" data-testid=\"impact-");
#nullable restore
#line 200 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                 Write(action.ToLowerInvariant());

#line default
#line hidden
#nullable disable
            WriteLiteral("-");
#nullable restore
#line 200 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                                      Write(entity.ToLowerInvariant());

#line default
#line hidden
#nullable disable
            WriteLiteral("\">\r\n                                                    <td><i");
            // The icon classes are the only value of the class attribute, so a null icon drops the
            // attribute from the i element altogether.
            BeginWriteAttribute("class", " class=\"", 14610, "\"", 14630, 1);
#nullable restore
#line 201 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 14618, iconClass, 14618, 12, false);

#line default
#line hidden
#nullable disable
            EndWriteAttribute();
            WriteLiteral("></i> ");
#nullable restore
#line 201 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                // The visible label is "Action: What", for example
                                                                // "Removed: Log Points".
                                                                Write(action);

#line default
#line hidden
#nullable disable
            WriteLiteral(": ");
#nullable restore
#line 201 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                                    Write(what);

#line default
#line hidden
#nullable disable
            WriteLiteral("</td>\r\n                                                    <td class=\"text-right\">{{");
#nullable restore
#line 202 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                                                    // The count cell calls the same expression as the
                                                                    // ng-show above it, so the shown number and the
                                                                    // visibility check always read the same value.
                                                                    Write(expression);

#line default
#line hidden
#nullable disable
            WriteLiteral("}}</td>\r\n                                                </tr>\r\n");
#nullable restore
#line 204 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
                                            }

#line default
#line hidden
#nullable disable
            // This line appears only when the impact reports no effects at all. The rows above are
            // all hidden by their own checks in that case too.
            WriteLiteral("                                        </tbody>\r\n                                    </table>\r\n                                    <p class=\"text-black-50 small mt-2 mb-0\" ng-show=\"state.impact.Effects.length === 0\">Nothing else references them.</p>\r\n                                </div>\r\n\r\n                                <div");
            BeginWriteAttribute("id", " id=\"", 15196, "\"", 15216, 2);
#nullable restore
#line 209 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 15201, id, 15201, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 15206, "-views-tab", 15206, 10, true);
            EndWriteAttribute();
            // Rows are keyed by MessageViewId plus Dimension, so one view can appear once for each
            // filter dimension it loses rows from. The explanation and the table are shown only
            // when state.views is not empty; otherwise the single "No Log or Monitor View filters"
            // line is.
            WriteLiteral(" class=\"tab-pane p-3\" role=\"tabpanel\">\r\n                                    <p class=\"text-black-50 small\" ng-show=\"state.views.length === 0\">No Log or Monitor View filters on them.</p>\r\n                                    <p class=\"small mb-2\" ng-show=\"state.views.length > 0\">\r\n                                        These views lose filter rows. A Log View with nothing left in a filter is no longer restricted by it and <strong>shows more events than before</strong>; adjust its scope before or after the purge.\r\n                                    </p>\r\n                                    <table class=\"table table-sm table-striped mb-0\" ng-show=\"state.views.length > 0\" data-testid=\"repository-harddelete-views\">\r\n                                        <thead>\r\n                                            <tr><th>View</th><th>Filter</th><th class=\"text-right\">Loses</th><th class=\"text-right\">Keeps</th><th></th></tr>\r\n                                        </thead>\r\n                                        <tbod" +
                "y>\r\n                                            <tr ng-repeat=\"view in state.views track by (view.MessageViewId + \'-\' + view.Dimension)\">\r\n                                                <td>\r\n                                                    <a ng-show=\"view.MessageViewType !== 2\"");
            BeginWriteAttribute("href", " href=\"", 16525, "\"", 16586, 2);
#nullable restore
#line 221 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
// The server writes the base path of the Admin LogView action, and the client adds
// "/{{view.MessageViewId}}" to it. This link is shown when MessageViewType is not 2.
WriteAttributeValue("", 16532, Url.Action("LogView", "Admin"), 16532, 31, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16563, "/{{view.MessageViewId}}", 16563, 23, true);
            EndWriteAttribute();
            WriteLiteral(" target=\"_blank\">{{view.Name}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                                    <a ng-show=\"view.MessageViewType === 2\"");
            BeginWriteAttribute("href", " href=\"", 16775, "\"", 16840, 2);
#nullable restore
#line 222 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
// Views whose MessageViewType is 2 link to the MonitorView action instead and carry the Monitor
// View badge. The two links exclude each other through complementary ng-show checks.
WriteAttributeValue("", 16782, Url.Action("MonitorView", "Admin"), 16782, 35, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 16817, "/{{view.MessageViewId}}", 16817, 23, true);
            EndWriteAttribute();
            // Loses and Keeps are the filter rows that go and those that stay for that view and
            // dimension. The Widens badge marks a filter that is left empty, so the view is no
            // longer restricted by it.
            WriteLiteral(" target=\"_blank\">{{view.Name}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                                    <span class=\"badge badge-secondary ml-1\">{{view.MessageViewType === 2 ? \'Monitor View\' : \'Log View\'}}</span>\r\n                                                    <span class=\"badge badge-danger ml-1\" ng-show=\"view.IsDeleted\">Deleted</span>\r\n                                                </td>\r\n                                                <td>{{view.Dimension}}</td>\r\n                                                <td class=\"text-right\">{{view.Loses}}</td>\r\n                                                <td class=\"text-right\">{{view.Keeps}}</td>\r\n                                                <td class=\"text-right\"><span class=\"badge badge-warning\" ng-show=\"view.Widens\" title=\"The filter is left empty: the Log View is no longer restricted by it\"><i class=\"far fa-fw fa-up-right-and-down-left-from-center\"></i> Shows more events</span></td>\r\n                   " +
                "                         </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n                                </div>\r\n\r\n                                <div");
            // The BPM pane is written for every route, with the "{id}-bpms-tab" id. It can only be
            // reached through the tab link, which is written only when Log Points are not purged.
            BeginWriteAttribute("id", " id=\"", 18071, "\"", 18090, 2);
#nullable restore
#line 231 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 18076, id, 18076, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 18081, "-bpms-tab", 18081, 9, true);
            EndWriteAttribute();
            // Rows are keyed by BPMId, EntityType and EntityId together, so one BPM can list
            // several Services or Domains without duplicate keys.
            WriteLiteral(" class=\"tab-pane p-3\" role=\"tabpanel\">\r\n                                    <p class=\"text-black-50 small\" ng-show=\"state.bpms.length === 0\">No BPM is involved.</p>\r\n                                    <table class=\"table table-sm table-striped mb-0\" ng-show=\"state.bpms.length > 0\" data-testid=\"repository-harddelete-bpms\">\r\n                                        <thead>\r\n                                            <tr><th>BPM</th><th>What happens</th></tr>\r\n                                        </thead>\r\n                                        <tbody>\r\n                                            <tr ng-repeat=\"bpm in state.bpms track by (bpm.BPMId + \'-\' + bpm.EntityType + \'-\' + bpm.EntityId)\">\r\n                                                <td>\r\n                                                    <a");
            BeginWriteAttribute("href", " href=\"", 18906, "\"", 18954, 2);
#nullable restore
#line 240 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 18913, Url.Action("BPM", "Admin"), 18913, 27, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 18940, "/{{bpm.BPMId}}", 18940, 14, true);
            EndWriteAttribute();
            // Blocks chooses between two outcomes. Without it, the Service and its connectors
            // leave the BPM. With it, a lane uses the Domain, so that Domain is refused rather
            // than purged, matching the InUse reason in the refused list.
            WriteLiteral(" target=\"_blank\">{{bpm.Name}} <sup><i class=\"far fa-arrow-up-right-from-square\"></i></sup></a>\r\n                                                    <span class=\"badge badge-danger ml-1\" ng-show=\"bpm.IsDeleted\">Deleted</span>\r\n                                                </td>\r\n                                                <td>\r\n                                                    <span ng-show=\"!bpm.Blocks\">The Service {{bpm.EntityName}} and its connectors leave the BPM; the lane and phase stay.</span>\r\n                                                    <span ng-show=\"bpm.Blocks\" class=\"text-danger\">A lane uses the Domain {{bpm.EntityName}}, so the Domain is not permanently deleted.</span>\r\n                                                </td>\r\n                                            </tr>\r\n                                        </tbody>\r\n                                    </table>\r\n                                </div>\r\n                            </div>\r\n                        </div>\r\n         " +
                "           </div>\r\n                </div>\r\n\r\n                <div ng-show=\"state.step === \'result\'\" data-testid=\"repository-harddelete-result\">\r\n                    ");
#nullable restore
#line 254 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
               // After the purge, state.step becomes 'result' and this panel reports through
               // state.result. The review block above hides itself through its own step check.
               Write(await Html.PartialAsync("Panels/ApiMessagePanel", new ApiMessagePanel { JSManager = "state.result" }));

#line default
#line hidden
#nullable disable
            // The acknowledgement checkbox is shown only during review. Its id is ModalId plus
            // "Acknowledge", for example "m1Acknowledge", and its label's for attribute below is
            // built the same way, so clicking the label toggles the box.
            WriteLiteral("\r\n                </div>\r\n            </div>\r\n            <div class=\"modal-footer justify-content-between\">\r\n                <div class=\"custom-control custom-checkbox\" ng-show=\"state.step === \'review\'\">\r\n                    <input type=\"checkbox\" class=\"custom-control-input\"");
            BeginWriteAttribute("id", " id=\"", 20562, "\"", 20583, 2);
#nullable restore
#line 259 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 20567, id, 20567, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 20572, "Acknowledge", 20572, 11, true);
            EndWriteAttribute();
            // The checkbox is disabled whenever canPurge() is false, so it cannot be ticked when
            // there is nothing the client allows to purge.
            WriteLiteral(" ng-model=\"state.acknowledged\" ng-disabled=\"!canPurge()\" data-testid=\"repository-harddelete-acknowledge\" />\r\n                    <label class=\"custom-control-label\"");
            BeginWriteAttribute("for", " for=\"", 20748, "\"", 20770, 2);
#nullable restore
#line 260 "/mnt/e/git/Gallerel/Gallerel/WebClientCore/Views/Shared/Modals/_RepositoryHardDeleteModal.cshtml"
WriteAttributeValue("", 20754, id, 20754, 5, false);

#line default
#line hidden
#nullable disable
            WriteAttributeValue("", 20759, "Acknowledge", 20759, 11, true);
            EndWriteAttribute();
            // The Permanently Delete button needs three things: canPurge() true,
            // state.acknowledged ticked, and no run in progress through state.running. This stops
            // a second purge while one is running. The second button always closes the modal;
            // during review it reads Cancel and otherwise Close.
            WriteLiteral(">I understand that this cannot be undone</label>\r\n                </div>\r\n                <div class=\"btn-group\">\r\n                    <button type=\"button\" class=\"btn btn-danger\" ng-show=\"state.step === \'review\'\" ng-disabled=\"!canPurge() || !state.acknowledged || state.running\" ng-click=\"purge()\" data-testid=\"repository-harddelete-confirm\">\r\n                        <i class=\"far fa-fw fa-trash-xmark\"></i> Permanently Delete\r\n                    </button>\r\n                    <button type=\"button\" class=\"btn btn-secondary\" ng-click=\"modal.close()\" data-testid=\"repository-harddelete-close\">\r\n                        <i class=\"fa fa-xmark\"></i> {{state.step === \'review\' ? \'Cancel\' : \'Close\'}}\r\n                    </button>\r\n                </div>\r\n            </div>\r\n        </div>\r\n    </div>\r\n</div>\r\n");
        }
        #pragma warning restore 1998
        /// <summary>
        /// Properties marked RazorInject are filled from dependency injection when the page is
        /// activated, before ExecuteAsync runs. Their private setters mean nothing else assigns
        /// them.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public Gallerel.Libraries.Authorization.Policies.ScopedSettings _scopedSettings { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.ViewFeatures.IModelExpressionProvider ModelExpressionProvider { get; private set; }
        /// <summary>
        /// Url builds the Admin LogView, MonitorView and BPM link bases. Each base is completed in
        /// the browser with the record id.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IUrlHelper Url { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.IViewComponentHelper Component { get; private set; }
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IJsonHelper Json { get; private set; }
        /// <summary>
        /// Html is typed to RepositoryHardDeleteModal. It renders the header and message panel
        /// partials and is passed to the counted-wording helper.
        /// </summary>
        [global::Microsoft.AspNetCore.Mvc.Razor.Internal.RazorInjectAttribute]
        public global::Microsoft.AspNetCore.Mvc.Rendering.IHtmlHelper<Gallerel.WebClientCore.Models.Modals.RepositoryHardDeleteModal> Html { get; private set; }
    }
}
#pragma warning restore 1591
