/*
 * Pairs stylesheet content with a flag for rendering it as HTML; the constructor sets both.
 */
namespace Gallerel.WebClientCore.Models;

public class StylesheetContentModel
{
	public StylesheetContentModel(bool renderAsHtml, string content)
	{
		RenderAsHTML = renderAsHtml;
		Content = content;
	}

	public string Content { get; set; } = null!;
	public bool RenderAsHTML { get; set; } = false;
}
