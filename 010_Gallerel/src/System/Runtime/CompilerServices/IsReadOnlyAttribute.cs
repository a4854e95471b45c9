using System;
using System.ComponentModel;
using Microsoft.CodeAnalysis;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Indicates that a type is readonly.
	/// </summary>
	[Embedded, EditorBrowsable(EditorBrowsableState.Never)]
	internal sealed class IsReadOnlyAttribute : Attribute
	{
	}
}
