using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.Alarms;

/// <summary>
/// Equal for users
/// </summary>
public class LightUserComparer : IEqualityComparer<LightUser>
{
    /// <summary>
    /// Compare two users
    /// </summary>
    /// <param name="sourceUser"></param>
    /// <param name="destUser"></param>
    /// <returns></returns>
    public bool Equals(LightUser sourceUser, LightUser destUser)
    {
        if (ReferenceEquals(sourceUser, destUser))
        {
            return true;
        }

        if (sourceUser == null || destUser == null)
        {
            return false;
        }

        // Two users are equal only by UserId, so two distinct objects with the same id count as
        // one user even when their other fields differ.
        return sourceUser.UserId == destUser.UserId;
    }


    /// <summary>
    /// Get the hashcode for the object
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    public int GetHashCode(LightUser user)
    {
        // Hashes UserId alone to stay consistent with Equals. A null user throws here.
        return user.UserId.GetHashCode();
    }
}
