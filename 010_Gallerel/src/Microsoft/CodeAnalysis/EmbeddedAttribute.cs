/*
 * Defines an empty internal marker attribute for classes, structs, modules, interfaces and
 * delegates.
 */
using System;

namespace Microsoft.CodeAnalysis
{
	/// <summary>
	/// The class has no members, so coverage tools are told to skip it.
	/// </summary>
	[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Module | AttributeTargets.Interface | AttributeTargets.Delegate)]
	internal sealed class EmbeddedAttribute : Attribute
	{}
}
