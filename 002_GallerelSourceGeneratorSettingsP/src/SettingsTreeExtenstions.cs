/*
 * Recursive queries over a SettingsTree. The generator uses the first to skip nested branches with
 * nothing to protect; the second gathers every class symbol.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerator.SettingsProtectionService.SettingsProtectionService;

public static class SettingsTreeExtenstions
{
	/// <summary>
	/// This returns true as soon as any node at any depth has a property to protect.
	/// </summary>
	public static bool ContainsProtectedProperty(this SettingsTree tree)
	{
		if (tree.PropertiesToProtect.Count > 0)
		{
			return true;
		}

		foreach (var nested in tree.NestedProperties)
		{
			if (ContainsProtectedProperty(nested))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// The order is preorder: the node's own class first, then each child subtree in turn; null
	/// symbols are skipped and duplicates are kept.
	/// </summary>
	public static List<INamedTypeSymbol> FlattenClassSymbols(this SettingsTree tree)
	{
		var list = new List<INamedTypeSymbol>();

		if (tree.ClassSymbol is not null)
		{
			list.Add(tree.ClassSymbol);
		}

		foreach (var nested in tree.NestedProperties)
		{
			list.AddRange(nested.FlattenClassSymbols());
		}

		return list;
	}
}
