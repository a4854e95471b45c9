/*
 * Walks a SettingsTree recursively: one method reports whether any node lists properties to
 * protect, stopping at the first hit; the other gathers every node's class symbol, parent before
 * children.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Gallerel.SourceGenerators.SettingsProtection;

public static class SettingsTreeExtenstions
{
    public static bool ContainsProtectedProperty(this SettingsTree tree)
    {
        if (tree.PropertiesToProtect.Count > 0)
            return true;

        foreach (var p in tree.NestedProperties)
        {
            if (ContainsProtectedProperty(p))
                return true;
        }

        return false;
    }

    public static List<INamedTypeSymbol> FlattenClassSymbols(this SettingsTree tree)
    {
        var t = new List<INamedTypeSymbol>();
        
        // Nodes lacking a class symbol add nothing, yet their children are still visited.
        if (tree.ClassSymbol is not null)
            t.Add(tree.ClassSymbol);

        foreach (var p in tree.NestedProperties)
        {
            t.AddRange(p.FlattenClassSymbols());
        }

        return t;
    }
}
