namespace Gallerel.Libraries.Plugins.Core.BrandingPlugin.Models
{
    /// <summary>
    /// The branding a branding plugin supplies: names, images and support addresses.
    /// </summary>
    public class BrandingStyle
    {
        public string CompanyName { get; set; }
        public string DisplayName { get; set; }
        public byte[] Icon { get; set; }
        public byte[] Logo { get; set; }
        public string WebSite { get; set; }
        public string SupportSendBugReport { get; set; }
        public string SupportSendFeatureRequest { get; set; }
    }
}
