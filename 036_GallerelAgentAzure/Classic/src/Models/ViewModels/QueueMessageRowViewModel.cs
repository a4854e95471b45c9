/*
 * Row model for one queue message. It adds an id and a status to the inherited row base, hides
 * several base members with string fields of the same names, and derives a label, icon classes and
 * two encoded forms of the id.
 */
using Flurl;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.Agent.Azure.Models.ViewModels
{
    public class QueueMessageRowViewModel : RowItemBase
    {
        public string Id;
        public ResourceStatusCode StatusCode;
        /// <summary>
        /// The new modifier hides the base members of the same name. Code that holds the row as
        /// RowItemBase sees the base versions, not these fields.
        /// </summary>
        public new string Time;
        public new string DateTime;
        public new string Duration;
        public new string HideActions;
        public new string Size;

        /// <summary>
        /// Unlike QueueDetailsViewModel.State, Ok falls to the empty string here, so healthy
        /// messages show no label.
        /// </summary>
        public string State
        {
            get
            {
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "Warning";
                }
                else
                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "Error";
                }
                else
                if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "Unavailable";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Ok uses fa-circle-check here, while QueueDetailsViewModel uses fa-check. Any status
        /// outside the four known ones gets no class.
        /// </summary>
        public string Icon
        {
            get
            {
                if (StatusCode == ResourceStatusCode.Ok)
                {
                    return "fa-circle-check text-success";
                }
                else
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "fa-exclamation-triangle text-warning";
                }
                else
                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "fa-times-circle text-danger";
                }
                else
                if (StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "fa-times-circle";
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// Encodes Id with Flurl's Url.Encode, passing false as the second argument, so the id can
        /// be placed in a URL.
        /// </summary>
        public string MessageIdEncoded
        {
            get
            {
                return Url.Encode(Id, false);
            }
        }

        /// <summary>
        /// Passes Id through the inherited JsonSafe helper each time the property is read.
        /// </summary>
        public string MessageIdJsonFriendly
        {
            get
            {
                return JsonSafe(Id);
            }
        }
    }
}
