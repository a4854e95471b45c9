using System;

namespace Gallerel.Libraries.Model.Helpers;

/// <summary>
/// Reflection helpers for enum values.
/// </summary>
internal static class Enums
{
	/// <summary>
	///     Gets attribute type on generic enum object
	/// </summary>
	/// <example>
	///     <![CDATA[SomeEnumType.SomeVal.GetAttributeOfType<SomeEnum, AttributeType>()]]>
	/// </example>
	internal static T GetAttributeOfType<T>(this Enum enumVal, bool inherit = false) where T : Attribute
	{
		// Looks up the enum member by its name. A value that matches no single named member yields
		// no member, so indexing the first one fails.
		var attributes = enumVal.GetType().GetMember(enumVal.ToString())[0].GetCustomAttributes(typeof(T), inherit);
		// Returns null when the attribute is absent, and only the first one when several are
		// present.
		return (attributes.Length > 0) ? (T)attributes[0] : null;
	}
}
