/*
 * What the integration page's overview tab (Repository/Integrations/Tabs/IntegrationOverviewTab) reads besides the
 * integration's own lists: its header, the integration seen as a configuration of its services in the environment
 * the Web API names (the settings' Environment, EnvironmentColor and CustomerName), and the link buttons it can show.
 */
using System.Collections.Generic;
using System.Net;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.WebClientCore.Models
{
    public static class Constants
    {
        public const string HeaderName = "Overview";
    }

    public enum TitleSize { H2 = 2 }

    /// <summary>The icon folder of the reports card's logo (img/icons/{PlatformType}).</summary>
    public static class Core
    {
        public const string PlatformType = "gallerel";
    }

    /// <summary>
    /// The signed-in user. Gallerel's users sign in through the organisation's own Windows or OpenID Connect sign-in,
    /// so none is external.
    /// </summary>
    public static class Current
    {
        public static bool IsExternal => false;
    }

    public class LinkButton
    {
        public string Name { get; set; }
        public string Style { get; set; }
        public string Href { get; set; }
        public string Icon { get; set; }
        public string Text { get; set; }
        public string Tooltip { get; set; }
    }

    public class IntegrationMachine
    {
        public string Environment { get; set; }
        public string EnvironmentColor { get; set; }
    }

    /// <summary>The integration as the overview shows it: its name, its services, where it runs and for whom.</summary>
    public class IntegrationSystemConfiguration
    {
        public string Name { get; set; }
        public bool IsDeleted { get; set; }
        public string Domain { get; set; }
        public IntegrationMachine Machine { get; set; } = new();
        public List<Service> Services { get; set; }
    }

    public class RepositoryLinks
    {
        public string ConfigurationExceptionsHref { get; set; }
    }

    public static class Environments
    {
        /// <summary>The environment's colour, as the settings give it.</summary>
        public static string MapFromSystemToColor(IntegrationSystemConfiguration configuration) => configuration?.Machine?.EnvironmentColor;
    }

    public static class IntegrationOverviewExtensions
    {
        /// <summary>The environment's name as a link part: lower case, spaces as dashes ("User Acceptance" gives "user-acceptance").</summary>
        public static string ToArticleName(this string environment) => (environment ?? "").Trim().ToLowerInvariant().Replace(' ', '-');

        /// <summary>The integration's name, HTML-encoded, with its environment and customer and, when deleted, that state.</summary>
        public static string MachineFullNameWithStatusText(this IntegrationSystemConfiguration configuration)
        {
            var where = string.Join(", ", new[] { configuration.Machine?.Environment, configuration.Domain }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return WebUtility.HtmlEncode(configuration.Name) +
                (where.Length > 0 ? $" <small class=\"text-black-50\">({WebUtility.HtmlEncode(where)})</small>" : "") +
                (configuration.IsDeleted ? " <span class=\"badge badge-danger\">Deleted</span>" : "");
        }
    }
}
