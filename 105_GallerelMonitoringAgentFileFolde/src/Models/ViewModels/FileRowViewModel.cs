/*
 * Display row for one file, mixing public fields and properties. Icon and State derive CSS icon
 * classes and a status word from StatusCode. FullPathEncoded URL-encodes FullPath for use in a
 * URL.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using System;
using System.Web;

namespace Gallerel.MonitoringAgent.FileFolder.Models.ViewModels
{
    public class FileRowViewModel
    {
        public string Name;

        public string Folder { get; set; }

        public DateTime DateTime;

        public string Duration;

        public string FullPath;

        /// <summary>
        /// Recomputed on every read; UrlEncode turns spaces into '+' and returns null for a null
        /// FullPath.
        /// </summary>
        public string FullPathEncoded => HttpUtility.UrlEncode(FullPath);

        public string HideActions;

        public string Icon
        {
            get
            {
                // Any status other than the four handled gives an empty string; Undefined gets the
                // error icon without a color class.
                if (StatusCode == ResourceStatusCode.Success)
                {
                    return "fa-check text-success";
                }

                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "fa-exclamation-triangle text-warning";
                }

                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "fa-times-circle text-danger";
                }

                if (StatusCode == ResourceStatusCode.Undefined)
                {
                    return "fa-times-circle";
                }

                return string.Empty;
            }
        }

        public string ServerTime;

        public string Size;

        public ResourceStatusCode StatusCode;

        public string State
        {
            get
            {
                // Success gives an empty string, as does any unhandled status, so only warning,
                // error and unavailable rows show a label.
                if (StatusCode == ResourceStatusCode.Warning)
                {
                    return "Warning";
                }

                if (StatusCode == ResourceStatusCode.Error)
                {
                    return "Error";
                }

                if (StatusCode == ResourceStatusCode.Undefined)
                {
                    return "Unavailable";
                }

                return string.Empty;
            }
        }

        public string Time;
    }
}
