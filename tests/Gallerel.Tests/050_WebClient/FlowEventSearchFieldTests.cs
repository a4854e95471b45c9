/*
 * Renders one flow event's message page from canned log view and event answers. It checks that a
 * search field in state 64 is listed by name while its value never reaches the HTML. Beside it, a
 * state 1 field is shown with its value.
 */
namespace Gallerel.Tests.WebClient;

public class FlowEventSearchFieldTests
{
    // A search field in state Hidden (64) is listed on the event's Search Field Values tab, its value is not.
    [Fact]
    public async Task MessageView_KeepsAHiddenSearchFieldsValueHidden()
    {
        using var host = new WebClientHost();
        host.Answers["/api/logViews/1"] = (200, WebClientHost.Item("""{"LogViewId":1,"Name":"Orders","CustomizedColumns":[],"AvailableDisplayFields":[]}"""));
        // Field 3 (state 1) and field 4 (state 64) each carry one value; only 4711 may appear in
        // the page.
        host.Answers["/api/Search/FlowEvent"] = (200, WebClientHost.Item("""{"EventId":"00000000-0000-0000-0000-000000000001","LogDatabaseId":1,"SequenceNo":9,"LogText":"Order 4711 received","EventDetailsSearchFields":[{"SearchFieldId":3,"Name":"Order number","SearchFieldState":1,"TotalNumberOfSearchFieldValues":1,"SearchFieldValues":[{"Value":"4711"}]},{"SearchFieldId":4,"Name":"Card number","SearchFieldState":64,"TotalNumberOfSearchFieldValues":1,"SearchFieldValues":[{"Value":"4111-1111"}]}],"Comments":[],"Integrations":[],"Services":[]}"""));
        // The query's log view, event and log database ids match the ids in the two answers above.
        var response = await host.CreateClient().GetAsync("/Log/FlowEvent?logViewId=1&eventId=00000000-0000-0000-0000-000000000001&logDatabaseId=1");
        var html = await response.Content.ReadAsStringAsync();
        // The page's HTML is the failure message, so a failing render shows what came back.
        Assert.True(response.IsSuccessStatusCode, html);
        Assert.Matches(@"<dt[^>]*>Order number</dt>\s*[^<]*<dd[^>]*>4711</dd>", html);
        // The hidden field's dd holds a span with an icon and the word Hidden in place of its
        // value.
        Assert.Matches(@"<dt[^>]*>Card number</dt>\s*<dd[^>]*>\s*<span[^>]*><i[^>]*></i> Hidden</span>", html);
        Assert.DoesNotContain("4111-1111", html);
    }
}
