/*
 * Holds one resource group's monitoring state for a settings table and turns its flags into
 * ready-made markup: Font Awesome layered icons, a hover title, a CSS background class for the row
 * and checkbox attribute text. Every derived property is recomputed on each read from IsMonitored,
 * IsLogged, IsMissingInAzure, InConfiguration and UseGlobalLogging, so setting those flags is all
 * a caller has to do. ResourceGroupsByName and MonitoredResourceGroups form the JSON shape for
 * saving choices: a subscription id plus a list of group names, each with its monitored and logged
 * flags. They are read and written under the exact names given in their JsonPropertyName
 * attributes.
 */
using System.Text.Json.Serialization;

namespace Gallerel.Agent.AzureLogicApps.Models.ViewModels;

/// <summary>
/// Model class for the Monitored Resource Groups
/// </summary>
public class MonitoredResourceGroup
{
    /// <summary>
    /// The Display Name of the Resource group
    /// </summary>
    /// <value>The name of the Resource group.</value>
    public string? DisplayName { get; set; }

    /// <summary>
    /// The Description of the Resource group
    /// </summary>
    /// <value>The Description of the Resource group.</value>
    public string? Description { get; set; }

    /// <summary>
    /// TRUE if this Subscription is monitored by the Agent.
    /// </summary>
    /// <value><c>true</c> if this instance is monitored; otherwise, <c>false</c>.</value>
    public bool IsMonitored { get; set; }

    /// <summary>
    /// TRUE if this Subscription is logged.
    /// </summary>
    /// <value><c>true</c> if this instance is logged; otherwise, <c>false</c>.</value>
    public bool IsLogged { get; set; }

    /// <summary>
    /// TRUE if this Resource Group not is present in Azure (has been removed).
    /// </summary>
    /// <value><c>true</c> if this instance is monitored and missing in azure; otherwise, <c>false</c>.</value>
    public bool IsMissingInAzure { get; set; }

    /// <summary>
    /// TRUE if this Resource group object exists in configuration.
    /// </summary>
    /// <value><c>true</c> if this instance is defined in configuration; otherwise, <c>false</c>.</value>
    public bool InConfiguration { get; set; }

    /// <summary>
    /// In configuration icon
    /// </summary>
    public string InConfigurationIcon
    {
        get
        {
            // The edit icon is always the base layer, and the closing span is appended at the end
            // whichever branch runs.
            var text = @"<span class='fa-layers fa-fw'><i class='far fa-edit'></i>";

            if (!InConfiguration)
            {
                // When the group isn't in configuration, two slashes are layered over the edit
                // icon: first an inverse-colored one shifted one step down and left, then a normal
                // one. Together they draw the icon as crossed out. Example: InConfiguration false
                // yields the edit icon plus both slash elements inside one span.
                text += @"<i class='far fa-slash fa-inverse' data-fa-transform='down-1 left-1'></i>";
                text += @"<i class='far fa-slash'></i>";
            }

            // The compound assignment returns the concatenated string, so the span is closed in
            // both the plain and the crossed-out case.
            return text += @"</span>";
        }
    }
    /// <summary>
    /// In Azure icon
    /// </summary>
    public string InAzureIcon
    {
        get
        {
            // Uses the same layering as InConfigurationIcon with a cloud as the base. Here the
            // cross-out is triggered by IsMissingInAzure being true rather than by a flag being
            // false.
            var text = @"<span class='fa-layers fa-fw'><i class='far fa-cloud'></i>";

            if (IsMissingInAzure)
            {
                text += @"<i class='far fa-slash fa-inverse' data-fa-transform='down-1 left-1'></i>";
                text += @"<i class='far fa-slash'></i>";
            }

            return text += @"</span>";
        }
    }
    /// <summary>
    /// Cell hover title text
    /// </summary>
    public string Title
    {
        get
        {
            // Only IsMissingInAzure picks the text; a group that is out of configuration or
            // unmonitored still gets the title saying it exists.
            if (IsMissingInAzure)
            {
                return @"This Resource Group does not exist in the Azure Subscription. Either it was removed, or the current App Registration (Client Id) has insufficient access rights";
            }
            return @"This Resource Groups exist and is accessible";
        }
    }

