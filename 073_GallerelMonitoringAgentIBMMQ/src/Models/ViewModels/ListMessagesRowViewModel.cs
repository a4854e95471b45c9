using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
using Gallerel.MonitoringAgent.IBMMQ.Models.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Gallerel.MonitoringAgent.IBMMQ.Models.ViewModels
{
    /// <summary>
    /// List Messages Row View Model
    /// </summary>
    public class ListMessagesRowViewModel
    {
        /// <summary>
        /// Message Identifier in Bytes
        /// </summary>
        internal byte[] MessageId { get; set; }

        /// <summary>
        /// Resource Status Code (Good/Information, Warning, Error)
        /// </summary>
        public ResourceStatusCode StatusCode { get; set; }

        /// <summary>
        /// Time of the Message Creation
        /// </summary>
        public string Time { get; set; }

        /// <summary>
        /// DateTime of the Message Creation
        /// </summary>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// UTC SPAN
        /// </summary>
        public string UTCOffSet { get; set; }

        /// <summary>
        /// Overtime
        /// </summary>
        public string Overtime { get; set; }

        /// <summary>
        /// Size
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Header Log Text
        /// </summary>
        public string LogText { get; set; }

        /// <summary>
        /// CSS Persistence Icon
        /// </summary>
        public string PersistenceIcon
        {
            get
            {
                // Only persistence values 0 and 1 get an icon. Any other value renders with no
                // icon.
                if (this.Persistence == 0)
                    return "fa-times-circle text-info";
                else if (this.Persistence == 1)
                    return "fa-bookmark text-info";
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Persistence State of the message
        /// </summary>
        public int Persistence { get; internal set; }

        /// <summary>
        /// Textual State Representation
        /// </summary>
        public string State
        {
            get
            {
                // Any status other than Warning, Error or Unavailable is shown as within
                // thresholds.
                if (this.StatusCode == ResourceStatusCode.Warning)
                    return "Warning";
                else if (this.StatusCode == ResourceStatusCode.Error)
                    return "Error";
                else if (this.StatusCode == ResourceStatusCode.Unavailable)
                    return "Unavailable";
                else
                    return "Message is within user defined thresholds";
            }
        }

        /// <summary>
        /// Textual Persistence State Representation
        /// </summary>
        public string PersistenceState
        {
            get
            {
                if (this.Persistence == 0)
                    return "Message do not persist";
                else if (this.Persistence == 1)
                    return "Message persists";
                else
                    return $"Message has MQC Persistence value = '{this.Persistence}";
            }
        }

        /// <summary>
        /// Message identifier as hex string
        /// </summary>
        public string MessageIdInBytes
        {
            get
            {
                // Null when the message has no ID, so the view can leave the field empty.
                if (this.MessageId != null)
                {
                    return this.MessageId.ByteArrayToHexString();
                }

                return null;
            }
        }

        /// <summary>
        /// Shorten message ID
        /// </summary>
        public string MessageIdHtmlSafe
        {
            get
            {
                if (this.MessageId != null)
                {
                    // Keeps leading letters, digits and whitespace of the UTF-8 decoded ID, then
                    // appends the remaining bytes as hyphenated hex from the first other
                    // character. Example: bytes 41 42 00 FF give "AB00-FF".
                    var littleHelper = System.Text.Encoding.UTF8.GetString(this.MessageId);
                    var result = string.Empty;

                    for (int i = 0; i < littleHelper.Length; i++)
                    {
                        if (char.IsLetterOrDigit(littleHelper[i]) || char.IsWhiteSpace(littleHelper[i]))
                            result += littleHelper[i];
                        else
                        {
                            result += BitConverter.ToString(this.MessageId.Skip(System.Text.Encoding.UTF8.GetByteCount(littleHelper.Substring(0, i))).ToArray());
                            // Stops after the first non-text character, because the hex suffix
                            // already covers every remaining byte.
                            break;
                        }
                    }

                    return result;
                }

                return null;
            }
        }


        /// <summary>
        /// CSS Icon
        /// </summary>
        public string Icon
        {
            get
            {
                if (this.StatusCode == ResourceStatusCode.Warning)
                    return "fa-exclamation-triangle text-warning";
                else if (this.StatusCode == ResourceStatusCode.Error)
                    return "fa-times-circle text-danger";
                else if (this.StatusCode == ResourceStatusCode.Unavailable)
                    return "fa-times-circle";
                else
                    return "fa-check text-success";
            }
        }

        /// <summary>
        /// User
        /// </summary>
        public string User { get; internal set; }

        /// <summary>
        /// Message format
        /// </summary>
        public string Format { get; internal set; }

        /// <summary>
        /// Name of the application that posted the message
        /// </summary>
        public string PutApplicationName { get; internal set; }
    }
}
