namespace Gallerel.MonitoringAgent.DataPower.Helpers
{
    using System;
    using System.Reflection;

    public static class EnumHelper
    {
        /// <summary>
        /// Gets an attribute on an enum field value
        /// </summary>
        /// <typeparam name="T">The type of the attribute you want to retrieve</typeparam>
        /// <param name="enumVal">The enum value</param>
        /// <returns>The attribute of type T that exists on the enum value</returns>
        /// <example>string desc = myEnumVariable.GetAttributeOfType<DescriptionAttribute>().Description;</example>
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : System.Attribute
        {
            Type type = enumVal.GetType();
            // GetMember is looked up by the value's name. A value with no matching named member,
            // such as an undefined number, returns an empty array, and the method returns null.
            MemberInfo[] memInfo = type.GetMember(enumVal.ToString());

            if (memInfo != null && memInfo.Length > 0)
            {
                // Inherited attributes are not searched, and only the first matching attribute is
                // returned.
                var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);
                return (attributes.Length > 0) ? (T)attributes[0] : null;
            }
            return null;
        }
    }
}
