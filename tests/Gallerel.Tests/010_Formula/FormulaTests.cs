/*
 * Tests for the Formula search-field plugin, all run through one shared instance with a fixed
 * context of Region EU and the body as a UTF-8 stream. They cover joining XPath and context
 * values, an XPath text step, summing JSONPath results and the error raised for a misspelled name.
 */
using System.Text;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Plugin.SearchField.Formula.FormulaParser.Exceptions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Gallerel.Tests.Formula;

public class FormulaTests
{
    /// <summary>
    /// The options monitor comes from an empty service collection, so no connection strings are
    /// configured.
    /// </summary>
    private static readonly Gallerel.Plugin.SearchField.JSON.Formula Plugin = new(new ServiceCollection().AddOptions().BuildServiceProvider().GetRequiredService<IOptionsMonitor<ConnectionStringsSettingsModel>>());

    private static HashSet<string> Run(string formula, string body) =>
        Plugin.ExtractValuesFromEvent(formula, new Dictionary<string, string> { ["Region"] = "EU" }, new MemoryStream(Encoding.UTF8.GetBytes(body)), new Dictionary<string, object>());

    [Fact]
    public void FormulaJoinsXPathAndContextValues()
    {
        Assert.Equal(["42-EU"], Run("concat(xpath('/Order/Id' body) '-' context('Region'))", "<Order><Id>42</Id></Order>"));
    }

    [Fact]
    public void XPathTextStepGivesTheText()
    {
        Assert.Equal(["42"], Run("xpath2('/Order/Id/text()' body)", "<Order><Id>42</Id></Order>"));
    }

    [Fact]
    public void FormulaSumsJsonPathValues()
    {
        Assert.Equal(["12"], Run("sum(jsonpath('$.lines[*].qty' body))", """{"lines":[{"qty":5},{"qty":7}]}"""));
    }

    [Fact]
    public void MisspelledFunctionIsRefusedWithASuggestion()
    {
        var error = Assert.Throws<FormulaSyntaxErrorException>(() => Run("tolowercase(bodi)", "x"));

        // bodi is one letter off body, and the error message names body as the suggestion.
        Assert.Contains("did you mean \"body\"", error.Message);
    }
}
