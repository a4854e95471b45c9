/*
 * A PUT request built from a URI and an optional body, with its method fixed to PUT.
 */
namespace Gallerel.Libraries.Api.Requests;

public class ApiPutRequest : ApiRequest
{
    public ApiPutRequest(string uri)
    {
        Uri = uri;
    }

    public ApiPutRequest(string uri, string body)
    {
        Uri = uri;
        Body = body;
    }

    public override ApiRequestMethod Method => ApiRequestMethod.PUT;
}
