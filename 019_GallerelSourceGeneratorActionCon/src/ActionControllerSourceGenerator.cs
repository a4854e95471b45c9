using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Gallerel.SourceGenerator.ActionControllerBase.ActionController;

[Generator]
public class ActionControllerSourceGenerator : ISourceGenerator
{
    public void Initialize(GeneratorInitializationContext context)
    {
        context.RegisterForPostInitialization(i => i.AddSource("AdditionalParametersAttributes.g.cs", _additionalParameterAttributeSource));

        context.RegisterForSyntaxNotifications(() => new AdditionalParametersSyntaxReciver());
    }
    public void Execute(GeneratorExecutionContext context)
    {
        if (context.SyntaxContextReceiver is not AdditionalParametersSyntaxReciver reciver)
        {
            return;
        }

        var additionalParameterSyntaxInfos = reciver.AdditionalParameterClasses;

        //All additional files having Templates in their path.
        var additionalFilesNames = context.AdditionalFiles.Where(f => f.Path.Contains("Templates") && f.Path.EndsWith(".html"));

        var pageNames = new List<string>();
        var categoriesAndActionsPairs = new List<CategoriesAndActions>();

        foreach (var additionalFile in additionalFilesNames)
        {
            var additionalFileName = Path.GetFileNameWithoutExtension(additionalFile.Path);
            var parssedFileName = additionalFileName.Split('_');
            var category = parssedFileName.FirstOrDefault();
            var action = parssedFileName.Skip(1).FirstOrDefault();

            if (additionalFileName.StartsWith("_"))
            {
                pageNames.Add(additionalFileName);

                continue;
            }
                
            if (parssedFileName.Length > 1)
            {
                categoriesAndActionsPairs.Add(new CategoriesAndActions() { Actions = action, Category = category });
            }
        }

        var groupByActionsName = categoriesAndActionsPairs.GroupBy(a => a.Actions).ToList();

        StringBuilder ifClauses = new();
        StringBuilder actionsClauses = new();

        foreach (var group in groupByActionsName)
        {
            var actionName = group.Key;
            var actionNameTrimmed = actionName.Replace(" ", "");
            var categoryNames = group.Select(a => a.Category).ToList();

            StringBuilder ifbody = new();
            StringBuilder parameters = new();

            foreach (var category in categoryNames)
            {
                var categoryTrimmed = category.Replace(" ", string.Empty);
                string additionalParameters = string.Empty;
                string additionalParametersForMethodCall = string.Empty;

                AdditionalParametersSyntaxReciver.AdditionalParameterInfo? model = additionalParameterSyntaxInfos.FirstOrDefault(c => c.Action == actionName && c.Category == category);

                if (model != null)
                {
                    additionalParameters = ", " + model.TypeName + " " + model.TypeName.ToLower();
                    parameters.Append(additionalParameters);
                    additionalParametersForMethodCall = ", " + model.TypeName.ToLower();
                }

                ifbody.AppendLine($"\"{category}\" => await {categoryTrimmed}{actionNameTrimmed}(resourceName, applicationName{additionalParametersForMethodCall}),");

                StringBuilder templates = new();
                foreach (var templateName in pageNames)
                {
                    templates.AppendLine($"\"{templateName}\", ");
                }

                var actionClause = $$$"""
                    private async Task<ActionResult<ApiCollectionDto>> {{{categoryTrimmed}}}{{{actionNameTrimmed}}}(string resourceName, string applicationName{{{additionalParameters}}})
                    {
                        object viewModel;
                        try
                        {
                            viewModel = await Get{{{categoryTrimmed}}}{{{actionNameTrimmed}}}ViewModelAsync(resourceName, applicationName{{{additionalParametersForMethodCall}}});
                        }
                        catch(Exception e)
                        {
                            return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
                        }

                        var apiCollections = new ApiCollectionDto()
                        {
                            Collection = new CollectionDto()
                            {
                                Items = new List<ItemDto>
                                {
                                    new ItemDto
                                    {
                                        Data = viewModel
                                    }
                                },
                                Template = GetTemplates(new List<string>() { {{{templates}}}"{{{category}}}_{{{actionName}}}" }),
                                Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                                Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                            }
                        };

                        return Ok(apiCollections);
                    }

                    protected abstract Task<object> Get{{{categoryTrimmed}}}{{{actionNameTrimmed}}}ViewModelAsync(string resourceName, string applicationName{{{additionalParameters}}});

                    protected virtual Task<object> Save{{{categoryTrimmed}}}{{{actionNameTrimmed}}}Async(ActionPostRequestDto data)
                    {
                       throw new NotImplementedException("Save{{{categoryTrimmed}}}{{{actionNameTrimmed}}}Async");
                    }

                    """;
                actionsClauses.AppendLine(actionClause);
            }

            var s1 = $$$"""
                [Route("{{{actionNameTrimmed}}}")]
                [HttpGet]
                public async Task<ActionResult<ApiCollectionDto>> {{{actionNameTrimmed}}}(string resourceName, string categoryName, string applicationName{{{parameters}}})
                {
                    return categoryName switch
                    {
                        {{{ifbody}}}
                        _ => throw new Exception($"Category '{categoryName}' not found"),
                    };
                }
                """;
            ifClauses.AppendLine(s1);
        }

        StringBuilder postifcaluses = new();
        StringBuilder postactionsClauses = new();

        foreach (var category in categoriesAndActionsPairs.Select(a => a.Category).Distinct().ToList())
        {
            var categoryTrimmed = category.Replace(" ", string.Empty);

            var actionClause = $$$"""
                private async Task<ActionResult<ApiCollectionDto>> Save{{{categoryTrimmed}}}(ActionPostRequestDto data)
                {
                    object viewModel;
                    try
                    {
                        viewModel = await Save{{{categoryTrimmed}}}Async(data);
                    }
                    catch(Exception e)
                    {
                        return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
                    }

                    var apiCollections = new ApiCollectionDto()
                    {
                        Collection = new CollectionDto()
                        {
                            Items = new List<ItemDto>
                            {
                                new ItemDto
                                {
                                    Data = viewModel
                                }
                            },
                            Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                            Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                        }
                    };

                    return Ok(apiCollections);
                }

                protected virtual Task<object> Save{{{categoryTrimmed}}}Async(ActionPostRequestDto data)
                {
                   throw new NotImplementedException("Save{{{categoryTrimmed}}}Async");
                }

                """;

            postactionsClauses.AppendLine(actionClause);

            postifcaluses.AppendLine($"\"{category}\" => await Save{categoryTrimmed}(data),");
        }

        var s2 = $$$"""
            [Route("Save")]
            [HttpPost]
            public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
            {
                return data.CategoryName switch
                {
                    {{{postifcaluses}}}
                    _ => throw new Exception($"Category '{data.CategoryName}' not found"),
                };
            }
            """;

        var groupByCategory = categoriesAndActionsPairs.GroupBy(a => a.Category).ToList();
        StringBuilder settingsActionsClauses = new();
        foreach (var group in groupByCategory)
        {
            var category = group.Key;
            var actionNames = group.Select(a => a.Actions).ToList();

            StringBuilder ifbody = new();
            foreach (var actionName in actionNames)
            {
                var actionNameTrimmed = actionName.Replace(" ", ""); ;
                var actionId = CreateDeterministicGuid($"{category}_{actionName}");
                var actions = $$$"""
                    actions.Add(new Action()
                    {
                        ActionId = Guid.Parse("{{{actionId}}}"),
                        DisplayName = "{{{actionName}}}",
                        Name = "{{{actionNameTrimmed}}}",
                        Description = "{{{category}}} {{{actionName}}}",
                        Method = "GET",
                        Fields = defaultFields
                    });
                    """;

                ifbody.Append(actions);
            }
            var actionClause = $$$"""
                if (categoryName == "{{{category}}}")
                {
                   {{{ifbody}}}
                }
                """;
            settingsActionsClauses.AppendLine(actionClause);
        }

        var groupByNamespace = additionalParameterSyntaxInfos.GroupBy(a => a.NamespaceForType).ToList();

        StringBuilder namespaces = new();
        foreach (var group in groupByNamespace)
        {
            namespaces.AppendLine($"using {group.Key};");

        }
        var sourceCodeToGenerate = $$$""""
                                  //----------------------
                                  // <auto-generated>
                                  //     Generated by the Gallerel ActionController Source Generator.
                                  // </auto-generated>
                                  //----------------------
                                  using Gallerel.Contracts.Agent.Mustache;
                                  using Microsoft.AspNetCore.Mvc;
                                  using Gallerel.Agent.Core.Controllers;
                                  using Gallerel.Contracts.Agent.ApiCollection;
                                  using Gallerel.Contracts.Agent.Actions;
                                  using System.Diagnostics;
                                  using System.Reflection;
                                  using Action = Gallerel.Contracts.Agent.Mustache.ActionDto;
                                  using Microsoft.AspNetCore.Http.Extensions;
                                  using Microsoft.AspNetCore.Http;
                                  using Microsoft.Extensions.Logging;
                                  {{{namespaces}}}

                                  namespace Gallerel.Agent.Controllers
                                  {
                                      public abstract class ActionsControllerGenerated : ActionsControllerBase
                                      {
                                          protected string _settingsFile;
                                          public ActionsControllerGenerated(ILogger logger) : base(logger)
                                          {
                                              _settingsFile = "Settings.json";
                                          //IFDEBUG
                                              _settingsFile = "Settings.Development.json";
                                          //ENDIF
                                          }

                                          {{{ifClauses}}}
                                          {{{s2}}}

                                          {{{actionsClauses}}}

                                          {{{postactionsClauses}}}

                                          protected override IEnumerable<Action> GetActions(string categoryName = "")
                                          {
                                              var resourceField = new FieldDto() { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the Resource" };
                                              var categoryField = new FieldDto() { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the Category" };
                                              var applicationField = new FieldDto() { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the Application" };
                                              var defaultFields = new List<FieldDto>() { resourceField, categoryField, applicationField };
                                              var actions = new List<Action>();

                                              {{{settingsActionsClauses}}}

                                              return actions;
                                          }
                                      }
                                  }
                                  """";


        // Add source code to the compilation
        var source = CSharpSyntaxTree.ParseText(sourceCodeToGenerate).GetRoot().NormalizeWhitespace();
        var t = source.SyntaxTree.GetText().ToString();
        t = t.Replace("//IFDEBUG", "#if DEBUG").Replace("//ENDIF", "#endif");

        context.AddSource($"ActionsControllerGenerated.g.cs", SourceText.From(t.ToString(), Encoding.UTF8));
    }

    private static Guid CreateDeterministicGuid(string name)
    {
        using var md5 = MD5.Create();
        var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(name));
        return new Guid(hash);
    }

    private static readonly string _additionalParameterAttributeSource = """
                                                                         //----------------------
                                                                         // <auto-generated>
                                                                         //     Generated by the Gallerel Action Controller Source Generator.
                                                                         // </auto-generated>
                                                                         //----------------------
                                                                         using System.Diagnostics.CodeAnalysis;

                                                                         namespace Gallerel.Agent.Core;

                                                                         [AttributeUsage(AttributeTargets.Class)]
                                                                         public class AdditionalParametersAttribute : Attribute 
                                                                         {
                                                                             public AdditionalParametersAttribute(string templateName)
                                                                             {
                                                                             }
                                                                         }
                                                                         
                                                                         """;
}
