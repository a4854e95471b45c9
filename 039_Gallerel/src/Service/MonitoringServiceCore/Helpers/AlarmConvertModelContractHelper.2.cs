/*
 * Converts monitoring configuration entities into flattened "Light" contract objects and assembles
 * them into an AlarmObject. There are two entry points. One takes plain lists of monitor views and
 * resources. The other takes an AlarmGroup, whose per-view dictionary of changed resources decides
 * which resources appear and whether each was removed. Both start from a shell stamped with the
 * current UTC time, then build one light view per monitor view and fill its ChangedResources
 * through the per-entity helpers. Each helper returns null for null input and unwraps IDs with
 * `!.Value`, so an entity that is present but has a null ID throws InvalidOperationException.
 */
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
using Gallerel.Libraries.Plugins.Core.Alarms;
using Gallerel.Libraries.Plugins.Core.Alarms.Models;

namespace Gallerel.Service.MonitoringServiceCore.Helpers;
public static class AlarmConvertModelContractHelper
{
    /// <summary>
    /// Builds one LightMonitorView per entry of monitorViews, in list order. A view's
    /// ChangedResources holds, in the order of `resources`, every resource whose ResourceId also
    /// appears in that view's Resources. Example: view A lists IDs {1,2} and resources is [2,3], so
    /// A receives resource 2 only. The cost grows with views × resources × view resources.
    /// </summary>
    public static AlarmObject CreateAlarmObject(List<MonitorView> monitorViews, List<Resource> resources, string environment, string customerName, string version)
    {
        // The argument checks throw NullReferenceException explicitly. environment and
        // customerName are not checked and are copied onto the result as given.
        if (monitorViews == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'monitorViews' parameter must not be null!");
        }

        if (resources == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'resources' parameter must not be null!");
        }

        if (version == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'version' parameter must not be null!");
        }

        var alarmObject = CreateAlarmObjectShell(environment, customerName, version);

        foreach (var monitorView in monitorViews)
        {
            var lightMonitorView = CreateLightMonitorView(monitorView);

            foreach (var resource in resources)
            {
                // A view whose Resources is null matches nothing. It is still added, with an empty
                // ChangedResources.
                if (monitorView.Resources != null && monitorView.Resources.Any(r => r.ResourceId == resource.ResourceId))
                {
                    // The flag is false because membership in the view was just confirmed.
                    lightMonitorView.ChangedResources.Add(CreateLightResource(resource, wasRemovedFromMonitorView: false));
                }
            }

            alarmObject.MonitorViews.Add(lightMonitorView);
        }

        return alarmObject;
    }

    /// <summary>
    /// Takes the views from the group and each view's resources from ChangedResourcesByMonitorView.
    /// Unlike the list overload, a resource may appear here even if the view no longer lists it,
    /// and it is then flagged as removed.
    /// </summary>
    public static AlarmObject CreateAlarmObject(AlarmGroup alarmGroup, string environment, string customerName, string version)
    {
        if (alarmGroup == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'alarmGroup' parameter must not be null!");
        }

        if (alarmGroup.MonitorViews == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'alarmGroup.MonitorViews' parameter must not be null!");
        }

        if (alarmGroup.ChangedResourcesByMonitorView == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'alarmGroup.ChangedResourcesByMonitorView' parameter must not be null!");
        }

        if (version == null)
        {
            throw new System.NullReferenceException("AlarmObject: 'version' parameter must not be null!");
        }

        var alarmObject = CreateAlarmObjectShell(environment, customerName, version);

        foreach (var monitorView in alarmGroup.MonitorViews)
        {
            var lightMonitorView = CreateLightMonitorView(monitorView);

            // Views with no MonitorViewId or no dictionary entry yield an empty sequence, so they
            // still appear with no changed resources.
            foreach (var resource in GetChangedResourcesForMonitorView(alarmGroup, monitorView))
            {
                // Example: the view lists {1} and the changed resources are {1,4}. Resource 1 gets
                // false and resource 4 gets true. When the view's Resources is null, every changed
                // resource counts as removed.
                var wasRemovedFromMonitorView = monitorView.Resources == null || !monitorView.Resources.Any(r => r.ResourceId == resource.ResourceId);

                lightMonitorView.ChangedResources.Add(CreateLightResource(resource, wasRemovedFromMonitorView));
            }

            alarmObject.MonitorViews.Add(lightMonitorView);
        }

        return alarmObject;
    }

    /// <summary>
    /// MonitorViews starts as an empty list for the callers to append to. Created is read at call
    /// time in UTC, so each call stamps its own moment.
    /// </summary>
    private static AlarmObject CreateAlarmObjectShell(string environment, string customerName, string version)
    {
        return new AlarmObject
        {
            MonitorViews = [],
            Version = version,
            Environment = environment,
            Customer = customerName,
            Created = DateTime.UtcNow,
        };
    }

