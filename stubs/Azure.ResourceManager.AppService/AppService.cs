// Stand-in for Azure.ResourceManager.AppService (not served): web sites, their WebJobs and certificates, read from Azure Resource Manager through the ArmClient's pipeline.
using System.Text.Json;

using Azure.Core;
using Azure.ResourceManager.Models;
using Azure.ResourceManager.Resources;
using Azure.ResourceManager.StandIn;

namespace Azure.ResourceManager.AppService;

public static class AppServiceExtensions
{
    internal const string ApiVersion = "2023-12-01";

    public static async IAsyncEnumerable<WebSiteResource> GetWebSitesAsync(this SubscriptionResource subscription, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var rest = ArmRest.For(subscription);
        await foreach (var item in rest.ListAsync($"{subscription.Id}/providers/Microsoft.Web/sites", ApiVersion, cancellationToken).ConfigureAwait(false))
        {
            yield return new WebSiteResource(rest.ArmClient, new WebSiteData(item));
        }
    }

    public static async IAsyncEnumerable<AppCertificateResource> GetAppCertificatesAsync(this SubscriptionResource subscription, string? filter = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var rest = ArmRest.For(subscription);
        // The filter argument is ignored in this stub, so every certificate in the subscription is
        // listed; the SDK sends it to the service as $filter.
        await foreach (var item in rest.ListAsync($"{subscription.Id}/providers/Microsoft.Web/certificates", ApiVersion, cancellationToken).ConfigureAwait(false))
        {
            yield return new AppCertificateResource(rest.ArmClient, new AppCertificateData(item));
        }
    }

    public static WebSiteResource GetWebSiteResource(this ArmClient client, ResourceIdentifier id) => new(client, id);
}

public class WebSiteResource : ArmResource
{
    private WebSiteData? _data;

    internal WebSiteResource(ArmClient client, ResourceIdentifier id) : base(client, id)
    {
    }

    internal WebSiteResource(ArmClient client, WebSiteData data) : base(client, data.Id) => _data = data;

    public virtual bool HasData => _data != null;

    public virtual WebSiteData Data => _data ?? throw new InvalidOperationException("The current instance does not have data, you must call Get first.");

    public static ResourceIdentifier CreateResourceIdentifier(string subscriptionId, string resourceGroupName, string name) =>
        new($"/subscriptions/{subscriptionId}/resourceGroups/{resourceGroupName}/providers/Microsoft.Web/sites/{name}");

    public virtual Response<WebSiteResource> Get(CancellationToken cancellationToken = default)
    {
        var rest = ArmRest.For(this);
        var json = rest.Send(RequestMethod.Get, Id.ToString(), AppServiceExtensions.ApiVersion, null, cancellationToken);
        // The result's raw response is null in this stub, unlike the SDK, which returns the HTTP
        // response; the same holds for every other Response.FromValue call in this file.
        return Response.FromValue(new WebSiteResource(Client, new WebSiteData(json)), null!);
    }

    public virtual WebSiteTriggeredwebJobCollection GetWebSiteTriggeredwebJobs() => new(this);

    public virtual WebSiteContinuousWebJobCollection GetWebSiteContinuousWebJobs() => new(this);

    public virtual SitePublicCertificateCollection GetSitePublicCertificates() => new(this);

    public virtual Response<SiteCertificateResource> GetSiteCertificate(string certificateName, CancellationToken cancellationToken = default)
    {
        var json = ArmRest.For(this).Send(RequestMethod.Get, $"{Id}/certificates/{certificateName}", AppServiceExtensions.ApiVersion, null, cancellationToken);
        return Response.FromValue(new SiteCertificateResource(Client, new AppCertificateData(json)), null!);
    }
}

public class WebSiteData
{
    /// <summary>
    /// Only id, name, kind, location and state are read in this stub; the SDK's WebSiteData carries
    /// many more site properties.
    /// </summary>
    internal WebSiteData(JsonElement json)
    {
        Id = json.Id();
        Name = json.Str("name") ?? string.Empty;
        Kind = json.Str("kind");
        Location = new AzureLocation(json.Str("location") ?? string.Empty);
        State = json.Str("properties.state");
    }

