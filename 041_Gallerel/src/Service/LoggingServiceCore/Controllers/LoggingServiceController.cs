/*
 * Serves the admin endpoints of the logging service under Service/Logging, and every endpoint
 * needs an authorized caller. The two expression endpoints turn a posted sample body into a UTF-8
 * memory stream and a context dictionary. They build a one-off event and a single search field
 * expression, pass these to EventProcessingHelper.ExtractSearchFieldValuesFromPlugins, and flatten
 * whatever it returns into a collection response. The two reindex endpoints run their work through
 * RunAndAuditReindexAsync, which audits the real outcome, and answer through
 * CreateReindexResponse, which waits at most 30 seconds while the run carries on. The remaining
 * endpoints read or switch maintenance mode and report process information, available actions and
 * the dacpac version.
 */
using System.Collections.Concurrent;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Core;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Log.MessageProcessing;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.Artifacts;
using Gallerel.Libraries.Models.Generic.Mustache.Actions;
using Gallerel.Libraries.Models.Generic.Mustache.Fields;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Interfaces;
using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes.Models;
using Gallerel.Libraries.Utils.Helpers;
using Gallerel.Service.LoggingServiceCore.Exceptions;
using Gallerel.Service.LoggingServiceCore.Helpers;
using Gallerel.Service.LoggingServiceCore.Models;
using Gallerel.Service.LoggingServiceCore.Services;
using Gallerel.Service.LoggingServiceCore.SettingModels;

namespace Gallerel.Service.LoggingServiceCore.Controllers;

/// <summary>
///     Logging Service controller for handling requests.
/// </summary>
[Route("Service/Logging")]
[ApiController]
[Authorize]
public class LoggingServiceController : ControllerBase
{
    /// <summary>
    /// Used by every endpoint, and also handed to ReindexHelper.FlagInLogDatabasesAsync so the
    /// reindex work can log per log database through the same category.
    /// </summary>
    private readonly ILogger<LoggingServiceController> _logger;
    /// <summary>
    /// Only DacPacVersion uses this injected factory. The expression endpoints take their own
    /// factory through [FromServices] and pass that one to EventProcessingHelper.
    /// </summary>
    private readonly IServiceScopeFactory _serviceScopeFactory;

    /// <summary>
    ///     Initializes a new instance of the <see cref="LoggingServiceController" /> class.
    /// </summary>
    /// <param name="logger">Logger.</param>
    /// <param name="serviceScopeFactory">Service scope factory.</param>
    public LoggingServiceController(
        ILogger<LoggingServiceController> logger,
        IServiceScopeFactory serviceScopeFactory)
    {
        _logger = logger;
        _serviceScopeFactory = serviceScopeFactory;
    }

