/*
 * Formats an exception as its type name and Message, then the caller's extra fields, then any
 * inner exception followed by an end marker, and finally the stack trace.
 * ApiResponseException.ToString supplies its status text as the extra fields.
 */
using System;
using System.Text;

namespace Gallerel.Libraries.Api.Exceptions
{
    public static class ExceptionFormatterExtensions
    {
        public static string ExceptionToString(this Exception ex, Action<StringBuilder> customFieldsFormatterAction)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0}: {1}", ex.GetType().Name, ex.Message);

            if (customFieldsFormatterAction != null)
            {
                customFieldsFormatterAction(sb);
            }

            if (ex.InnerException != null)
            {
                sb.AppendFormat(" ---> {0}", ex.InnerException);
                sb.AppendFormat("{0}   --- End of inner exception stack trace ---{0}", Environment.NewLine);
            }

            sb.Append(ex.StackTrace);

            return sb.ToString();
        }
    }
}
