/*
 * Compares users by UserId only. Two users with id 7 and different names are therefore equal, and
 * Distinct with this comparer keeps just the first.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Plugins.Core.Alarms
{
    public class LightUserComparer : IEqualityComparer<LightUser>
    {
        public bool Equals(LightUser sourceUser, LightUser destUser)
        {
            if (ReferenceEquals(sourceUser, destUser))
                return true;

            if (sourceUser is null || destUser is null)
                return false;

            return sourceUser.UserId == destUser.UserId;
        }
        public int GetHashCode(LightUser user)
        {
            return user.UserId.GetHashCode();
        }
    }
}
