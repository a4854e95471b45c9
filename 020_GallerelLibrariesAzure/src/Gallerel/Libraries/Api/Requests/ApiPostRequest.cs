/*
 * A POST request built from a URI and an optional body, with its method fixed to POST.
 */
namespace Gallerel.Libraries.Api.Requests;

public class ApiPostRequest : ApiRequest
{
    public ApiPostRequest(string uri)
    {
        Uri = uri;
    }

    public ApiPostRequest(string uri, string body)
    {
        Uri = uri;
        Body = body;
    }

    public override ApiRequestMethod Method => ApiRequestMethod.POST;
}
