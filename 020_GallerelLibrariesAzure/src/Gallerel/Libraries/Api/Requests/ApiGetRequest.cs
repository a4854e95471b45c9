/*
 * A GET request whose body always reads as null; assigning any body throws.
 */
namespace Gallerel.Libraries.Api.Requests;

public class ApiGetRequest : ApiRequest
{
    public ApiGetRequest(string uri)
    {
        Uri = uri;
    }

    public override ApiRequestMethod Method => ApiRequestMethod.GET;
    public override string Body
    {
        get => null; set => throw new Exception("GET Request cannot have a body");
    }
}
