using System.Net;

namespace Gallerel.Tests.WebClient;

public class AdminJobTests
{
    /// <summary>
    /// The export page's post (localapi/Export/Download): the web client has the Web API complement the parcels
    /// (api/Port/Complement), stamps the pallet and answers with the link its download is served from.
    /// </summary>
    [Fact]
    public async Task Export_DownloadsThePalletTheWebApiComplemented()
    {
        using var host = new WebClientHost();
        host.Answers["/api/Port/Complement"] = (200, WebClientHost.Item("""{"Data":[{"ParcelTypeId":21,"Items":[{"RoleId":3,"Name":"Auditors"}]}]}"""));
        var client = host.CreateClient();
        var response = await client.PostAsync("/localapi/Export/Download?description=Roles&fileName=roles",
            new StringContent("""[{"ParcelTypeId":21,"Items":[{"RoleId":3,"Name":"Auditors"}]}]""", System.Text.Encoding.UTF8, "application/json"));
        var body = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, body);
        var link = System.Text.Json.JsonDocument.Parse(body).RootElement
            .GetProperty("collection").GetProperty("items")[0].GetProperty("href").GetString()!;
        Assert.Contains("POST /api/Port/Complement", host.Calls);

        var download = await client.GetAsync(new Uri(link).PathAndQuery);
        Assert.Equal(HttpStatusCode.OK, download.StatusCode);
        Assert.Equal("roles.json", download.Content.Headers.ContentDisposition?.FileName);
        var pallet = await download.Content.ReadAsStringAsync();
        Assert.Contains("\"Auditors\"", pallet);
        Assert.Contains("\"Description\": \"Roles\"", pallet);
    }
}
