/*
 * Renders the <environmentcolor> element as an empty div. When scoped settings exist, the div is
 * styled as a 4-pixel bar in the configured EnvironmentColor, absolutely positioned across the top
 * of its container.
 */
namespace Gallerel.WebClientCore.TagsHelper;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;

using Gallerel.Libraries.Authorization.Policies;

using System.Threading.Tasks;

[HtmlTargetElement("environmentcolor")]
public class EnvironmentColorTagHelper : TagHelper
{
    private readonly Libraries.Model.Api.v5.Settings _settings;

    /// <summary>
    /// A null ScopedSettings, or one with null Settings, leaves _settings null, so the div is
    /// rendered without a style.
    /// </summary>
    public EnvironmentColorTagHelper(ScopedSettings scopedSettings) => _settings = scopedSettings?.Settings;

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        output.TagName = "div";

        try
        {
            if (_settings != null)
            {
                output.Attributes.SetAttribute("style", $@"position:absolute;height:4px;background-color:{_settings.EnvironmentColor};top:0;left:0;right:0;");
            }
        }
        finally
        {
            // Running in finally empties the content even if reading the settings throws.
            output.Content.SetHtmlContent("");
        }
    }
}
