/*
 * Contract for a request, with a settable method, URI, headers and body.
 */
namespace Gallerel.Libraries.Api.Requests;

public interface IApiRequest
{
    ApiRequestMethod Method { get; set; }
    string Uri { get; set; }
    Dictionary<string, string> Headers { get; set; }
    string Body { get; set; }
}
