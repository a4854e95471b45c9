/*
 * Builds exception text as type name and message, then fields added by the caller's action, then
 * the inner exception and the stack trace.
 */
using System;
using System.Linq;
using System.Text;

namespace Gallerel.Libraries.AspNetCore.Api;

public static class ExceptionFormatterExtensions
{
    public static string ExceptionToString(this Exception ex, Action<StringBuilder> customFieldsFormatterAction)
    {
        var description = new StringBuilder();
        description.Append(ex.GetType().Name + $": {ex.Message}");

        if (customFieldsFormatterAction != null)
        {
            customFieldsFormatterAction(description);
        }

        if (ex.InnerException != null)
        {
            // The inner exception is written through its own ToString, then closed with a marker
            // line.
            description.AppendFormat(" ---> {0}", ex.InnerException);
            description.AppendFormat("{0}   --- End of inner exception stack trace ---{0}", Environment.NewLine);
        }

        description.Append(ex.StackTrace);

        return description.ToString();
    }
}