    /// <summary>
    /// Background color class of the row
    /// </summary>
    public string RowColor
    {
        get
        {
            // The checks run in priority order and the first match wins. A group missing in Azure
            // gets the danger class even when it is configured and monitored.
            if (IsMissingInAzure)
            {
                return @"bg-danger";
            }

            // Reached only when the group exists in Azure; a group not in configuration gets the
            // secondary class whatever IsMonitored says.
            if (!InConfiguration)
            {
                return @"bg-secondary";
            }

            // InConfiguration is already true at this point, so IsMonitored alone decides. A
            // configured but unmonitored group gets bg-primary, while a configured and monitored
            // one falls through to bg-success.
            if (InConfiguration && !IsMonitored)
            {
                return @"bg-primary";
            }

            return @"bg-success";
        }
    }

    /// <summary>
    /// Check or uncheck Is Monitored checkbox
    /// </summary>
    public string IsMonitoredChecked => IsMonitored
        ? "checked"
        : "";

        /// <summary>
        /// Check or uncheck Logging checkbox
        /// </summary>
        public string IsLoggedChecked => IsLogged
        ? "checked"
        : "";

    /// <summary>
    /// Gets a value indicating whether [use global logging].
    /// </summary>
    /// <value><c>true</c> if [use global logging]; otherwise, <c>false</c>.</value>
    public bool UseGlobalLogging
    {
        // Only code in this assembly can set this flag, and it decides which icon GlobalLogging
        // returns.
        get; internal set;
    }

    /// <summary>
    /// Gets the global logging icon.
    /// </summary>
    /// <value>The global logging icon.</value>
    public string? GlobalLogging
    {
        get
        {
            // Returning null makes the view render no logging icon, so IsMonitored and IsLogged
            // must both be true. Example: a group that is monitored but not logged yields null.
            if (!IsMonitored || !IsLogged)
            {
                return null;
            }

            // The globe icon means the group follows the global logging configuration; the filter
            // icon means it has its own.
            if (UseGlobalLogging)
            {
                return @"<i class=""far fa-fw fa-globe"" title=""Logging uses the global configuration""></i>";
            }
            else
            {
                return @"<i class=""far fa-fw fa-filter"" title=""Logging uses a specific configuration""></i>";
            }
        }
    }
}

/// <summary>
/// Class for the Monitored Resource Groups by Name
/// </summary>
public class ResourceGroupsByName
{
    /// <summary>
    /// Gets or sets the name.
    /// </summary>
    /// <value>The name.</value>
    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    /// <summary>
    /// Gets or sets a value indicating whether this instance is monitored.
    /// </summary>
    /// <value><c>true</c> if this instance is monitored; otherwise, <c>false</c>.</value>
    [JsonPropertyName("isMonitored")]
    public bool IsMonitored { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance is logged.
    /// </summary>
    /// <value><c>true</c> if this instance is logged; otherwise, <c>false</c>.</value>
    [JsonPropertyName("isLogged")]
    public bool IsLogged { get; set; }
}
/// <summary>
/// Class for the Monitored Resource Groups
/// </summary>
public class MonitoredResourceGroups
{
    /// <summary>
    /// Gets or sets the subscription identifier.
    /// </summary>
    /// <value>The subscription identifier.</value>
    [JsonPropertyName("SubscriptionId")]
    public string SubscriptionId { get; set; } = null!;
    /// <summary>
    /// The list of Resource Groups
    /// </summary>
    [JsonPropertyName("ResourceGroups")]
    public List<ResourceGroupsByName> ResourceGroups { get; set; } = null!;
}
