/*
 * Describes a status code reported by a log agent, with its type and an optional URL, and supplies
 * a comparer that matches status codes by LogStatusCodeId alone.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
#nullable disable

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class LogStatusCode : ConfigActiveDeletedItem
{
    public int? LogStatusCodeId { get; set; }

    [Required]
    public long LogStatus { get; set; }

    [Required]
    public string Description { get; set; }

    public string URL { get; set; }

    public LogStatusCodeType LogStatusCodeType { get; set; }

    public LogAgent LogAgent { get; set; }

    public override int? GetItemId()
    {
        return LogStatusCodeId;
    }

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.LogStatusCode;
    }
}

public class LogStatusCodeComparer : IEqualityComparer<LogStatusCode>
{
    #region IEqualityComparer Members

    /// <summary>
    /// The same reference, including two nulls, is equal and a single null is not; otherwise the
    /// ids decide, so two codes that both lack an id count as equal.
    /// </summary>
    public bool Equals(LogStatusCode x, LogStatusCode y)
    {
        if (x == y)
        {
            return true;
        }

        if (x == null || y == null)
        {
            return false;
        }
        else
        {
            return x.LogStatusCodeId == y.LogStatusCodeId;
        }
    }

    /// <summary>
    /// Hashes the id only, matching Equals; a null id hashes to 0.
    /// </summary>
    public int GetHashCode(LogStatusCode obj)
    {
        return obj.LogStatusCodeId.GetHashCode();
    }

    #endregion IEqualityComparer Members
}
