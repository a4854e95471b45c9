/*
 * Exception for a failed API call that keeps the response it came from. Its ToString uses
 * ExceptionToString to append ", NO RESPONSE" or ", StatusCode=..." after the message, before any
 * inner exception and the stack trace.
 */
using System;

namespace Gallerel.Libraries.AspNetCore.Api;

public class ApiResponseExceptionCore : Exception
{
    public ApiResponseCore Response { get; set; }

    public ApiResponseExceptionCore(ApiResponseCore response) : base("The API call failed.")
    {
        Response = response;
    }

    public ApiResponseExceptionCore(string message, ApiResponseCore response) : base(message)
    {
        Response = response;
    }

    public ApiResponseExceptionCore(string message, Exception inner, ApiResponseCore response) : base(message, inner)
    {
        Response = response;
    }

    public override string Message
    {
        get
        {
            return base.Message;
        }
    }

    public override string ToString()
    {
        return this.ExceptionToString(description =>
        {
            if (Response != null)
            {
                // A status left at its default of zero is reported as no response.
                if (Response.StatusCode == 0)
                    description.Append(", NO RESPONSE");
                else
                    description.Append($", StatusCode={Response.StatusCode}");
            }

            description.AppendLine();
        });
    }
}
