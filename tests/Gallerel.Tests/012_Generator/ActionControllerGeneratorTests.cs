/*
 * Runs the action controller source generator on a small compilation holding one attributed
 * parameter class, with one HTML template passed as an additional text, and then checks the
 * generated controller source. The template's leading Meta comment supplies the action's name,
 * description and display name, and its file name Disk_Clean is the same as the attribute's
 * argument.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Gallerel.SourceGenerators.ActionControllerBase;

namespace Gallerel.Tests.Generator;

public class ActionControllerGeneratorTests
{
    /// <summary>
    /// A minimal AdditionalText, so a template can be passed in without a file on disk.
    /// </summary>
    private sealed class Template(string path, string text) : AdditionalText
    {
        public override string Path => path;
        public override SourceText GetText(CancellationToken cancellationToken = default) => SourceText.From(text);
    }

    [Fact]
    public void Attribute_and_template_give_ActionsControllerGenerated()
    {
        // The agents build with ImplicitUsings; the generated attribute relies on its "global using System".
        var compilation = CSharpCompilation.Create("Agent",
            [CSharpSyntaxTree.ParseText("global using System;"), CSharpSyntaxTree.ParseText("namespace Agent.Actions; [Gallerel.Agent.Core.AdditionalParameters(\"Disk_Clean\")] public class CleanParameters { }")],
            [MetadataReference.CreateFromFile(typeof(object).Assembly.Location)]);
        var template = new Template("/agent/Templates/Disk_Clean.html",
            "<!-- Meta: {\"ActionName\":\"Clean\",\"ActionDescription\":\"Removes temporary files\",\"Inject\":[\"SELF\"],\"ActionDisplayName\":\"Clean disk\"} --><p>{{Name}}</p>");

        var result = CSharpGeneratorDriver.Create(new ActionControllerGenerator())
            .AddAdditionalTexts([template])
            .RunGenerators(compilation)
            .GetRunResult();

        // Single fails if the generator produced no file of this name, or more than one.
        var source = result.GeneratedTrees.Single(t => t.FilePath.EndsWith("ActionsControllerGenerated.g.cs")).ToString();
        Assert.Contains("public abstract class ActionsControllerGenerated : ActionsControllerBase", source);
        Assert.Contains("using Agent.Actions;", source);
        // The method name is Disk_Clean with its underscore removed, and the parameter takes the
        // attributed class as its type and that name lowercased.
        Assert.Contains("protected abstract Task<object> GetDiskCleanViewModelAsync(string resourceName, string applicationName, CleanParameters cleanparameters);", source);
        Assert.Contains("DisplayName = \"Clean disk\", Name = \"Clean\", Description = \"Removes temporary files\"", source);
    }
}
