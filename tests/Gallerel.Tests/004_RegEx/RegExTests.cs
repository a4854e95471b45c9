/*
 * Tests for the regular-expression search-field plugins: a plain pattern over the body, a JSON
 * expression choosing numbered and named groups, a pattern over one key of the message context,
 * and refusal of an empty expression.
 */
using System.Text;
using Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes;

namespace Gallerel.Tests.RegEx;

public class RegExTests
{
    private static MemoryStream Body(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public void RegExTakesEveryMatchOfTheBodyOnce()
    {
        var values = new Gallerel.Plugin.SearchField.RegEx.SearchFieldExpressionTypes.RegEx().ExtractValuesFromEvent(@"INV-\d+", null, Body("INV-1 and INV-22, again INV-1"));

        // INV-1 occurs twice but is expected once, and Order() sorts so the set's order does not
        // matter.
        Assert.Equal(["INV-1", "INV-22"], values.Order());
    }

    [Fact]
    public void CapturingGroupsTakeNumberedAndNamedGroups()
    {
        var expression = """{"RegEx":"(\\w+)=(\\d+);(?<unit>\\w+)","RegExGroups":"2,unit","RegExGlobal":true}""";

        var values = new RegExWithCapturingGroups().ExtractValuesFromEvent(expression, null, Body("qty=5;kg price=7;eur"));

        // Group 2 gives 5 and 7 and the group named unit gives kg and eur; group 1 is not listed,
        // so qty and price are absent.
        Assert.Equal(["5", "7", "eur", "kg"], values.Order());
    }

    [Fact]
    public void RegExOnMessageContextReadsTheNamedKeyOnly()
    {
        var context = new Dictionary<string, string> { ["OrderId"] = "ORD-0042", ["Other"] = "ORD-9" };
        var plugin = new RegExOnMessageContext();

        Assert.Equal(["0042"], plugin.ExtractValuesFromEvent("""{"Key":"OrderId","RegEx":"\\d+"}""", context, null));
        // A key absent from the context gives an empty result rather than an exception.
        Assert.Empty(plugin.ExtractValuesFromEvent("""{"Key":"Missing","RegEx":"\\d+"}""", context, null));
    }

    [Fact]
    public void EmptyExpressionIsRefused()
    {
        Assert.Throws<ArgumentException>(() => new RegExWithCapturingGroups().ExtractValuesFromEvent("", null, Body("x")));
    }
}
