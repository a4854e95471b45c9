/*
 * Edit modal for filter groups. It runs in one of three modes and can be tied to a log view id.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class FilterGroupsModal : EditModal
    {
        public FilterGroupsModal() : base()
        {
            // Starts with an empty prefix rather than null.
            NameIdPrefix = string.Empty;
        }

        /// <summary>
        /// Mode of the modal.
        /// </summary>
        public enum FilterGroupsModalMode
        {
            /// <summary>
            /// Values start at 1, so an unset Mode is 0, which matches none of the named modes.
            /// </summary>
            SearchFields = 1,
            Restrictions = 2,
            PostGroups = 3
        }


        public bool ShowAvialable { get; set; }

        public string NameIdPrefix { get; set; }

        public FilterGroupsModalMode Mode { get; set; }

        public int? LogViewId { get; set; }
    }
}
