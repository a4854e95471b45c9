/*
 * Builds the ng-show conditions for a table row's Delete, Restore and Hard Delete menu items from
 * one row variable name. Each condition starts from the row's deleted test. When Protected is set
 * it also gets a protection clause, and last of all it is ANDed with NgShow. Protected rows get
 * parallel variants, so the plain and protected forms of an item never show together.
 */
using Microsoft.AspNetCore.Html;

namespace Gallerel.WebClientCore.Models.Parts.Tables
{
    /// <summary>
    /// Row Actions dropdown for table rows.
    /// </summary>
    public class RowActionsPart(string row)
    {
        /// <summary>
        /// The trash glyphs.
        /// </summary>
        public const string DeleteIcon = "far fa-fw fa-trash-can";
        public const string RestoreIcon = "fas fa-fw fa-trash-can-arrow-up";
        public const string HardDeleteIcon = "far fa-fw fa-trash-xmark";

        public string ProtectedReason { get; set; } = string.Empty;

        public string DeleteLabel { get; set; } = "Delete";

        public string RestoreLabel { get; set; } = "Restore";

        /// <summary>Omit a prefab to leave it off the menu.</summary>
        public bool ShowDelete { get; set; } = true;

        public bool ShowRestore { get; set; } = true;

        /// <summary>
        /// The confirmation modals the prefabs open.
        /// </summary>
        public string DeleteModalId { get; set; } = "ConfirmModalDelete";

        public string RestoreModalId { get; set; } = "ConfirmModalRestore";

        /// <summary>
        /// The Angular name of the row variable, such as "user"; every default expression below is
        /// built from it.
        /// </summary>
        public string Row { get; } = row;

        /// <summary>
        /// Capitalizes the first letter, so row "user" gives setSelectedUser(user); row must be
        /// non-empty, because row[0] is read here.
        /// </summary>
        public string SetSelected { get; set; } = $"setSelected{char.ToUpperInvariant(row[0])}{row.Substring(1)}({row})";

        /// <summary>
        /// Row "user" gives user.IsDeleted==true; replace it when deletion is tested another way.
        /// </summary>
        public string IsDeleted { get; set; } = row + ".IsDeleted==true";

        /// <summary>
        /// Optional extra ng-show condition ANDed onto every menu item. Null or empty means always shown.
        /// </summary>
        public string NgShow { get; set; }

        /// <summary>
        /// Optional Angular expression for items that may not be deletable. When set it hides plain Delete and Restore while it holds.
        /// </summary>
        public string Protected { get; set; }

        public bool HasProtected => !string.IsNullOrEmpty(Protected);

        /// <summary>
        /// Optional Angular handler for Hard Delete. Null hides the item unless HardDeleteModalId is set.
        /// </summary>
        public string HardDeleteNgClick { get; set; }

        /// <summary>Optional confirmation modal Hard Delete opens.</summary>
        public string HardDeleteModalId { get; set; }

        /// <summary>Optional condition for Hard Delete, used in place of IsDeleted.</summary>
        public string HardDeleteNgShow { get; set; }

        public string HardDeleteTestId { get; set; }

        /// <summary>
        /// True when either a click handler or a modal is given, so a modal alone is enough to show
        /// the item.
        /// </summary>
        public bool ShowHardDelete => !string.IsNullOrEmpty(HardDeleteNgClick) || !string.IsNullOrEmpty(HardDeleteModalId);

        /// <summary>Every item is ANDed with NgShow, so rows with their own condition compose instead of overlapping.</summary>
        private string And(string condition) => string.IsNullOrEmpty(NgShow) ? condition : condition + " && " + NgShow;

        /// <summary>Unprotected prefabs additionally hide while the row is protected.</summary>
        private string Unprotected(string condition) => HasProtected ? And(condition + " && !(" + Protected + ")") : And(condition);

        /// <summary>The protected variants show instead, and only then.</summary>
        private string WhenProtected(string condition) => And(condition + " && (" + Protected + ")");

        /// <summary>
        /// With row "user", Protected "user.locked" and NgShow "canEdit" this gives
        /// !(user.IsDeleted==true) &amp;&amp; !(user.locked) &amp;&amp; canEdit.
        /// </summary>
        public string DeleteNgShow => Unprotected("!(" + IsDeleted + ")");

        /// <summary>
        /// The same shape without the negation, so Delete and Restore never show for the same row.
        /// </summary>
        public string RestoreNgShow => Unprotected("(" + IsDeleted + ")");

        /// <summary>
        /// HardDeleteNgShow replaces the deleted test when set; otherwise Hard Delete shows only
        /// for rows that are already deleted.
        /// </summary>
        public string HardDeleteCondition => Unprotected("(" + (HardDeleteNgShow ?? IsDeleted) + ")");

        /// <summary>
        /// Protected variants, shown only when the row is protected.
        /// </summary>
        public string ProtectedDeleteNgShow => WhenProtected("!(" + IsDeleted + ")");

        /// <summary>
        /// With the same inputs this gives (user.IsDeleted==true) &amp;&amp; (user.locked)
        /// &amp;&amp; canEdit, the exact counterpart of the plain restore condition.
        /// </summary>
        public string ProtectedRestoreNgShow => WhenProtected("(" + IsDeleted + ")");

        public string ProtectedHardDeleteNgShow => WhenProtected("(" + (HardDeleteNgShow ?? IsDeleted) + ")");

        /// <summary>
        /// Shows the reason exactly while the protection condition holds, still ANDed with NgShow.
        /// </summary>
        public string ProtectedReasonNgShow => And("(" + Protected + ")");
    }
}
