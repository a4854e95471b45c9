/*
 * Replaces the <assemblyversion> element with the application's informational version in a div.
 * When branding is enabled and both Logo and Name are configured, it renders a "Powered by
 * GALLEREL" link alongside the version instead.
 */
namespace Gallerel.WebClientCore.TagsHelper;

using LazyCache;

using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Razor.TagHelpers;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.WebClientCore.SettingsModel;

using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

[HtmlTargetElement("assemblyversion")]
public class AssemblyVersionTagHelper : TagHelper
{
    private readonly BrandingSettingsModel _options;
    private readonly Services.BrandingService _brandingService;

    public AssemblyVersionTagHelper(IOptionsSnapshot<BrandingSettingsModel> options, Services.BrandingService brandingService)
    {
        _options = options.Value;
        _brandingService = brandingService;
    }

    public override async Task ProcessAsync(TagHelperContext context, TagHelperOutput output)
    {
        // GetExecutingAssembly is the assembly that contains this tag helper. If it has no
        // informational version attribute, the text becomes "UNKNOWN".
        var version = Assembly
                        .GetExecutingAssembly()
                        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? "UNKNOWN";

        // This drops build metadata after '+', so "2.3.1+9f2c" becomes "2.3.1". A version without
        // '+' is kept whole.
        version = version.Split('+').First();

        var html = "<div title=\"Version\">" + version + "</div>";
        // This is stricter than IsBrandingEnabled alone, because Logo must also be non-null for
        // the powered-by variant.
        if (await _brandingService.IsBrandingEnabled() && _options.Logo != null && _options.Name != null)
        {
            html = "<div>Powered by <a href=\"https://product.example/\" target=\"_blank\" title=\"Visit the home of nodes at product.example\">GALLEREL</a> <div title=\"Version\">" + version + "</div></div>";
        }

        output.TagName = null;  // Keep just the content, remove the tag.
        output.Content.SetHtmlContent(html);
    }
}
