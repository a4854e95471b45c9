/*
 * Holds the "Branding" settings section, registered with Order 240. Only the nullness of Name and
 * Logo is checked by the branding service and the header tag helpers.
 */
namespace Gallerel.WebClientCore.SettingsModel;

using Gallerel.Libraries.SettingsProtection;

[SettingsSection("Branding", Order = 240)]
public class BrandingSettingsModel
{
    public string Name { get; set; }
    public string Logo { get; set; }

    public string BrandingName { get; set; }
    public string BrandingWebSite { get; set; }
    public string BrandingSupportSendBugReport { get; set; }
    public string BrandingSupportSendFeatureRequest { get; set; }
}
