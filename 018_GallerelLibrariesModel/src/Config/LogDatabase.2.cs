/*
 * Describes a log database and the server it lives on. The server name is kept in one backing
 * field, but Server returns Host instead when IsCloudServer is true. GetFullServerName and
 * DatabaseOnServerToString always use the backing field.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class LogDatabase : ConfigActiveDeletedItem
{

    private string _server;

    /// <summary>
    /// Starts as a non-remote server with an empty, non-null property list.
    /// </summary>
    public LogDatabase()
    {
        IsRemoteServer = false;
        DatabaseProperties = new List<KeyValuePair<string, string>>();
    }

    public int? LogDatabaseId { get; set; }

    [Required]
    [StringLength(255)]
    public string Server
    {
        // A null IsCloudServer counts as not cloud. Example: with Host 'h', stored server 's' and
        // IsCloudServer true, the result is 'h'; with false or null it is 's'.
        get
        {
            if (IsCloudServer.HasValue && IsCloudServer == true)
            {
                return Host;
            }
            else
            {
                return _server;
            }
        }
        // The setter always writes the backing field, even when the getter returns Host, so
        // reading Server back may not give what was set.
        set => _server = value;
    }


    /// <summary>
    /// Get FullServer
    /// </summary>
    public string GetFullServerName()
    {
        return _server;
    }

    [StringLength(255)]
    public string Host { get; set; }

    public bool IsRemoteServer { get; set; }

    /// <summary>
    /// For Server running in Cloud > IsCloudServer = true
    /// For Server running locally > IsCloudServer = false
    /// </summary>
    public bool? IsCloudServer { get; set; }

    public bool IsReadOnly { get; set; }

    [Required]
    [StringLength(255)]
    public string Database { get; set; }

    public string Description { get; set; }

    public DateTime StartDate { get; set; }

    public DateTime EndDate { get; set; }

    public bool IsAvailable { get; set; }

    public List<KeyValuePair<string, string>> DatabaseProperties { get; set; }
    
    public string DatabaseOnServerToString()
    {
        return $"database: '{Database}' on server: '{GetFullServerName()}'";
    }

    #region Non Database fields

    public string ConnectionString { get; set; }

    #endregion Non Database fields

    public override int? GetItemId()
    {
        return LogDatabaseId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.LogDatabase;
    }
}
