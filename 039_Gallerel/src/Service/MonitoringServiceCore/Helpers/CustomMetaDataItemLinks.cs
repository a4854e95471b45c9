using Newtonsoft.Json;

using Gallerel.Libraries.Model.Config;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Reads the Item-Link value of a custom value (a CustomMetaDataItemReference in JSON) and names the
/// item's kind and its Web Client path ("{kind}/{id}", as the Web Client links repository items).
/// </summary>
public static class CustomMetaDataItemLinks
{
    /// <summary>
    /// Null when the value is not a reference to a repository item.
    /// </summary>
    public static CustomMetaDataItemReference TryParse(string value)
    {
        try
        {
            var reference = string.IsNullOrWhiteSpace(value) ? null : JsonConvert.DeserializeObject<CustomMetaDataItemReference>(value);

            return reference is { Id: > 0 } && reference.RepositoryType != CustomMetaDataRepositoryTypes.None ? reference : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// "Integrations" gives "Integration".
    /// </summary>
    public static string GetSingularName(CustomMetaDataRepositoryTypes repositoryType) => repositoryType.ToString().TrimEnd('s');

    public static string GetViewPath(CustomMetaDataRepositoryTypes repositoryType, int id) => $"{GetSingularName(repositoryType)}/{id}";
}
