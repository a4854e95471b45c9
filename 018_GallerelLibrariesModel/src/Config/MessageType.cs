/*
 * Describes a message type as a repository item, with retention periods, size tracking, linked
 * stylesheets, services and search fields, component type data and non-database event statistics.
 * Two comparers let sets and dictionaries treat message types as equal either by MessageTypeId or
 * by Name ignoring case.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class MessageType : RepositoryItem
{
	/// <summary>
	/// New message types are UTF8 unless set otherwise.
	/// </summary>
	public MessageEncodingType MessageEncodingType { get; set; } = MessageEncodingType.UTF8;
    #region Constructors & Destructors

    public MessageType()
    {
        IsActive = true;
    }

    #endregion Constructors & Destructors

    public int? MessageTypeId { get; set; }

    public int? DaysToKeepEvents { get; set; }

    public int? DaysToKeepBodies { get; set; }

    public int? DaysToKeepContext { get; set; }

    public long MaxSeenSize { get; set; }

    public long MaxSeenRecentSize { get; set; }

    public DateTime? MaxSeenRecentDate { get; set; }

    public bool ResetMaxSeenSize { get; set; }

    public bool ResetMaxSeenRecentSize { get; set; }

    public bool MaxSeenRecentSizeExceedsLimit { get; set; }

    public IList<Stylesheet> Stylesheets { get; set; }

    public IList<Service> Services { get; set; }

    public IList<SearchField> SearchFields { get; set; }

    #region Non-Database fields

    /// <summary>
    /// Computed on each read: true only when the id is 0, and false for null or any other id.
    /// </summary>
    public bool IsSystemProperty => MessageTypeId == 0;

    public long? EventCount { get; set; }

    public DateTime? EventFirstSeen { get; set; }

    public DateTime? EventLastSeen { get; set; }

    public List<LogPoint> LogPoints { get; set; }

    #endregion Non-Database fields

    #region Component Type

    public int? ComponentTypeId { get; set; }

    public string ComponentTypeName { get; set; }

    public int? ComponentTypeIconSource { get; set; }

    public string ComponentTypeIconReference { get; set; }

    public string ComponentTypeDescription { get; set; }

    /// <summary>
    /// Format -> 'Category/Subcategory'. Example: 'Application/Microsoft SQL Server'
    /// </summary>
    public string ComponentTypeCategory { get; set; }

    #endregion Component Type

    #region Method Implementations

    public override ConfigItemTypes GetConfigItemType()
    {
        return ConfigItemTypes.MessageType;
    }

    #endregion Method Implementations
}

/// <summary>
/// Equality is by MessageTypeId only; names and all other fields are ignored.
/// </summary>
public class MessageTypeComparer : IEqualityComparer<MessageType>
{
    #region IEqualityComparer Members

    /// <summary>
    /// The same reference, including two nulls, is equal and a single null is not; otherwise the
    /// nullable ids decide, so two types with null ids match.
    /// </summary>
    public bool Equals(MessageType x, MessageType y)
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
            return x.MessageTypeId == y.MessageTypeId;
        }
    }

    public int GetHashCode(MessageType obj)
    {
        return obj.MessageTypeId.GetHashCode();
    }

    #endregion IEqualityComparer Members
}

public class MessageTypeNameComparer : IEqualityComparer<MessageType>
{
    #region IEqualityComparer Members

    /// <summary>
    /// Uses the current culture and ignores case, so 'Order' and 'ORDER' match, and two null names
    /// compare as equal.
    /// </summary>
    public bool Equals(MessageType x, MessageType y)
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
            return string.Compare(x.Name, y.Name, true) == 0;
        }
    }

    /// <summary>
    /// Hashes with the same current-culture, case-insensitive rule as Equals, so matching names
    /// land in the same bucket; null names hash to 0.
    /// </summary>
    public int GetHashCode(MessageType obj)
    {
        return obj.Name is null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
    }

    #endregion IEqualityComparer Members
}
