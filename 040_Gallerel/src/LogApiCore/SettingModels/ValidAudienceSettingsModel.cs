using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.LogApiCore.SettingModels;

/// <summary>
/// Settings section for valid audience (used only by OpenId authentication type).
/// </summary>
[SettingsSectionAttribute("ValidAudience", Order = 220, RootObject = true)]
public class ValidAudienceSettingsModel
{
	/// <summary>
	/// Valid audience - used in OpenId mode only.
	/// </summary>
	public string? ValidAudience { get; set; }

	/// <summary>
	/// Initializes a new instance of the <see cref="ValidAudienceSettingsModel"/> class.
	/// </summary>
	public ValidAudienceSettingsModel()
	{
	}
}
