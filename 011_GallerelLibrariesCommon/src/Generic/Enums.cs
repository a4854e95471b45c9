using System;

namespace Gallerel.Libraries.Common.Generic
{
    public static class Enums
    {
        /// <summary>
        /// The attribute of type T on the enum member named by the value, or null when it has none.
        /// </summary>
        public static T GetAttributeOfType<T>(this Enum enumVal, bool inherit = false) where T : Attribute
        {
            var members = enumVal.GetType().GetMember(enumVal.ToString());
            return members.Length > 0 ? (T)Attribute.GetCustomAttribute(members[0], typeof(T), inherit) : null;
        }
    }
}
