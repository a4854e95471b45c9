/*
 * Wraps an ApiResponse in an exception whose message and string form are built from that response
 * when no explicit message was given. ToString delegates to ExceptionToString. That method writes
 * the type name and message, lets a callback append extra fields, then adds any inner exception
 * and the stack trace.
 */
using System.Text;

namespace Gallerel.Libraries.Api.Exceptions;

public class ApiResponseException : Exception
{
    private string _message { get; set; }
    public ApiResponse Response { get; set; }

    public ApiResponseException(ApiResponse response)
    {
        Response = response;
    }
    public ApiResponseException(string message, ApiResponse response)
        : base(message)
    {
        _message = message;
        Response = response;
    }
    public ApiResponseException(string message, Exception inner, ApiResponse response)
        : base(message, inner)
    {
        _message = message;
        Response = response;
    }

    public override string Message
    {
        get
        {
            // An explicit message wins. Otherwise the text is built from the response, and the
            // null-conditional operators cover a response that has no request.
            if (_message != null)
                return _message;

            if (Response != null)
                return $"The API call failed. StatusCode: {Response.StatusCode}, Request Method: {Response?.Request?.Method}, Request URI: {Response?.Request?.Uri}";

            return "The API call failed";
        }
    }

    public override string ToString()
    {
        return this.ExceptionToString(description =>
        {
            if (Response != null)
            {
                // A status code of zero is reported as NO RESPONSE instead of printing a status
                // value.
                if (Response.StatusCode == (System.Net.HttpStatusCode)0)
                {
                    description.Append(", NO RESPONSE");
                }
                else
                {
                    description.Append($", StatusCode={Response.StatusCode}");
                }
            }
            description.AppendLine();
        });
    }
}

public static class ExceptionFormatterExtensions
{
    public static string ExceptionToString(this Exception ex, Action<StringBuilder> customFieldsFormatterAction)
    {
        var description = new StringBuilder();
        description.AppendFormat("{0}: {1}", ex.GetType().Name, ex.Message);
        // The callback's text is appended straight after the message, and a null callback is
        // skipped.
        customFieldsFormatterAction?.Invoke(description);

        if (ex.InnerException != null)
        {
            description.AppendFormat(" ---> {0}", ex.InnerException);
            description.AppendFormat("{0}   --- End of inner exception stack trace ---{0}",  Environment.NewLine);
        }

        description.Append(ex.StackTrace);

        return description.ToString();
    }
}
