/*
 * Formats an int/string pair list as a single brace-wrapped string, writing each pair as "key :
 * value" and separating pairs with commas.
 */
using System;
using System.Collections.Generic;

namespace Gallerel.LogApiCore.v1.Extensions;

/// <summary>
/// Utility extension methods for collections.
/// </summary>
public static class CollectionsExtensions
{
	/// <summary>
	/// Converts a list of KeyValuePairs to a formatted string representation.
	/// </summary>
	/// <param name="dictionary">List of key-value pairs to convert.</param>
	/// <returns>A formatted string like {key1 : value1, key2 : value2}.</returns>
	public static string KeyValuePairToString(this List<KeyValuePair<int, string>> dictionary)
	{
		string dictionaryString = "{";
		foreach (KeyValuePair<int, string> keyValues in dictionary)
		{
			dictionaryString += keyValues.Key.ToString() + " : " + keyValues.Value + ", ";
		}
		// Each pair adds a trailing ", " that trimming removes, so [(1, "a")] gives "{1 : a}" and
		// an empty list gives "{}".
		return dictionaryString.TrimEnd(',', ' ') + "}";
	}
}
