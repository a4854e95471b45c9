/*
 * Serves the authenticated Service/Logging API: it tests and resolves search field expressions
 * against a posted message body, flags message types or events for reindex, reads and sets
 * maintenance mode, and reports service information, setup actions and the dacpac version. Both
 * expression endpoints copy the request context into a dictionary and handle type id 1 in place as
 * a context property lookup. Other type ids need a loaded ProcessingPlugin with that id, and the
 * values come from EventProcessingHelper.ExtractSearchFieldValuesFromPlugins, which runs on an
 * event built here and fills error and warning builders that are logged and audited afterwards.
 * The reindex endpoints start RunAndAuditReindex through Task.Run and share a ConcurrentBag of
 * ReindexOutcome with CreateReindexResponse, which waits up to 30 seconds before it answers. Most
 * endpoints catch any exception, log the request URI and return a 500 ApiCollection.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Reflection;
using System.Text;

using LazyCache;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Core;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.AspNetCore;
using Gallerel.Libraries.AspNetCore.Extensions;
using Gallerel.Libraries.AspNetCore.Helpers;
using Gallerel.Libraries.AspNetCore.SettingModels;
using Gallerel.Libraries.Common.Generic;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.DAL.Base;
using Gallerel.Libraries.Model.Api.v1_0;
using Gallerel.Libraries.Model.Api.v4.SearchFieldExpressions;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Log;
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

namespace Gallerel.Service.LoggingServiceCore.Controllers
{
    /// <summary>
    /// Main Logging Service Controller.
    /// </summary>
    [Route("Service/Logging")]
    [ApiController]
    // Must be authenticated by default
    [Authorize]
    public class LoggingServiceController : ControllerBase
    {
        // Controller specific variables.
        private readonly ILogger<LoggingServiceController> _logger;

        /// <summary>
        /// Only DacPacVersion uses this factory, to open its own scope. The expression endpoints
        /// take an IServiceScopeFactory through [FromServices] and hand that one to
        /// EventProcessingHelper instead.
        /// </summary>
        private readonly IServiceScopeFactory _serviceScopeFactory;

        /// <summary>
        /// Controller for Logging Service
        /// </summary>
        public LoggingServiceController(ILogger<LoggingServiceController> logger, IServiceScopeFactory serviceScopeFactory)
        {
            _logger = logger;
            _serviceScopeFactory = serviceScopeFactory;
        }

        /// <summary>
        /// Test a / one Search Field Expression and returns a list of distinct values if any. 
        /// </summary>
        [HttpPost]
        [Route("SearchFieldExpressionTest")]
        [ProducesResponseType(200, Type = typeof(ExpressionTestResult))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public async Task<ActionResult<ApiCollection>> SearchFieldExpressionTest(
            [FromServices] IOptionsSnapshot<Gallerel.Service.LoggingServiceCore.SettingModels.LoggingServiceSettingsModel> settings,
            [FromServices] IServiceScopeFactory serviceScopeFactory,
            [FromServices] IAppCache cache,
            [FromServices] SystemParameterManager systemParameterManager,
            [FromServices] IEnumerable<ProcessingPlugin> processingPlugins,
            [FromServices] AuditManager auditManager,
            [FromServices] UserService userService,
            [FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSnapshot,
            ExpressionTest expressionTest)
        {
            #region Validate Parameter

            // A null expressionTest returns 400 before any audit helper, stream or processing
            // helper exists, so nothing is logged or audited for such a request.
            if (expressionTest == null)
            {
                var error = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter expressionTest must be set as an ExpressionTest object", null);

                return BadRequest(error);
            }
            #endregion

            try
            {
                // Each request gets a fresh sequential correlation id. The helper is passed into
                // the plugin extraction and, if warnings appear, builds their audit entry through
                // CreateLog.
                var logAuditHelper = new LogAuditHelper("Logging Service", "Search Field Expression Test")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };
                // The timer is started before any of the body work below.
                logAuditHelper.StartTimer();

                // Both builders are passed into ExtractSearchFieldValuesFromPlugins and are only
                // examined after the inner try. Text in them is logged and audited, but it does
                // not change the 200 response.
                StringBuilder errors = new StringBuilder();
                StringBuilder warnings = new StringBuilder();

                var connectionString = connectionStringsSnapshot.Value.GallerelConfigDatabaseConnectionString;

                // Created before the type check, so it exists even for type id 1, where only
                // context properties are consulted. Extraction tracing is switched on for this
                // test call.
                var messageProcessingHelper = new EventProcessingHelper(
                    serviceScopeFactory,
                    connectionString,
                    userService.GetCurrentUser(),
                    traceExtractionResult: true);

                // Maps an int key to a set of values. For type id 1 it gets key 0 with the single
                // context value; otherwise it is replaced by the dictionary the extraction
                // returns. The response later flattens all sets into one.
                Dictionary<int, HashSet<string>> res = new();

                // Created before the inner try so that a PluginExtractException can attach its
                // Error to the same collection that is returned with 200.
                var collection = new Collection()
                {
                    Href = HttpContext.GetBaseRequestUri()
                };

                // Only PluginExtractException is caught here and turned into a collection error.
                // Any other exception skips the result building and falls to the outer catch,
                // which returns 500.
                try
                {
                    // The body text goes through MessageBodyEncodingHelper.DeclareUtf8 and is
                    // wrapped in a MemoryStream. The reader and the BodyToProcess size below both
                    // depend on this stream, so all extraction has to happen inside this using
                    // block.
                    using (var bodyStream = new MemoryStream(MessageBodyEncodingHelper.DeclareUtf8(expressionTest.Body)))
                    {
                        var bodyStreamReader = new StreamReader(bodyStream);

                        // Context entries are copied into a plain dictionary. Dictionary.Add
                        // throws on a repeated key, which would reach the outer catch and return
                        // 500.
                        var properties = new Dictionary<string, string>();

                        if (expressionTest.Context != null)
                        {
                            foreach (var item in expressionTest.Context)
                            {
                                properties.Add(item.Key, item.Value);
                            }
                        }

                        // Type id 1 never calls a plugin; the expression is used as a context key.
                        // For Context {"Sender": "ABC"} and Expression "Sender", res becomes {0:
                        // {"ABC"}} and one value is returned. An unknown key or a blank value
                        // leaves res empty, which gives zero values.
                        if (expressionTest.SearchFieldExpressionTypeId == 1)
                        {
                            // Hardcoded to support test of Context Properties
                            if (properties.ContainsKey(expressionTest.Expression) && !string.IsNullOrWhiteSpace(properties[expressionTest.Expression].ToString()))
                            {
                                var contextPropertyValue = new HashSet<string>
                                {
                                    properties[expressionTest.Expression].ToString()
                                };
                                res.Add(0, contextPropertyValue);
                            }
                        }
                        else
                        {
                            // The first loaded plugin registered for the requested type id is only
                            // checked for presence here. The extraction call below receives the
                            // whole processingPlugins sequence, not this plugin.
                            var plugin = processingPlugins.FirstOrDefault(p => p.Loaded && p.SearchFieldExpressionType.SearchFieldExpressionTypeId == expressionTest.SearchFieldExpressionTypeId);

                            // The response goes out through BadRequest, so the HTTP status is 400
                            // even though the ApiCollection inside is built with 404.
                            if (plugin == null)
                            {
                                _logger.LogError("The search plugin for the {SearchFieldExpressionTypeId} was not found in the Plugins folder for Gallerel Logging Service. ", expressionTest.SearchFieldExpressionTypeId);

                                var error = ApiCollectionHelper.GetApiCollection(404, "The search plugin was not found in the Plugins folder for Gallerel Logging Service.", null);
                                return BadRequest(error);
                            }

                            // Starts at default and is passed through the extraction, which
                            // returns a new value in the same tuple as res.
                            var defaultContextPropertyValues = default(DefaultContextPropertyValues);

                            #region Test the Expression
                            // NewEventToProcess builds the event from the request. The log
                            // database and the agent value id are then set on it before
                            // extraction.
                            var eventToProcess = messageProcessingHelper.NewEventToProcess(expressionTest);

                            eventToProcess.LogDatabase = new LogDatabase()
                            {
                                Server = "Test",
                                Database = "Test"
                            };
                            eventToProcess.LogAgentValueId = 1;

                            // Exactly one body with id 0 is described. Its SqlBinary is empty, so
                            // the content reaches the plugins only through bodyStreamReader, while
                            // Size carries the byte length of the decoded stream.
                            eventToProcess.BodiesToProcess = new List<BodyToProcess>
                            {
                                new BodyToProcess()
                                {
                                    BodyId = 0,
                                    Body = new System.Data.SqlTypes.SqlBinary(),
                                    IsFragmented = false,
                                    Size = bodyStream.Length
                                }
                            };

                            var searchFieldExpressions = new List<SearchFieldExpression>();
                            // The list holds just this one expression, with SearchFieldId -1 and
                            // the requested type id, so the extraction evaluates only the tested
                            // expression.
                            SearchFieldExpression searchFieldExpression = new()
                            {
                                Expression = expressionTest.Expression,
                                SearchFieldExpressionType = new SearchFieldExpressionType()
                                {
                                    SearchFieldExpressionTypeId = expressionTest.SearchFieldExpressionTypeId
                                }
                                ,
                                SearchFieldId = -1
                            };

                            // The extraction receives the audit helper, the current res, the
                            // event, the expression list, the reader, the context properties and
                            // both builders. It hands back res and the default context values as a
                            // tuple that replaces the local ones.
                            searchFieldExpressions.Add(searchFieldExpression);

                            (res, defaultContextPropertyValues) = await messageProcessingHelper.ExtractSearchFieldValuesFromPlugins(
                                logAuditHelper,
                                res,
                                eventToProcess,
                                defaultContextPropertyValues,
                                processingPlugins,
                                searchFieldExpressions,
                                bodyStreamReader,
                                properties,
                                errors,
                                warnings);
                            #endregion
                        }
                    }
                }
                catch (PluginExtractException ex)
                {
                    // On a plugin extraction failure only the inner exception's message is kept.
                    // Because collection.Error is then set, any values gathered so far are dropped
                    // further down.
                    collection.Error = new Error()
                    {
                        Message = ex.InnerException.Message
                    };
                }

                // Errors pass through LogHelper.CleanString before they go to the service log,
                // while the raw text is audited through Save(string, level).
                if (errors.Length > 0)
                {
                    var errorMessage = errors.ToString();

                    _logger.LogError(LogHelper.CleanString(errorMessage));

                    auditManager.Save(errorMessage, LogAuditLevel.Error);
                }

                // Unlike errors, warnings are audited through logAuditHelper.CreateLog with status
                // Processed and level Warning. The entry is built by the same helper that holds
                // this request's correlation id.
                if (warnings.Length > 0)
                {
                    var auditMessage = warnings.ToString();

                    _logger.LogWarning(auditMessage);

                    auditManager.Save(logAuditHelper.CreateLog(auditMessage, logAuditStatus: LogAuditStatus.Processed, logAuditLevel: LogAuditLevel.Warning));
                }

                var items = new List<Item>();

                var expressionTestResult = new ExpressionTestResult();

                // Values from all keys are merged into one set, so a value found under several
                // keys counts once. For example, res {0: {a, b}, 1: {b}} gives Values {a, b} and
                // NumberOfValues 2.
                if (collection.Error == null)
                {
                    expressionTestResult.Values = new HashSet<string>(res.SelectMany(a => a.Value).ToList());
                    expressionTestResult.NumberOfValues = expressionTestResult.Values.Count;
                }
                else
                {
                    // After a plugin failure the values are empty and NumberOfValues is not
                    // assigned, so it keeps its default.
                    expressionTestResult.Values = new HashSet<string>();
                }

                // The whole result is one Item, so Items has a single entry whatever the number of
                // values.
                var item = new Item
                {
                    Data = expressionTestResult
                };

                items.Add(item);

                collection.Items = items;

                // Pagination counts the distinct values, not the Items. Three values give
                // NumberOfItems 3 and TotalNumberOfItemsAvailable 3 next to a single Item.
                collection.Pagination = new Pagination()
                {
                    Page = 1,
                    NumberOfItems = (int)expressionTestResult.NumberOfValues,
                    TotalNumberOfItemsAvailable = expressionTestResult.NumberOfValues
                };

                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                // Any exception outside the PluginExtractException path ends here. The exception
                // goes into the 500 ApiCollection, and the log line carries the request URI and
                // the error text from that collection.
                var apiError = ApiCollectionHelper.GetApiCollection(500, "An error occurred while testing the Search Field Expression", ex);

                _logger.LogError(ex, "Uri: '{LoggingServiceController_SearchFieldExpressionTest_RequestUri}', {LoggingServiceController_SearchFieldExpressionTest_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiError);
            }
        }

        /// <summary>
        /// Resolve / one or more Search Field Expression and returns a list of distinct values if any. 
        /// </summary>
        [HttpPost]
        [Route("SearchFieldResolveExpressions")]
        [ProducesResponseType(200, Type = typeof(ResolveExpressionsResult))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public async Task<ActionResult<ApiCollection>> SearchFieldResolveExpressions(
            [FromServices] IAppCache cache,
            [FromServices] SystemParameterManager systemParameterManager,
            [FromServices] IEnumerable<ProcessingPlugin> processingPlugins,
            [FromServices] IServiceScopeFactory serviceScopeFactory,
            [FromServices] IOptionsSnapshot<ConnectionStringsSettingsModel> connectionStringsSnapshot,
            [FromServices] AuditManager _auditManager,
            [FromServices] UserService userService,
            ResolveExpressions resolveExpressions)
        {
            // Read before the null check, unlike in SearchFieldExpressionTest; it is only used
            // once a plugin has resolved expressions.
            var connectionString = connectionStringsSnapshot.Value.GallerelConfigDatabaseConnectionString;

            #region Validate Parameter
            // A null body returns 400 before any stream or audit helper is set up.
            if (resolveExpressions == null)
            {
                var error = ApiCollectionHelper.GetApiCollection(400, "Bad Request, Parameter resolveExpressions must be set as an ResolveExpressions object", null);

                return BadRequest(error);
            }

            // Declared outside the try so that the catch block can still log and audit whatever
            // errors the extractions collected before the exception.
            StringBuilder errors = new StringBuilder();
            StringBuilder warnings = new StringBuilder();
            #endregion
            try
            {
                // A new correlation id per request. The same helper is passed to every extraction
                // in the loop below.
                var logAuditHelper = new LogAuditHelper("Logging Service", "Search Field Expression Resolve Expressions")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };
                logAuditHelper.StartTimer();

                // Holds one ResolveExpressionsResult per distinct expression; its count becomes
                // the pagination total.
                var results = new List<ResolveExpressionsResult>();

                // Shared by both branches. HashSet.Add returns false for an expression already
                // seen, which is how repeats are skipped.
                var resolvedExpressions = new HashSet<string>();

                using (var bodyStream = new MemoryStream(MessageBodyEncodingHelper.DeclareUtf8(resolveExpressions.Body)))
                {
                    IDictionary<string, string> contextProperties = new Dictionary<string, string>();

                    if (resolveExpressions.Context != null)
                    {
                        foreach (var item in resolveExpressions.Context)
                        {
                            contextProperties.Add(item.Key, item.Value);
                        }
                    }

                    // Type id 1 resolves to the selected context key itself. ContextKeySelected
                    // "Sender" with Context {"Sender": "ABC"} gives one result with Expression
                    // "Sender", Values {"ABC"} and NumberOfValues 1. A blank or unknown key yields
                    // no results but still a 200 response; unlike the test endpoint, a blank
                    // context value is still returned.
                    if (resolveExpressions.SearchFieldExpressionTypeId == 1)
                    {
                        // Hardcoded to support Context Properties
                        if (!string.IsNullOrWhiteSpace(resolveExpressions.ContextKeySelected))
                        {
                            if (contextProperties.ContainsKey(resolveExpressions.ContextKeySelected))
                            {
                                // Prevent duplicated expressions from iteration
                                if (resolvedExpressions.Add(resolveExpressions.ContextKeySelected))
                                {
                                    results.Add(new ResolveExpressionsResult()
                                    {
                                        Expression = resolveExpressions.ContextKeySelected,
                                        NumberOfValues = 1,
                                        Values = new HashSet<string>
                                        {
                                            contextProperties[resolveExpressions.ContextKeySelected].ToString()
                                        }
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        // Same lookup as in the test endpoint: the first loaded plugin with the
                        // requested type id. When none is found the answer is 400 with a body
                        // built as 404.
                        var plugin = processingPlugins.FirstOrDefault(p => p.Loaded && p.SearchFieldExpressionType.SearchFieldExpressionTypeId == resolveExpressions.SearchFieldExpressionTypeId);

                        if (plugin == null)
                        {
                            _logger.LogError("The search plugin for the {SearchFieldExpressionTypeId} was not found in the Plugins folder for Gallerel Logging Service. ", resolveExpressions.SearchFieldExpressionTypeId);

                            var error = ApiCollectionHelper.GetApiCollection(404, "The search plugin was not found in the Plugins folder for Gallerel Logging Service.", null);
                            return BadRequest(error);
                        }

                        // Resolving needs the plugin object to implement IExpressionResolver;
                        // otherwise the else branch answers 501 and names the plugin.
                        IExpressionResolver? expressionResolver = plugin.Plugin as IExpressionResolver;

                        if (expressionResolver != null)
                        {
                            #region Resolve the Expressions

                            // Both selections are optional. When the request leaves one out, null
                            // goes to the resolver; otherwise its four positions are copied into a
                            // new InputSelection.
                            InputSelection? inputSelection = null;

                            if (resolveExpressions.BodyInputSelection != null)
                            {
                                // Create a new InputSelection object from the resolveExpressions.BodyInputSelection
                                inputSelection = new()
                                {
                                    StartLine = resolveExpressions.BodyInputSelection.StartLine,
                                    StartChar = resolveExpressions.BodyInputSelection.StartChar,
                                    EndLine = resolveExpressions.BodyInputSelection.EndLine,
                                    EndChar = resolveExpressions.BodyInputSelection.EndChar
                                };
                            }

                            InputSelection? contextValueInputSelection = null;

                            if (resolveExpressions.ContextValueInputSelection != null)
                            {
                                // Create a new InputSelection object from the resolveExpressions.ContextValueInputSelection
                                contextValueInputSelection = new()
                                {
                                    StartLine = resolveExpressions.ContextValueInputSelection.StartLine,
                                    StartChar = resolveExpressions.ContextValueInputSelection.StartChar,
                                    EndLine = resolveExpressions.ContextValueInputSelection.EndLine,
                                    EndChar = resolveExpressions.ContextValueInputSelection.EndChar
                                };
                            }

                            HashSet<string> resolvedExpressionsPlugin;

                            // The plugin gets a copy of the body so that the body stream stays usable for the extraction below
                            using (var resolveStream = new MemoryStream())
                            {
                                // CopyTo reads from the current position, so bodyStream is rewound
                                // first. It is rewound again because CopyTo leaves it at the end
                                // (at 120 for a 120-byte body), and the copy is rewound so the
                                // resolver reads from its first byte.
                                bodyStream.Position = 0;
                                bodyStream.CopyTo(resolveStream);
                                bodyStream.Position = 0;
                                resolveStream.Position = 0;

                                // The resolver gets the context, the copied body, both selections
                                // and the selected context key, and returns a set of expressions.
                                // resolveStream is disposed right after this call, when the using
                                // block ends.
                                resolvedExpressionsPlugin = expressionResolver.ResolveExpressions(contextProperties, resolveStream, inputSelection, resolveExpressions.ContextKeySelected, contextValueInputSelection);
                            }

                            #endregion

                            // A null set from the resolver produces no results, and the request
                            // still ends with 200 and an empty collection.
                            if (resolvedExpressionsPlugin != null)
                            {
                                // One helper serves every resolved expression of this request.
                                var messageProcessingHelper = new EventProcessingHelper(
                                    serviceScopeFactory,
                                    connectionString,
                                    userService.GetCurrentUser(),
                                    traceExtractionResult: true);

                                // Blank expressions are skipped, and so are expressions already in
                                // resolvedExpressions, so each expression is extracted once. A set
                                // {"x", " ", "y"} leads to two extractions.
                                foreach (var expression in resolvedExpressionsPlugin)
                                {
                                    if (!string.IsNullOrWhiteSpace(expression) && resolvedExpressions.Add(expression))
                                    {
                                        // Loop through the resolved expressions and extract the values from the body
                                        bodyStream.Position = 0;
                                        // A new reader is made for each expression over the
                                        // rewound stream. None of them is disposed, which keeps
                                        // bodyStream open, because disposing a StreamReader closes
                                        // its stream.
                                        var bodyStreamReader = new StreamReader(bodyStream);

                                        #region Extract Values from the body
                                        // res starts empty for every expression, so values of one
                                        // expression never appear under another.
                                        Dictionary<int, HashSet<string>> res = new();

                                        var defaultContextPropertyValues = default(DefaultContextPropertyValues);

                                        // Unlike in the test endpoint, this event is built
                                        // directly. It has empty event and message GUIDs, no
                                        // endpoint, the fixed "Test" log database, agent value id
                                        // 1 and the type name "Expression Test".
                                        var eventToProcess = new EventToProcess()
                                        {
                                            EventId = Guid.Empty,
                                            MessageGUID = Guid.Empty,
                                            BodiesToProcess = new List<BodyToProcess>
                                            {
                                                new BodyToProcess()
                                                {
                                                    // One body with the full stream length and an empty
                                                    // SqlBinary; the content again travels only through
                                                    // the reader.
                                                    BodyId = 0,
                                                    Body = new System.Data.SqlTypes.SqlBinary(),
                                                    IsFragmented = false,
                                                    Size = bodyStream.Length
                                                }
                                            },
                                            EndPointId = null,
                                            LogDatabase = new LogDatabase()
                                            {
                                                Server = "Test",
                                                Database = "Test"
                                            },
                                            OriginalMessageTypeName = "Expression Test",
                                            LogAgentValueId = 1,
                                        };

                                        var searchFieldExpressions = new List<SearchFieldExpression>();
                                        // A single expression with SearchFieldId -1 and the
                                        // request's type id, so each extraction call evaluates
                                        // only the current resolved expression.
                                        SearchFieldExpression searchFieldExpression = new()
                                        {
                                            Expression = expression,
                                            SearchFieldExpressionType = new SearchFieldExpressionType()
                                            {
                                                SearchFieldExpressionTypeId = resolveExpressions.SearchFieldExpressionTypeId
                                            }
                                            ,
                                            SearchFieldId = -1
                                        };

                                        // errors and warnings are shared by all iterations, so the
                                        // text collected for every expression is logged and
                                        // audited together after the loop.
                                        searchFieldExpressions.Add(searchFieldExpression);

                                        (res, defaultContextPropertyValues) = await messageProcessingHelper.ExtractSearchFieldValuesFromPlugins(
                                            logAuditHelper,
                                            res,
                                            eventToProcess,
                                            defaultContextPropertyValues,
                                            processingPlugins,
                                            searchFieldExpressions,
                                            bodyStreamReader,
                                            contextProperties,
                                            errors,
                                            warnings);
                                        #endregion

                                        #region Filter Plugin vs No Plugin results
                                        // The per-key sets of this expression are merged into the
                                        // one Values set created here.
                                        var resolvedExpression = new ResolveExpressionsResult()
                                        {
                                            Expression = expression,
                                            Values = new HashSet<string>()
                                        };

                                        // Duplicates across keys collapse: res {0: {a}, 1: {a, c}}
                                        // gives Values {a, c} and NumberOfValues 2. An expression
                                        // with no matches is still added, with zero values.
                                        foreach (var item in res)
                                        {
                                            foreach (var value in item.Value)
                                            {
                                                resolvedExpression.Values.Add(value);
                                            }
                                        }

                                        resolvedExpression.NumberOfValues = resolvedExpression.Values.Count;
                                        results.Add(resolvedExpression);
                                        #endregion
                                    }
                                }
                            }
                        }
                        else
                        {
                            // The plugin exists but does not implement IExpressionResolver, so the
                            // answer is 501 with the plugin's Name in the message.
                            var error = ApiCollectionHelper.GetApiCollection(501, $"Error, Plugin '{plugin.Plugin.Name}' does not support resolving of expressions", null);
                            return StatusCode(501, error);
                        }
                    }
                }

                #region Handle Errors and Warnings
                // Here errors go to the service log without LogHelper.CleanString. Warnings are
                // audited with Save(string, Warning) rather than with a CreateLog entry as in the
                // test endpoint.
                if (errors.Length > 0)
                {
                    var errorMessage = errors.ToString();

                    _logger.LogError(errorMessage);

                    _auditManager.Save(errorMessage, LogAuditLevel.Error);
                }

                if (warnings.Length > 0)
                {
                    var warningMessage = warnings.ToString();

                    _logger.LogWarning(warningMessage);

                    _auditManager.Save(warningMessage, LogAuditLevel.Warning);
                }
                #endregion

                #region Create response
                // One Item per resolved expression. The pagination counts expressions, not values,
                // unlike in SearchFieldExpressionTest: two expressions with 3 and 0 values give
                // NumberOfItems 2.
                var collection = new Collection();
                var items = new List<Item>();

                foreach (var result in results)
                {
                    items.Add(new Item
                    {
                        Data = result
                    });
                }

                collection.Items = items;
                collection.Pagination = new Pagination()
                {
                    Page = 1,
                    NumberOfItems = results.Count,
                    TotalNumberOfItemsAvailable = results.Count
                };

                collection.Href = HttpContext.GetBaseRequestUri();

                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
                #endregion
            }
            catch (Exception ex)
            {
                // Errors collected before the exception are logged together with it and audited.
                // Then the usual 500 response is built.
                if (errors.Length > 0)
                {
                    var errorMessage = errors.ToString();

                    _logger.LogError(ex, errorMessage);

                    _auditManager.Save(errorMessage, LogAuditLevel.Error);
                }

                var apiError = ApiCollectionHelper.GetApiCollection(500, "An error occurred while trying to resolve the Search Field Expressions", ex);

                _logger.LogError(ex, "Uri: '{LoggingServiceController_SearchFieldResolveExpressions_RequestUri}', {LoggingServiceController_SearchFieldResolveExpressions_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiError);
            }
        }

        /// <summary>
        /// Re-index / flag Message Types in all available Log databases.
        /// </summary>
        [HttpPost]
        [Route("Reindex")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public async Task<ActionResult<ApiCollection>> ReindexMessageTypes(
                            [FromServices] EventManager eventManager,
                            [FromServices] LogDatabasesManager logTablesContext,
                            [FromServices] AuditManager auditManager,
                            List<MessageType> messageTypes)
        {
            // The reindex is long-running and goes on in a background task. The response holds for up to the
            // outcome window so that the caller can tell from the response whether the reindex has completed.
            try
            {
                // A sequential correlation id is created here and also handed to every
                // ReindexMessageType call, so the audit helper and those calls use the same id.
                var logAuditHelper = new LogAuditHelper("Logging Service", "Reindex Message Types")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };
                // The id was assigned just above, so the cast to Guid does not fail. The value is
                // captured by the callbacks below.
                var correlationId = (Guid)logAuditHelper.CorrelationId;

                // Log databases are selected over the widest possible DateTime range before the
                // background task starts.
                var logDatabases = logTablesContext.SelectLogDatabasesInInterval(DateTime.MinValue, DateTime.MaxValue, false);
                // Message types without an id are dropped and repeated ids are removed. Ids 5,
                // none, 5 and 7 give [5, 7] and the audit subject "2 Message Type(s)". A null list
                // throws in Where and ends in the 500 branch.
                IReadOnlyList<int> messageTypeIds = messageTypes
                    .Where(messageType => messageType.MessageTypeId.HasValue)
                    .Select(messageType => messageType.MessageTypeId!.Value)
                    .Distinct()
                    .ToList();

                // Shared between the background reindex, which adds outcomes, and
                // CreateReindexResponse, which may merge them while the reindex is still running;
                // that is why a concurrent collection is needed.
                var outcomes = new ConcurrentBag<ReindexOutcome>();

                // Task.Run moves the whole reindex to the thread pool, so the request only waits
                // inside CreateReindexResponse. Every selected log database is paired with the
                // same id list, and the callback reindexes one message type in one log database.
                var reindexTask = Task.Run(() => RunAndAuditReindex(
                    auditManager,
                    logAuditHelper,
                    $"{messageTypeIds.Count} Message Type(s)",
                    outcomes,
                    () => ReindexHelper.FlagInLogDatabases(
                        logDatabases.Select(logDatabase => (logDatabase, messageTypeIds)),
                        logTablesContext.IsAvailable,
                        (logDatabase, messageTypeId) => eventManager.ReindexMessageType(messageTypeId, logDatabase, correlationId: correlationId),
                        outcomes,
                        _logger)));

                // Waits at most the outcome window. An exception from a reindex that finished in
                // time is rethrown here and handled by the catch below.
                var apiCollection = await CreateReindexResponse(reindexTask, outcomes);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiError = ApiCollectionHelper.GetApiCollection(500, "An error occurred while setting Message Types to re-index", ex);

                _logger.LogError(ex, "Uri: '{LoggingServiceController_Reindex_MessageTypes_RequestUri}', {LoggingServiceController_Reindex_MessageTypes_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiError);
            }
        }

        /// <summary>
        /// Re-index / flag individual Events in all available Log databases.
        /// The LogDatabaseId of the respective Event is required.
        /// </summary>
        [HttpPost]
        [Route("ReindexEvents")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public async Task<ActionResult<ApiCollection>> ReindexEvents([FromServices] EventManager eventManager,
                                                                    [FromServices] LogDatabasesManager logTablesContext,
                                                                    [FromServices] IAppCache cache,
                                                                    [FromServices] AuditManager auditManager,
                                                                    List<EventItem> eventsToReindex)
        {
            // See ReindexMessageTypes - the response holds for the outcome window instead of returning immediately.
            try
            {
                // Same audit and correlation id setup as in ReindexMessageTypes.
                var logAuditHelper = new LogAuditHelper("Logging Service", "Reindex Events")
                {
                    CorrelationId = SequentialGuid.NewSequentialGuid()
                };
                var correlationId = (Guid)logAuditHelper.CorrelationId;

                var outcomes = new ConcurrentBag<ReindexOutcome>();

                // The subject counts all requested events, including those whose log database
                // cannot be resolved.
                var reindexTask = Task.Run(() => RunAndAuditReindex(
                    auditManager,
                    logAuditHelper,
                    $"{eventsToReindex.Count} event(s)",
                    outcomes,
                    () =>
                    {
                        // Resolve every target log database of the requested events first - events in the same
                        // log database are then reindexed in one batch and the log database needs to be flagged once
                        var logDatabasesToReindex = new List<(LogDatabase LogDatabase, IReadOnlyList<Guid> EventIds)>();

                        // Events are grouped by LogDatabaseId. Events A and B in database 3 and C
                        // in database 4 give two groups, so each database appears once in the
                        // list.
                        foreach (var eventGroup in eventsToReindex.GroupBy(e => e.LogDatabaseId))
                        {
                            LogDatabase? logDatabase = null;

                            try
                            {
                                // Lookups are cached under LogDatabase_{id} until five minutes
                                // from now. Requests for the same database within that time reuse
                                // the cached value instead of calling GetById.
                                logDatabase = cache.GetOrAdd($"LogDatabase_{eventGroup.Key}", () => logTablesContext.GetById(eventGroup.Key), DateTimeOffset.Now.AddMinutes(5));
                            }
                            catch (Exception ex)
                            {
                                // A failed lookup is only logged. logDatabase stays null, and the
                                // group is treated as unresolved below.
                                _logger.LogError(ex, "Failed to get the Log database with id {logDatabaseId} to reindex events in", eventGroup.Key);
                            }

                            if (logDatabase == null)
                            {
                                // For id 3 this adds a ReindexOutcome with 0, an empty array and
                                // the entry "LogDatabaseId 3", and none of that group's events are
                                // reindexed.
                                outcomes.Add(new ReindexOutcome(0, Array.Empty<string>(), new[] { $"LogDatabaseId {eventGroup.Key}" }));
                                continue;
                            }

                            // Event ids keep the request's order within their group; repeated ids
                            // in one group are not removed here.
                            logDatabasesToReindex.Add((logDatabase, eventGroup.Select(eventItem => eventItem.EventId).ToList()));
                        }

                        // Runs only after every group has been resolved. It gets the same
                        // availability check as the message type reindex and a callback that
                        // reindexes one event in one log database.
                        ReindexHelper.FlagInLogDatabases(
                            logDatabasesToReindex,
                            logTablesContext.IsAvailable,
                            (logDatabase, eventId) => eventManager.ReindexEvent(eventId, logDatabase, correlationId: correlationId),
                            outcomes,
                            _logger);
                    }));

                var apiCollection = await CreateReindexResponse(reindexTask, outcomes);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiError = ApiCollectionHelper.GetApiCollection(500, "An error occurred while set Event(s) for re-index", ex);

                _logger.LogError(ex, "Uri: '{LoggingServiceController_ReindexEvents_RequestUri}', {LoggingServiceController_ReindexEvents_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiError);
            }
        }

        // Runs a reindex and logs / audits the outcome, so that the reindex can be linked to a Log Audit entry.
        private void RunAndAuditReindex(AuditManager auditManager,
                                        LogAuditHelper logAuditHelper,
                                        string subject,
                                        ConcurrentBag<ReindexOutcome> outcomes,
                                        Action reindex)
        {
            // Both timers start on the background thread when the reindex begins. The stopwatch
            // supplies the elapsed time that goes into the audit text.
            var stopwatch = Stopwatch.StartNew();
            logAuditHelper.StartTimer();

            try
            {
                // The reindex runs synchronously on this thread; the outcomes are merged only
                // after it returns.
                reindex();

                // DescribeOutcome turns the merged outcomes, the subject and the elapsed time into
                // the message, status and level that SaveReindexAudit stores.
                SaveReindexAudit(auditManager, logAuditHelper,
                    ReindexHelper.DescribeOutcome(ReindexOutcome.Merge(outcomes), subject, stopwatch.Elapsed));
            }
            catch (Exception ex)
            {
                // A failed reindex is audited too and then rethrown, so reindexTask faults.
                // CreateReindexResponse rethrows it if the task finished within the window;
                // otherwise its continuation logs it.
                SaveReindexAudit(auditManager, logAuditHelper,
                    ReindexHelper.DescribeFailure(subject, stopwatch.Elapsed, ex));

                throw;
            }
        }

        // Saves the Log Audit entry and the service log entry for a finished (or failed) reindex
        private void SaveReindexAudit(AuditManager auditManager,
                                      LogAuditHelper logAuditHelper,
                                      (string Message, LogAuditStatus LogAuditStatus, LogAuditLevel LogAuditLevel) audit)
        {
            // Logged before the audit save, so the message reaches the service log even if saving
            // fails.
            _logger.LogInformation("{reindexResult}", audit.Message);

            // A failed save is only logged. It neither faults a successful reindex nor replaces
            // the exception that RunAndAuditReindex is about to rethrow.
            try
            {
                auditManager.Save(logAuditHelper.CreateLog(audit.Message, audit.LogAuditStatus, audit.LogAuditLevel));
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed to save the Log Audit of a finished reindex: {reindexResult}", audit.Message);
            }
        }

        // Creates the response of a re-index request once the reindex has finished - or with the outcome so far
        // if the reindex goes on after the outcome window.
        private async Task<ApiCollection> CreateReindexResponse(Task reindexTask, ConcurrentBag<ReindexOutcome> outcomes)
        {
            // 30000 ms gives a 30 second window.
            const int outcomeWindowMilliseconds = 30000;

            // Task.WhenAny completes with whichever task ends first. The delay is not cancelled
            // when the reindex wins; it simply runs out.
            var finishedTask = await Task.WhenAny(reindexTask, Task.Delay(outcomeWindowMilliseconds));
            // Comparing references with the returned task tells whether the reindex or the delay
            // finished first.
            var completed = finishedTask == reindexTask;

            if (completed)
            {
                // Awaited so a failure of the reindex itself bubbles up and is handled like any other error
                await reindexTask;
            }
            else
            {
                // Keep astray exceptions of the abandoned task from going unobserved
                reindexTask.ContinueWith(task => _logger.LogError(task.Exception, "A reindex request failed after it went on in the background"), TaskContinuationOptions.OnlyOnFaulted);
            }

            // Merged at the moment of the response, so after a timeout it holds only the outcomes
            // added so far. The final merge for the audit happens separately in
            // RunAndAuditReindex.
            var outcome = ReindexOutcome.Merge(outcomes);

            // Items holds the completion flag first and the merged outcome second. A reindex that
            // ends within 30 seconds gives true, one still running gives false, and in both cases
            // the pagination shows the outcome's NumberOfEvents.
            var collection = new Collection()
            {
                Href = HttpContext.GetBaseRequestUri(),
                Items = new List<Item>(2)
                {
                    // Completed = false tells the caller that the reindex goes on in the background
                    new Item() { Data = completed },
                    new Item() { Data = outcome }
                },
                Pagination = new Pagination()
                {
                    Page = 1,
                    // The number of re-indexed events - the re-index outcome
                    NumberOfItems = outcome.NumberOfEvents,
                    TotalNumberOfItemsAvailable = outcome.NumberOfEvents
                }
            };

            return ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);
        }

        /// <summary>
        /// Get Maintenance Mode for Service.
        /// </summary>
        [HttpGet]
        [Route("MaintenanceMode")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(500, Type = typeof(Error))]
        [OutputCache(PolicyName = "NoCache")]
        public ActionResult<ApiCollection> MaintenanceMode(
            [FromServices] MaintenanceModeInformation maintInfo)
        {
            // Returns the IsInMaintenance flag held by the injected MaintenanceModeInformation,
            // wrapped as an OK ApiCollection.
            return Ok(ApiCollectionHelper.GetOkApiCollection(HttpContext, maintInfo.IsInMaintenance));
        }

        /// <summary>
        /// Set Maintenance Mode for Service Functions.
        /// </summary>
        [HttpPut]
        [Route("MaintenanceMode")]
        [ProducesResponseType(200, Type = typeof(bool))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public async Task<ActionResult<ApiCollection>> MaintenanceMode(
            [FromServices] MaintenanceModeInformation maintInfo,
            bool isMaintenance)
        {
            try
            {
                // true disables and false enables all background services through the
                // AgentSynchronizerService singleton, with an empty string passed as the except
                // argument.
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

                // The flag changes only after the enable or disable call has returned. If that
                // call throws, the flag keeps its old value and the catch answers 500.
                maintInfo.IsInMaintenance = isMaintenance;

                // The response data is always true. The resulting mode can be read back with the
                // GET action.
                var collection = new Collection()
                {
                    Href = HttpContext.GetBaseRequestUri(),
                    Items = new List<Item>(1)
                    {
                        new Item() { Data = true }
                    }
                };

                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiError = ApiCollectionHelper.GetApiCollection(500, "An error occurred while trying to set Maintenance Mode", ex);

                _logger.LogError(ex, "Uri: '{LoggingServiceController_MaintenanceMode_RequestUri}', {LoggingServiceController_MaintenanceMode_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiError);
            }
        }

        /// <summary>
        /// Get Logging Service Information
        /// </summary>
        [HttpGet]
        [Route("Information")]
        [ProducesResponseType(200, Type = typeof(Information))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public async Task<ActionResult<ApiCollection>> Information(
                                           [FromServices] SystemParameterManager systemParameterManager,
                                           ICacheService cache)
        {
            try
            {
                // The full request URI is the cache key, so requests that differ in their query
                // string get separate cache entries.
                var cacheKey = HttpContext.GetRequestUriString().ToString();

                // The factory below runs only when the key is not cached. On a hit the stored
                // Information is returned, including the service name built from the environment
                // parameter when the entry was created.
                var information = await cache.GetOrCreateAsync(cacheKey, ct =>
                {
                    // Type is always WindowsService, and Version is the executing assembly's
                    // version.
                    var information = new Information()
                    {
                        Type = ArtifactType.WindowsService,
                        Version = Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(),
                        Properties = new Dictionary<string, string>()
                    };

                    // A null parameter value becomes "", which gives "Gallerel  Logging Service"
                    // with two spaces. "Prod" gives "Gallerel Prod Logging Service".
                    var environmentName = ((Parameter)systemParameterManager.GetByKey(SystemParameterKeys.EnvironmentName)).Value ?? "";

                    var serviceName = $"Gallerel {environmentName} Logging Service";

                    _logger.LogTrace("Construct serviceName based on Env name, serviceName: {serviceName}", serviceName);

                    // ServiceName and DisplayName get the same text.
                    information.Properties.Add("ServiceName", serviceName);
                    information.Properties.Add("DisplayName", serviceName);
                    // The account is the user this process runs as, read from
                    // Environment.UserName.
                    information.Properties.Add("ServiceAccount", Environment.UserName);
                    // PathName is the folder of the entry assembly, while InstallationPath below
                    // comes from the executing assembly's location. The two differ only if the
                    // assemblies sit in different folders.
                    information.Properties.Add("PathName", Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));

                    // The location is parsed as a Uri, and its LocalPath is used as the file path.
                    var uri = new Uri(Assembly.GetExecutingAssembly().Location);
                    var assemblyPath = uri.LocalPath;

                    information.Properties.Add("InstallationPath", Path.GetDirectoryName(assemblyPath));

                    information.Properties.Add("MachineName", Environment.MachineName);
                    // The product version string of the executing assembly is reported as
                    // BuildInformation.
                    information.Properties.Add("BuildInformation", Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyProductVersion());

                    return ValueTask.FromResult(information);
                });

                // A single Item holds the Information object, whether it came from the cache or
                // was just built.
                var collection = new Collection
                {
                    Href = HttpContext.GetBaseRequestUri(),
                    Items = new List<Item>(1)
                    {
                        new Item { Data = information }
                    }
                };

                var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, collection);

                return Ok(apiCollection);
            }
            catch (Exception ex)
            {
                var apiError = ApiCollectionHelper.GetApiCollection(500, "Error while trying to get the information for logging service", ex);

                _logger.LogError(ex, "Uri: '{LoggingServiceController_Information_RequestUri}', {LoggingServiceController_Information_ErrorMessage}",
                    HttpContext.GetRequestUriString(),
                    apiError.GetErrorMessageForLog());

                return StatusCode(StatusCodes.Status500InternalServerError, apiError);
            }
        }

        /// <summary>
        /// Get Setup Actions
        /// Used by Installer and Setup Actions
        /// </summary>
        [HttpGet]
        [Route("Actions")]
        [ProducesResponseType(200, Type = typeof(Gallerel.Libraries.Models.Generic.Mustache.Actions.Action))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> Actions()
        {
            // Holds all available Windows Service artefact Actions
            var allActionsCollection = new Collection()
            {
                Version = Libraries.AspNetCore.Helpers.Version.GetExecutingAssemblyVersion(),
                Items = new List<Item>()
            };

            // The initializer's empty list is replaced by this two-entry list. Only the Search
            // Field Expression Test and the message type reindex are offered as setup actions.
            allActionsCollection.Items = new List<Item>
            {
                new Item()
                {
                    Data = new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                    {
                        ActionId = Guid.Parse("3ec29828-d00d-422d-87cf-42f2cfe21b2e"), // Never change this!
                        Name = "SearchFieldExpressionTest",
                        DisplayName = "Search Field Expression Test",
                        Description = "Test a search field expression and returns the values if any matches",
                        Method = "POST",
                        Fields = new List<Field>(1)
                        {
                            new()
                            {
                                // The field name equals the expressionTest parameter of
                                // SearchFieldExpressionTest.
                                Name = "expressionTest",
                                FieldType = FieldType.Text,
                                Description = "expressionTest should be an SearchFieldExpressionTest object"
                            },
                        }
                    }
                },
                new Item()
                {
                    Data = new Gallerel.Libraries.Models.Generic.Mustache.Actions.Action()
                    {
                        ActionId = Guid.Parse("c8a37006-fbd3-4f48-a1ff-58ffe34a7987"), // Never change this!
                        Name = "Reindex",
                        DisplayName = "Reindex Message Types",
                        Description = "Reindexes Message Types",
                        Method = "POST",
                        Fields = new List<Field>(1)
                        {
                            new()
                            {
                                // The field name equals the messageTypes parameter of
                                // ReindexMessageTypes.
                                Name = "messageTypes",
                                FieldType = FieldType.Text,
                                Description = "messageTypes should be an list of Gallerel.Libraries.Model.Config.MessageType objects"
                            },
                        }
                    }
                }
            };

            // Unlike the other actions, no Href is set on this collection, only Version.
            var apiCollection = ApiCollectionHelper.GetApiCollectionFromCollection(HttpContext, allActionsCollection);

            return Ok(apiCollection);
        }

        /// <summary>
        /// Get current version of the dacpac file
        /// </summary>
        [HttpGet]
        [Route("DacPacVersion")]
        [ProducesResponseType(200, Type = typeof(Libraries.AspNetCore.Helpers.Version))]
        [ProducesResponseType(500, Type = typeof(Error))]
        public ActionResult<ApiCollection> DacPacVersion()
        {
            // 0.0.0 is returned if anything below throws, and the response is still 200.
            var dacpacVersion = new System.Version(0, 0, 0);

            try
            {
                // Create a service scope to resolve scoped / "ambient" services, i.e.
                // IOptionsMonitor<Gallerel.Service.LoggingServiceCore.SettingModels.LoggingServiceSettingsModel>
                using (var scope = _serviceScopeFactory.CreateScope())
                {
                    // Resolve services from the created scope
                    var monitor = scope.ServiceProvider.GetRequiredService<IOptionsMonitor<Gallerel.Service.LoggingServiceCore.SettingModels.LoggingServiceSettingsModel>>();

                    // CurrentValue gives the settings as they are at the time of this call.
                    var loggingServiceSettingsModel = monitor.CurrentValue;

                    // The file name is fixed; only the folder comes from DacpacPath in the
                    // settings.
                    var dacpacFile = Path.Combine(loggingServiceSettingsModel.DacpacPath, "Gallerel.LogDatabase.dacpac");

                    dacpacVersion = Helpers.DatabaseHelper.GetVersionOfDacPac(dacpacFile);
                }
            }
            catch (Exception ex)
            {
                // The failure is only logged, so callers see 0.0.0 instead of an error.
                _logger.LogError(ex, "Unable to get the version of the dacpac file");
            }

            var apiCollection = ApiCollectionHelper.GetOkApiCollection(HttpContext, dacpacVersion);

            return Ok(apiCollection);
        }
    }
}
