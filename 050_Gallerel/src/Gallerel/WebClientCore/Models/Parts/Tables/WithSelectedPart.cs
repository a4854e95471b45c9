/*
 * Models the With Selected bulk menu as a flat list of actions, each tagged with a group. The list
 * is arranged into at most two sections, and each section's ng-show is built from the conditions
 * of its actions. BatchDeleteRestore builds the Restore, Delete and optional Permanently Delete
 * entries, which count and confirm through a scope batch object. BatchManageTags builds the tag
 * entry.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>
    /// Model for the With Selected dropdown on the resource and user tables. Grouping lives here, not in templates.
    /// </summary>
    public class WithSelectedPart
    {
        public string MultiCheck { get; set; } = "multiCheck";

        public string AllCheckboxId { get; set; } = "multiCheckAll";

        /// <summary>
        /// Sections puts Own before Shared in the first section and Destructive before Delete in
        /// the second, keeps the list order within each group and drops an empty section; an action
        /// of any other group appears in no section.
        /// </summary>
        public List<WithSelectedAction> Actions { get; set; } = new();

        /// <summary>The menu made explicit: each non-empty list renders as one section.</summary>
        public List<WithSelectedSection> Sections() => new List<List<WithSelectedAction>>
            {
                Actions.Where(action => action.Group == WithSelectedGroup.Own).Concat(Actions.Where(action => action.Group == WithSelectedGroup.Shared)).ToList(),
                Actions.Where(action => action.Group == WithSelectedGroup.Destructive).Concat(Actions.Where(action => action.Group == WithSelectedGroup.Delete)).ToList()
            }
            .Where(actions => actions.Count > 0)
            .Select(actions => new WithSelectedSection(actions))
            .ToList();

    }

    /// <summary>One list of the With Selected menu. Its condition is that of its children, so it shows exactly when any of them shows.</summary>
    public class WithSelectedSection
    {
        /// <summary>
        /// If any action has an empty NgShow, that action always shows, so the section condition is
        /// "true". Otherwise the conditions are ORed, as in (a&gt;0) || (b&gt;0).
        /// </summary>
        public WithSelectedSection(List<WithSelectedAction> actions)
        {
            Actions = actions;
            NgShow = actions.Any(action => string.IsNullOrEmpty(action.NgShow))
                ? "true"
                : string.Join(" || ", actions.Select(action => "(" + action.NgShow + ")"));
        }

        public List<WithSelectedAction> Actions { get; }

        public string NgShow { get; }
    }

    public class WithSelectedAction
    {
        public WithSelectedGroup Group { get; set; }

        public string Label { get; set; } = string.Empty;

        public string IconClass { get; set; } = string.Empty;

        public string NgClick { get; set; } = string.Empty;

        public string NgShow { get; set; } = string.Empty;

        /// <summary>Extra classes for a highlighted entry such as the destructive text-danger.</summary>
        public string CssClass { get; set; } = string.Empty;

        /// <summary>Optional Angular expression; when true the item stays visible but cannot be chosen.</summary>
        public string NgDisabled { get; set; } = string.Empty;

        /// <summary>Optional helper shown under the label of a guarded item.</summary>
        public string Note { get; set; } = string.Empty;

        /// <summary>
        /// Builder for the confirm-then-batch Restore, Delete and Hard Delete entries. Null hardDelete omits that entry.
        /// </summary>
        public static List<WithSelectedAction> BatchDeleteRestore(string batch = "batch", string deleteLabel = "Delete", string restoreLabel = "Restore", string hardDelete = null, bool showRestore = true, string protectedReason = null)
        {
            // A non-empty protectedReason puts every entry into guarded mode.
            bool guarded = !string.IsNullOrEmpty(protectedReason);

            // Puts each entry in the Delete group. Unguarded, an entry shows only while its count
            // is above zero. Guarded, it also shows while blocked, but then it is disabled and
            // carries the reason as its note. For example, the guarded Restore of batch "batch"
            // shows on batch.count(true)>0 || batch.blocked(true).
            WithSelectedAction Entry(WithSelectedAction entry, string count, string blocked)
            {
                entry.Group = WithSelectedGroup.Delete;
                entry.NgShow = guarded ? count + ">0 || " + blocked : count + ">0";

                if (guarded)
                {
                    // Kept visible but disabled, with the reason as note.
                    entry.NgDisabled = blocked;
                    entry.Note = protectedReason;
                }

                return entry;
            }

            var actions = new List<WithSelectedAction>();

            // With showRestore false, Restore is dropped; Delete is always added.
            if (showRestore)
            {
                // The label shows a live count, such as "Restore ({{batch.count(true)}})"; Restore
                // passes true and Delete passes false to the same count, blocked and confirm
                // calls.
                actions.Add(Entry(new WithSelectedAction { Label = restoreLabel + " ({{" + batch + ".count(true)}})", IconClass = RowActionsPart.RestoreIcon, NgClick = batch + ".confirm(true)" }, batch + ".count(true)", batch + ".blocked(true)"));
            }

            actions.Add(Entry(new WithSelectedAction { Label = deleteLabel + " ({{" + batch + ".count(false)}})", IconClass = RowActionsPart.DeleteIcon, NgClick = batch + ".confirm(false)" }, batch + ".count(false)", batch + ".blocked(false)"));

            // hardDelete names a separate scope object; its entry counts with countSelected(),
            // confirms with multiCheck.selected() and is styled text-danger.
            if (!string.IsNullOrEmpty(hardDelete))
            {
                actions.Add(Entry(new WithSelectedAction { Label = "Permanently Delete ({{" + hardDelete + ".countSelected()}})", IconClass = RowActionsPart.HardDeleteIcon, NgClick = hardDelete + ".confirm(multiCheck.selected())", CssClass = "text-danger" }, hardDelete + ".countSelected()", hardDelete + ".blocked()"));
            }

            return actions;
        }

        /// <summary>The documentation list's form: hardDeleteShipProtected false leaves the Permanently Delete entry unguarded.</summary>
        public static List<WithSelectedAction> BatchDeleteRestore(string batch, string hardDeleteModalId, bool hardDeleteShipProtected, string shipProtectedReason, string deleteLabel = "Delete", string restoreLabel = "Restore")
        {
            var actions = BatchDeleteRestore(batch, deleteLabel, restoreLabel, hardDeleteModalId, true, shipProtectedReason);
            if (!hardDeleteShipProtected && !string.IsNullOrEmpty(hardDeleteModalId))
                actions[^1] = BatchDeleteRestore(batch, deleteLabel, restoreLabel, hardDeleteModalId)[^1];
            return actions;
        }

        /// <summary>Restore and Delete, plus Permanently Delete through the scope object hardDeleteNgClick names.</summary>
        public static List<WithSelectedAction> BatchDeleteRestore(string batch, string hardDeleteNgClick) => BatchDeleteRestore(batch, "Delete", "Restore", hardDeleteNgClick);

        /// <summary>lockBuiltIn with lockedReason guards every entry: blocked items stay visible, disabled, with the reason.</summary>
        public static List<WithSelectedAction> BatchDeleteRestore(string batch, string deleteLabel, string restoreLabel, string hardDelete, string lockedReason, bool lockBuiltIn) =>
            BatchDeleteRestore(batch, deleteLabel, restoreLabel, hardDelete, true, lockBuiltIn ? lockedReason : null);

        /// <summary>hardDeleteCount false drops the live count from the Permanently Delete label.</summary>
        public static List<WithSelectedAction> BatchDeleteRestore(string ngModel, string deleteText, string restoreText, bool hardDeleteCount, string confirmAction)
        {
            var actions = BatchDeleteRestore(ngModel, deleteText, restoreText, confirmAction);
            if (!hardDeleteCount && !string.IsNullOrEmpty(confirmAction))
                actions[^1].Label = "Permanently Delete";
            return actions;
        }

        /// <summary>
        /// Goes into the Shared group, so Sections places it after any Own actions; its NgShow is
        /// empty, so the first section then always shows.
        /// </summary>
        public static WithSelectedAction BatchManageTags(string tags = "batch.tags")
        {
            return new WithSelectedAction { Group = WithSelectedGroup.Shared, Label = "Manage Tags", IconClass = "far fa-fw fa-hashtag", NgClick = tags + ".open()" };
        }
    }
}