    public ResourceIdentifier Id { get; }
    public string Name { get; }
    public string? Kind { get; }
    public AzureLocation Location { get; }
    public string? State { get; }
}

public class WebSiteTriggeredwebJobCollection
{
    private readonly WebSiteResource _site;

    internal WebSiteTriggeredwebJobCollection(WebSiteResource site) => _site = site;

    public virtual async IAsyncEnumerable<WebSiteTriggeredwebJobResource> GetAllAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var rest = ArmRest.For(_site);
        await foreach (var item in rest.ListAsync($"{_site.Id}/triggeredwebjobs", AppServiceExtensions.ApiVersion, cancellationToken).ConfigureAwait(false))
        {
            yield return new WebSiteTriggeredwebJobResource(new TriggeredWebJobData(item));
        }
    }
}

public class WebSiteTriggeredwebJobResource
{
    internal WebSiteTriggeredwebJobResource(TriggeredWebJobData data) => Data = data;

    public virtual TriggeredWebJobData Data { get; }
}

public class TriggeredWebJobData
{
    internal TriggeredWebJobData(JsonElement json)
    {
        Name = json.Str("name") ?? string.Empty;
        LatestRun = json.Get("properties.latest_run") is { } run ? new TriggeredJobRun(run) : null;
    }

    public string Name { get; }
    public TriggeredJobRun? LatestRun { get; }
}

public class TriggeredJobRun
{
    internal TriggeredJobRun(JsonElement json)
    {
        Status = json.Str("status") is { } status ? new TriggeredWebJobStatus(status) : null;
        StartOn = json.Date("start_time");
        Duration = TimeSpan.TryParse(json.Str("duration"), System.Globalization.CultureInfo.InvariantCulture, out var duration) ? duration : null;
        ErrorUri = Uri.TryCreate(json.Str("error_url"), UriKind.Absolute, out var error) ? error : null;
    }

    public TriggeredWebJobStatus? Status { get; }
    public DateTimeOffset? StartOn { get; }
    public TimeSpan? Duration { get; }
    public Uri? ErrorUri { get; }
}

/// <summary>
/// Equality here is the record's case-sensitive string comparison, unlike the SDK's status structs,
/// which compare their values ignoring case.
/// </summary>
public readonly record struct TriggeredWebJobStatus(string Value)
{
    public override string ToString() => Value;
}

public class WebSiteContinuousWebJobCollection
{
    private readonly WebSiteResource _site;

    internal WebSiteContinuousWebJobCollection(WebSiteResource site) => _site = site;

    public virtual async IAsyncEnumerable<WebSiteContinuousWebJobResource> GetAllAsync([System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var rest = ArmRest.For(_site);
        await foreach (var item in rest.ListAsync($"{_site.Id}/continuouswebjobs", AppServiceExtensions.ApiVersion, cancellationToken).ConfigureAwait(false))
        {
            yield return new WebSiteContinuousWebJobResource(new ContinuousWebJobData(item));
        }
    }
}

public class WebSiteContinuousWebJobResource
{
    internal WebSiteContinuousWebJobResource(ContinuousWebJobData data) => Data = data;

    public virtual ContinuousWebJobData Data { get; }
}

public class ContinuousWebJobData
{
    internal ContinuousWebJobData(JsonElement json)
    {
        Name = json.Str("name") ?? string.Empty;
        Status = json.Str("properties.status") is { } status ? new ContinuousWebJobStatus(status) : null;
    }

    public string Name { get; }
    public ContinuousWebJobStatus? Status { get; }
}

/// <summary>
/// This compares case-sensitively, as TriggeredWebJobStatus does here, unlike the SDK's status
/// struct, which ignores case.
/// </summary>
public readonly record struct ContinuousWebJobStatus(string Value)
{
    public override string ToString() => Value;
}

public class SitePublicCertificateCollection
{
    private readonly WebSiteResource _site;