    /// <summary>
    /// Returns the collection stored in the dictionary directly, not a copy.
    /// </summary>
    private static IEnumerable<Resource> GetChangedResourcesForMonitorView(AlarmGroup alarmGroup, MonitorView monitorView)
    {
        if (monitorView.MonitorViewId.HasValue
            && alarmGroup.ChangedResourcesByMonitorView != null
            && alarmGroup.ChangedResourcesByMonitorView.TryGetValue(monitorView.MonitorViewId.Value, out var changedResources))
        {
            return changedResources;
        }

        return [];
    }

    /// <summary>
    /// Returns null for a null view. A view with no status code maps through GetValueOrDefault to
    /// the enum's default value. NumberOfMonitoredResources is 0 when Resources is null.
    /// </summary>
    public static LightMonitorView CreateLightMonitorView(MonitorView? monitorView)
    {
        LightMonitorView? lightMonitorView = null;

        if (monitorView != null)
        {
            lightMonitorView = new LightMonitorView
            {
                MonitorViewId = monitorView.MessageViewId!.Value,
                Name = monitorView.Name,
                Description = monitorView.Description,
                WebSite = monitorView.WebSite,
                StatusCode = CreateLightMonitorStatusCode(monitorView.StatusCode.GetValueOrDefault()),

                ChangedResources = [],

                Integrations = monitorView.Integrations != null ? monitorView.Integrations.Select(x => CreateLightIntegration(x, monitorView)).ToList() : [],
                NumberOfMonitoredResources = monitorView.Resources != null ? monitorView.Resources.Count : 0,
                Users = monitorView.Roles != null ? monitorView.Roles.Where(r => !r.IsDeleted && r.Users != null && r.Users.Count() > 0).SelectMany(r => r.Users!).GroupBy(u => u.UserId).Select(g => CreateLightUser(g.FirstOrDefault())).ToList() : [],
            };
        }

        return lightMonitorView;
    }

    /// <summary>
    /// Maps a MonitorAgent onto LightSource, with MonitorAgentId becoming SourceId.
    /// </summary>
    public static LightSource? CreateLightSource(MonitorAgent? source)
    {
        LightSource? lightSource = null;

        if (source != null)
        {
            lightSource = new LightSource
            {
                SourceId = source.MonitorAgentId!.Value,
                Name = source.Name,
                Description = source.Description,
                Server = source.Server,
                Environment = source.Environment,
                Version = source.Version,
                WebSite = source.WebSite,
            };
        }

        return lightSource;
    }

    /// <summary>
    /// Nested agent, application and category go through their own helpers, so each is null in the
    /// result when missing on the resource. StatusCode is always filled from ExpectedStatusCode,
    /// and the caller decides the removal flag.
    /// </summary>
    public static LightResource? CreateLightResource(Resource? resource, bool wasRemovedFromMonitorView)
    {
        LightResource? lightResource = null;

        if (resource != null)
        {
            lightResource = new LightResource
            {
                ResourceId = resource.ResourceId!.Value,
                Name = resource.Name,
                Description = resource.Description,
                WebSite = resource.WebSite,
                Source = CreateLightSource(resource.MonitorAgent),
                Application = CreateLightApplication(resource.Application),
                Category = CreateLightCategory(resource.Category),
                StatusCode = CreateLightMonitorStatusCode(resource.ExpectedStatusCode),
                CustomMetaDatas = resource.CustomMetaDatas != null ? resource.CustomMetaDatas.Select(mt => CreateLightCustomMetaData(mt)).ToList() : [],
                LogText = resource.LogText,
                WasRemovedFromMonitorView = wasRemovedFromMonitorView
            };
        }

        return lightResource;
    }

    /// <summary>
    /// The light user's Name is taken from DomainUserName.
    /// </summary>
    public static LightUser? CreateLightUser(User? user)
    {
        LightUser? lightUser = null;

        if (user != null)
        {
            lightUser = new LightUser
            {
                UserId = user.UserId!.Value,
                Name = user.DomainUserName,
                Description = user.Description,
                MailAddress = user.MailAddress,
            };
        }

        return lightUser;
    }

    /// <summary>
    /// Never returns null, despite the nullable return type. Name comes from Enum.GetName, which
    /// yields null for a numeric value with no named member, while StatusCode still carries the
    /// number.
    /// </summary>
    public static LightMonitorStatusCode? CreateLightMonitorStatusCode(MonitorStatusCode statusCode)
    {
        LightMonitorStatusCode? lightStatusCode = null;

        lightStatusCode = new LightMonitorStatusCode
        {
            StatusCode = (int)statusCode,
            Name = Enum.GetName(typeof(MonitorStatusCode), statusCode),
        };

        return lightStatusCode;
    }

