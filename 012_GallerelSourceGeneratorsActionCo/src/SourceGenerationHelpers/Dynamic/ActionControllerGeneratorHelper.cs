using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Newtonsoft.Json;
using Gallerel.SourceGenerators.ActionControllerBase.Extensions;

namespace Gallerel.SourceGenerators.ActionControllerBase.SourceGenerationHelpers.Dynamic
{
    public class ActionMetadata
    {
        public ActionMetadata(string actionName, string actionDescription, string[] inject, string? actionDisplayName = null)
        {
            ActionName = actionName;
            ActionDescription = actionDescription;
            Inject = inject;
            ActionDisplayName = actionDisplayName;
        }
        public string ActionName { get; set; } = null!;
        public string? ActionDisplayName { get; set; }

        public string ActionDescription { get; set; } = null!;
        public string[] Inject { get; set; } = null!;
    }

    public static class ActionsControllerGeneratedHelper
    {
        public const string FileName = "ActionsControllerGenerated.g.cs";

        public static string GetProtectClassSourceCode(SourceProductionContext context, ImmutableArray<AdditionalParameterInfo> parameterInfos, ImmutableArray<AdditionalText> additionalTexts)
        {
            // Det finnns två typer av AdditionalFiles: 
            // (1) _UtfordaDiverged_Update_Model.html
            // (2) UtfordaDiverged_Update.html

            // Om namnet startar med underscore ("_") är det en AdditionalFile som kan!! importeras vidare i andra Mustage.html templates.

            // Om namnet INTE startar med underscore ("_") är det en AdditionalFile som är en Mustage.html som kan genereras som action templates i controllern.

            var fileTemplatesToImport = new List<string>();
            var templateList = new List<CategoriesAndActions>();

            foreach (var additionalText in additionalTexts)
            {
                string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(additionalText.Path);

                var categoryAndActionValues = fileNameWithoutExtension.Split('_');
                string category = categoryAndActionValues.FirstOrDefault()!;
                var action = categoryAndActionValues.Skip(1).FirstOrDefault()!;

                if (fileNameWithoutExtension.StartsWith("_"))
                {
                    fileTemplatesToImport.Add(fileNameWithoutExtension);
                }
                else if (!fileNameWithoutExtension.StartsWith("#") && categoryAndActionValues.Length > 1)
                {
                    var fileContent = additionalText.GetText(context.CancellationToken)?.ToString();
                    var regex = new System.Text.RegularExpressions.Regex("<!--\\s*Meta\\s*:\\s*(?<json>\\{.*?\\})\\s*-->", System.Text.RegularExpressions.RegexOptions.Singleline);
                    var json = regex.Match(fileContent!).Groups["json"].Value;

                    ActionMetadata? metaData = null;

                    // Metadata is optional, default values is applied, actions display name will be the same as the action name
                    if (string.IsNullOrEmpty(json))
                    {
                        // Default values
                        metaData = new ActionMetadata(action, $"{category} {action}", new[] { "SELF" }, null);
                    }
                    else
                    {
                        try
                        {
                            metaData = JsonConvert.DeserializeObject<ActionMetadata>(json);

                            // Fallback to default values if deserialization fails
                            if (metaData == null)
                            {
                                metaData = new ActionMetadata(action, $"{category} {action}", new[] { "SELF" }, null);
                            }
                        }
                        catch (Exception)
                        {
                            // Fallback to default values if deserialization fails
                            metaData = new ActionMetadata(action, $"{category} {action}", new[] { "SELF" }, null);
                        }
                    }

                    templateList.Add(new CategoriesAndActions(category, action, metaData));
                }
            }

            var categorysAndActions = templateList.GroupBy(a => a.Actions).ToList();

            var getActionsSourceCodeBuilder = new StringBuilder();
            var getActionCategorySourceCodeBuilder = new StringBuilder();
            foreach (var categoryActions in categorysAndActions)
            {
                var actionName = categoryActions.Key;
                var actionMethodName = actionName.Replace(" ", string.Empty).Replace("-", string.Empty);
                var categories = categoryActions.Select(a => a.Category).ToList();

                var categoriesStringBuilderSwitch = new StringBuilder();
                var additionalControllerParameterBuilder = new StringBuilder();
                var addtionalTypes = new HashSet<string>();

                foreach (var category in categories)
                {
                    var methodName = category.Replace(" ", string.Empty).Replace("-", string.Empty);
                    var additionalParam = string.Empty;
                    var additionalStaticParam = string.Empty;

                    var actionTypar = parameterInfos.FirstOrDefault(c => c.Action == actionName && c.Category == category);
                    if (actionTypar != null)
                    {
                        additionalParam = $", {actionTypar.TypeName} {actionTypar.TypeName.ToLower()}";
                        if (addtionalTypes.Add(actionTypar.TypeName))
                        {
                            additionalControllerParameterBuilder.Append(additionalParam);
                        }
                        additionalStaticParam = $", {actionTypar.TypeName.ToLower()}";
                    }

                    categoriesStringBuilderSwitch.AppendLine($"\"{category}\" => await {methodName}{actionMethodName}(resourceName, applicationName{additionalStaticParam}),");

                    var templateNamestoImport = new StringBuilder();
                    foreach (var templateName in fileTemplatesToImport)
                    {
                        templateNamestoImport.Append($"\"{templateName}\", ");
                    }

                    var templateBuilder = new StringBuilder();

                    var injectTemplatesStrings = categoryActions.FirstOrDefault(a => a.Category == category)?.MetaData?.Inject;

                    if (injectTemplatesStrings == null)
                    {
                        injectTemplatesStrings = new[] { "SELF" };
                    }

                    // Iterate over templateInjectNames values. if SELF then insert ah template with category_actionName, otherwise use the existing template name
                    foreach (var templateName in injectTemplatesStrings)
                    {
                        if (templateName == "SELF")
                        {
                            // category_actionName
                            templateBuilder.Append($"\"{category}_{actionName}\", ");
                        }
                        else
                        {
                            templateBuilder.Append($"\"{templateName}\", ");
                        }
                    }

                    // remove trailing spaces and ,
                    var types = templateBuilder.ToString().TrimEnd(' ').TrimEnd(',');

                    getActionCategorySourceCodeBuilder.AppendLine(
            $$"""
            private async Task<ActionResult<ApiCollectionDto>> {{methodName}}{{actionMethodName}}(string resourceName, string applicationName{{additionalParam}})
            {
                object viewModel;
                try
                {
                    viewModel = await Get{{methodName}}{{actionMethodName}}ViewModelAsync(resourceName, applicationName{{additionalStaticParam}});
                }
                catch(Exception e)
                {
                    return StatusCode(StatusCodes.Status500InternalServerError, e.Message);
                }

                var debug = false;
                //IFDEBUG
                debug = true;
                //ENDIF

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
                        Template = GetTemplates(new List<string>() { {{templateNamestoImport}}{{types}} }, debug),
                        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())!.Location).FileVersion!
                    }
                };

                return Ok(apiCollections);
            }

            protected abstract Task<object> Get{{methodName}}{{actionMethodName}}ViewModelAsync(string resourceName, string applicationName{{additionalParam}});

            protected virtual Task<object> Save{{methodName}}{{actionMethodName}}Async(ActionPostRequestDto data)
            {
               throw new NotImplementedException("Save{{methodName}}{{actionMethodName}}Async");
            }

            """);
                }

                var getActionsSourceCode = 
            $$"""
                [Route("{{actionMethodName}}")]
                [HttpGet]
                public async Task<ActionResult<ApiCollectionDto>> {{actionMethodName}}(string resourceName, string categoryName, string applicationName{{additionalControllerParameterBuilder}})
                {
                    return categoryName switch
                    {
                        {{categoriesStringBuilderSwitch}}
                        _ => throw new Exception($"Category '{categoryName}' not found"),
                    };
                }
                """;
                getActionsSourceCodeBuilder.AppendLine(getActionsSourceCode);
            }

            // generate switch case for each category to apply correct methods

            var saveActionCategorySourceCodeBuilder = new StringBuilder();
            var saveActionSourceCodeBuilder = new StringBuilder();
            foreach (var category in templateList.Select(a => a.Category).Distinct().ToList())
            {
                var actionMethodName = category.Replace(" ", string.Empty).Replace("-", string.Empty);

                var saveSwitchMethodSourceCode = 
            $$"""
                private async Task<ActionResult<ApiCollectionDto>> Save{{actionMethodName}}(ActionPostRequestDto data)
                {
                    object viewModel;
                    try
                    {
                        viewModel = await Save{{actionMethodName}}Async(data);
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

                protected virtual Task<object> Save{{actionMethodName}}Async(ActionPostRequestDto data)
                {
                   throw new NotImplementedException("Save{{actionMethodName}}Async");
                }

                """;
                saveActionSourceCodeBuilder.AppendLine(saveSwitchMethodSourceCode);
                saveActionCategorySourceCodeBuilder.AppendLine($"\"{category}\" => await Save{actionMethodName}(data),");
            }

            var saveActionsSourceCode =
            $$"""
            [Route("Save")]
            [HttpPost]
            public async Task<ActionResult<ApiCollectionDto>> Save([FromBody] ActionPostRequestDto data)
            {
                return data.CategoryName switch
                {
                    {{saveActionCategorySourceCodeBuilder}}
                    _ => throw new Exception($"Category '{data.CategoryName}' not found"),
                };
            }
            """;

            // Kategori name wich is actions
            var actionTemplateCategories = templateList.GroupBy(a => a.Category).ToList();
            var getActionsSourceCodeForActionsBuilder = new StringBuilder();
            foreach (var actionTemplateCategory in actionTemplateCategories)
            {
                var categoryName = actionTemplateCategory.Key;
                var actionTemplateList = actionTemplateCategory.Select(a => a.Actions).ToList();

                var actionsByCategory = new StringBuilder();
                foreach (var action in actionTemplateList)
                {
                    var actionMetaData = actionTemplateCategory.FirstOrDefault(a => a.Actions == action)?.MetaData;

                    var actionDescription = actionMetaData?.ActionDescription ?? $"{categoryName} {action}";
                    var actionName = actionMetaData?.ActionName ?? action;
                    var actionDisplayName = actionMetaData?.ActionDisplayName ?? actionName;
                    var method = action.Replace(" ", string.Empty).Replace("-", string.Empty);

            var actionCode = 
            $$"""
            actions.Add(new Action()
            {
                ActionId = Guid.Parse("{{CreateDeterministicGuid($"{categoryName}_{action}")}}"),
                DisplayName = "{{EscapeStringLiteral(actionDisplayName)}}",
                Name = "{{method}}",
                Description = "{{EscapeStringLiteral(actionDescription)}}",
                Method = "GET",
                Fields = defaultFields
            });
            """;

                    actionsByCategory.Append(actionCode);
                }

                var categoryActionsCode = 
            $$"""
            if (categoryName == "{{categoryName}}")
            {
               {{actionsByCategory}}
            }
            """;
                getActionsSourceCodeForActionsBuilder.AppendLine(categoryActionsCode);
            }

            var importNamespaceForTemplates = parameterInfos.GroupBy(a => a.NamespaceForType).ToList();

            var importNameSpaceBuilder = new StringBuilder();

            foreach (var importNamespaceForTemplate in importNamespaceForTemplates)
            {
                importNameSpaceBuilder.AppendLine($"using {importNamespaceForTemplate.Key};");
            }

            var result = 
        $$"""
            //----------------------
            // <auto-generated>
            //     Generated by the Gallerel ActionController Source Generator.
            // </auto-generated>
            //----------------------
            using Microsoft.AspNetCore.Mvc;
            using Gallerel.Libraries.Agent.Dtos.Mustache;
            using Gallerel.Libraries.Agent.Controllers;
            using Gallerel.Libraries.Agent.Dtos.ApiCollection;
            using Gallerel.Libraries.Agent.Dtos.Actions;
            using System.Diagnostics;
            using System.Reflection;
            using Action = Gallerel.Libraries.Agent.Dtos.Mustache.ActionDto;
            using Microsoft.AspNetCore.Http.Extensions;
            using Microsoft.AspNetCore.Http;
            using Microsoft.Extensions.Logging;
            {{importNameSpaceBuilder}}

            namespace Gallerel.SourceGenerators.ActionControllerBase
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

                    {{getActionsSourceCodeBuilder}}
                    {{saveActionsSourceCode}}
                    {{getActionCategorySourceCodeBuilder}}
                    {{saveActionSourceCodeBuilder}}

                    protected override IEnumerable<Action> GetActions(string categoryName = "")
                    {
                        var resourceField = new FieldDto() { Name = "resourceName", FieldType = FieldTypeDto.String, Description = "Name of the Resource" };
                        var categoryField = new FieldDto() { Name = "categoryName", FieldType = FieldTypeDto.String, Description = "Name of the Category" };
                        var applicationField = new FieldDto() { Name = "applicationName", FieldType = FieldTypeDto.String, Description = "Name of the Application" };
                        var defaultFields = new List<FieldDto>() { resourceField, categoryField, applicationField };
                        var actions = new List<Action>();

                        {{getActionsSourceCodeForActionsBuilder}}

                        return actions;
                    }
                }
            }
            """;

            return result;
        }

        private static Guid CreateDeterministicGuid(string value)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        private static string EscapeStringLiteral(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
    }
}
