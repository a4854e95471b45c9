/*
 * Tests for the flat-file search-field plugins: CSV split by a delimiter, with fields picked by
 * index or by header name, and fixed width, with fields taken by position from either end of a
 * line.
 */
using System.Text;
using Gallerel.Plugin.SearchField.FlatFile.SearchFieldExpressionTypes;

namespace Gallerel.Tests.FlatFile;

public class FlatFileTests
{
    private static MemoryStream Body(string text) => new(Encoding.UTF8.GetBytes(text));

    [Fact]
    public void CsvTakesFieldsByPositionAndHeaderName()
    {
        var expression = """{"Delimiter":";","Fields":"1,Qty","HeaderRows":1,"IgnoreMissingField":true}""";

        var values = new FlatFileCsv().ExtractValuesFromEvent(expression, null, Body("Id;Name;Qty\n1;Bolt;5\n2;Nut;7\n"));

        // Field 1 yields Name, so indexes are zero-based; Qty is found through the header row, and
        // that row's own values are not returned.
        Assert.Equal(["5", "7", "Bolt", "Nut"], values.Order());
    }

    [Fact]
    public void CsvTakesHeaderNameWithHyphen()
    {
        var expression = """{"Delimiter":";","Fields":"Order-Id","HeaderRows":1}""";

        var values = new FlatFileCsv().ExtractValuesFromEvent(expression, null, Body("Order-Id;Qty\nA1;5\nB2;7\n"));

        Assert.Equal(["A1", "B2"], values.Order());
    }

    [Fact]
    public void FixedWidthTakesPositionsFromStartAndEndSkippingTheHeaderRow()
    {
        var expression = """{"ExpressionFields":[{"Pos":0,"Len":6,"SkipRow":1},{"EndPos":3,"Len":3,"SkipRow":1}]}""";

        // EndPos 3 with Len 3 takes the last three characters of each line, which gives the
        // currency once the first row has been skipped.
        var values = new FlatFileFixedWidth().ExtractValuesFromEvent(expression, null, Body("ORDER  CUR\nORD001  EUR\nORD002  USD\n"));

        Assert.Equal(["EUR", "ORD001", "ORD002", "USD"], values.Order());
    }
}
