namespace Gallerel.Libraries.Model.Api.v4.Branding;

/// <summary>
/// Product branding sent to the client. Icon and Logo are raw bytes.
/// </summary>
public class BrandingDetails
{
    public string Name { get; set; }

    /// <summary>
    /// Settable like the other properties, so it can be assigned and deserialized.
    /// </summary>
    public string Version { get; set; }
    public string DisplayName { get; set; }

    public byte[] Icon { get; set; }

    public byte[] Logo { get; set; }

    public string CompanyName { get; set; }

    public string WebSite { get; set; }

    public string SupportSendBugReport { get; set; }

    public string SupportSendFeatureRequest { get; set; }
}
