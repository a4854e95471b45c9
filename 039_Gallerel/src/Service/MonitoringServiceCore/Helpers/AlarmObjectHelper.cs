/*
 * Builds a complete sample alarm for a chosen monitoring status without any database. Each
 * Get...Alarm method creates two empty lists, lets Initialize fill them with two monitor views and
 * their four resources, then hands both lists to AlarmConvertModelContractHelper.CreateAlarmObject
 * together with the environment, customer name and version. The first view always stays OK, while
 * the second view's queue resources carry the requested status, so only the second view reflects
 * the case under test. Both views share one role with one user, and their tag lists come from
 * SampleTags.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Plugins.Core.Alarms;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;

/// <summary>
///     Helper class for AlarmObject
/// </summary>
public static class AlarmObjectHelper {
    /// <summary>
    /// Passes Error, so the first queue resource becomes Error and the second one Warning, while
    /// the first view's resources stay OK.
    /// </summary>
    public static AlarmObject GetErrorAlarm(string environment, string customerName, string version) {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();

        Initialize(ref monitorViews, ref resources, MonitorStatusCode.ERROR);

        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Passes OK, so every resource is OK and both queue logs keep their below-limit text.
    /// </summary>
    internal static AlarmObject GetOkAlarm(string environment, string customerName, string version) {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();

        Initialize(ref monitorViews, ref resources, MonitorStatusCode.OK);

        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Passes SourceError, the only status that puts both queue resources into the requested state.
    /// </summary>
    internal static AlarmObject GetSourceErrorAlarm(string environment, string customerName, string version) {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();

        Initialize(ref monitorViews, ref resources, MonitorStatusCode.CONNECTION_ERROR);

        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Passes Unavailable, so only the first queue becomes Unavailable with an access-denied log,
    /// and the second stays OK.
    /// </summary>
    internal static AlarmObject GetUnavailableAlarm(string environment, string customerName, string version) {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();

        Initialize(ref monitorViews, ref resources, MonitorStatusCode.UNAVAILABLE);

        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    /// Passes Warning, so the first queue gets the 120-over-100 log and Warning status, while the
    /// second stays OK.
    /// </summary>
    internal static AlarmObject GetWarningAlarm(string environment, string customerName, string version) {
        var monitorViews = new List<MonitorView>();
        var resources = new List<Resource>();

        Initialize(ref monitorViews, ref resources, MonitorStatusCode.WARNING);

        return AlarmConvertModelContractHelper.CreateAlarmObject(monitorViews, resources, environment, customerName, version);
    }

    /// <summary>
    ///     Initialize fake Alarm object with no connection to database.
    /// </summary>
    /// <param name="monitorViews"></param>
    /// <param name="resources"></param>
    /// <param name="statusCode"></param>
    public static void Initialize(ref List<MonitorView> monitorViews, ref List<Resource> resources, MonitorStatusCode statusCode) {
        // Fake MonitorView(s)...

        var monitorView1 = new MonitorView {
            MessageViewId = 1,
            StatusCode = MonitorStatusCode.OK,
            Name = "Contoso: Order-to-Cash",
            Description = "Orders from the web shop to the ERP, and invoices back to the customer. Always OK in this test.",
            Integrations = new List<Integration>(),
            Tags = SampleTags((1, "Order-to-Cash"), (2, "Production"))
        };

        // This is the only view that takes the statusCode argument. The first view is hard-coded
        // OK whatever the caller asks for.
        var monitorView2 = new MonitorView {
            MessageViewId = 2,
            StatusCode = statusCode,
            Name = "Contoso: Message Queues",
            Description = "The queues the order flow and the Log API depend on.",
            Integrations = new List<Integration>(),
            Tags = SampleTags((3, "Infrastructure"), (2, "Production"))
        };

        // Role the alarm recipients must have access to.
        var role = new Role {
            Name = "Contoso Operations",
            RoleId = 100000,
            Users = new List<User> {
                new() { UserId = 1, Name = "Test User", MailAddress = "test@company.example" }
            }
        };

        // Both views carry the same role and its single user.
        monitorView1.Roles = new List<Role> { role };
        monitorView2.Roles = new List<Role> { role };

        // Categories per location type...
        var categories = new List<Category> {
            new() { CategoryId = 1, Name = "Send Ports", Description = "BizTalk Send Ports." },
            new() { CategoryId = 2, Name = "Receive Locations", Description = "BizTalk Receive Locations." }
        };

        // Applications...
        var applications = new List<Application> {
            new() { ApplicationId = 1, Name = "Contoso.OrderToCash", Description = "The BizTalk application of the Order-to-Cash flow." }
        };

        // Agent 1 BizTalk (BTS)...
        var hostingAgent = new MonitorAgent {
            MonitorAgentId = 1,
            Name = "BizTalk",
            Description = "Monitors the BizTalk group.",
            Server = "GALLEREL01",
            Environment = "Production",
            Resources = new List<Resource>(),
            Categories = categories,
            Applications = applications
        };

        // The first view's two resources are always OK. There is one per category, both in the
        // single application and under the hosting agent.
        var monitorResources1 = new List<Resource> {
            new() {
                ResourceId = 1,
                Name = "INT001: Send Order to ERP",
                Description = "Sends each order to the ERP.",
                StatusCode = MonitorStatusCode.OK,
                LogText = "Started and enlisted.",
                MonitorAgent = hostingAgent,
                Category = categories[0],
                Application = applications[0],
                Tags = SampleTags((4, "Finance"))
            },
            new() {
                ResourceId = 2,
                Name = "INT001: Receive Order from File",
                Description = "Picks up the web shop's order files.",
                StatusCode = MonitorStatusCode.OK,
                LogText = "Enabled.",
                MonitorAgent = hostingAgent,
                Category = categories[1],
                Application = applications[0],
                Tags = new List<Tag>()
            }
        };

        // Initialize appends rather than replaces. The resources go into the caller's list and the
        // view into monitorViews, so non-empty lists, or a second call with the same lists, keep
        // earlier entries and gain duplicates of resource IDs 1 and 2.
        resources.AddRange(monitorResources1);
        monitorView1.Resources = monitorResources1;
        monitorViews.Add(monitorView1);

        // Agent 2 MSMQ...
        var msmqAgent = new MonitorAgent {
            MonitorAgentId = 2,
            Name = "Message Queuing",
            Description = "Monitors the MSMQ queues.",
            Server = "GALLEREL01",
            Environment = "Production",
            Version = "7.12"
        };

        // Both queue resources share this one category. Unlike the hosting agent, the queue agent
        // has no categories, applications or resources set here.
        var msmqCategory = new Category {
            CategoryId = 10,
            Name = "MSMQ Queue",
            Description = "Private MSMQ queues."
        };

        // StatusCode semantics depend on the Alarm's StatusCode.
        // If the Alarm has ERROR, the first queue has Error status and the second one Warning.
        // Otherwise the first queue has the Alarm's status and the second one stays OK, except for SourceError, where both have it.
        var log1 = "Number of messages in the queue is below the warning limit.";
        var log2 = "Number of messages in the queue is below the warning limit.";
        // These defaults cover OK. None of the branches below match it, so both queues stay OK
        // with the below-limit log.
        var secondStatusCode = MonitorStatusCode.OK;
        // Error is the only status that gives the second queue a different status from the
        // requested one. The first queue is Error with 1 250 messages over 1 000, and the second
        // is Warning with 120 over 100.
        if (statusCode == MonitorStatusCode.ERROR) {
            log1 = "1 250 messages in the queue exceed the error limit of 1 000.";
            log2 = "120 messages in the queue exceed the warning limit of 100, but not the error limit.";
            secondStatusCode = MonitorStatusCode.WARNING;
        } else if (statusCode == MonitorStatusCode.WARNING) {
            log1 = "120 messages in the queue exceed the warning limit of 100, but not the error limit.";
        } else if (statusCode == MonitorStatusCode.UNAVAILABLE) {
            log1 = "Cannot read the queue: access is denied.";
        } else if (statusCode == MonitorStatusCode.CONNECTION_ERROR) {
            log1 = "The Monitoring Agent does not answer.";
            log2 = "The Monitoring Agent does not answer.";
            secondStatusCode = MonitorStatusCode.CONNECTION_ERROR;
        }

        // Resource 10 always takes the requested status directly, while resource 11 takes
        // secondStatusCode. For Warning and Unavailable, the second view therefore holds one
        // failing queue and one OK queue.
        var monitorResources2 = new List<Resource> {
            new() {
                ResourceId = 10,
                Category = msmqCategory,
                Application = null,
                MonitorAgent = msmqAgent,
                StatusCode = statusCode,
                Name = "contoso.orders",
                Description = "Orders waiting for the ERP.",
                LogText = log1,
                Tags = SampleTags((5, "Critical"), (4, "Finance"))
            },
            new() {
                ResourceId = 11,
                Category = msmqCategory,
                Application = null,
                MonitorAgent = msmqAgent,
                StatusCode = secondStatusCode,
                Name = "gallerel.logapi",
                Description = "Log events waiting for the Log API.",
                LogText = log2,
                Tags = new List<Tag>()
            }
        };

        // After this step, resources holds four entries in the order 1, 2, 10, 11, and
        // monitorViews holds view 1 and then view 2.
        resources.AddRange(monitorResources2);
        monitorView2.Resources = monitorResources2;
        monitorViews.Add(monitorView2);
    }

    // Sample Tags for the contoso Alarm.
    private static List<Tag> SampleTags(params (int id, string name)[] tags) {
        // Each (id, name) pair becomes an active tag, kept in argument order, and no pairs yield
        // an empty list. Tags 2 and 4 recur across lists as separately created tags with the same
        // ID.
        return tags.Select(t => new Tag { TagId = t.id, Name = t.name, IsActive = true }).ToList();
    }
}
