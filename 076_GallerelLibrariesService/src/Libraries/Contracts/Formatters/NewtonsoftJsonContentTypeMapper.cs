using System.ServiceModel.Channels;

namespace Gallerel.Libraries.Contracts.Formatters
{
    /// <summary>
    /// Hands every request body to the formatter as raw bytes, so NewtonsoftJsonBehavior reads it.
    /// </summary>
    public class NewtonsoftJsonContentTypeMapper : WebContentTypeMapper
    {
        public override WebContentFormat GetMessageFormatForContentType(string contentType)
        {
            return WebContentFormat.Raw;
        }
    }
}
