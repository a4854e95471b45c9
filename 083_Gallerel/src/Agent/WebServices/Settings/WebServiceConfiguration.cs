using System.Net;
using System.Text.Json.Serialization;

using Gallerel.Agent.WebServices.Models.Metrics;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Models.Generic.Queues;

namespace Gallerel.Agent.WebServices.Settings;

/// <summary>
/// One configured endpoint. Name and ApplicationId identify it; Name and Uri match it to its saved
/// metrics.
/// </summary>
public class WebServiceConfiguration
{
    public bool Enabled { get; set; }

    public string Name { get; set; } = string.Empty;

    public Guid ConfigurationId { get; set; }

    public string? Description { get; set; }

    public int? ApplicationId { get; set; }

    public string Uri { get; set; } = string.Empty;

    public int PollingInterval { get; set; }

    public RequestConfiguration Request { get; set; } = new();

    public ResponseConfiguration Response { get; set; } = new();

    /// <summary>
    /// Runtime state set by the collector for enabled services; never saved.
    /// </summary>
    [JsonIgnore]
    public ValueMetrics? ResponseTimesMetrics { get; set; }

    [JsonIgnore]
    public FixedSizedQueue<IStatistic>? ResponseTimesLastHistory { get; set; }
}

public class RequestConfiguration
{
    public string Method { get; set; } = "GET";

    /// <summary>
    /// Seconds; 0 or less means 120.
    /// </summary>
    public int Timeout { get; set; }

    public bool IsSoapRequest { get; set; }

    public string? Body { get; set; }

    public bool AllowRetries { get; set; }

    public int RetryCount { get; set; }

    /// <summary>
    /// Status reported while retrying (0 OK, 1 WARNING); null means WARNING.
    /// </summary>
    public ResourceStatusCodeDto? RetryStatusCode { get; set; }

    public bool HttpsEvaluateCertificate { get; set; }

    public int HttpsCertificateWarningDays { get; set; }

    public int HttpsCertificateErrorDays { get; set; }

    public bool HttpsForce { get; set; }

    public bool HttpsAllowInvalid { get; set; }

    public List<RequestHeader> Headers { get; set; } = [];

    public List<QueryParam> QueryParams { get; set; } = [];

    public ImpersonationAuth? Impersonation { get; set; }

    public BasicAuth? BasicAuthentication { get; set; }

    public OAuth2Auth? OAuth2Authentication { get; set; }

    public TokenUserNamePasswordAuth? TokenUserNamePasswordAuthentication { get; set; }

    public CertificateAuth? CertificateAuthentication { get; set; }
}

public class ResponseConfiguration
{
    public bool WarningTimeEnabled { get; set; }

    /// <summary>
    /// Milliseconds.
    /// </summary>
    public int WarningTime { get; set; }

    public int WarningSamplesCount { get; set; }

    public bool ErrorTimeEnabled { get; set; }

    public int ErrorTime { get; set; }

    public int ErrorSamplesCount { get; set; }

    /// <summary>
    /// Null or empty accepts any status code.
    /// </summary>
    public List<ExpectedHttpStatusCode>? ExpectedHttpStatusCodes { get; set; }

    public List<BodyEvaluation> BodyEvaluations { get; set; } = [];
}

public class RequestHeader
{
    public string Name { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}

/// <summary>
/// A query parameter; with IsDateTime its Value is a DateTimeGenerator expression.
/// </summary>
public class QueryParam : RequestHeader
{
    public bool IsDateTime { get; set; }

    public bool IsUTC { get; set; }

    public string? TimeZoneId { get; set; }

    public string? Format { get; set; }
}

public class ExpectedHttpStatusCode
{
    public HttpStatusCode HttpStatusCode { get; set; }
}

/// <summary>
/// One check on the response body, joined to the checks before it by LogicalOperator.
/// </summary>
public class BodyEvaluation
{
    /// <summary>
    /// "RegEx", "RegExIsMatch", "XPath" or "JsonPath".
    /// </summary>
    public string ExpressionType { get; set; } = string.Empty;

    public string Expression { get; set; } = string.Empty;

    public string? ExpectedResult { get; set; }

    public bool ExpectNoMatch { get; set; }

    public int LogicalOperator { get; set; }
}

/// <summary>
/// The values BodyEvaluation.LogicalOperator takes, as the settings form stores them.
/// </summary>
public static class LogicalOperator
{
    public const int And = 0;

    public const int Or = 1;
}
