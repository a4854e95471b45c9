/*
 * Equality comparers for MessageEncoding: one inherited by id, and one that matches encodings on
 * PluginGUID alone, ignoring name and version.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config.Comparers;

public class MessageEncoding_Comparers
{
    public class MessageEncoding_Id_Comparer : Standard_Id_Comparer;

    public class MessageEncoding_PluginGUID_Comparer : IEqualityComparer<MessageEncoding>
    {
        public bool Equals(MessageEncoding x, MessageEncoding y)
        {
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;

            // Nullable Guid equality means two encodings both lacking a PluginGUID compare equal,
            // and their hash is 0.
            return x.PluginGUID == y.PluginGUID;
        }

        public int GetHashCode(MessageEncoding obj)
        {
            return obj.PluginGUID.GetHashCode();
        }
    }
}
