/*
 * Builds one sample LogEvent filled with fixed values, used to show what the REST API contract
 * looks like. Each call returns a new instance, and only LogDateTime changes between calls, since
 * it takes the current UTC time. The Body holds the UTF-8 bytes of a small JSON object, and the
 * Context dictionary holds a correlation id plus a file name stored under the
 * DefaultContextProperties.Filename key.
 */
using Gallerel.Libraries.Contracts.LogRestApi;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Text;

namespace Gallerel.LogApiCore
{
    /// <summary>
    /// GetExamples is an instance method, so callers must create this class before calling it.
    /// </summary>
    internal class LogEventExample
    {
        /// <summary>
        /// Specifies an Example for the REST API Contract. <see cref="LogEvent"/>.
        /// </summary>
        public LogEvent GetExamples()
        {
            // The Body bytes decode to {"Id":"123","Test":"John Doe"}. Both interchange GUIDs are
            // Guid.Empty, and ApplicationInterchangeId is an empty string.
            return new LogEvent()
            {
                LogAgentValueId = 42,
                EndPointName = "INT101: Receive Hello World Log Events",
                EndPointUri = @"C:\temp\in",
                EndPointDirection = LogEventEndPointDirection.Receive,
                EndPointTypeId = LogEventEndPointType.FileFolder,
                OriginalMessageTypeName = "Hello.World.File/1.0",
                LogDateTime = DateTime.UtcNow,

                // General properties
                EventDirection = LogEventEventDirection.In,

                // Processing
                ProcessingUser = @"DOMAIN\user", // Identity of user executing the interface
                SequenceNo = 0,
                EventNumber = 0,
                LogText = "File OK", // Message to log
                ApplicationInterchangeId = "",
                LocalInterchangeId = System.Guid.Empty,
                LogStatus = LogEventStatus.Successful,
                ProcessName = "My Process",
                ProcessingMachineName = "localhost",
                ProcessingModuleName = "INT101-HelloWorld-Application",
                ProcessingModuleType = "FilePickup",
                ServiceInstanceActivityId = System.Guid.Empty,
                ProcessingTime = 80, // Number of milliseconds. Used for Statistics

                // Log Body
                Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { Id = "123", Test = "John Doe" })),

                // Log Context
                Context = new Dictionary<string, string> {
                    { "CorrelationId", "064205E2-F7CF-43A6-B514-4B55536C2B67" },
                    { DefaultContextProperties.Filename, "HelloWorld.json" }
                }
            };
        }
    }
}
