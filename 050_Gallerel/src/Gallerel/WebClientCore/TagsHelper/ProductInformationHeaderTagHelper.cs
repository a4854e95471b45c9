/*
 * Replaces the <productinformationheader> element with a navbar brand link to "/". It shows the
 * built-in white logo with "Gallerel Logo" as alt text. When branding is enabled, a configured
 * Logo replaces the image and a configured Name replaces the alt text.
 */
namespace Gallerel.WebClientCore.TagsHelper;

using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.Options;

using Gallerel.WebClientCore.SettingsModel;

using System.Threading.Tasks;

[HtmlTargetElement("productinformationheader")]
public class ProductInformationHeaderTagHelper : TagHelper
{
    private readonly BrandingSettingsModel _options;
    private readonly Services.BrandingService _brandingService;

    public ProductInformationHeaderTagHelper(IOptionsSnapshot<BrandingSettingsModel> options, Services.BrandingService brandingService)
    {
        _options = options.Value;
        _brandingService = brandingService;
    }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        var logo = "/images/gallerel_white.svg";
        var logoTitle = "Gallerel Logo";

        // Logo and Name override independently. With branding enabled but no Logo, the default
        // image stays while the alt text becomes Name.
        if (await _brandingService.IsBrandingEnabled())
        {
            if (_options.Logo != null)
            {
                logo = _options.Logo;
            }
            if (_options.Name != null)
            {
                logoTitle = _options.Name;
            }
        }

        output.TagName = null;  // Keep just the content, remove the tag.
        // The 187 by 27 size is fixed, so a custom Logo is drawn at those dimensions too.
        output.Content.SetHtmlContent(@$"<div class=""navbar-brand p-0 mr-0 rotate""> 
  <a href =""/""> 
    <img src=""{logo}"" alt=""{logoTitle}"" width=""187"" height=""27""> 
  </a>
</div>");
    }
}
