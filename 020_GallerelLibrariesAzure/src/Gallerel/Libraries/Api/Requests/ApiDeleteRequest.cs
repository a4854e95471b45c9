/*
 * A DELETE request made from a URI and an optional body, with its method fixed by override.
 */
namespace Gallerel.Libraries.Api.Requests;

public class ApiDeleteRequest : ApiRequest
{
    public ApiDeleteRequest(string uri)
    {
        Uri = uri;
    }

    public ApiDeleteRequest(string uri, string body)
    {
        Uri = uri;
        Body = body;
    }

    public override ApiRequestMethod Method => ApiRequestMethod.DELETE;
}
