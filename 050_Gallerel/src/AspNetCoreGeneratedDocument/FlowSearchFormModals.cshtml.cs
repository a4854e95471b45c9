/*
 * Renders the block of modal dialogs for a log search page. It decides which modals to include
 * from four things: whether the user is an administrator, whether the search is a BPM search, the
 * log view's permission checks, and its saved settings. Each modal is produced by rendering a
 * named partial view with a small model object. That object carries the element id, title,
 * optional icon and text, and the name of a client-side script object or click expression. All
 * output goes through the injected Html helper, in the order the calls appear, separated by
 * newline literals.
 */
#pragma warning disable 1591

namespace AspNetCoreGeneratedDocument
{
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Html;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Razor;
    using Microsoft.AspNetCore.Mvc.Razor.Internal;
    using Microsoft.AspNetCore.Mvc.Rendering;
    using Microsoft.AspNetCore.Mvc.ViewFeatures;
    using Gallerel.Libraries.Authorization.Policies;
    using Gallerel.Libraries.Model.Config.Permissions;
    using Gallerel.WebClientCore.Extensions;
    using Gallerel.WebClientCore.Models;
    using Gallerel.WebClientCore.Models.Modals;

    /// <summary>
    /// Strongly typed to SearchFormViewModel. Every condition below reads Model.IsBPMSearch or
    /// Model.LogView, so the page expects both to be set before rendering.
    /// </summary>
    internal sealed class Views_Shared_Log_FlowSearchFormModals : RazorPage<SearchFormViewModel>
    {
        /// <summary>
        /// Each PartialAsync is awaited before its result is written, so the modal markup appears
        /// in exactly the order of these statements.
        /// </summary>
        public override async Task ExecuteAsync()
        {
            WriteLiteral("\r\n");
            // Export needs both administrator rights and a non-BPM search. The title embeds the
            // log view name, so a view named Orders yields "Export 'Orders' Log View".
            if (Html.IsAdministrator() && !Model.IsBPMSearch)
            {
                var title = $"Export '{Model.LogView.Name}' Log View";

                Write(await Html.PartialAsync("Modals/ExportModal", new Gallerel.WebClientCore.Models.ExportModal
                {
                    ExportModalId = "ExportModal",
                    AriaLabelledBy = "exportModal",
                    Title = title,
                    Text = "New name of ",
                    JSManager = "exportModal",
                    YesClick = "exportModal.confirm();"
                }));
            }

            WriteLiteral("\r\n");
            // Unlike the export block, this check ignores IsBPMSearch. Administrators get the
            // search-field wizard and the repository-update modal on BPM searches too.
            if (Html.IsAdministrator())
            {
                Write(await Html.PartialAsync("Modals/EventToSearchFieldModal", new FilterGroupsModal
                {
                    ModalId = "EventToSearchFieldModal",
                    Title = "Search Field Wizard",
                    JSManager = "eventToSearchFieldManager",
                    Mode = FilterGroupsModal.FilterGroupsModalMode.SearchFields
                }));

                Write(await Html.PartialAsync("Modals/EventToTransportContractModal", new StandardArtifactRenamingEditModal
                {
                    ModalId = "EventToTransportContractModal",
                    Title = "Update repository from this event",
                    JSManager = "eventToTransportContractManager",
                    ArtifactRenaming = false
                }));
            }

            WriteLiteral("\r\n");
            if (Html.IsAdministrator() && !Model.IsBPMSearch)
            {
                // The reindex modal is limited to administrators on non-BPM searches.
                // ForMessageTypes is false here.
                Write(await Html.PartialAsync("Modals/ReindexModal", new Gallerel.WebClientCore.Models.Modals.ReindexModal
                {
                    ModalId = "ReindexModal",
                    AriaLabelledBy = "reindexModal",
                    Title = "Reindex Events",
                    JSManager = "reindexModalManager",
                    ForMessageTypes = false,
                }));

                // The null checks short-circuit left to right, so Count is read only when both the
                // config and its interval list exist. At least one saved interval is needed for
                // this confirmation to be offered. The double-brace placeholders sit in a plain,
                // non-interpolated string and reach the partial unchanged.
                if (Model.LogView.TimeIntervalConfig != null && Model.LogView.TimeIntervalConfig.TimeIntervals != null && Model.LogView.TimeIntervalConfig.TimeIntervals.Count > 0)
                {
                    Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
                    {
                        ConfirmModalId = "ConfirmModalSeedTimeInterval",
                        AriaLabelledBy = "confirmModalSeedTimeInterval",
                        Title = "Time interval for the new Log View",
                        Icon = "<i class=\"far fa-fw fa-clock\"></i>",
                        Text = "You are searching with a custom time span instead of the Log View's saved time interval <strong>{{logView.TimeIntervalConfig.Name}}</strong>. A custom time span cannot be stored on a Log View.<br/><br/>Should the new Log View use the saved time interval <strong>{{logView.TimeIntervalConfig.Name}}</strong>?<br/>Choose <strong>No</strong> to create it with no time interval setting at all.",
                        YesClick = "createLogViewFromCurrentSettings({ keepTimeInterval: true })",
                        NoClick = "createLogViewFromCurrentSettings({ keepTimeInterval: false })"
                    }));
                }

