/*
 * Compares two MessageType entities by the repository base fields plus the three retention day
 * counts, and hashes the same parts. The artifact-renaming flag is handed to the base, so it
 * governs both methods.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

/// <summary>
/// Comparer comparing entire MessageType entity.
/// </summary>
public class MessageType_Data_Comparer : Repository_Data_Comparer, IEqualityComparer<MessageType>
{
    public MessageType_Data_Comparer(bool includeArtifactRenaming) : base(includeArtifactRenaming) { }

    /// <inheritdoc/>
    public bool Equals(MessageType? x, MessageType? y)
    {
        // Two nulls count as equal without calling the base comparer.
        if (x is null && y is null)
            return true;

        if (base.Equals(x, y) == false)
            return false;

        // The day counts are compared directly: two nulls match, but a null and a number do not.
        if (x.DaysToKeepEvents != y.DaysToKeepEvents)
            return false;

        if (x.DaysToKeepBodies != y.DaysToKeepBodies)
            return false;

        if (x.DaysToKeepContext != y.DaysToKeepContext)
            return false;

        return true;
    }

    /// <inheritdoc/>
    public int GetHashCode(MessageType obj)
    {
        if (obj is not null)
        {
            var hashCode = base.GetHashCode(obj);
            // A null count mixes in -1, -2 or -3, so each missing value still affects the hash.
            hashCode = hashCode * 16777619 ^ (obj.DaysToKeepEvents is null ? -1 : obj.DaysToKeepEvents.GetHashCode());
            hashCode = hashCode * 16777619 ^ (obj.DaysToKeepBodies is null ? -2 : obj.DaysToKeepBodies.GetHashCode());
            hashCode = hashCode * 16777619 ^ (obj.DaysToKeepContext is null ? -3 : obj.DaysToKeepContext.GetHashCode());

            return hashCode;
        }

        return 0;
    }
}
