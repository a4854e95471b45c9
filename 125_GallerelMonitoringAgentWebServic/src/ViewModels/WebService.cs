/*
 * Flattens a monitored web service model into a read-only view. The constructor copies the
 * polling, request, response-time, certificate and HTTPS settings. It turns each authentication
 * setting into a nullable enabled flag and rebuilds the body checks, headers and query parameters
 * as indexed display items. Descriptive text such as Title, Name and ApplicationName is not filled
 * here and is left to code in the same assembly through internal setters.
 */
using System.Collections.Generic;
using Gallerel.MonitoringAgent.WebServices.Models;

namespace Gallerel.MonitoringAgent.WebServices.ViewModels
{
    public class WebService
    {
        /// <summary>
        /// Public fields created up front, so the constructor can append to them.
        /// </summary>
        public List<BodyEvaluation> BodyEvaluations = new List<BodyEvaluation>();
        public List<Header> Headers = new List<Header>();
        public List<QueryParameter> QueryParameters = new List<QueryParameter>();

        /// <summary>
        /// webService.Request and webService.Response must be set, along with their
        /// BodyEvaluations, Headers and QueryParams lists, because each is read without a null
        /// check.
        /// </summary>
        public WebService(Models.WebService webService)
        {
            PollingInterval = webService.PollingInterval;
            RequestTimeout = webService.Request.Timeout;
            AllowRetries = webService.Request.AllowRetries;
            NumberOfRetries = webService.Request.RetryCount;
            // URI takes the generated address, while BaseURI keeps the configured Uri.
            URI = webService.GeneratedURI;
            BaseURI = webService.Uri;
            Method = webService.Request.Method;
            IsSoap = webService.Request.IsSoapRequest;
            Body = webService.Request.Body;
            WarningTimeEnabled = webService.Response.WarningTimeEnabled;
            WarningSamplesCount = webService.Response.WarningSamplesCount;
            WarningTime = webService.Response.WarningTime;
            ErrorTimeEnabled = webService.Response.ErrorTimeEnabled;
            ErrorSamplesCount = webService.Response.ErrorSamplesCount;
            ErrorTime = webService.Response.ErrorTime;

            // The certificate day thresholds are shown under the names WarningLimit and
            // ErrorLimit.
            WarningLimit = webService.Request.HttpsCertificateWarningDays;
            ErrorLimit = webService.Request.HttpsCertificateErrorDays;
            MonitorCertificate = webService.Request.HttpsEvaluateCertificate;

            HttpsForce = webService.Request.HttpsForce;
            HttpsAllowInvalid = webService.Request.HttpsAllowInvalid;

            // Each flag is null when that authentication object is missing and otherwise equals
            // its Enabled value, so a view can tell "not configured" from "off".
            UsesWindowsAuthentication = webService.Request.Impersonation?.Enabled;
            UsesBasicAuthentication = webService.Request.BasicAuthentication?.Enabled;
            UsesOAUTH2 = webService.Request.OAuth2Authentication?.Enabled;
            UsesTokenUserNamePasswordAuthentication = webService.Request.TokenUserNamePasswordAuthentication?.Enabled;
            UsesCertificateAuthentication = webService.Request.CertificateAuthentication?.Enabled;
            foreach (var bodyEvaluation in webService.Response.BodyEvaluations)
            {
                // Index is the count before adding, so items are numbered from 0. IsLast is true
                // when the count after adding equals the source count. For 3 checks, only the
                // third one, Index 2, gets IsLast.
                BodyEvaluations.Add(new BodyEvaluation(bodyEvaluation) { IsLast = BodyEvaluations.Count + 1 == webService.Response.BodyEvaluations.Count, Index = BodyEvaluations.Count });
            }

            foreach (var header in webService.Request.Headers)
            {
                // Headers get an Index but no last-item flag.
                Headers.Add(new Header(header) { Index = Headers.Count });
            }

            foreach (var queryParameter in webService.Request.QueryParams)
            {
                // The same numbering as the body checks: Index from 0, and IsLast only on the
                // final parameter.
                QueryParameters.Add(new QueryParameter(queryParameter) { IsLast = QueryParameters.Count + 1 == webService.Request.QueryParams.Count, Index = QueryParameters.Count });
            }
        }

        public int PollingInterval { get; }
        public int RequestTimeout { get; }
        public bool AllowRetries { get; }
        public int NumberOfRetries { get; }

        public string URI { get; }
        public string BaseURI { get; }
        public string Method { get; }
        public bool IsSoap { get; }
        public string Body { get; }

        public bool WarningTimeEnabled { get; }
        public int WarningSamplesCount { get; }
        public int WarningTime { get; }

        public bool ErrorTimeEnabled { get; }
        public int ErrorSamplesCount { get; }

        public int ErrorTime { get; }

        public int WarningLimit { get; }
        public int ErrorLimit { get; }
        public bool MonitorCertificate { get; }

        public bool HttpsForce { get; }
        public bool HttpsAllowInvalid { get; }

        public bool? UsesWindowsAuthentication { get; }
        public bool? UsesBasicAuthentication { get; }
        public bool? UsesOAUTH2 { get; }
        public bool? UsesTokenUserNamePasswordAuthentication { get; }
        public bool? UsesCertificateAuthentication { get; }

        /// <summary>
        /// The constructor does not fill these, so they stay null or false until set from within
        /// the assembly.
        /// </summary>
        public string Title { get; internal set; }
        public string CallbackOperationName { get; internal set; }
        public string Name { get; internal set; }
        public string CategoryName { get; internal set; }
        public string Description { get; internal set; }
        public bool Details { get; internal set; }
        public string ApplicationName { get; internal set; }
    }
}