                // The column confirmation is rendered only for a log view flagged
                // IsSystemProperty. Its Yes and No handlers call the same function with
                // keepColumns true or false.
                if (Model.LogView.IsSystemProperty)
                {
                    Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
                    {
                        ConfirmModalId = "ConfirmModalSeedColumns",
                        AriaLabelledBy = "confirmModalSeedColumns",
                        Title = "Columns for the new Log View",
                        Icon = "<i class=\"far fa-fw fa-table-columns\"></i>",
                        Text = "In the Admin Log View the result columns are generated from the current search, so they are not part of any saved configuration.<br/><br/>Should the new Log View keep the <strong>{{resultColumnCount}}</strong> column(s) currently shown?<br/>Choose <strong>No</strong> to use the default column settings instead.",
                        YesClick = "createLogViewFromCurrentSettings({ keepColumns: true })",
                        NoClick = "createLogViewFromCurrentSettings({ keepColumns: false })"
                    }));
                }
            }

            WriteLiteral("\r\n\r\n");
            // Bulk comment and bulk delete are offered only outside BPM searches. The delete
            // confirmation sets only YesClick, passing true to bulkDelete, and leaves NoClick
            // unset.
            if (!Model.IsBPMSearch)
            {
                Write(await Html.PartialAsync("Modals/BulkCommentModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal
                {
                    ModalId = "BulkCommentModal",
                    AriaLabelledBy = "bulkCommentModal",
                    Title = "Comment",
                    JSManager = "bulkCommentModalManager"
                }));

                Write(await Html.PartialAsync("Modals/ConfirmModal", new Gallerel.WebClientCore.Models.ConfirmModal
                {
                    ConfirmModalId = "ConfirmModalBulkDelete",
                    AriaLabelledBy = "confirmModalBulkDelete",
                    Title = "Confirm intent to Delete",
                    Icon = "<i class=\"far fa-fw fa-trash-can\"></i>",
                    Text = "Are you sure you want to Delete <strong>{{amountToBulkDelete}}</strong> Log Events?<br/>This action can not be undone.",
                    YesClick = "bulkDelete(true)"
                }));
            }

            WriteLiteral("\r\n\r\n");
            // Inclusion depends on the log view's ViewRawMessage permission rather than on
            // administrator status. The second argument is passed as null.
            if (Model.LogView.IsPermitted(PermissionObjectTypes.ViewRawMessage, null))
            {
                Write(await Html.PartialAsync("Modals/ViewRawMessageModal", new Gallerel.WebClientCore.Models.Modals.StandardEditModal
                {
                    ModalId = "ViewRawMessageModal",
                    AriaLabelledBy = "viewRawMessageModal",
                    Title = "View Message",
                    JSManager = "viewRawMessageManager"
                }));
            }

            WriteLiteral("\r\n");
            // Find Related is always rendered, whatever the user or search type. ShowBPMs is the
            // inverse of IsBPMSearch, so a BPM search gets the modal with its BPM part switched
            // off.
            Write(await Html.PartialAsync("Modals/FindRelatedModal", new Gallerel.WebClientCore.Models.Modals.FindRelatedModal
            {
                ModalId = "FindRelatedModal",
                AriaLabelledBy = "findRelatedModal",
                Title = "Find Related",
                Text = "Contract",
                Icon = "<i class=\"fa fa-search\"></i>",
                JSManager = "findRelatedManager",
                ShowBPMs = !Model.IsBPMSearch
            }));

            WriteLiteral("\r\n\r\n");
            if (!Model.IsBPMSearch)
            {
                // The CSV export settings modal is another non-BPM-only entry.
                Write(await Html.PartialAsync("Modals/PrintSettingsModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal
                {
                    ModalId = "PrintSettingsModal",
                    AriaLabelledBy = "printSettingsModal",
                    Title = "Export to CSV",
                    Icon = "<i class=\"far fa-fw fa-file-csv\"></i>",
                    JSManager = "printSettingsManager"
                }));
            }

            WriteLiteral("\r\n");
            // Two separate permission checks apply here. RepairMessage decides whether the resend
            // modal exists at all. MessageRepairManual only sets a flag inside it, so a user may
            // see resend without manual repair.
            if (Model.LogView.IsPermitted(PermissionObjectTypes.RepairMessage, null))
            {
                Write(await Html.PartialAsync("Modals/ResendMessageModal", new Gallerel.WebClientCore.Models.ResendMessageModal
                {
                    ModalId = "ResendMessageModal",
                    Title = "Resend Message",
                    Icon = "<i class=\"fas fa-fw fa-repeat\"></i>",
                    JSManager = "resendMessageManager",
                    RepairPermission = Model.LogView.IsPermitted(PermissionObjectTypes.MessageRepairManual, null)
                }));
            }

            WriteLiteral("\r\n");
            // A blank view-message modal is always rendered. Unlike the others, its id starts with
            // a lowercase letter and it has no title.
            Write(await Html.PartialAsync("Modals/BlankModal", new Gallerel.WebClientCore.Models.Modals.StandardViewModal
            {
                ModalId = "viewMessageModal",
                JSManager = "viewMessageModalManager"
            }));
            WriteLiteral("\r\n");
        }

        /// <summary>
        /// The RazorInject properties are filled in by the view activator before ExecuteAsync runs,
        /// which is why they have only private setters.
        /// </summary>
        [RazorInject]
        public ScopedSettings _scopedSettings { get; private set; }

        [RazorInject]
        public IModelExpressionProvider ModelExpressionProvider { get; private set; }

        [RazorInject]
        public IUrlHelper Url { get; private set; }

        [RazorInject]
        public IViewComponentHelper Component { get; private set; }

        [RazorInject]
        public IJsonHelper Json { get; private set; }

        /// <summary>
        /// Html is typed to the page model and is the helper every branch above relies on, both for
        /// IsAdministrator and for PartialAsync.
        /// </summary>
        [RazorInject]
        public IHtmlHelper<SearchFormViewModel> Html { get; private set; }
    }
}
#pragma warning restore 1591
