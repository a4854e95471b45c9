using System.Collections.Generic;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config.SystemParameters
{
    /// <summary>
    /// Security settings for content rendered in articles.
    /// </summary>
    public class ArticleSecurityPolicy
    {
        /// <summary>
        /// Indicates whether article security checks are enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Script settings.
        /// </summary>
        public ArticleSecurityCheck Scripts { get; set; } = new ArticleSecurityCheck();

        /// <summary>
        /// Event handler settings.
        /// </summary>
        public ArticleSecurityCheck EventHandlers { get; set; } = new ArticleSecurityCheck();

        /// <summary>
        /// Unsafe link settings.
        /// </summary>
        public ArticleUnsafeLinksCheck UnsafeLinks { get; set; } = new ArticleUnsafeLinksCheck();

        /// <summary>
        /// Embedded frame settings.
        /// </summary>
        public ArticleIframesCheck Iframes { get; set; } = new ArticleIframesCheck();

        /// <summary>
        /// SVG settings.
        /// </summary>
        public ArticleSvgCheck Svg { get; set; } = new ArticleSvgCheck();

        /// <summary>
        /// Inline style settings.
        /// </summary>
        public ArticleStylesCheck Styles { get; set; } = new ArticleStylesCheck();

        /// <summary>
        /// Other markup settings.
        /// </summary>
        public ArticleOtherMarkupCheck OtherMarkup { get; set; } = new ArticleOtherMarkupCheck();
    }

    /// <summary>
    /// Base class for article security checks.
    /// </summary>
    public class ArticleSecurityCheck
    {
        /// <summary>
        /// Indicates whether the check is enabled.
        /// </summary>
        public bool Enabled { get; set; } = true;
    }

    /// <summary>
    /// Settings for unsafe links.
    /// </summary>
    public class ArticleUnsafeLinksCheck : ArticleSecurityCheck
    {
        /// <summary>
        /// URL schemes allowed in links, image sources, and SVG href values, for example <c>https</c>. Leave empty to allow all schemes.
        /// </summary>
        public List<string> AllowedSchemes { get; set; } = new List<string> { "http", "https", "mailto", "tel", "ftp", "file" };
    }

    /// <summary>
    /// Settings for embedded frames.
    /// </summary>
    public class ArticleIframesCheck : ArticleSecurityCheck
    {
        /// <summary>
        /// Sites allowed in embedded frame sources. Provide host names, for example <c>www.example.com</c>. Leave empty to allow all embedded frames.
        /// </summary>
        public List<string> AllowedSites { get; set; } = new List<string> { "www.youtube.com", "www.youtube-nocookie.com", "player.vimeo.com" };
    }

    /// <summary>
    /// Settings for SVG elements and attributes.
    /// </summary>
    public class ArticleSvgCheck : ArticleSecurityCheck
    {
        /// <summary>
        /// SVG elements allowed in article HTML.
        /// </summary>
        public List<string> AllowedElements { get; set; } = new List<string> { "svg", "path" };

        /// <summary>
        /// SVG attributes allowed in article HTML.
        /// </summary>
        public List<string> AllowedAttributes { get; set; } = new List<string> { "viewBox", "version", "width", "height", "aria-hidden", "d" };
    }

    /// <summary>
    /// Settings for inline styles.
    /// </summary>
    public class ArticleStylesCheck : ArticleSecurityCheck
    {
        /// <summary>
        /// Extra style properties to allow, in addition to the internal safe list.
        /// </summary>
        public List<string> AdditionalProperties { get; set; } = new List<string>();
    }

    /// <summary>
    /// Settings for other markup checks.
    /// </summary>
    public class ArticleOtherMarkupCheck : ArticleSecurityCheck
    {
        /// <summary>
        /// Extra HTML elements to allow, in addition to the internal safe list.
        /// </summary>
        public List<string> AdditionalElements { get; set; } = new List<string>();

        /// <summary>
        /// Extra HTML attributes to allow, in addition to the internal safe list.
        /// </summary>
        public List<string> AdditionalAttributes { get; set; } = new List<string>();
    }
}
