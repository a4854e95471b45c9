/*
 * Wraps Strings.Compare as an extension, so callers can write a.Compare(b, true).
 */
using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Libraries.Azure.Connections;

public static class State
{
    public static bool Compare(this string firstString, string secondString, bool ignoreCase) =>
        Strings.Compare(firstString, secondString, ignoreCase);
}
