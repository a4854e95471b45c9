/*
 * Modal model that shows a value to copy, together with optional filter fields. Each filter field
 * has its own On/Off string switch. A second link block carries its own modal id, aria label,
 * title, text, label and value.
 */
using Gallerel.WebClientCore.Models.Modals.Contracts;

namespace Gallerel.WebClientCore.Models.Modals
{
    public class CopyValueModal : BaseModal
    {
        public string Label { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// On/Off.
        /// </summary>
        public string ShowFilter { get; set; }

        public string Filter { get; set; }

        /// <summary>
        /// On/Off.
        /// </summary>
        public string ShowFilterSystem { get; set; }

        public string FilterSystem { get; set; }

        /// <summary>
        /// On/Off.
        /// </summary>
        public string ShowFilterService { get; set; }

        public string FilterService { get; set; }

        /// <summary>
        /// On/Off.
        /// </summary>
        public string ShowFilterDirection { get; set; }

        public string FilterDirection { get; set; }

        /// <summary>
        /// On/Off.
        /// </summary>
        public string ShowFilterType { get; set; }

        public string FilterType { get; set; }

        /// <summary>
        /// On/Off.
        /// </summary>
        public string ShowFilterLogAgent { get; set; }

        public string FilterLogAgent { get; set; }

        #region Link2
        /// <summary>
        /// Names ending in 2 let this set sit alongside the inherited ModalId, AriaLabelledBy,
        /// Title and Text and the Label and Value above.
        /// </summary>
        public string ConfirmModalId2 { get; set; }

        public string AriaLabelledBy2 { get; set; }

        public string Title2 { get; set; }

        public string Text2 { get; set; }

        public string Label2 { get; set; }

        /// <summary>
        /// <remarks>Add 'pas-text-danger' if dangerous to copy this link.</remarks>
        /// </summary>
        public string Value2 { get; set; }
        #endregion
    }
}
