namespace Gallerel.Libraries.Model.Config.Types;

/// <summary>
/// Discriminator identifying which icon source backs a C4 diagram.
/// </summary>
public enum IconSourceType
{
	/// <summary>
	/// No icon selected — clients fall back to text rendering of the diagram name.
	/// </summary>
	None = 0,

	/// <summary>
	/// Font Awesome icon.
	/// </summary>
	FontAwesome = 1,

	/// <summary>
	/// Pre-embedded Azure Public Service Icon.
	/// </summary>
	AzureEmbedded = 2,

	/// <summary>
	/// Manager-uploaded SVG.
	/// </summary>
	CustomUpload = 3,

	/// <summary>
	/// Mermaid icon.
	/// </summary>
	Mermaid = 4,
	AzureIcon = AzureEmbedded,
	AzureIcons = AzureEmbedded,
	AzureSvg = AzureEmbedded,
	Custom = CustomUpload,
	CustomIcon = CustomUpload,
	MermaidIcon = Mermaid,
	FixedStock = 5
}