    internal SitePublicCertificateCollection(WebSiteResource site) => _site = site;

    /// <summary>The site's public certificate, or no value when the site has none of that name (404).</summary>
    public virtual NullableResponse<SitePublicCertificateResource> GetIfExists(string publicCertificateName, CancellationToken cancellationToken = default)
    {
        try
        {
            var rest = ArmRest.For(_site);
            var json = rest.Send(RequestMethod.Get, $"{_site.Id}/publicCertificates/{publicCertificateName}", AppServiceExtensions.ApiVersion, null, cancellationToken);
            return Response.FromValue<SitePublicCertificateResource?>(new SitePublicCertificateResource(rest.ArmClient, json.Id(), new SitePublicCertificateData(json)), null!)!;
        }
        catch (RequestFailedException ex) when (ex.Status == 404)
        {
            // The no-value result has a null raw response in this stub, whereas the SDK's result
            // gives the 404 response.
            return new NoValueResponse<SitePublicCertificateResource>(null!);
        }
    }

    private sealed class NoValueResponse<T>(Response response) : NullableResponse<T>
    {
        public override bool HasValue => false;
        public override T? Value => default;
        public override Response GetRawResponse() => response;
    }
}

public class SitePublicCertificateResource : ArmResource
{
    internal SitePublicCertificateResource(ArmClient client, ResourceIdentifier id, SitePublicCertificateData data) : base(client, id) => Data = data;

    public virtual SitePublicCertificateData Data { get; }
}

public class SitePublicCertificateData
{
    internal SitePublicCertificateData(JsonElement json) =>
        Blob = json.Str("properties.blob") is { } blob ? Convert.FromBase64String(blob) : [];

    public byte[] Blob { get; }
}

public class AppCertificateResource : ArmResource
{
    internal AppCertificateResource(ArmClient client, AppCertificateData data) : base(client, data.Id) => Data = data;

    public virtual AppCertificateData Data { get; }
}

public class SiteCertificateResource : ArmResource
{
    internal SiteCertificateResource(ArmClient client, AppCertificateData data) : base(client, data.Id) => Data = data;

    public virtual AppCertificateData Data { get; }
}

public class AppCertificateData
{
    internal AppCertificateData(JsonElement json)
    {
        Id = json.Id();
        Name = json.Str("name") ?? string.Empty;
        Location = new AzureLocation(json.Str("location") ?? string.Empty);
        SubjectName = json.Str("properties.subjectName");
        HostNames = json.Strings("properties.hostNames");
        Issuer = json.Str("properties.issuer");
        ThumbprintString = json.Str("properties.thumbprint");
        IssueOn = json.Date("properties.issueDate");
        ExpireOn = json.Date("properties.expirationDate");
        IsValid = json.Bool("properties.valid");
        FriendlyName = json.Str("properties.friendlyName");
        KeyVaultId = json.Str("properties.keyVaultId") is { Length: > 0 } keyVault ? new ResourceIdentifier(keyVault) : null;
        KeyVaultSecretName = json.Str("properties.keyVaultSecretName");
        SystemData = json.Get("systemData") is { } system
            ? ModelReaderWriter(system)
            : null;
    }

    private static SystemData? ModelReaderWriter(JsonElement system) =>
        System.ClientModel.Primitives.ModelReaderWriter.Read<SystemData>(BinaryData.FromString(system.GetRawText()));

    public ResourceIdentifier Id { get; }
    public string Name { get; }
    public AzureLocation Location { get; }
    public string? SubjectName { get; }
    public IList<string> HostNames { get; }
    public string? Issuer { get; }
    public string? ThumbprintString { get; }
    public DateTimeOffset? IssueOn { get; }
    public DateTimeOffset? ExpireOn { get; }
    public bool? IsValid { get; }
    public string? FriendlyName { get; }
    public ResourceIdentifier? KeyVaultId { get; }
    public string? KeyVaultSecretName { get; }
    public SystemData? SystemData { get; }
}
