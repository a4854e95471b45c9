using System;

#nullable enable

namespace Gallerel.Libraries.Api.Exceptions
{
    /// <summary>An API response exception.</summary>
    public class ApiResponseException : Exception
    {
        /// <summary>Gets or sets the message.</summary>
        private string? _message { get; set; }

        /// <summary>Gets or sets the response.</summary>
        public ApiResponse Response
        {
            get; set;
        }

        public ApiResponseException(ApiResponse response) : base()
        {
            this.Response = response;
        }

        public ApiResponseException(string message, ApiResponse response) : base(message)
        {
            this._message = message;
            this.Response = response;
        }

        public ApiResponseException(string message, Exception inner, ApiResponse response) : base(message, inner)
        {
            this._message = message;
            this.Response = response;
        }

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        ///
        /// <value>
        /// A message that describes the current exception.
        /// </value>
        public override string Message
        {
            get
            {
                // An explicit message takes precedence; otherwise one is built from the response,
                // and Request is not set by SendRequest, so the method and URI come out empty.
                if (this._message != null)
                {
                    return this._message;
                }
                else if (this.Response != null)
                {
                    return $"The API call failed. StatusCode: {this.Response.StatusCode}, Request Method: {this.Response?.Request?.Method}, Request URI: {this.Response?.Request?.Uri}";
                }

                return "The API call failed";
            }
        }

        /// <summary>
        /// Creates and returns a string representation of the current exception.
        /// </summary>
        ///
        ///  <returns>A string representation of the current exception.</returns>
        public override string ToString()
        {
            return this.ExceptionToString(description =>
            {
                if (this.Response != null)
                {
                    // Status 0 is the value set when no HTTP response arrived, so it is shown as
                    // NO RESPONSE.
                    if ((int)this.Response.StatusCode == 0)
                    {
                        description.Append(", NO RESPONSE");
                    }
                    else
                    {
                        description.Append($", StatusCode={this.Response.StatusCode}");
                    }
                }

                description.AppendLine();
            });
        }
    }
}