    /// <summary>
    /// CustomFields always starts empty here. Only the integration's custom metadata is mapped.
    /// </summary>
    public static LightIntegration? CreateLightIntegration(Integration? integration, MonitorView monitorView)
    {
        LightIntegration? lightIntegration = null;

        if (integration != null)
        {
            lightIntegration = new LightIntegration
            {
                IntegrationId = integration.IntegrationId!.Value,
                Name = integration.Name,
                Description = integration.Description,
                WebSite = integration.WebSite,
                CustomFields = [],
                CustomMetaDatas = integration.CustomMetaDatas != null ? integration.CustomMetaDatas.Select(x => CreateLightCustomMetaData(x)!).ToList() : [],
            };
        }

        return lightIntegration;
    }

    /// <summary>
    /// Copies ID, name, description and web site. Returns null for a null application.
    /// </summary>
    public static LightApplication? CreateLightApplication(Application? application)
    {
        LightApplication? lightApplication = null;

        if (application != null)
        {
            lightApplication = new LightApplication
            {
                ApplicationId = application.ApplicationId!.Value,
                Name = application.Name,
                Description = application.Description,
                WebSite = application.WebSite,
            };
        }

        return lightApplication;
    }

    /// <summary>
    /// Same shape as the application mapping, keyed by CategoryId.
    /// </summary>
    public static LightCategory? CreateLightCategory(Category? category)
    {
        LightCategory? lightCategory = null;

        if (category != null)
        {
            lightCategory = new LightCategory
            {
                CategoryId = category.CategoryId!.Value,
                Name = category.Name,
                Description = category.Description,
                WebSite = category.WebSite,
            };
        }

        return lightCategory;
    }

    /// <summary>
    /// ValueType stays null when the field has none. A null entry in CustomValues becomes a null
    /// element in the list, because CreateLightCustomValue returns null for it.
    /// </summary>
    public static LightCustomField? CreateLightCustomField(CustomField? customField)
    {
        LightCustomField? lightCustomField = null;

        if (customField != null)
        {
            lightCustomField = new LightCustomField
            {
                CustomFieldId = customField.CustomFieldId!.Value,
                Name = customField.Name,
                Description = customField.Description,
                WebSite = customField.WebSite,
                ValueType = CreateLightCustomFieldType(customField.ValueType),
                CustomValues = customField.CustomValues != null ? customField.CustomValues!.Select(x => CreateLightCustomValue(x)!).ToList() : [],
            };
        }

        return lightCustomField;
    }

    /// <summary>
    /// Shared by the resource and integration mappings for their CustomMetaDatas lists. DataType is
    /// copied unchanged.
    /// </summary>
    private static LightCustomMetaData CreateLightCustomMetaData(CustomMetaData? customMetaData)
    {
        LightCustomMetaData? lightCustomMetaData = null;

        if (customMetaData != null)
        {
            lightCustomMetaData = new LightCustomMetaData
            {
                CustomMetaDataId = customMetaData.CustomMetaDataId!.Value,
                Name = customMetaData.Name,
                Description = customMetaData.Description,
                WebSite = customMetaData.WebSite,
                DataType = customMetaData.DataType,
                CustomValues = customMetaData.CustomValues != null ? customMetaData.CustomValues.Select(x => CreateLightCustomValue(x)!).ToList() : [],
            };
        }

        return lightCustomMetaData;
    }

    /// <summary>
    /// Used both by custom fields and by custom values for their ValueType.
    /// </summary>
    public static LightCustomFieldType? CreateLightCustomFieldType(CustomFieldType? customFieldType)
    {
        LightCustomFieldType? lightCustomFieldType = null;

        if (customFieldType != null)
        {
            lightCustomFieldType = new LightCustomFieldType
            {
                CustomFieldTypeId = customFieldType.CustomFieldTypeId!.Value,
                Name = customFieldType.Name,
                Description = customFieldType.Description,
                WebSite = customFieldType.WebSite,
            };
        }

        return lightCustomFieldType;
    }

    /// <summary>
    /// Unlike the other helpers, a missing CustomValueId does not throw but becomes 0.
    /// </summary>
    public static LightCustomValue? CreateLightCustomValue(CustomValue? customValue)
    {
        LightCustomValue? lightCustomValue = null;

        if (customValue != null)
        {
            lightCustomValue = new LightCustomValue
            {
                CustomValueId = customValue.CustomValueId ?? 0,
                Value = customValue.Value,
                Description = customValue.Description,
                WebSite = customValue.WebSite,
                ValueType = customValue.ValueType != null ? CreateLightCustomFieldType(customValue.ValueType) : null
            };
        }
        return lightCustomValue;
    }
}
