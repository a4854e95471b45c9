using Gallerel.Libraries.Common.Generic;

namespace Gallerel.Plugin.SearchField.Formula.Extensions;

public static class StringExtensions
{
    /// <summary>
    /// The string without a leading UTF-8 byte order mark.
    /// </summary>
    public static string RemoveBom(this string str) => Strings.RemoveBom(str);
}
