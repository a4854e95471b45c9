/*
 * Treats two MessageTypeDto instances as equal when their Name values match ignoring case, so
 * "Orders" and "ORDERS" count as duplicates.
 */
using Gallerel.WebClientCore.Models.Cards;
using Gallerel.WebClientCore.Models.Modals;

namespace Gallerel.WebClientCore.Models.Config;

/// <summary>
///     Compare MessageType Object
/// </summary>
/// <seealso cref="IEqualityComparer{T}" />
public class MessageTypeDtoNameComparer : IEqualityComparer<MessageTypeDto>
{
    public bool Equals(MessageTypeDto x, MessageTypeDto y)
    {
        if (ReferenceEquals(x, y)) return true;

        if (x is null || y is null) return false;

        return string.Compare(x.Name, y.Name, true) == 0;
    }

    public int GetHashCode(MessageTypeDto obj)
    {
        // Uses the same current-culture, case-insensitive rule as Equals, so equal names give
        // equal hashes.
        return StringComparer.CurrentCultureIgnoreCase.GetHashCode(obj.Name);
    }
}
