/*
 * Base request holding method, URI, headers and body; subclasses override Method and Body.
 */
namespace Gallerel.Libraries.Api.Requests;

public class ApiRequest : IApiRequest
{
    public virtual ApiRequestMethod Method { get; set; }
    public string Uri { get; set; }
    public Dictionary<string, string> Headers { get; set; }
    public virtual string Body { get; set; }
}
