using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
/// Builds fixed sample alarm objects for exercising notifications. Every public entry point yields
/// the same two views and four resources; only the state of the second view and its queue resources
/// varies.
/// </summary>
public static class AlarmObjectHelper
{
    /// <summary>
    /// Creates a test error alarm object with simulated monitoring data.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="customerName">The customer name.</param>
    /// <param name="version">The version identifier.</param>
    /// <returns>An <see cref="AlarmObject"/> configured as an error alarm.</returns>
    public static AlarmObject GetErrorAlarm(string environment, string customerName, string version)
    {
        // Each Get*Alarm method starts from fresh empty lists, so Initialize yields exactly two
        // views and four resources in view order.
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();
        Initialize(ref monitorViews, ref resources, MonitorStatusCode.Error);

        // The resulting object reflects Error on the second view, with one queue in Error and the
        // other in Warning.
        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Creates a test OK alarm object with simulated monitoring data.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="customerName">The customer name.</param>
    /// <param name="version">The version identifier.</param>
    /// <returns>An <see cref="AlarmObject"/> configured as an OK alarm.</returns>
    internal static AlarmObject GetOkAlarm(string environment, string customerName, string version)
    {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();
        Initialize(ref monitorViews, ref resources, MonitorStatusCode.Ok);

        // With Ok every view and resource is Ok and the queue log texts are empty.
        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Creates a test source error alarm object with simulated monitoring data.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="customerName">The customer name.</param>
    /// <param name="version">The version identifier.</param>
    /// <returns>An <see cref="AlarmObject"/> configured as a source error alarm.</returns>
    internal static AlarmObject GetSourceErrorAlarm(string environment, string customerName, string version)
    {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();
        Initialize(ref monitorViews, ref resources, MonitorStatusCode.SourceError);

        // SourceError puts both queues of the second view in SourceError with distinct log texts.
        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Creates a test unavailable alarm object with simulated monitoring data.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="customerName">The customer name.</param>
    /// <param name="version">The version identifier.</param>
    /// <returns>An <see cref="AlarmObject"/> configured as an unavailable alarm.</returns>
    internal static AlarmObject GetUnavailableAlarm(string environment, string customerName, string version)
    {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();
        Initialize(ref monitorViews, ref resources, MonitorStatusCode.Unavailable);

        // Unavailable affects only the first queue; the test queue stays Ok.
        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Creates a test warning alarm object with simulated monitoring data.
    /// </summary>
    /// <param name="environment">The environment name.</param>
    /// <param name="customerName">The customer name.</param>
    /// <param name="version">The version identifier.</param>
    /// <returns>An <see cref="AlarmObject"/> configured as a warning alarm.</returns>
    internal static AlarmObject GetWarningAlarm(string environment, string customerName, string version)
    {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();
        Initialize(ref monitorViews, ref resources, MonitorStatusCode.Warning);

        // Warning affects only the first queue; the test queue stays Ok with no log text.
        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Initializes monitor views, agents, categories, applications, and resources for simulated alarm generation.
    /// The provided status code determines the state of the second view and its associated resource.
    /// </summary>
    /// <param name="monitorViews">List to populate with monitor views.</param>
    /// <param name="resources">List to populate with resources.</param>
    /// <param name="statusCode">The status code to apply to the second view's resource.</param>
    public static void Initialize(ref List<MonitorView> monitorViews, ref List<Resource> resources, MonitorStatusCode statusCode)
    {
        // The first view is always Ok with two Ok resources, whatever status is requested. It is
        // the steady baseline against which the second view's state is compared.
        var mwi = new MonitorView()
        {
            MessageViewId = 1,
            StatusCode = MonitorStatusCode.Ok,
            Name = "Test View",
            Description = "Simple unit testing view always OK.",
            Integrations = new List<Integration>()
        };

        // Only this view takes the caller's status code. Its resources are filled in later so they
        // can be matched to that status.
        var mwi2 = new MonitorView()
        {
            MessageViewId = 2,
            StatusCode = statusCode,
            Name = "Second View",
            Description = "Simple test view (second).",
            Integrations = new List<Integration>()
        };

        // One role instance is shared by both views. Changing its users affects recipients for
        // both views.
        var role = new Role
        {
            Name = "TestRole",
            RoleId = 100000,
            Users = new List<User> { new User() { UserId = 1, Name = "TestUser", MailAddress = "test@gallerel.com" } }
        };

        mwi.Roles = new List<Role> { role };
        mwi2.Roles = new List<Role> { role };

        var categories = new List<Category>();
        categories.Add(new Category { CategoryId = 1, Name = "Send Ports", Description = "Send ports category." });
        categories.Add(new Category { CategoryId = 2, Name = "Receive Ports", Description = "Receive ports category.", WebSite = "https://www.gallerel.com/gallerel/test/category/receive-ports" });

        var application = new List<Application>();
        application.Add(new Application { ApplicationId = 1, Name = "BizTalk System", Description = "Default biztalk application", WebSite = "https://www.gallerel.com/gallerel/test/application/biztalk-system" });

        var ma = new MonitorAgent()
        {
            MonitorAgentId = 1,
            Name = "Test Monitoring Agent",
            Description = "Simple Monitoring Agent for testing purposes only.",
            Resources = new List<Resource>(),
            Categories = categories,
            Applications = application,
            WebSite = "https://www.gallerel.com/"
        };

        // The same list instance becomes both the first view's resources and part of the caller's
        // flat resource list. Later changes to one show in the other.
        var resList = new List<Resource>();
        resList.Add(new Resource { ResourceId = 1, Name = "First Resource - Send Port", StatusCode = MonitorStatusCode.Ok, LogText = "All OK!", MonitorAgent = ma, Category = categories[0], Application = application[0], WebSite = "https://www.gallerel.com/gallerel/test/resource/send-port" });
        resList.Add(new Resource { ResourceId = 2, Name = "Second Resource - Receive Port", StatusCode = MonitorStatusCode.Ok, LogText = "All OK!", MonitorAgent = ma, Category = categories[1], Application = application[0] });

        // Resources are appended and not replaced, so calling Initialize twice on the same lists
        // duplicates ids 1, 2, 10 and 11.
        resources.AddRange(resList);

        // Adding to the view here must come before the second view is added, so the views list
        // keeps view 1 first.
        mwi.Resources = resList;

        // Check in data into list
        monitorViews.Add(mwi);

        {
            // The MSMQ agent is not linked back to its resources or categories, unlike the first
            // agent, and it sets server, environment and version.
            var ma2 = new MonitorAgent()
            {
                MonitorAgentId = 2,
                Name = "MSMQ",
                Description = "Monitoring Agent to monitor MSMQ queues.",
                Server = "TransactionServer2020",
                Environment = "Production",
                Version = "1.0"
            };

            var category = new Category { CategoryId = 10, Name = "MSMQ Queue", Description = "MSMQ Queues category", WebSite = "https://msdn.microsoft.com/en-us/library/ms711472%28v=vs.85%29.aspx" };

            // Both log texts start empty and statusCode2 starts at Ok. So for Ok, or any status
            // code not handled below, both queues report Ok with no log text while the view takes
            // the passed status.
            string logText = string.Empty;
            string logText2 = string.Empty;
            MonitorStatusCode statusCode2 = MonitorStatusCode.Ok;

            // Only Error and SourceError also change the test queue (resource 11). For Error it
            // becomes Warning, so the second view carries two different non-OK states. For Warning
            // and Unavailable it stays Ok with an empty log text, so only the first queue is not
            // OK.
            if (statusCode == MonitorStatusCode.Error)
            {
                logText = "Number of messages in the queue exceeds the error limit.";
                logText2 = "Number of messages in the queue exceeds the warning limit, but not the error limit.";
                statusCode2 = MonitorStatusCode.Warning;
            }
            else if (statusCode == MonitorStatusCode.Warning)
            {
                logText = "Number of messages in the queue exceeds the warning limit,but not the error limit.";
            }
            else if (statusCode == MonitorStatusCode.Unavailable)
            {
                logText = "Cannot access the Queue, unauthorized";
            }
            else if (statusCode == MonitorStatusCode.SourceError)
            {
                logText = "Monitoring Agent is not available";
                logText2 = "Error in configuration";
                statusCode2 = MonitorStatusCode.SourceError;
            }

            // Status in next view (test MonitorStatusCode code base).
            var resList2 = new List<Resource>();
            // The first queue always mirrors the requested status code, so its state matches the
            // second view's own status.
            resList2.Add(new Resource { ResourceId = 10, Name = "LogAPI Queue", Category = category, Application = null!, MonitorAgent = ma2, StatusCode = statusCode, Description = "Queue for Gallerel's LogAPI.", LogText = logText });
            resList2.Add(new Resource { ResourceId = 11, Name = "LogAPI Test Queue", Category = category, Application = null!, MonitorAgent = ma2, StatusCode = statusCode2, Description = "", LogText = logText2 });

            resources.AddRange(resList2);
            mwi2.Resources = resList2;
            monitorViews.Add(mwi2);
        }
    }
}
