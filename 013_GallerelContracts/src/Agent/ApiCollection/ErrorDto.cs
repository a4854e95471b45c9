using System.Text.Json.Serialization;
using System.Text.Json;
using System.Text;

namespace Gallerel.Contracts.Agent.ApiCollection
{
    /// <summary>
    /// Holds error information from the Gallerel Api.
    /// </summary>
    public class ErrorDto
    {
        /// <summary>
        /// Title of the Error
        /// </summary>
        [JsonPropertyName("Title")]
        public string Title { get; set; }
        /// <summary>
        /// The Error code (i.e. this could be integrated with a public lookup table).
        /// </summary>
        [JsonPropertyName("Code")]
        public string Code { get; set; }
        /// <summary>
        /// The Title, Code and Message values are all optional. ToString skips any that are blank.
        /// </summary>
        [JsonPropertyName("Message")]
        public string Message { get; set; }

        /// <summary>
        /// Properly simplifies and aggregates the contents of the
        /// error object into a single string.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The default separator is CR LF.
            string delimiter = "\r\n";
            return ToString(delimiter);
        }

        /// <summary>
        /// Joins only the non-blank parts, in the order Code, Title, Message. With Code "E1" and
        /// Message "x" and separator "; " it gives "Code: E1; Message: x".
        /// </summary>
        public string ToString(string separator)
        {
            StringBuilder str = new StringBuilder();
            if (!string.IsNullOrWhiteSpace(Code)) 
            { 
                str.Append($"Code: {Code}");
            }
            if (!string.IsNullOrWhiteSpace(Title))
            {
                // The separator goes only between parts, so there is never a leading separator.
                if(str.Length > 0) 
                    str.Append(separator);
                str.Append($"Title: {Title}");
            }
            if (!string.IsNullOrWhiteSpace(Message))
            {
                if (str.Length > 0)
                    str.Append(separator);
                str.Append($"Message: {Message}");
            }

            if(str.Length > 0)
            {
                return str.ToString(); 
            }

            // When all parts are blank, all three labels are still returned, with empty values.
            return $"Code: {separator}Title: {separator}Message: ";
        }
    }
}