    /// <summary>
    ///     Search Field Expression Test.
    /// </summary>
    /// <param name="cache">Cache service.</param>
    /// <param name="systemParameterManager">System parameters manager used to lookup stuff.</param>
    /// <returns>The values matching the expression.</returns>
    [HttpPost]
    [Route("SearchFieldExpressionTest")]
    [ProducesResponseType(200, Type = typeof(Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ExpressionTestResult))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> SearchFieldExpressionTest(
        [FromServices] IOptionsSnapshot<LoggingServiceSettingsModel> settings,
        [FromServices] IServiceScopeFactory serviceScopeFactory,
        [FromServices] IAppCache cache,
        [FromServices] SystemParameterManager systemParameterManager,
        [FromServices] IEnumerable<ProcessingPlugin> processingPlugins,
        [FromServices] AuditManager auditManager,
        [FromServices] Services.UserService userService,
        [FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSnapshot,
        Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ExpressionTest expressionTest)
    {
        // A null argument means model binding produced no ExpressionTest from the body. Answering
        // here, before the try block, means no audit helper, timer or stream is created for such a
        // request.
        if (expressionTest == null)
        {
            // Send back a 400 bad request, the message we received is complete garbage.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter expressionTest must be set as an ExpressionTest object");

            return BadRequest(apiCollection);
        }

        try
        {
            // The correlation id is a new sequential Guid per request, so every audit entry built
            // through this helper during the test shares it.
            LogAuditHelper logAuditHelper = new("Logging Service", "Search Field Expression Test")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            // The timer starts before any reading or extraction, so the timing this helper carries
            // into CreateLog covers the whole test.
            logAuditHelper.StartTimer();

            // The extraction helper appends its problems to these two builders instead of
            // throwing, so they are inspected only after the extraction has returned and the body
            // stream is closed.
            StringBuilder errors = new();
            StringBuilder warnings = new();
            var gallerelConfigDatabaseConnectionString = connectionStringsSnapshot.Value.GallerelConfigDatabaseConnectionString;

            // Built from the caller's current user and the config database connection string. It
            // receives the whole plugin list later and does the actual extraction for non-context
            // expression types.
            Gallerel.Service.LoggingServiceCore.Helpers.EventProcessingHelper messageProcessingHelper = new(
                serviceScopeFactory,
                gallerelConfigDatabaseConnectionString,
                userService.GetCurrentUser());

            // This is the result buffer. The context branch writes key 0 into it directly, while
            // the plugin branch replaces it with the dictionary that
            // ExtractSearchFieldValuesFromPlugins returns. All keys are flattened into one list
            // further down, so the key numbers never reach the caller.
            Dictionary<int, HashSet<string>> res = [];

            // Href is set up front so that an error caught from a plugin can be attached to this
            // same collection and still be returned in a 200 response.
            Collection collection = new()
            {
                Href = HttpContext.GetBaseRequestUri()
            };

            try
            {
                // DeclareUtf8 turns the sample body into the bytes backing this stream. The stream
                // lives only inside this block, so every read of the body, whether by the reader
                // or the plugin, has to happen here.
                using (MemoryStream bodyStream = new(MessageBodyEncodingHelper.DeclareUtf8(expressionTest.Body)))
                {
                    // Not disposed on its own. The using'd MemoryStream is released at the end of
                    // the block, and the reader starts at position 0 because nothing has moved the
                    // stream yet.
                    StreamReader bodySr = new(bodyStream);

                    // The posted context is copied into a plain Dictionary for the helper. If the
                    // Context sequence holds the same key twice, Add throws ArgumentException,
                    // which the outer catch turns into a 500.
                    Dictionary<string, string> receivedContextProperties = [];

                    if (expressionTest.Context != null)
                    {
                        foreach (var contextProperty in expressionTest.Context)
                        {
                            receivedContextProperties.Add(contextProperty.Key, contextProperty.Value);
                        }
                    }

                    // Type id 1 is answered without any plugin: the expression is used as a
                    // context key. For example, Context {"Country":"SE"} with Expression "Country"
                    // gives key 0 holding {"SE"}. A missing key or a blank or whitespace value
                    // leaves the result empty, and the response then has zero values.
                    if (expressionTest.SearchFieldExpressionTypeId == 1)
                    {
                        // Context
                        if (receivedContextProperties.ContainsKey(expressionTest.Expression) && !string.IsNullOrWhiteSpace(receivedContextProperties[expressionTest.Expression].ToString()))
                        {
                            // Add to result
                            HashSet<string> values = new() { receivedContextProperties[expressionTest.Expression].ToString() };
                            // Key 0 is enough here because the dictionary is only ever flattened.
                            res.Add(0, values);
                        }
                    }
                    else
                    {
                        // Only plugins that finished loading are considered. The first one whose
                        // expression type id matches is found, and a miss ends the request before
                        // any event is built.
                        ProcessingPlugin processingPlugin = processingPlugins.FirstOrDefault(p => p.Loaded && p.SearchFieldExpressionType.SearchFieldExpressionTypeId == expressionTest.SearchFieldExpressionTypeId);

                        if (processingPlugin == null)
                        {
                            // The requested type id is logged. The response that follows carries
                            // status 404 in its body inside a 400 result.
                            _logger.LogError("The search plugin for the {SearchFieldExpressionTypeId} was not found in the Plugins folder for Gallerel Logging Service. ", expressionTest.SearchFieldExpressionTypeId);
                            ApiCollection notFound = ApiCollectionHelper.GetApiCollection(404, "The search plugin was not found in the Plugins folder for Gallerel Logging Service.");

                            return BadRequest(notFound);
                        }

                        // A fresh holder for default context property values. The helper takes it
                        // and hands an updated one back together with the result dictionary.
                        var defaultContextPropertyValues = new Gallerel.Libraries.DAL.Base.DefaultContextPropertyValues();

                        // NewEventToProcess derives the event from the test request. The
                        // assignments that follow give it a log database, an agent value id and a
                        // body list, so the regular extraction path can run without a logged
                        // event.
                        EventToProcess eventToProcess = messageProcessingHelper.NewEventToProcess(expressionTest);
                        eventToProcess.LogDatabase = new()
                        {
                            Server = "Test",
                            Database = "Test"
                        };
                        eventToProcess.LogAgentValueId = 1;
                        // Holds exactly one body entry with id 0. Its Size is the byte length of
                        // the encoded sample, for example 12 for a 12-byte body. Body stays
                        // default because the content reaches the helper separately, as bodySr.
                        eventToProcess.BodiesToProcess = new()
                        {
                            new Gallerel.Libraries.Model.Log.MessageProcessing.BodyToProcess()
                            {
                                BodyId = 0,
                                Body = default,
                                IsFragmented = false,
                                Size = bodyStream.Length
                            }
                        };

                        // A list with one expression means the helper evaluates only the posted
                        // expression under the posted type id.
                        List<Libraries.Model.Config.SearchFieldExpression> searchFieldExpressionsDummy = new()
                        {
                            new()
                            {
                                Expression = expressionTest.Expression,
                                SearchFieldExpressionType = new()
                                {
                                    SearchFieldExpressionTypeId = expressionTest.SearchFieldExpressionTypeId
                                },
                                // Define as a dummy One
                                SearchFieldId = -1
                            }
                        };
                        (res, defaultContextPropertyValues) = await messageProcessingHelper.ExtractSearchFieldValuesFromPlugins(
                                logAuditHelper,
                                res,
                                eventToProcess,
                                defaultContextPropertyValues,
                                processingPlugins,
                                searchFieldExpressionsDummy,
                                bodySr,
                                receivedContextProperties,
                                errors,
                                warnings);
                    }
                }
            }
            catch (PluginExtractException pEx) // Errors occurred in the processing of the Logical Move
            {
                // Plugin extraction failures become a collection error instead of a 500. The
                // message comes from the inner exception, and because Error is now set, the values
                // below come out as an empty list.
                collection.Error = new()
                {
                    Message = pEx.InnerException.Message
                };
            }

            // The builders are checked only after extraction is over. The logged text goes through
            // CleanString, while the audit stores the raw error text.
            if (errors.Length > 0)
            {
                _logger.LogError(LogHelper.CleanString(errors.ToString()));
                auditManager.Save(errors.ToString(), Libraries.Model.Log.LogAuditLevel.Error);
            }

            if (warnings.Length > 0)
            {
                _logger.LogWarning(warnings.ToString());

                // Warnings are saved through CreateLog with status Fail and level Warning, so that
                // entry carries this helper's correlation id and timing.
                auditManager.Save(logAuditHelper.CreateLog(warnings.ToString(), Libraries.Model.Log.LogAuditStatus.Fail, Libraries.Model.Log.LogAuditLevel.Warning));
            }

            List<Item> items = [];
            Libraries.Model.Api.v4.SearchFieldExpressions.ExpressionTestResult expressionTestResult = new();

            // The values of all keys are concatenated, and duplicates across keys are kept. For
            // example, key 0 {"a","b"} plus key 3 {"b"} gives Values [a, b, b] and NumberOfValues
            // 3.
            if (collection.Error == null)
            {
                // Build up result
                expressionTestResult.Values = new(res.SelectMany(a => a.Value).ToList());
                expressionTestResult.NumberOfValues = expressionTestResult.Values.Count;
            }
            else
            {
                // After a plugin error, Values is emptied and NumberOfValues stays at its default,
                // which then feeds the pagination below.
                expressionTestResult.Values = [];
            }

            items.Add(new()
            {
                Data = expressionTestResult
            });

            collection.Items = items;
            // The pagination describes one page holding every value. NumberOfItems counts values,
            // not the single Item that wraps them, so three values give NumberOfItems 3 although
            // Items has one entry.
            collection.Pagination = new()
            {
                Page = 1,
                NumberOfItems = (int)expressionTestResult.NumberOfValues,
                TotalNumberOfItemsAvailable = expressionTestResult.NumberOfValues
            };

            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Any failure not caught above ends here, for example a duplicate context key or an
            // exception thrown by the helper. It is logged with the request URI and answered with
            // a 500.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "An error occurred while testing the Search Field Expression", ex);
            _logger.LogError(
                    ex,
                    "Uri: '{LoggingServiceController_SearchFieldExpressionTest_RequestUri}', {LoggingServiceController_SearchFieldExpressionTest_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Search Field Resolve expression.
    /// </summary>
    /// <param name="cache">Cache service.</param>
    /// <param name="systemParameterManager">System parameters manager used to lookup stuff.</param>
    /// <returns>The resolved expressions and their values.</returns>
    [HttpPost]
    [Route("SearchFieldResolveExpressions")]
    [ProducesResponseType(200, Type = typeof(Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ResolveExpressionsResult))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> SearchFieldResolveExpressions(
        [FromServices] IAppCache cache,
        [FromServices] SystemParameterManager systemParameterManager,
        [FromServices] IEnumerable<ProcessingPlugin> processingPlugins,
        [FromServices] IServiceScopeFactory serviceScopeFactory,
        [FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSnapshot,
        [FromServices] AuditManager _auditManager,
        [FromServices] Services.UserService userService,
        Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ResolveExpressions resolveExpressions)
    {
        // Read before the null check, but only used when a resolving plugin returns expressions.
        var gallerelConfigDatabaseConnectionString = connectionStringsSnapshot.Value.GallerelConfigDatabaseConnectionString;

        // A missing ResolveExpressions object is rejected before the builders, the audit helper or
        // the stream are created.
        if (resolveExpressions == null)
        {
            // Send back a 400 bad request, the message we received is complete garbage.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter resolveExpressions must be set as an ResolveExpressions object");

            return BadRequest(apiCollection);
        }

        // Declared outside the try block so that the catch can still log and audit whatever the
        // helper appended before the failure.
        StringBuilder errors = new();
        StringBuilder warnings = new();

        try
        {
            LogAuditHelper logAuditHelper = new("Logging Service", "Search Field Expression Resolve Expressions")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            logAuditHelper.StartTimer();

            // Gets one entry per distinct non-blank expression the plugin proposed, in the order
            // the plugin's set is enumerated, or at most one entry for the context branch.
            List<Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ResolveExpressionsResult> results = new();

            //We collect all resolved expressions in this list to avoid duplicate expressions
            HashSet<string> resolvedExpressions = [];

            // The same stream backs both the plugin's copy and every per-expression reader below,
            // so its position is reset before each use.
            using (MemoryStream bodyStream = new(MessageBodyEncodingHelper.DeclareUtf8(resolveExpressions.Body)))
            {
                // Build up the data
                IDictionary<string, string> contextProperties = new Dictionary<string, string>();

                // The context is copied the same way as in the test endpoint. A repeated key would
                // throw here and be answered with a 500.
                if (resolveExpressions.Context != null)
                {
                    foreach (var item in resolveExpressions.Context)
                    {
                        contextProperties.Add(item.Key, item.Value);
                    }
                }

                // Type id 1 asks no plugin: the selected context key is itself the expression and
                // its value is the only result. A blank ContextKeySelected, or a key that is not
                // in Context, yields an empty result list.
                if (resolveExpressions.SearchFieldExpressionTypeId == 1)
                {
                    // Context values to get values from
                    if (!string.IsNullOrWhiteSpace(resolveExpressions.ContextKeySelected) && contextProperties.ContainsKey(resolveExpressions.ContextKeySelected) && resolvedExpressions.Add(resolveExpressions.ContextKeySelected))
                    {
                        // The context value is returned as is and counted as one value.
                        results.Add(new Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ResolveExpressionsResult()
                        {
                            Expression = resolveExpressions.ContextKeySelected,
                            NumberOfValues = 1,
                            Values = [contextProperties[resolveExpressions.ContextKeySelected].ToString()]
                        });
                    }
                }
                else
                {
                    // Get the plugin that matches the search field expression type id
                    ProcessingPlugin processingPlugin = processingPlugins.FirstOrDefault(p => p.Loaded && p.SearchFieldExpressionType.SearchFieldExpressionTypeId == resolveExpressions.SearchFieldExpressionTypeId);

                    // Here the plugin is picked among loaded plugins by type id, as the first
                    // match in the injected list.
                    if (processingPlugin == null)
                    {
                        _logger.LogError("The search plugin for the {SearchFieldExpressionTypeId} was not found in the Plugins folder for Gallerel Logging Service. ", resolveExpressions.SearchFieldExpressionTypeId);
                        ApiCollection notFound = ApiCollectionHelper.GetApiCollection(404, "The search plugin was not found in the Plugins folder for Gallerel Logging Service.");

                        return BadRequest(notFound);
                    }

                    // Check if the plugin supports resolving of expressions
                    var pluginInstance = processingPlugin.Plugin as IExpressionResolver;

                    // Only plugins that implement IExpressionResolver can propose expressions. Any
                    // other matched plugin leads to the 501 below.
                    if (pluginInstance is not null)
                    {
                        // Create the object to use
                        InputSelection bodyInputSelection = null;
                        // The API selection is copied field by field into the plugin model's
                        // InputSelection. A missing selection is passed on as null.
                        if (resolveExpressions.BodyInputSelection != null)
                        {
                            bodyInputSelection = new InputSelection()
                            {
                                StartLine = resolveExpressions.BodyInputSelection.StartLine,
                                StartChar = resolveExpressions.BodyInputSelection.StartChar,
                                EndLine = resolveExpressions.BodyInputSelection.EndLine,
                                EndChar = resolveExpressions.BodyInputSelection.EndChar
                            };
                        }

                        // Create the object to use
                        InputSelection contextValueInputSelection = null;
                        // Same copy for the selection inside the selected context value. Both
                        // selections may be null at the same time.
                        if (resolveExpressions.ContextValueInputSelection != null)
                        {
                            contextValueInputSelection = new InputSelection()
                            {
                                StartLine = resolveExpressions.ContextValueInputSelection.StartLine,
                                StartChar = resolveExpressions.ContextValueInputSelection.StartChar,
                                EndLine = resolveExpressions.ContextValueInputSelection.EndLine,
                                EndChar = resolveExpressions.ContextValueInputSelection.EndChar
                            };
                        }

                        // Resolve expressions
                        HashSet<string> expressions;

                        // The plugin gets its own copy of the body, so whatever it does with that
                        // stream, such as reading it to the end, moving it or disposing it, cannot
                        // affect bodyStream, which is read again for every expression below.
                        using (MemoryStream bodyStream2 = new())
                        {
                            // Reset buffer index
                            bodyStream.Position = 0;

                            // CopyTo copies from the current position to the end, which is why the
                            // position is set to 0 before the copy and again after it.
                            bodyStream.CopyTo(bodyStream2);

                            // Reset buffer index
                            bodyStream.Position = 0;
                            bodyStream2.Position = 0;

                            // The plugin proposes candidate expressions from the context, the body
                            // copy, the selected key and the two selections. A null set means no
                            // candidates and produces an empty result list.
                            expressions = pluginInstance.ResolveExpressions(
                                contextProperties,
                                bodyStream2,
                                bodyInputSelection,
                                resolveExpressions.ContextKeySelected,
                                contextValueInputSelection);
                        }

                        // One processing helper is created per request and reused for every
                        // proposed expression.
                        if (expressions != null)
                        {
                            // Create a message processor
                            EventProcessingHelper messageProcessingHelper = new(
                                serviceScopeFactory,
                                gallerelConfigDatabaseConnectionString,
                                userService.GetCurrentUser());

                            // Get values based on the expressions
                            foreach (var expression in expressions)
                            {
                                // Expression must have a value
                                if (!string.IsNullOrWhiteSpace(expression) && resolvedExpressions.Add(expression))
                                {
                                    // Reset buffer index
                                    bodyStream.Position = 0;

                                    // Each expression gets a new reader, starting at the position
                                    // that was just reset to 0. The readers are left undisposed on
                                    // purpose, because disposing a StreamReader closes the stream
                                    // underneath, and the next expression still needs bodyStream.
                                    StreamReader bodySr = new(bodyStream);

                                    // Each expression gets its own empty result dictionary and
                                    // defaults holder, so values found for one expression never
                                    // end up under another.
                                    Dictionary<int, HashSet<string>> result = [];

                                    Gallerel.Libraries.DAL.Base.DefaultContextPropertyValues defaultContextPropertyValues = new Gallerel.Libraries.DAL.Base.DefaultContextPropertyValues();

                                    // Built inline instead of through NewEventToProcess, with
                                    // empty event and message GUIDs, no endpoint and the fixed
                                    // type name "Expression Test". Its single body, with id 0, is
                                    // sized to the sample.
                                    EventToProcess eventToProcess = new()
                                    {
                                        EventId = Guid.Empty,
                                        MessageGUID = Guid.Empty,
                                        BodiesToProcess = new List<Libraries.Model.Log.MessageProcessing.BodyToProcess>()
                                        {
                                            new Gallerel.Libraries.Model.Log.MessageProcessing.BodyToProcess() { BodyId = 0, Body = default, IsFragmented = false, Size = bodyStream.Length},
                                        },
                                        EndPointId = null,
                                        LogDatabase = new() { Server = "Test", Database = "Test" },
                                        OriginalMessageTypeName = "Expression Test",
                                        LogAgentValueId = 1
                                    };

                                    // The list holds only the current expression, so each helper
                                    // call evaluates exactly one expression with the requested
                                    // type id.
                                    var searchFieldExpressionsDummy = new List<Libraries.Model.Config.SearchFieldExpression>()
                                {
                                    new()
                                    {
                                        Expression = expression,
                                        SearchFieldExpressionType = new()
                                        {
                                            SearchFieldExpressionTypeId = resolveExpressions.SearchFieldExpressionTypeId
                                        },
                                        // Define as a dummy One
                                        SearchFieldId = -1
                                    }
                                };

                                    (result, defaultContextPropertyValues) = await messageProcessingHelper.ExtractSearchFieldValuesFromPlugins(
                                            logAuditHelper,
                                            result,
                                            eventToProcess,
                                            defaultContextPropertyValues,
                                            processingPlugins,
                                            searchFieldExpressionsDummy,
                                            bodySr,
                                            contextProperties,
                                            errors,
                                            warnings);

                                    // Every key of the helper's result is flattened into this
                                    // expression's value list. An expression that matches nothing
                                    // is still added, with zero values, so the caller sees every
                                    // candidate the plugin proposed.
                                    Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions.ResolveExpressionsResult currentResult = new()
                                    {
                                        Expression = expression,
                                        Values = [],
                                    };

                                    foreach (var values in result)
                                    {
                                        foreach (var value in values.Value)
                                        {
                                            currentResult.Values.Add(value);
                                        }
                                    }

                                    // The count follows the flattened list. For example, keys 0
                                    // {"x"} and 1 {"y","z"} give 3.
                                    currentResult.NumberOfValues = currentResult.Values.Count;

                                    results.Add(currentResult);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A plugin that is found but cannot resolve expressions is answered with
                        // 501 and its plugin name, unlike the not-found case.
                        ApiCollection notSupported = ApiCollectionHelper.GetApiCollection(501, $"Error, Plugin '{processingPlugin.Plugin.Name}' does not support resolving of expressions");

                        return StatusCode(StatusCodes.Status501NotImplemented, notSupported);
                    }
                }
            }

            // Problems the helper collected across all expressions are written once, after the
            // loop, as a single error text.
            if (errors.Length > 0)
            {
                _logger.LogError(errors.ToString());
                _auditManager.Save(errors.ToString(), Libraries.Model.Log.LogAuditLevel.Error);
            }

            if (warnings.Length > 0)
            {
                _logger.LogWarning(warnings.ToString());

                // Warnings are saved from the plain collected string with level Warning.
                _auditManager.Save(warnings.ToString(), Libraries.Model.Log.LogAuditLevel.Warning);
            }

            Collection collection = new();
            List<Item> items = [];

            foreach (var result in results)
            {
                items.Add(new()
                {
                    Data = result
                });
            }

            collection.Items = items;
            // Here pagination counts resolved expressions, not values. Three expressions with five
            // values in total give NumberOfItems 3.
            collection.Pagination = new()
            {
                Page = 1,
                NumberOfItems = results.Count,
                TotalNumberOfItemsAvailable = results.Count,
            };
            collection.Href = HttpContext.GetBaseRequestUri();

            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            // Whatever the helper collected before the exception is logged together with that
            // exception and audited. The generic 500 response follows.
            if (errors.Length > 0)
            {
                _logger.LogError(ex, errors.ToString());
                _auditManager.Save(errors.ToString(), Libraries.Model.Log.LogAuditLevel.Error);
            }

            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "An error occurred while trying to resolve the Search Field Expressions", ex);
            _logger.LogError(
                    ex,
                    "Uri: '{LoggingServiceController_SearchFieldResolveExpressions_RequestUri}', {LoggingServiceController_SearchFieldResolveExpressions_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Triggers a re-index of all events in the LogDatabase for the given Message Types to get the SearchFields.
    /// </summary>
    /// <param name="eventManager">Event Manager.</param>
    /// <param name="logTablesContext">LogDatabasesManager.</param>
    /// <param name="auditManager">AuditManager.</param>
    /// <param name="reindexRun">Keeps track of the reindex operations in progress.</param>
    /// <param name="messageTypes">Collection of Message Types for which an indexing of Events for Search is requested.</param>
    /// <returns>The result of the operation.</returns>
    [HttpPost]
    [Route("Reindex")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(409, Type = typeof(Error))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> ReindexMessageTypes([FromServices] EventManager eventManager, [FromServices] LogDatabasesManager logTablesContext, [FromServices] AuditManager auditManager, [FromServices] MessageTypeReindexRun reindexRun, List<Libraries.Model.Config.MessageType> messageTypes)
    {
        try
        {
            LogAuditHelper logAuditHelper = new("Logging Service", "Reindex Message Types")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            // The cast succeeds because the id was assigned just above. The same Guid goes into
            // every ReindexMessageTypeAsync call, which ties the flagged events to this run's
            // audit.
            var correlationId = (Guid)logAuditHelper.CorrelationId;

            // Every log database from DateTime.MinValue to DateTime.MaxValue is selected up front.
            // The per-database IsAvailable check is handed to FlagInLogDatabasesAsync together
            // with the list.
            var logDatabases = logTablesContext.SelectLogDatabasesInInterval(DateTime.MinValue, DateTime.MaxValue);
            // Message types without an id are dropped and repeated ids collapse. For example, ids
            // [4, null, 4, 7] give [4, 7], so the run and its audit subject count 2 message types.
            var messageTypeIds = messageTypes
                .Where(messageType => messageType.MessageTypeId.HasValue)
                .Select(messageType => messageType.MessageTypeId.Value)
                .Distinct()
                .ToList();
            // A concurrent bag is used because the reindex adds outcomes from its own task, while
            // the audit and the response read them after the run or after the 30-second wait.
            var outcomes = new ConcurrentBag<ReindexOutcome>();
            // Only events processed before now are considered; events
            // processed later are indexed as they arrive.
            var processedBefore = ReindexHelper.ProcessedBefore(DateTimeOffset.UtcNow);
            // TryStart gets the message type count and a factory that receives a stopping token.
            // On success it returns the started task, otherwise the run already in progress. Each
            // log database is paired with the full id list, and each pair is passed to
            // ReindexMessageTypeAsync with processedBefore, the correlation id and the stopping
            // token.
            if (reindexRun.TryStart(messageTypeIds.Count, stopping => RunAndAuditReindexAsync(auditManager, logAuditHelper, $"{messageTypeIds.Count} Message Type(s)", outcomes, () => ReindexHelper.FlagInLogDatabasesAsync(logDatabases.Select(logDatabase => (logDatabase, (IReadOnlyList<int>)messageTypeIds)), logTablesContext.IsAvailable, (logDatabase, messageTypeId, cancellationToken) => eventManager.ReindexMessageTypeAsync(messageTypeId, logDatabase, null, null, processedBefore, correlationId, cancellationToken), outcomes, _logger, stopping)), out var reindexTask, out var runningReindex))
            {
                // The wait is capped so a slow run can still report on its own,
                // and only the outcome of a run that finished counts.
                var apiCollection = await CreateReindexResponse(reindexTask, outcomes);

                // The response is a 200 in both cases; its first item says whether the run had
                // finished within the wait.
                return Ok(apiCollection);
            }

            // A run that went on in the background must never start a second
            // one on top of itself.
            var refusal = ReindexHelper.DescribeAlreadyRunning(runningReindex);
            // The refusal text from DescribeAlreadyRunning is both logged and returned in the 409
            // body, so the caller learns why nothing started.
            _logger.LogWarning("A reindex of {numberOfMessageTypes} Message Type(s) was refused: {refusal}", messageTypeIds.Count, refusal);
            return StatusCode(StatusCodes.Status409Conflict, ApiCollectionHelper.GetApiCollection(409, refusal));
        }
        catch (Exception ex)
        {
            // Failures while preparing or starting the run end here. A run that fails after the
            // wait is logged by the continuation in CreateReindexResponse instead.
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "An error occurred while setting Message Types to re-index", ex);
            _logger.LogError(
                    ex,
                    "Uri: '{LoggingServiceController_Reindex_MessageTypes_RequestUri}', {LoggingServiceController_Reindex_MessageTypes_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Triggers a re-index of a set of given Events to get the SearchFields.
    /// </summary>
    /// <param name="eventManager">Event Manager.</param>
    /// <param name="logTablesContext">LogDatabasesManager.</param>
    /// <param name="cache">IAppCache.</param>
    /// <param name="auditManager">AuditManager.</param>
    /// <param name="eventsToReindex">Collection of Event ids and their corresponding Log Database ids for which an indexing for Search is requested.</param>
    /// <returns>The result of the operation.</returns>
    [HttpPost]
    [Route("ReindexEvents")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> ReindexEvents([FromServices] EventManager eventManager, [FromServices] LogDatabasesManager logTablesContext, [FromServices] IAppCache cache, [FromServices] AuditManager auditManager, List<Libraries.Model.Api.v1_0.EventItem> eventsToReindex)
    {
        try
        {
            LogAuditHelper logAuditHelper = new("Logging Service", "Reindex Events")
            {
                CorrelationId = SequentialGuid.NewSequentialGuid()
            };
            // The same cast and sharing as in the message type reindex, this time passed to every
            // ReindexEvent call.
            var correlationId = (Guid)logAuditHelper.CorrelationId;
            var outcomes = new ConcurrentBag<ReindexOutcome>();
            // Task.Run starts the work on the thread pool at once. The returned task already
            // exists when CreateReindexResponse begins its bounded wait, and this endpoint gets no
            // single-run check from MessageTypeReindexRun.
            var reindexTask = Task.Run(() => RunAndAuditReindexAsync(auditManager, logAuditHelper, $"{eventsToReindex.Count} event(s)", outcomes, async () =>
            {
                // Collects each log database that was found together with the ids of its events,
                // ready for FlagInLogDatabasesAsync.
                var logDatabases = new List<(Libraries.Model.Config.LogDatabase, IReadOnlyList<Guid>)>();
                // Cache setting.
                foreach (var logDatabaseEvents in eventsToReindex.GroupBy(e => e.LogDatabaseId))
                {
                    Libraries.Model.Config.LogDatabase logDatabase = null;
                    try
                    {
                        // Lookups go through the cache under a key per log database id with a
                        // five-minute absolute expiry. A failing lookup is only logged, which
                        // leaves logDatabase null.
                        logDatabase = cache.GetOrAdd($"LogDatabase_{logDatabaseEvents.Key}", () => logTablesContext.GetById(logDatabaseEvents.Key), DateTimeOffset.Now.AddMinutes(5));
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Failed to get the Log database with id {logDatabaseId} to reindex events in", logDatabaseEvents.Key);
                    }

                    if (logDatabase == null)
                    {
                        // An unknown or unreadable database is recorded as an outcome naming its
                        // LogDatabaseId with a zero count, so the response and the audit show it
                        // instead of skipping it silently.
                        outcomes.Add(new(0, [], [$"LogDatabaseId {logDatabaseEvents.Key}"]));
                    }
                    else
                    {
                        // Event ids are grouped per database. For example, events A and B in
                        // database 2 and event C in database 5 become two entries: (2, [A, B]) and
                        // (5, [C]).
                        logDatabases.Add((logDatabase, [.. logDatabaseEvents.Select(eventItem => eventItem.EventId)]));
                    }
                }

                // ReindexEvent is synchronous, so its result is wrapped in Task.FromResult to fit
                // the async callback. The callback ignores its token argument, and no stopping
                // token is passed to FlagInLogDatabasesAsync here.
                await ReindexHelper.FlagInLogDatabasesAsync(logDatabases, logTablesContext.IsAvailable, (logDatabase, eventId, _) => Task.FromResult(eventManager.ReindexEvent(eventId, logDatabase, correlationId)), outcomes, _logger);
            }));

            // The wait is capped so a slow run can still report on its own,
            // and only the outcome of a run that finished counts.
            var apiCollection = await CreateReindexResponse(reindexTask, outcomes);
            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "An error occurred while set Event(s) for re-index", ex);
            _logger.LogError(
                    ex,
                    "Uri: '{LoggingServiceController_ReindexEvents_RequestUri}', {LoggingServiceController_ReindexEvents_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Runs a reindex and audits it.
    ///     <para>
    ///         The reindex is always awaited, even when the caller stopped
    ///         waiting for it, so the Log Audit carries the real outcome of
    ///         the reindex instead of the fact that it was requested.
    ///     </para>
    /// </summary>
    /// <param name="auditManager">AuditManager.</param>
    /// <param name="logAuditHelper">Log Audit for the reindex request.</param>
    /// <param name="subject">What is being reindexed, for example a set of event ids or a set of Message Types.</param>
    /// <param name="outcomes">Collects how every Log database went during the reindex.</param>
    /// <param name="reindex">The reindex itself.</param>
    private async Task RunAndAuditReindexAsync(AuditManager auditManager, LogAuditHelper logAuditHelper, string subject, ConcurrentBag<ReindexOutcome> outcomes, Func<Task> reindex)
    {
        // The stopwatch measures the run for the outcome text, separately from the audit helper's
        // own timer, which is started next.
        var stopwatch = Stopwatch.StartNew();
        logAuditHelper.StartTimer();
        try
        {
            await reindex();
            // Outcomes are merged only after the reindex has returned, so the audit reflects every
            // database the run reached, not a snapshot taken mid-run.
            SaveReindexAudit(auditManager, logAuditHelper, ReindexHelper.DescribeOutcome(ReindexOutcome.Merge(outcomes), subject, stopwatch.Elapsed));
        }
        catch (Exception ex)
        {
            // A failure is audited with the elapsed time and then rethrown, so whoever awaits the
            // task, or the fault continuation in CreateReindexResponse, still sees the exception.
            SaveReindexAudit(auditManager, logAuditHelper, ReindexHelper.DescribeFailure(subject, stopwatch.Elapsed, ex));
            throw;
        }
    }

    /// <summary>
    ///     Persists the outcome of a reindex in the logs and, tied to its
    ///     Correlation Id, in the Log Audit.
    /// </summary>
    /// <param name="auditManager">AuditManager.</param>
    /// <param name="logAuditHelper">Log Audit for the reindex request.</param>
    /// <param name="audit">How the reindex went and how it should be audited.</param>
    private void SaveReindexAudit(AuditManager auditManager, LogAuditHelper logAuditHelper, (string Result, Libraries.Model.Log.LogAuditStatus Status, Libraries.Model.Log.LogAuditLevel Level) audit)
    {
        // Logged before saving, so the result text survives in the application log even if the
        // audit save below throws.
        _logger.LogInformation("{reindexResult}", audit.Result);

        try
        {
            // CreateLog puts the result under the correlation id and timer of the request's audit
            // helper. Status and level come from the tuple built by ReindexHelper.
            auditManager.Save(logAuditHelper.CreateLog(audit.Result, audit.Status, audit.Level));
        }
        catch (Exception ex)
        {
            // Losing the audit must not cost a reindex that already went through.
            _logger.LogError(ex, "Failed to save the Log Audit of a finished reindex: {reindexResult}", audit.Result);
        }
    }

    /// <summary>
    ///     Builds the response to a reindex request.
    ///     <para>
    ///         Waits for the reindex, but only for a bounded time so an API
    ///         call during high load can time out gracefully while the
    ///         reindex keeps running - and still gets audited - in the
    ///         background.
    ///     </para>
    /// </summary>
    /// <param name="reindexTask">The task which runs the reindex.</param>
    /// <param name="outcomes">Collects how every Log database went during the reindex.</param>
    /// <returns>The API collection with whether the reindex finished and how it went.</returns>
    private async Task<ApiCollection> CreateReindexResponse(Task reindexTask, ConcurrentBag<ReindexOutcome> outcomes)
    {
        // Races the run against a 30000 ms delay. WhenAny returns whichever finishes first and
        // does not throw on its own, so a failed run only surfaces on the await below.
        var waitedTask = await Task.WhenAny(reindexTask, Task.Delay(30000));
        // Reference equality against the reindex task tells a finished run apart from the delay
        // winning the race.
        var completed = waitedTask == reindexTask;

        if (completed)
        {
            // Runs that finished, faulted or were cancelled must still be
            // observed - awaiting a faulted or cancelled task is what does it.
            await reindexTask;
        }
        else
        {
            // So a run which faults after this request stopped waiting is
            // still logged.
            _ = reindexTask.ContinueWith(task => _logger.LogError(task.Exception, "A reindex request failed after it went on in the background"), TaskContinuationOptions.OnlyOnFaulted);
        }

        // Merged even when the run is still going, so a timed-out response already shows the
        // outcomes gathered within the 30 seconds, and the totals may grow later.
        var outcome = ReindexOutcome.Merge(outcomes);

        Collection collection = new()
        {
            // True only for a run which went through; false when it is
            // still going on, see the reindex details.
            Href = HttpContext.GetBaseRequestUri(),
            Items =
                [
                    new() { Data = completed },
                    new() { Data = outcome },
                ],
            Pagination = new()
            {
                Page = 1,
                NumberOfItems = outcome.NumberOfEvents,
                TotalNumberOfItemsAvailable = outcome.NumberOfEvents
            }
        };

        // Items holds two entries, in this order: the completion flag first and the merged outcome
        // second. Clients rely on this position.
        return ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);
    }

    /// <summary>
    ///     Get the value of Maintenance.
    /// </summary>
    /// <param name="maintInfo">Maintenance Mode.</param>
    /// <returns>True, to indicated: "Maintenance mode: ON", maintenance mode is ON, agent synchronization are DISABLED".</returns>
    [HttpGet]
    [Route("MaintenanceMode")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(500, Type = typeof(Error))]
    [OutputCache(PolicyName = "NoCache")]
    public ActionResult<ApiCollection> MaintenanceMode([FromServices] MaintenanceModeInformation maintInfo)
    {
        // Only reads the flag held by the injected MaintenanceModeInformation. Nothing here
        // touches the agent synchronizer.
        return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, maintInfo.IsInMaintenance));
    }

    /// <summary>
    ///     Set the value of Maintenance Mode.
    /// </summary>
    /// <param name="maintInfo">Maintenance Mode.</param>
    /// <param name="isMaintenance">Maintenance Mode: true is ON, false is OFF.</param>
    /// <returns>True.</returns>
    [HttpPut]
    [Route("MaintenanceMode")]
    [ProducesResponseType(200, Type = typeof(bool))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> MaintenanceMode([FromServices] MaintenanceModeInformation maintInfo, bool isMaintenance)
    {
        try
        {
            // The background services are disabled or enabled first, and the flag is stored only
            // afterwards. If that call throws, the flag keeps its old value and the caller gets a
            // 500.
            if (isMaintenance)
            {
                _logger.LogDebug("isMaintenance: {isMaintenance}. Disable All background services", isMaintenance);
                await AgentSynchronizerService.Instance.DisableAllExceptAsync(string.Empty);
            }
            else
            {
                _logger.LogDebug("isMaintenance: {isMaintenance}. Enable All background services", isMaintenance);
                await AgentSynchronizerService.Instance.EnableAllExceptAsync(string.Empty);
            }

            // From here on, the GET endpoint reports the new value.
            maintInfo.IsInMaintenance = isMaintenance;

            // The response holds a single item, always true, once both steps have succeeded.
            Collection collection = new()
            {
                Href = HttpContext.GetBaseRequestUri(),
                Items = new(1)
            };

            collection.Items.Add(new()
            {
                Data = true
            });

            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "An error occurred while trying to set Maintenance Mode", ex);
            _logger.LogError(
                    ex,
                    "Uri: '{LoggingServiceController_MaintenanceMode_RequestUri}', {LoggingServiceController_MaintenanceMode_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Used by Powershell Module for Gallerel, but might be useful for instance administrators.
    ///     <para>
    ///         For exposed capabilities of process or executable.
    ///     </para>
    /// </summary>
    /// <remarks>
    ///     Included in Gallerel 3.2.
    /// </remarks>
    /// <param name="systemParameterManager">System Parameters Manager.</param>
    /// <returns>Capabilities.</returns>
    [HttpGet]
    [Route("Information")]
    [ProducesResponseType(200, Type = typeof(Information))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public async Task<ActionResult<ApiCollection>> Information([FromServices] SystemParameterManager systemParameterManager, Gallerel.Libraries.Agent.Abstractions.ICacheService cache)
    {
        try
        {
            // The full request URI is the cache key, so requests that differ only in their query
            // string get separate cache entries with the same content.
            var cacheKey = HttpContext.GetRequestUriString().ToString();

            // The factory builds the whole Information object synchronously. ValueTask.FromResult
            // only adapts it to the callback's return type.
            var result = await cache.GetOrCreateAsync(cacheKey, (ct) =>
            {
                Information info = new()
                {
                    Type = ArtifactType.Process,
                    Version = Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(),
                    Properties = []
                };

                // The environment name comes from system parameters through a cast to Parameter,
                // and a null Value is replaced by empty text before the service name is composed.
                var env = ((Libraries.Model.Config.Interfaces.Parameter)systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName)).Value ?? "";

                var serviceName = $"Gallerel {env} Logging Service";

                _logger.LogTrace("Construct serviceName based on Env name, serviceName: {serviceName}", serviceName);
                // ServiceName and DisplayName both receive the same composed name built from the
                // environment.
                info.Properties.Add("ServiceName", serviceName);
                info.Properties.Add("DisplayName", serviceName);
                info.Properties.Add("ServiceAccount", Environment.UserName);
                // PathName is the folder of the entry assembly, while InstallationPath is taken
                // from the executing assembly's location converted to a local path. The two differ
                // when this code is loaded from another folder than the entry assembly.
                info.Properties.Add("PathName", System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location));
                string localPath = new Uri(System.Reflection.Assembly.GetExecutingAssembly().Location).LocalPath;
                info.Properties.Add("InstallationPath", System.IO.Path.GetDirectoryName(localPath));
                info.Properties.Add("MachineName", Environment.MachineName);
                // Besides the assembly version set above, the product version string is reported
                // as build information.
                info.Properties.Add("BuildInformation", Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyProductVersion());

                return ValueTask.FromResult(info);
            });

            Information information = result;

            Collection collection = new()
            {
                // Self reference
                Href = HttpContext.GetBaseRequestUri(),
                Items = new List<Item>(1)
                {
                    new()
                    {
                        Data = information
                    }
                }
            };

            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

            return Ok(apiCollection);
        }
        catch (Exception ex)
        {
            ApiCollection apiCollection = ApiCollectionHelper.GetApiCollection(500, "Error while trying to get the information for logging service", ex);
            _logger.LogError(
                    ex,
                "Uri: '{LoggingServiceController_Information_RequestUri}', {LoggingServiceController_Information_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiCollection.GetErrorMessageForLog());

            return StatusCode(StatusCodes.Status500InternalServerError, apiCollection);
        }
    }

    /// <summary>
    ///     Used to get generic Artifacts actions.
    ///     <para>
    ///         Use action from this method to call relevant executable artifact with correct input parameters.
    ///     </para>
    /// </summary>
    /// <returns>Prepared collection of Actions.</returns>
    [HttpGet]
    [Route("Actions")]
    [ProducesResponseType(200, Type = typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> Actions()
    {
        // Returns a fixed list of two actions, the expression test and the message type reindex.
        // Each has one JSON field named after its endpoint's parameter, and the ActionId values
        // are literal Guids, so they are identical on every call.
        Collection collection = new()
        {
            Version = Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(),
            Items =
            [
                new()
                {
                    Data = new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                    {
                        ActionId = Guid.Parse("3ec29828-d00d-422d-87cf-42f2cfe21b2e"),
                        Name = "SearchFieldExpressionTest",
                        DisplayName = "Search Field Expression Test",
                        Description = "Test a search field expression and returns the values if any matches",
                        Method = "POST",
                        Fields =
                        [
                            new()
                            {
                                Name = "expressionTest",
                                FieldType = FieldType.JSON, // One argument. For you to send back a JSON object with all information needed.
                                Description = "expressionTest should be an SearchFieldExpressionTest object"
                            },
                        ]
                    }
                },

                new()
                {
                    Data = new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                    {
                        ActionId = Guid.Parse("c8a37006-fbd3-4f48-a1ff-58ffe34a7987"),
                        Name = "Reindex",
                        DisplayName = "Reindex Message Types",
                        Description = "Reindexes Message Types",
                        Method = "POST",
                        Fields =
                        [
                            new()
                            {
                                Name = "messageTypes",
                                FieldType = FieldType.JSON, // One argument. For you to send back a JSON object with all information needed.
                                Description = "messageTypes should be an list of Gallerel.Libraries.Model.Config.MessageType objects"
                            },
                        ]
                    }
                },
            ]
        };

        ApiCollection apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

        return Ok(apiCollection);
    }

    /// <summary>
    ///     Gets version of the dacpac.
    /// </summary>
    /// <returns>Version of the dacpac.</returns>
    [HttpGet]
    [Route("DacPacVersion")]
    [ProducesResponseType(200, Type = typeof(Libraries.AspNetCore.Helpers.Version))]
    [ProducesResponseType(500, Type = typeof(Error))]
    public ActionResult<ApiCollection> DacPacVersion()
    {
        // The default 0.0.0 is what the caller receives when reading the settings, the path or the
        // file fails. The error is only logged, and the response is still a 200.
        System.Version version = new(0, 0, 0);

        try
        {
            // A scope is created because this action receives no settings through its parameters.
            // CurrentValue returns the settings as they stand at this call.
            using var scope = _serviceScopeFactory.CreateScope();
            var settingsSnapshot = scope.ServiceProvider.GetRequiredService<IOptionsMonitor<LoggingServiceSettingsModel>>();
            LoggingServiceSettingsModel settings = settingsSnapshot.CurrentValue;
            // The file name is fixed and combined with the configured folder, so a missing or
            // different file lands in the catch below.
            var dacpacFile = Path.Combine(settings.DacpacPath, "Gallerel.LogDatabase.dacpac");

            version = DatabaseHelper.GetVersionOfDacPac(dacpacFile);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Unable to get the version of the dacpac file");
        }

        ApiCollection apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, version);

        return Ok(apiCollection);
    }
}
