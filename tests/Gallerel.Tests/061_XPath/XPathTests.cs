/*
 * Reads values out of an XML order body through the two XPath search-field plugins. Plain XPath
 * returns the attribute or element text of every matching node. XPathWithRegEx runs a regular
 * expression on the selected text and returns the chosen group of each match.
 */
using System.Text;
using Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes;

namespace Gallerel.Tests.XPath;

public class XPathTests
{
    private const string Order = "<Order><Line sku=\"A1\">Bolts</Line><Line sku=\"B2\">Nuts</Line><Note>See REF-881 and REF-90</Note></Order>";

    /// <summary>
    /// A new stream for each call, so every extraction starts at position zero.
    /// </summary>
    private static MemoryStream Body() => new(Encoding.UTF8.GetBytes(Order));

    [Fact]
    public void XPathTakesAttributeAndElementValues()
    {
        var plugin = new Gallerel.Plugin.SearchField.XPath.SearchFieldExpressionTypes.XPath();

        // Order() sorts the values, so the assertion does not depend on the order they come back
        // in.
        Assert.Equal(["A1", "B2"], plugin.ExtractValuesFromEvent("/Order/Line/@sku", null, Body()).Order());
        Assert.Equal(["Bolts", "Nuts"], plugin.ExtractValuesFromEvent("/Order/Line", null, Body()).Order());
    }

    [Fact]
    public void XPathWithRegExTakesTheGroupOfEveryMatch()
    {
        // With RegExGlobal on, both matches in the note count, and group 1 keeps the digits:
        // "REF-881" gives "881" and "REF-90" gives "90".
        var expression = """{"XPath":"/Order/Note","RegEx":"REF-(\\d+)","RegExGroups":"1","RegExGlobal":true}""";

        Assert.Equal(["881", "90"], new XPathWithRegEx().ExtractValuesFromEvent(expression, null, Body()).Order());
    }
}
