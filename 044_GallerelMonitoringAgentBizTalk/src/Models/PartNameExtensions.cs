/*
 * Splits a bracketed, comma-separated list into names, stripping spaces and quotes: ["a", "b"]
 * gives a and b. A null, blank or "[]" input gives an empty list.
 */
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.MonitoringAgent.BizTalk.Models;

public static class PartNameExtensions
{
    public static List<string> GetPartNames(this string parts)
    {
        if (string.IsNullOrWhiteSpace(parts) || parts == "[]")
        {
            return [];
        }

        return parts
            .TrimStart('[')
            .TrimEnd(']')
            .Split(',')
            .Select(p => p.Trim(' ').Trim('"'))
            .ToList();
    }
}
