/*
 * Carries display data for one API Management logger: plain settable properties, plus two
 * read-only ones that render the IsBuffered flag as text.
 */
using Newtonsoft.Json;

namespace Gallerel.Agent.Azure
{
    class ApiMgmtServiceLoggerDetailViewModel : Gallerel.Agent.Azure.Models.ViewModels.BaseViewModel
    {

        public string CredentialName { get; set; }
        public string CredentialConnectionString { get; set; }
        public string Description { get; set; }
        public bool IsBuffered { get; set; }
        /// <summary>
        /// Returns "checked" only when IsBuffered is true, otherwise an empty string.
        /// </summary>
        public string IsBufferedChecked
        {
            get
            {
                if (!IsBuffered)
                    return string.Empty;

                return "checked";
            }
        }
        /// <summary>
        /// Renders the same flag as Yes or No.
        /// </summary>
        public string IsBufferedCheckedYesNo
        {
            get
            {
                if (!IsBuffered)
                    return "No";

                return "Yes";
            }
        }
        public string LoggerType { get; set; }
        public string ResourceId { get; set; }

        public string ApiMgmtServiceName { get; set; }
        /// <summary>
        /// This and the next two setters are internal, so only code in this assembly can assign
        /// them.
        /// </summary>
        public object Namespace { get; internal set; }
        public string CredentialConnectionStringPart { get; internal set; }
        public string EventHubLinkToAzurePortal { get; internal set; }
    }
}
