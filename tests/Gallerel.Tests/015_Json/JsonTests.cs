/*
 * Runs JSONPath expressions through the JSON search field plugin over a UTF-8 stream, checking
 * that a wildcard collects every match and that a function after it works on those matches.
 */
using System.Text;
using Gallerel.Plugin.SearchField.JSON.SearchFieldExpressionTypes;

namespace Gallerel.Tests.Json;

public class JsonTests
{
    private const string Order = """{"items":[{"id":"A1","qty":5},{"id":"B2","qty":7}]}""";

    private static HashSet<string> Run(string path) => new JSON().ExtractValuesFromEvent(path, null, new MemoryStream(Encoding.UTF8.GetBytes(Order)));

    [Fact]
    public void JsonPathTakesEveryMatchingValue()
    {
        Assert.Equal(["A1", "B2"], Run("$.items[*].id").Order());
        Assert.Equal(["2"], Run("$.items[*].id.length()"));
    }

    [Fact]
    public void AverageCountsRepeatedValues()
    {
        var body = new MemoryStream(Encoding.UTF8.GetBytes("""{"qty":[2,2,5]}"""));

        // Averaging 2, 2 and 5 gives 9 / 3 = 3; dropping the repeated 2 would give 3.5.
        Assert.Equal(["3"], new JSON().ExtractValuesFromEvent("$.qty[*].avg()", null, body));
    }
}
