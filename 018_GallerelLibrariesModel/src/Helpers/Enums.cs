/*
 * Extension helper that reads an attribute declared on an enum member by finding the member whose
 * name equals the value's ToString text.
 */
using System;

namespace Gallerel.Libraries.Model.Helpers;

/// <summary>
/// Represents a series of static classes that contain some helper functionality for Enums.
/// </summary>
internal static class Enums
{
    /// <summary>
    /// Gets an attribute on an enum field value
    /// </summary>
    /// <typeparam name="T">The type of the attribute you want to retrieve</typeparam>
    /// <param name="enumVal">The enum value</param>
    /// <param name="inherit">Whether to search the inheritance chain for the attribute</param>
    /// <returns>The attribute of type T that exists on the enum value</returns>
    /// <example><![CDATA[string desc = myEnumVariable.GetAttributeOfType<DescriptionAttribute>().Description;]]></example>
    internal static T GetAttributeOfType<T>(this Enum enumVal, bool inherit = false) where T : Attribute
    {
        // Works only for a single defined member: an undefined number or a combined flags value
        // prints as text that matches no member name, so memInfo is empty and memInfo[0] throws.
        var memInfo = enumVal.GetType().GetMember(enumVal.ToString());
        object[] attributes = memInfo[0].GetCustomAttributes(typeof(T), inherit);
        // When several attributes of type T are present, only the first is returned; when there
        // are none, the result is null.
        return attributes.Length > 0 ? (T)attributes[0] : null;
    }
}
