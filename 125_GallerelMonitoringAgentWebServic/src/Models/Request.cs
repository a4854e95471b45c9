/*
 * Collects the settings for one monitoring request. These are the headers, query parameters, body,
 * method, timeout and retry policy, one settings object per authentication scheme, a SOAP flag,
 * and HTTPS handling with certificate expiry thresholds.
 */
using System.Collections.Generic;
using Gallerel.Libraries.Contracts.DataContracts;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class Request
    {
        public List<RequestHeader> Headers { get; set; }
        public string Body { get; set; }
        public string Method { get; set; }
        /// <summary>
        /// The worker item states Timeout in seconds in its timeout message and uses 120 seconds
        /// there when Timeout is zero or less.
        /// </summary>
        public int Timeout { get; set; }
        public bool AllowRetries { get; set; }
        /// <summary>
        /// A negative RetryCount keeps failures on RetryStatusCode forever in the worker item.
        /// </summary>
        public int RetryCount { get; set; }
        /// <summary>
        /// The status shown in place of a real failure while retries remain.
        /// </summary>
        public ResourceStatusCode RetryStatusCode { get; set; }

        public Impersonation Impersonation { get; set; }
        public BasicAuthentication BasicAuthentication { get; set; }
        public OAuth2Authentication OAuth2Authentication { get; set; }
        public TokenUserNamePasswordAuthentication TokenUserNamePasswordAuthentication { get; set; }
        public CertificateAuth CertificateAuthentication { get; set; }

        public bool IsSoapRequest { get; set; }

        /// <summary>
        /// QueryParams is the only list created by default; Headers stays null until assigned.
        /// </summary>
        public List<QueryParam> QueryParams { get; set; } = new List<QueryParam>();

        public bool HttpsEvaluateCertificate { get; set; }
        
        /// <summary>
        /// Days before expiry below which the certificate turns Warning; zero or less skips this
        /// check.
        /// </summary>
        public int HttpsCertificateWarningDays { get; set; }
        
        /// <summary>
        /// Days before expiry below which the certificate turns Error; zero or less skips this
        /// check.
        /// </summary>
        public int HttpsCertificateErrorDays { get; set; }

        public bool HttpsForce { get; set; }
        public bool HttpsAllowInvalid { get; set; }
    }
}
