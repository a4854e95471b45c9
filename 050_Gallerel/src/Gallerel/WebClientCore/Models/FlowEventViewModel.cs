/*
 * Collects what a view needs to show one flow event: the log view, the event, its message wrapper
 * JSON, the display fields, a copy URL, hidden field values and spacing.
 */
using Gallerel.Libraries.Model.Api.v4.FlowEventDetails;
using Gallerel.Libraries.Model.Config;

using System.Collections.Generic;

namespace Gallerel.WebClientCore.Models
{
    public class FlowEventViewModel
    {
        private string InternalMargin;

        public LogView LogView { get; set; }

        public long? FlowSearchGroup { get; set; }

        public FlowEventDetailsEvent FlowEvent { get; set; }

        public string MessageWrapperJson { get; set; }

        public List<DisplayField> DisplayFields { get; set; }

        public string CopyUrl { get; set; }

        /// <summary>
        /// Reading Margin returns "mb-3" while nothing has been stored, and also after a null is
        /// assigned, so any non-null value overrides the default.
        /// </summary>
        public string Margin
        {
            get
            {
                return InternalMargin ?? "mb-3";
            }
            set
            {
                InternalMargin = value;
            }
        }

        public Dictionary<string, string> HiddenAdditionalFieldValues { get; set; }

        // Log Search ND37: page-level hint for the message body presenter's raw override.
        public MessageEncodingResolution MessageEncoding { get; set; }
    }
}
