/*
 * HTML helpers for repository items: exact-type tests, and markup for an item's display name, web
 * site and description. The display name is ArtifactRenaming when it holds non-whitespace text,
 * otherwise Name, and it is HTML-encoded before being wrapped. Razor emits HtmlString results as
 * they are, so each user value placed inside them is encoded here. A LogAgent overload repeats the
 * name-and-link markup for that type.
 */
using Microsoft.AspNetCore.Html;

using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

using System.Web;

namespace Gallerel.WebClientCore.Extensions
{
    public static class RepositoryExtension
    {
        /// <summary>
        /// Compares exact runtime types, so an instance of a subclass of EndPoint returns false;
        /// the other Is methods follow the same rule.
        /// </summary>
        public static bool IsEndPoint(this IRepositoryItem item)
        {
            return item.GetType() == typeof(EndPoint);
        }

        public static bool IsMessageType(this IRepositoryItem item)
        {
            return item.GetType() == typeof(MessageType);
        }

        public static bool IsIntegration(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Integration);
        }

        public static bool IsService(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Service);
        }

        public static bool IsSystem(this IRepositoryItem item)
        {
            // Fully qualified because a bare System here would resolve to the System namespace
            // rather than this model class.
            return item.GetType() == typeof(global::Gallerel.Libraries.Model.Config.System);
        }

        public static bool IsContract(this IRepositoryItem item)
        {
            return item.GetType() == typeof(Contract);
        }

        public static string ArtifactRenamingOrNameAsString(this IRepositoryItem item)
        {
            string name;
            // Whitespace-only renaming counts as absent, so an item with ArtifactRenaming of three
            // spaces shows its Name.
            if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
            {
                name = HttpUtility.HtmlEncode(item.ArtifactRenaming);
            }
            else
            {
                name = HttpUtility.HtmlEncode(item.Name);
            }

            return name;
        }

        public static HtmlString ArtifactRenamingOrName(this IRepositoryItem item)
        {
            // Wrapping in HtmlString stops Razor from encoding the already-encoded text a second
            // time.
            return new HtmlString(ArtifactRenamingOrNameAsString(item));
        }

        public static HtmlString ArtifactRenamingOrNameWithUrl(this IRepositoryItem item)
        {
            var html = "";
            if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
            {
                html = HttpUtility.HtmlEncode(item.ArtifactRenaming);
            }
            else
            {
                html = HttpUtility.HtmlEncode(item.Name);
            }

            // Checked with IsNullOrEmpty, so any non-empty WebSite, even spaces, turns the name
            // into a link opening in a new tab; the URL is encoded for the attribute.
            if (!string.IsNullOrEmpty(item.WebSite))
            {
                html = $"<a href=\"{HttpUtility.HtmlEncode(item.WebSite)}\" target=\"_blank\">{html} <sup><i class=\"far fa-external-link\"></i></sup></a>";
            }

            return new HtmlString(html);
        }

        /// <summary>
        /// Same markup as the IRepositoryItem overload, built from the LogAgent's own
        /// ArtifactRenaming, Name and WebSite.
        /// </summary>
        public static HtmlString ArtifactRenamingOrNameWithUrl(this LogAgent item)
        {
            var html = "";
            if (!string.IsNullOrWhiteSpace(item.ArtifactRenaming))
            {
                html = HttpUtility.HtmlEncode(item.ArtifactRenaming);
            }
            else
            {
                html = HttpUtility.HtmlEncode(item.Name);
            }

            if (!string.IsNullOrEmpty(item.WebSite))
            {
                html = $"<a href=\"{HttpUtility.HtmlEncode(item.WebSite)}\" target=\"_blank\">{html} <sup><i class=\"far fa-external-link\"></i></sup></a>";
            }

            return new HtmlString(html);
        }

        public static HtmlString FormatWebSite(this IRepositoryItem item)
        {
            if (!string.IsNullOrEmpty(item.WebSite))
            {
                // Link text and href are both the encoded URL, followed by the external-link icon.
                var html = string.Concat(
                    "<div class='repository-item-other'><span title='Web Site'><i class='far fa-fw fa-globe'></i></span> ",
                    $"<a href=\"{HttpUtility.HtmlEncode(item.WebSite)}\" target=\"_blank\">{HttpUtility.HtmlEncode(item.WebSite)} ",
                    "<sup><i class=\"far fa-external-link\"></i></sup></a>");
                html += "</div>";
                return new HtmlString(html);
            }

            return new HtmlString(string.Empty);
        }

        public static HtmlString FormatDescription(this IRepositoryItem item)
        {
            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                var html = "<div class='repository-item-description'><span title='Description'><i class='far fa-fw fa-quote-right'></i></span> " + HttpUtility.HtmlEncode(item.Description);
                // \r\n is replaced first so a Windows line break gives one <br /> rather than two;
                // encoding ran before, so these inserted tags stay live markup.
                html = html.Replace("\r\n", "<br />");
                html = html.Replace("\r", "<br />");
                html = html.Replace("\n", "<br />");
                html += "</div>";
                return new HtmlString(html);
            }

            return new HtmlString(string.Empty);
        }
    }
}
