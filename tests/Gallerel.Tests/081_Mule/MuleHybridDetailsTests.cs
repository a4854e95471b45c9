/*
 * Adds hybrid details tests to MuleAgentTests on the same MuleHost fixture, through a helper that
 * waits for all sources and then asks for the details of an application on srv-a.
 */
using System.Net;
using System.Text.Json.Nodes;

namespace Gallerel.Tests.Mule;

public partial class MuleAgentTests
{
    private async Task<(HttpStatusCode Status, JsonNode? Data)> HybridDetailsAsync(string application)
    {
        await AllSourcesReadAsync();
        // The name goes into both the encoded resource path and applicationName; the stub lists
        // only inventory and payments.
        var response = await host.Http.GetAsync($"applicationdetails?resourceName=Anypoint%2FSandbox%2Fsrv-a%2F{application}&applicationName={application}");
        var data = response.IsSuccessStatusCode ? JsonNode.Parse(await response.Content.ReadAsStringAsync())!["Collection"]!["Items"]![0]!["Data"] : null;
        return (response.StatusCode, data);
    }

    [Fact]
    public async Task Hybrid_application_details_name_the_server_of_the_resource()
    {
        var (_, data) = await HybridDetailsAsync("inventory");

        Assert.Equal("srv-a", (string)data!["ServerName"]!);
    }

    [Fact]
    public async Task Details_of_an_unknown_hybrid_application_say_it_does_not_exist()
    {
        var (status, data) = await HybridDetailsAsync("ghost");

        // An unknown application is answered with 200 and a message, not with an error status.
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("The Mule application 'ghost' on server 'srv-a' is not exists.", (string)data!["Message"]!);
    }
}
