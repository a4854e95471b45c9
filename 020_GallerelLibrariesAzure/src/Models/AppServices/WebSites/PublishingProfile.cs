/*
 * Publishing profile fields, mapped by attribute from JSON, covering the publish method, target
 * URL, credentials, database connection strings and site links. Values are kept exactly as
 * received, including the user name and password.
 */
using Newtonsoft.Json;

namespace Gallerel.Libraries.Azure.Models.AppServices.WebSites;

public class PublishingProfile
{
    [JsonProperty("profileName")]
    public string ProfileName { get; set; }

    [JsonProperty("publishMethod")]
    public string PublishMethod { get; set; }

    [JsonProperty("publishUrl")]
    public string PublishUrl { get; set; }

    [JsonProperty("msdeploySite")]
    public string MSDeploySite { get; set; }

    [JsonProperty("userName")]
    public string UserName { get; set; }

    /// <summary>
    /// Held as a plain string with nothing masking it, so anything that logs or serialises this
    /// object exposes it.
    /// </summary>
    [JsonProperty("userPWD")]
    public string UserPWD { get; set; }

    [JsonProperty("destinationAppUrl")]
    public string DestinationAppUrl { get; set; }
    /// <summary>
    /// This key starts with upper-case "SQL" while "mySQLDBConnectionString" starts lower-case;
    /// each attribute names its key exactly.
    /// </summary>
    [JsonProperty("SQLServerDBConnectionString")]
    public string SQLServerDBConnectionString { get; set; }

    [JsonProperty("mySQLDBConnectionString")]
    public string MySQLDBConnectionString { get; set; }

    [JsonProperty("hostingProviderForumLink")]
    public string HostingProviderForumLink { get; set; }

    [JsonProperty("controlPanelLink")]
    public string ControlPanelLink { get; set; }

    [JsonProperty("webSystem")]
    public string WebSystem { get; set; }
}
