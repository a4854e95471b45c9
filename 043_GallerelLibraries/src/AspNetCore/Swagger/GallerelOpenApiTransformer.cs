using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.OpenApi;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi;

namespace Gallerel.Libraries.AspNetCore.Swagger;

/// <summary>
///     OpenAPI document transformer that configures Gallerel-specific API settings.
///     Adds examples for LogEvent endpoints and dynamically determines the server URL
///     based on HTTP request details, supporting reverse proxy scenarios.
/// </summary>
[SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "Interface requires these parameters. ")]
public class GallerelOpenApiTransformer : IOpenApiDocumentTransformer
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IOptions<ForwardedHeadersOptions> _forwardedHeadersOptions;

    /// <summary>
    /// Initializes a new instance of the <see cref="GallerelOpenApiTransformer"/> class.
    /// </summary>
    /// <param name="httpContextAccessor">
    /// The <see cref="IHttpContextAccessor"/> used to access the current <see cref="HttpContext"/>.
    /// </param>
    /// <param name="forwardedHeadersOptions">
    /// The <see cref="IOptions{ForwardedHeadersOptions}"/> containing the <see cref="ForwardedHeadersOptions"/>
    /// used to determine which forwarded headers to respect.
    /// </param>
    public GallerelOpenApiTransformer(
        IHttpContextAccessor httpContextAccessor,
        IOptions<ForwardedHeadersOptions> forwardedHeadersOptions)
    {
        _httpContextAccessor = httpContextAccessor;
        _forwardedHeadersOptions = forwardedHeadersOptions;
    }

    /// <summary>
    ///     Transforms the OpenAPI document by adding examples and server information.
    ///     Adds sample LogEvent data for specific endpoints and sets the server URL based on the current HTTP context.
    /// </summary>
    /// <param name="document">The OpenAPI document to transform.</param>
    /// <param name="context">The context containing information about the document generation.</param>
    /// <param name="cancellationToken">A token to cancel the operation if needed.</param>
    public Task TransformAsync(OpenApiDocument document, OpenApiDocumentTransformerContext context, CancellationToken cancellationToken)
    {
        foreach (var path in document.Paths)
        {
            // A fresh example per path so documents never share one JSON node between operations.
            var logEvent = CreateLogEventExample();

            var example = new OpenApiExample
            {
                Value = logEvent,
                Description = "Simple Gallerel LogEvent",
                Summary = "Hello World"
            };

            // Hello World example
            if (path.Key is "/LogAPI/api/LogEvent" or "/LogAPI/api/LogEvent/Validate")
            {
                // Only operations with a JSON request body get the example; others are left
                // untouched.
                foreach (KeyValuePair<HttpMethod, OpenApiOperation> operation in path.Value.Operations)
                {
                    if (operation.Value.RequestBody?.Content?.ContainsKey("application/json") == true)
                    {
                        // Replaces any existing named examples for this media type rather than
                        // merging.
                        operation.Value.RequestBody.Content["application/json"].Examples = new Dictionary<string, IOpenApiExample>
                        {
                            { "Hello World", example }
                        };
                    }
                }
            }

            // Hello World Array example
            if (path.Key is "/LogAPI/api/LogEvent/Batch" or "/LogAPI/api/LogEvent/Batch/Validate")
            {
                // Two items show that the batch endpoints expect a JSON array of log events.
                var bulkLogEvents = new System.Text.Json.Nodes.JsonArray { CreateLogEventExample(), CreateLogEventExample() };

                foreach (KeyValuePair<HttpMethod, OpenApiOperation> operation in path.Value.Operations)
                {
                    if (operation.Value.RequestBody?.Content?.ContainsKey("application/json") == true)
                    {
                        // Uses the single Example property, unlike the named Examples set on the
                        // single-event paths.
                        operation.Value.RequestBody.Content["application/json"].Example = bulkLogEvents;
                    }
                }
            }
        }

        // The server URL depends on the live request, so generating the document outside a request
        // throws.
        var request = _httpContextAccessor.HttpContext?.Request ?? throw new InvalidOperationException("HttpContext is not available.");

        // Build the base server URL
        var baseServerUrl = $"{request.Scheme}://{request.Host}{request.PathBase}";
        var scheme = request.Scheme;

        // Respect forwarded headers if configured
        if (_forwardedHeadersOptions.Value.ForwardedHeaders.HasFlag(ForwardedHeaders.XForwardedProto) &&
            request.Headers.TryGetValue("X-Forwarded-Proto", out var forwardedProto))
        {
            baseServerUrl = $"{forwardedProto}://{request.Host}{request.PathBase}";
            scheme = forwardedProto.ToString();
        }

        if (_forwardedHeadersOptions.Value.ForwardedHeaders.HasFlag(ForwardedHeaders.XForwardedHost) &&
            request.Headers.TryGetValue("X-Forwarded-Host", out var forwardedHost))
        {
            baseServerUrl = $"{scheme}://{forwardedHost}{request.PathBase}";
        }

        // Overwrites any servers already in the document, leaving exactly one.
        document.Servers = new List<OpenApiServer>
        {
            new()
            {
                Url = baseServerUrl
            }
        };

        return Task.CompletedTask;
    }

    /// <summary>
    ///     Creates a sample Gallerel LogEvent for use in OpenAPI documentation examples.
    ///     The example includes all standard LogEvent properties with representative test values,
    ///     demonstrating a typical log event for file processing scenarios.
    /// </summary>
    /// <returns>
    ///     A <see cref="System.Text.Json.Nodes.JsonObject"/> containing a sample LogEvent with properties
    ///     like LogAgentValueId, EndPointName, LogText, and other logging metadata.
    /// </returns>
    /// <remarks>
    ///     This method creates a complete LogEvent example that serves as documentation
    ///     in the Swagger UI, helping API consumers understand the expected structure
    ///     and typical values for LogEvent submissions.
    /// </remarks>
    private System.Text.Json.Nodes.JsonObject CreateLogEventExample()
    {
        // The timestamp is taken at generation time, so every document build shows a different
        // LogDateTime.
        var example = new System.Text.Json.Nodes.JsonObject
        {
            // ID from Gallerel.Config database taken from the URL https://localhost:40100/LogAPI/api/LogEvent/32/json.
            ["LogAgentValueId"] = 42,

            // Specify the name of an existing Endpoint from Gallerel.Config database, the same as Gallerel LoggingAgent use to construct the Application Interchange id.
            ["EndPointName"] = "INT101: Receive Hello World Log Events",

            // Specify the Endpoint URI from the Gallerel.Config database or below.
            ["EndPointUri"] = @"C:\temp\in",

            // 0 = Receive, 1 = Send, 2 = Internal Event, specify is you want to use the Endpoint defined in the Gallerel.Config database or state it yourself in the next row.
            ["EndPointDirection"] = 0,

            // Specify this if you don't want to use the ID from specified  in the database (the Endpoint ID), as a reference to the Endpoint in the Gallerel.Config database. If nothing is specified then it defaults to File (1) .
            ["EndPointTypeId"] = 1, // File

            // Implicitly defines the Gallerel.Config database reference for the message type on the description: “<Full Name>/<version>”.
            ["OriginalMessageTypeName"] = "Hello.World.File/1.0",

            ["LogDateTime"] = DateTime.UtcNow.ToString("o"),

            // 0 = Receive, 1 = Send, 2 = Event, 3 = OnRampFailure, 4 =  OffRampFailure, 5 = ProcessingStorage, 6 = ArchiveStorage, 7 = CompleteProcessing.
            ["EventDirection"] = 0,

            // Specify the processing user account claims in Windows NT syntax usually DOMAIN\user.
            ["ProcessingUser"] = @"DOMAIN\user",

            // Sequence no: Only for Event LogEvents from Orchestrations, Maps, Pipelines.
            ["SequenceNo"] = 0,

            // Event number: Only for Event LogEvents.
            ["EventNumber"] = 0,

            // Any log text, can have a string length between 0-512 characters.
            ["LogText"] = "File OK",

            // Application Specified Interchange ID of old value, INT101: Receive Hello World Log Events/1/C%3A%5Ctemp%5Cin/Receive changed to below, see EndPointName comments above.
            ["ApplicationInterchangeId"] = "",

            // Optional: Gallerel Generated Strong typed ID, ID of the log event, handled by Gallerel Logging Service.
            ["LocalInterchangeId"] = Guid.Empty.ToString(),

            // 0 = Success, 1 = Informational, 2 = Warning, 3 = Failure, 4 = Critical, 5 = Unknown, set by the sending system, used for Monitoring and shown in the portal.
            ["LogStatus"] = 0,

            // Example processing Process name: "My Process" (process name for BizTalk and path for others, used for monitoring processes).
            ["ProcessName"] = "My Process",

            // MachineName, used for monitoring on specific machines, because some processes are stateless.
            ["ProcessingMachineName"] = "localhost",

            // Current service instance/module name eg. INT101-HelloWorld-Application
            ["ProcessingModuleName"] = "INT101-HelloWorld-Application",

            // Current service instance/module type eg. FilePickup, EventHub, ServiceBusQueue, OrchageExec, Adapter, BackGroundTask, BREngine, FilePickup, InfoPath, MaintenanceTask, MapExec, MSMQ, MSMQ-Receive, Gallerel.API, OperationsManager, OrchExec, ReportingTask, SQLAdapter, SQLPolling, TPM, Unknown, Web, WindowsEventLog, WPFService, WPFTray, WSAdapter, WSPolling, Unknown
            ["ProcessingModuleType"] = "FilePickup",

            // Used for tracing actions of the service instance/Processing Module.
            ["ServiceInstanceActivityId"] = Guid.Empty.ToString(),

            // Processing time in total milliseconds, Started in the Receive/On-Ramp logging code and ended in the Send code.
            ["ProcessingTime"] = 80,

            // Body message as Base 64 encoded string. Eg. a message XML.
            ["Body"] = Convert.ToBase64String("{\"orderid\":\"123\",\"name\":\"John Doe\"}"u8.ToArray()),

            // Adding custom properties that isn't supported as a strong typed property "Key": "Value" . Key and value can have a length between 0-256 and max 128 extra properties can be specified.
            ["Context"] = new System.Text.Json.Nodes.JsonObject
            {
                ["CorrelationId"] = "064205E2-F7CF-43A6-B514-4B55536C2B67",
                ["Filename"] = "HelloWorld.json"
            }
        };

        return example;
    }
}
