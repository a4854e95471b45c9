/*
 * Reads a configuration key as a string array, preferring non-empty trimmed child entries and
 * otherwise splitting the key's own value on spaces, tabs, commas or semicolons.
 */
using System;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Gallerel.ServiceDefaults;

public static class ConfigurationExtensions
{
   private static readonly char[] Delimiters = { ' ', '\t', ',', ';' };

   public static string[] GetStringArray(this IConfiguration configuration, string key)
   {
      var section = configuration.GetSection(key);
      var childValues = section.GetChildren()
          .Select(static child => child.Value?.Trim())
          .Where(static value => !string.IsNullOrEmpty(value))
          .Select(static value => value!)
          .ToArray();

      // Children win over a plain value; a missing or blank key yields an empty array.
      if (childValues.Length > 0)
      {
         return childValues;
      }

      return (section.Value ?? string.Empty)
          .Split(Delimiters, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
   }
}
