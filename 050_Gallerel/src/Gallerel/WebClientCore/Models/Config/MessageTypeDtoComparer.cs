using Gallerel.WebClientCore.Models.Cards;
using Gallerel.WebClientCore.Models.Modals;

namespace Gallerel.WebClientCore.Models.Config;

/// <summary>
///     Compare MessageType Object
/// </summary>
/// <seealso cref="IEqualityComparer{T}" />
public class MessageTypeDtoComparer : IEqualityComparer<MessageTypeDto>
{
    /// <summary>
    /// Identity is MessageTypeId alone; names and other fields are ignored. Two items with null ids
    /// compare equal.
    /// </summary>
    public bool Equals(MessageTypeDto x, MessageTypeDto y)
    {
        //Check whether the compared objects reference the same data.
        if (Object.ReferenceEquals(x, y)) return true;

        //Check whether any of the compared objects is null.
        if (Object.ReferenceEquals(x, null) || Object.ReferenceEquals(y, null))
            return false;

        //Check whether the message types' properties are equal.
        return
            x.MessageTypeId == y.MessageTypeId;
    }

    public int GetHashCode(MessageTypeDto obj)
    {
        // Must stay consistent with Equals, which compares only the id. A null id hashes like any
        // other null Nullable. obj must be non-null.
        return obj.MessageTypeId.GetHashCode();
    }
}
