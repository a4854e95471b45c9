/*
 * Gives the pre-2.0 settings file a typed shape: UpdateToSettingsSchemaVersionAsync deserializes
 * it into SettingsModelVersion16 with default System.Text.Json options, which match property names
 * case-sensitively, and passes it to ConvertToNewSchema. Each 16-suffixed type mirrors a current
 * settings type, so a web service nests a request with its authentication blocks and a response
 * with its checks. A section missing from the file stays null, and a missing number or flag reads
 * as its default, such as 0 or false.
 */
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;

using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.WebServices.Settings.OldSettingsModelSchemaBeforeDevKit;

/// <summary>
/// Settings.json of the agent before version 2 (schema "1.6"), read once to migrate it.
/// Secrets are JsonElements because old files hold either a plain string or an object with a
/// "Protected" property.
/// </summary>
public class SettingsModelVersion16
{
    public string? Environment { get; set; }

    public bool Debug { get; set; }

    public string? Version { get; set; }

    /// <summary>
    /// Null, not empty, when the file has no Applications array; the same holds for WebServices.
    /// </summary>
    public List<Application16>? Applications { get; set; }

    public List<WebService16>? WebServices { get; set; }
}

public class Application16
{
    public int ApplicationId { get; set; }

    public string? Name { get; set; }

    public string? Description { get; set; }
}

public class WebService16
{
    public bool Enabled { get; set; }

    public string? Name { get; set; }

    public string? Uri { get; set; }

    public string? Description { get; set; }

    public int? ApplicationId { get; set; }

    public int PollingInterval { get; set; }

    public Request16? Request { get; set; }

    public Response16? Response { get; set; }
}

public class Request16
{
    public List<RequestHeader16>? Headers { get; set; }

    public string? Body { get; set; }

    public string? Method { get; set; }

    public int Timeout { get; set; }

    public bool AllowRetries { get; set; }

    public int RetryCount { get; set; }

    /// <summary>
    /// Not nullable, unlike RequestConfiguration.RetryStatusCode, so an absent value reads as the
    /// enum's zero value rather than as unset.
    /// </summary>
    public ResourceStatusCodeDto RetryStatusCode { get; set; }

    public Impersonation16? Impersonation { get; set; }

    public BasicAuthentication16? BasicAuthentication { get; set; }

    public OAuth2Authentication16? OAuth2Authentication { get; set; }

    public TokenUserNamePasswordAuthentication16? TokenUserNamePasswordAuthentication { get; set; }

    public CertificateAuth16? CertificateAuthentication { get; set; }

    public bool IsSoapRequest { get; set; }

    public List<QueryParam16>? QueryParams { get; set; }

    public bool HttpsEvaluateCertificate { get; set; }

    public int HttpsCertificateWarningDays { get; set; }

    public int HttpsCertificateErrorDays { get; set; }

    public bool HttpsForce { get; set; }

    public bool HttpsAllowInvalid { get; set; }
}

public class Response16
{
    public bool WarningTimeEnabled { get; set; }

    public int WarningTime { get; set; }

    public int WarningSamplesCount { get; set; }

    public bool ErrorTimeEnabled { get; set; }

    public int ErrorTime { get; set; }

    public int ErrorSamplesCount { get; set; }

    public List<ExpectedHttpStatusCode16>? ExpectedHttpStatusCodes { get; set; }

    public List<BodyEvaluation16>? BodyEvaluations { get; set; }
}

public class RequestHeader16
{
    public string? Name { get; set; }

    public string? Value { get; set; }
}

/// <summary>
/// Each item inherits Name and Value from RequestHeader16, the way QueryParam does from
/// RequestHeader.
/// </summary>
public class QueryParam16 : RequestHeader16
{
    public bool IsDateTime { get; set; }

    public bool IsUTC { get; set; }

    public string? TimeZoneId { get; set; }

    public string? Format { get; set; }
}

public class Impersonation16
{
    public bool Enabled { get; set; }

    public string? DomainUser { get; set; }

    /// <summary>
    /// JsonElement? lets both the plain-string form and the object form deserialize; the element's
    /// ValueKind tells them apart.
    /// </summary>
    public JsonElement? Password { get; set; }
}

public class BasicAuthentication16
{
    public bool Enabled { get; set; }

    public string? User { get; set; }

    public JsonElement? Password { get; set; }
}

public class OAuth2Authentication16
{
    public bool Enabled { get; set; }

    public string? ClientId { get; set; }

    public JsonElement? ClientSecret { get; set; }

    public string? CallbackUrl { get; set; }

    public string? AuthorizeUrl { get; set; }

    public string? TokenUrl { get; set; }

    public string? Scope { get; set; }
}

public class TokenUserNamePasswordAuthentication16
{
    public bool Enabled { get; set; }

    public string? User { get; set; }

    public JsonElement? Password { get; set; }

    public string? TokenUrl { get; set; }
}

public class CertificateAuth16
{
    public bool Enabled { get; set; }

    public CertificateSourceType16 SourceType { get; set; }

    public string? File { get; set; }

    /// <summary>
    /// A plain string, unlike the JsonElement secrets of the other authentication blocks, so only a
    /// string value deserializes here.
    /// </summary>
    public string? CertificatePassword { get; set; }

    /// <summary>
    /// Null when the file has no Store object, whereas CertificateAuth.Store starts as a new
    /// CertificateStore.
    /// </summary>
    public Store16? Store { get; set; }

    public string? Input { get; set; }
}

public class Store16
{
    public StoreName Name { get; set; }

    public StoreLocation Location { get; set; }

    public X509FindType FindType { get; set; }

    public string? Value { get; set; }

    public bool OnlyValidCertificate { get; set; }
}

public class ExpectedHttpStatusCode16
{
    /// <summary>
    /// Read with default options, so the file holds the number, such as 200, not a name such as
    /// "OK".
    /// </summary>
    public HttpStatusCode HttpStatusCode { get; set; }
}

public class BodyEvaluation16
{
    /// <summary>
    /// An enum here, while BodyEvaluation.ExpressionType is text such as "RegEx" or "XPath".
    /// </summary>
    public ExpressionType16 ExpressionType { get; set; }

    public string? Expression { get; set; }

    public string? ExpectedResult { get; set; }

    public bool ExpectNoMatch { get; set; }

    /// <summary>
    /// An enum here, while BodyEvaluation.LogicalOperator is an int using the LogicalOperator
    /// constants 0 (And) and 1 (Or).
    /// </summary>
    public LogicalOperator16 LogicalOperator { get; set; }
}
