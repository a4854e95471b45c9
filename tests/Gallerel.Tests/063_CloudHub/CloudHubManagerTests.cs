/*
 * Tests the CloudHub ApplicationsManager against LoopbackServer. Every call first signs in with a
 * POST to /accounts/login, whose access_token is then sent as a Bearer header along with
 * organisation and environment ids. Server.Requests keeps the requests in order, so index 0 is the
 * sign-in and index 1 is the API call.
 */
using Gallerel.Libraries.CloudHub.Managers;
using Gallerel.Tests.Azure;

namespace Gallerel.Tests.CloudHub;

public class CloudHubManagerTests
{
    private static ApplicationsManager Manager(LoopbackServer server)
    {
        // The API base lies under cloudhub/api/v2/, while AccountsBaseUri is the server root, so
        // the sign-in lands on /accounts/login.
        var connection = new CloudHubConnectionManager("user1", "secret1", "org1", "env1", server.BaseUrl + "cloudhub/api/v2/") { AccountsBaseUri = server.BaseUrl };
        return new ApplicationsManager(ref connection);
    }

    [Fact]
    public void ApplicationsAreReadWithSignInToken()
    {
        // The login path returns the token, and every other path returns one application.
        using var server = new LoopbackServer(request => request.Url!.AbsolutePath == "/accounts/login"
            ? (200, """{"access_token":"ch1"}""")
            : (200, """[{"domain":"orders-api","status":"STARTED"}]"""));

        var applications = Manager(server).GetApplications(out var failure);

        Assert.Null(failure);
        Assert.Equal(("orders-api", "STARTED"), (applications[0].Domain, applications[0].Status));
        // The sign-in body carries the username.
        Assert.Contains("\"username\":\"user1\"", server.Requests[0].Body);
        var get = server.Requests[1];
        // The GET goes to applications with the token and both ids as headers.
        Assert.Equal(("/cloudhub/api/v2/applications", "Bearer ch1", "org1", "env1"), (get.Url, get.Headers["Authorization"], get.Headers["X-ANYPNT-ORG-ID"], get.Headers["X-ANYPNT-ENV-ID"]));
    }

    [Fact]
    public void FailedReplyIsReturnedInsteadOfApplications()
    {
        // The sign-in POST succeeds, and the GET that follows gets 500.
        using var server = new LoopbackServer(request => request.HttpMethod == "POST" ? (200, """{"access_token":"ch1"}""") : (500, """{"message":"down"}"""));

        // On failure no list is returned, and failure carries the response.
        Assert.Null(Manager(server).GetApplications(out var failure));
        Assert.Equal(500, (int)failure.StatusCode);
    }

    [Fact]
    public void LogsAreAskedForTheGivenDeploymentWindowFilterAndOrder()
    {
        using var server = new LoopbackServer(request => request.Url!.AbsolutePath == "/accounts/login"
            ? (200, """{"access_token":"ch1"}""")
            : (200, """[{"recordId":"r1","deploymentId":"d1","instanceId":"i1","line":1}]"""));

        // The values map one to one onto body fields: 1000 and 2000 become startTime and endTime,
        // "timeout" the text, 50 the limit, 300 limitMsgLen, and true descending.
        var logs = Manager(server).GetLogs("orders-api", "d1", "i1", 1000, 2000, "timeout", 50, 300, true);

        Assert.Equal("r1", logs[0].recordId);
        var request = server.Requests[1];
        // Logs are requested by POST to the application's logs path.
        Assert.Equal(("POST", "/cloudhub/api/v2/applications/orders-api/logs"), (request.Method, request.Url));
        var body = Newtonsoft.Json.Linq.JObject.Parse(request.Body);
        Assert.Equal(("d1", "i1", 1000L, 2000L, "timeout", 50, 300, true),
            ((string)body["deploymentId"], (string)body["instanceId"], (long)body["startTime"], (long)body["endTime"],
             (string)body["text"], (int)body["limit"], (int)body["limitMsgLen"], (bool)body["descending"]));
    }
}
