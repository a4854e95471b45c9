/*
 * Defines a configuration key with validation attributes, plus an equality comparer that treats
 * two keys as the same when their KeyId values match.
 */
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config;

[Serializable]
public class Key
{
    public Key()
    {
        IsActive = true;
    }

    public int? KeyId { get; set; }

    /// <summary>
    /// RegularExpressionAttribute must match the whole value, so there must be at least one
    /// character on each side of a '#': 'a#b' passes, while '#b' and 'ab' fail.
    /// </summary>
    [Required]
    [RegularExpression(".+\\#.+", ErrorMessage = "A context value needs be in the format of '<context-namespace>#<node-name>. Example: 'http://acme.com/shoes/shoe#shoeSize''")]
    public string KeyValue { get; set; }

    [Required]
    public string Name { get; set; }

    public string Description { get; set; }

    public bool IsActive { get; set; }

    public bool IsDeleted { get; set; }

    /// <summary>
    /// The audit fields have internal setters, so only code in this assembly can fill them.
    /// </summary>
    public string CreatedBy { get; internal set; }

    public DateTime Created { get; internal set; }

    public string ChangedBy { get; internal set; }

    public DateTime Changed { get; internal set; }

    public IList<MessageType> MessageTypes { get; set; }

    public IList<Log.KeyValue> KeyValues { get; set; }
}

public class KeyComparer : IEqualityComparer<Key>
{
    #region IEqualityComparer Members

    /// <summary>
    /// The same reference, including two nulls, is equal and a single null is not; otherwise the
    /// ids decide, so two keys with null KeyId match.
    /// </summary>
    public bool Equals(Key x, Key y)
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
            return (x.KeyId == y.KeyId);
        }
    }

    public int GetHashCode(Key obj)
    {
        return obj.KeyId.GetHashCode();
    }

    #endregion IEqualityComparer Members
}
