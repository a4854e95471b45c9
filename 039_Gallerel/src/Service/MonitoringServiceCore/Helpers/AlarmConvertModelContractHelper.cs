/*
 * Maps monitoring configuration objects into the light contract objects that alarm plugins
 * receive. Both CreateAlarmObject overloads first build an empty alarm shell holding metadata and
 * a UTC timestamp, then turn each monitor view into a light view and fill in its changed
 * resources. The first overload gets the changed resources as one flat list and keeps, for each
 * view, those the view is configured with. The second gets them already grouped by view id and
 * flags any that the view no longer contains as removed. The other Create* methods are stateless
 * field-by-field mappers that call each other for nested agents, applications, categories, tags,
 * users, integrations and custom metadata, and most of them return null for null input.
 */
namespace Gallerel.Service.MonitoringServiceCore.Helpers
{
    using Gallerel.Libraries.Plugins.Core.Alarms;
    using Gallerel.Libraries.Plugins.Core.Alarms.Models;
    using Gallerel.Libraries.Plugins.Core.AlarmPlugin.Models;
    using ModelConfigTag = Gallerel.Libraries.Model.Config.Tag;

    /// <summary>
    /// Static helper class to map alarm related objects.
    /// Converts from internal Configuration Objects to Interface Alarm Contract objects. 
    /// </summary>
    public static class AlarmConvertModelContractHelper
    {
        /// <summary>
        /// Creates the alarm object.
        /// Only contains Monitor Views where any of the Resources exists in the Configurations of every Monitor View.
        /// If original change was given to another Monitor View, it gets skipped.
        /// </summary>
        /// <param name="monitorViews">The monitor views.</param>
        /// <param name="resources">The resources.</param>
        /// <param name="environment">The environment.</param>
        /// <param name="customerName">Name of the customer.</param>
        /// <param name="version">The version.</param>
        /// <returns>AlarmObject.</returns>
        public static Gallerel.Libraries.Plugins.Core.Alarms.AlarmObject CreateAlarmObject(List<Gallerel.Libraries.Model.Config.MonitorView> monitorViews, List<Gallerel.Libraries.Model.Config.Resource> resources, string environment, string customerName, string version)
        {
            // The arguments are checked before any mapping starts, so no partial alarm object is
            // built; environment and customerName are not checked and are copied as they are,
            // including null.
            if (monitorViews == null)
            {
                throw new NullReferenceException("AlarmObject: 'monitorViews' parameter must not be null!");
            }

            if (resources == null)
            {
                throw new NullReferenceException("AlarmObject: 'resources' parameter must not be null!");
            }

            if (version == null)
            {
                throw new NullReferenceException("AlarmObject: 'version' parameter must not be null!");
            }

            // The shell starts with an empty MonitorViews list, which the loop below appends to in
            // input order.
            var alarmObject = CreateAlarmObjectShell(environment, customerName, version);

            // Create LightMonitorViews for every MonitorView
            foreach (var monitorView in monitorViews)
            {
                // The light view is created with an empty ChangedResources list, so the inner loop
                // can add to it directly.
                var lightMonitorView = CreateLightMonitorView(monitorView);

                // And add Changed Resources to every LightMonitorView.
                foreach (var resource in resources)
                {
                    // A resource is kept only if the view's configured Resources contain the same
                    // ResourceId; for example, if the view has resources 1 and 2 and the changed
                    // list is 2 and 3, only resource 2 is added. A view with null Resources
                    // matches nothing. The check scans the view's resources for every changed
                    // resource.
                    if (monitorView.Resources != null && monitorView.Resources.Any(r => r.ResourceId == resource.ResourceId))
                    {
                        // The removed flag is always false here, because the resource has just
                        // been found in the view's configuration.
                        lightMonitorView.ChangedResources.Add(CreateLightResource(resource, false));
                    }
                }

                // Every view is appended, even when no resource matched, so a view can reach the
                // plugins with an empty ChangedResources list.
                alarmObject.MonitorViews.Add(lightMonitorView);
            }

            return alarmObject;
        }

        /// <summary>
        /// Creates the alarm object.
        /// Only contains Monitor Views where any of the Resources exists in the Configurations of every Monitor View.
        /// If original change was given to another Monitor View, it gets skipped.
        /// </summary>
        /// <param name="alarmGroup">The alarm group.</param>
        /// <param name="environment">The environment.</param>
        /// <param name="customerName">Name of the customer.</param>
        /// <param name="version">The version.</param>
        /// <returns>AlarmObject.</returns>
        public static Gallerel.Libraries.Plugins.Core.Alarms.AlarmObject CreateAlarmObject(Gallerel.Libraries.Model.Config.AlarmGroup alarmGroup, string environment, string customerName, string version)
        {
            // The group, its views, its per-view dictionary and the version must all be present;
            // environment and customerName are passed on unchecked.
            if (alarmGroup == null)
            {
                throw new NullReferenceException("AlarmObject: 'alarmGroup' parameter must not be null!");
            }

            if (alarmGroup.MonitorViews == null)
            {
                throw new NullReferenceException("AlarmObject: 'alarmGroup.MonitorViews' parameter must not be null!");
            }

            if (alarmGroup.ChangedResourcesByMonitorView == null)
            {
                throw new NullReferenceException("AlarmObject: 'alarmGroup.ChangedResourcesByMonitorView' parameter must not be null!");
            }

            if (version == null)
            {
                throw new NullReferenceException("AlarmObject: 'version' parameter must not be null!");
            }

            var alarmObject = CreateAlarmObjectShell(environment, customerName, version);

            // Create LightMonitorViews for every MonitorView
            foreach (var monitorView in alarmGroup.MonitorViews)
            {
                var lightMonitorView = CreateLightMonitorView(monitorView);

                // And add Changed Resources to every LightMonitorView.
                foreach (var resource in GetChangedResourcesForMonitorView(alarmGroup, monitorView))
                {
                    // A changed resource counts as removed when the view's current Resources no
                    // longer hold its id. For example, if view 7 has resources 1 and 2 and the
                    // group lists 2 and 5 for view 7, resource 2 gets false and resource 5 gets
                    // true. A view with null Resources marks all of its changed resources as
                    // removed.
                    var wasRemovedFromMonitorView = monitorView.Resources == null || !monitorView.Resources.Any(r => r.ResourceId == resource.ResourceId);
                    lightMonitorView.ChangedResources.Add(CreateLightResource(resource, wasRemovedFromMonitorView));
                }

                alarmObject.MonitorViews.Add(lightMonitorView);
            }

            return alarmObject;
        }

        /// <summary>
        /// Creates an empty shell Alarm Object populated with metadata fields set by the caller.
        /// </summary>
        /// <param name="environment">The environment name.</param>
        /// <param name="customerName">The customer name.</param>
        /// <param name="version">The product version string.</param>
        /// <returns>A new <see cref="AlarmObject"/> with metadata fields set.</returns>
        private static Gallerel.Libraries.Plugins.Core.Alarms.AlarmObject CreateAlarmObjectShell(string environment, string customerName, string version)
        {
            // Created is taken from the clock in UTC at the moment the shell is built, not from
            // any input, so two calls with the same arguments differ in this field.
            return new Gallerel.Libraries.Plugins.Core.Alarms.AlarmObject
            {
                MonitorViews = new List<Gallerel.Libraries.Plugins.Core.Alarms.LightMonitorView>(),
                Version = version,
                Environment = environment,
                Customer = customerName,
                Created = DateTime.UtcNow
            };
        }

        /// <summary>
        /// Gets the changed resources for a given monitor view from the alarm group, 
        /// returning an empty sequence if the monitor view has no ID or no changed resources are present.
        /// </summary>
        /// <param name="alarmGroup">The alarm group containing changed resources.</param>
        /// <param name="monitorView">The monitor view to retrieve changed resources for.</param>
        /// <returns>The changed resources for the specified monitor view, or an empty list if none exist.</returns>
        private static IEnumerable<Gallerel.Libraries.Model.Config.Resource> GetChangedResourcesForMonitorView(Gallerel.Libraries.Model.Config.AlarmGroup alarmGroup, Gallerel.Libraries.Model.Config.MonitorView monitorView)
        {
            // The dictionary is keyed by MonitorViewId, so a view without an id can never have
            // changed resources and gets an empty sequence.
            if (monitorView.MonitorViewId.HasValue && alarmGroup.ChangedResourcesByMonitorView != null)
            {
                // The list stored in the dictionary is returned as it is, so the caller walks that
                // same list instead of a copy made here.
                if (alarmGroup.ChangedResourcesByMonitorView.TryGetValue(monitorView.MonitorViewId.Value, out var resources))
                {
                    return resources;
                }
            }

            // An empty sequence instead of null lets the caller's foreach run zero times for views
            // that have no entry.
            return Enumerable.Empty<Gallerel.Libraries.Model.Config.Resource>();
        }

        /// <summary>
        /// Creates the light monitor view.
        /// </summary>
        /// <param name="monitorView">The monitor view.</param>
        /// <returns>LightMonitorView.</returns>
        public static LightMonitorView CreateLightMonitorView(Gallerel.Libraries.Model.Config.MonitorView monitorView)
        {
            LightMonitorView lightMonitorView = null;

            // Null input gives a null light view; no exception is thrown here.
            if (monitorView != null)
            {
                // A null StatusCode becomes the enum's default value through GetValueOrDefault.
                // NumberOfMonitoredResources counts the view's configured resources, not the
                // changed ones. Users come from roles that are not deleted and have at least one
                // user; they are grouped by UserId so that someone in several roles appears once,
                // mapped from the first occurrence. For example, roles holding users {1,2} and
                // {2,3} give users 1, 2, 3, in order of first appearance.
                lightMonitorView = new LightMonitorView
                {
                    MonitorViewId = monitorView.MessageViewId.Value,
                    Name = monitorView.Name,
                    Description = monitorView.Description,
                    WebSite = monitorView.WebSite,
                    StatusCode = CreateLightMonitorStatusCode(monitorView.StatusCode.GetValueOrDefault()),
                    ChangedResources = new List<LightResource>(),
                    Integrations = monitorView.Integrations != null ? monitorView.Integrations.Select(x => CreateLightIntegration(x, monitorView)).ToList() : new List<LightIntegration>(),
                    NumberOfMonitoredResources = monitorView.Resources != null ? monitorView.Resources.Count : 0,
                    Tags = CreateLightTags(monitorView.Tags),
                    Users = monitorView.Roles != null ? monitorView.Roles.Where(r => !r.IsDeleted && r.Users != null && r.Users.Count() > 0).SelectMany(r => r.Users).GroupBy(u => u.UserId).Select(g => CreateLightUser(g.FirstOrDefault())).ToList() : new List<LightUser>()
                };
            }

            return lightMonitorView;
        }

        /// <summary>
        /// Creates the light monitor agent.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>LightSource.</returns>
        public static LightSource CreateLightSource(Gallerel.Libraries.Model.Config.MonitorAgent source)
        {
            LightSource lightSource = null;

            if (source != null)
            {
                // MonitorAgentId must have a value: the null-forgiving operator only silences the
                // compiler, and .Value on an empty nullable throws InvalidOperationException.
                lightSource = new LightSource
                {
                    SourceId = source.MonitorAgentId!.Value,
                    Name = source.Name,
                    Description = source.Description,
                    Server = source.Server,
                    Environment = source.Environment,
                    Version = source.Version,
                    WebSite = source.WebSite
                };
            }

            return lightSource;
        }

        /// <summary>
        /// Creates the light resource.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="wasRemovedFromMonitorView">if set to <c>true</c> [was removed from monitor view].</param>
        /// <returns>LightResource.</returns>
        public static LightResource CreateLightResource(Gallerel.Libraries.Model.Config.Resource resource, bool wasRemovedFromMonitorView)
        {
            LightResource lightResource = null;

            if (resource != null)
            {
                // Agent, application and category go through mappers that return null for null
                // input, so Source, Application and Category may be null while CustomMetaDatas and
                // Tags are never null. The status code comes from the resource's expected status
                // code, and ResourceId must have a value or .Value throws.
                lightResource = new LightResource()
                {
                    ResourceId = resource.ResourceId!.Value,
                    Name = resource.Name,
                    Description = resource.Description,
                    WebSite = resource.WebSite,
                    Source = CreateLightSource(resource.MonitorAgent),
                    Application = CreateLightApplication(resource.Application),
                    Category = CreateLightCategory(resource.Category),
                    StatusCode = CreateLightMonitorStatusCode(resource.ExpectedStatusCode),
                    CustomMetaDatas = resource.CustomMetaDatas != null ? resource.CustomMetaDatas.Select(mt => CreateLightCustomMetaData(mt)).ToList() : new List<LightCustomMetaData>(),
                    LogText = resource.LogText,
                    Tags = CreateLightTags(resource.Tags),
                    WasRemovedFromMonitorView = wasRemovedFromMonitorView
                };
            }

            return lightResource;
        }

        /// <summary>
        /// Creates the light tags.
        /// Returns non-deleted tags sorted case-insensitively by display name.
        /// </summary>
        /// <param name="tags">The tags.</param>
        /// <returns>List&lt;LightTag&gt;.</returns>
        public static List<LightTag> CreateLightTags(IEnumerable<ModelConfigTag> tags)
        {
            if (tags != null)
            {
                // Tags without an id or marked deleted are left out, and the rest are sorted by
                // name ignoring case. For example, "beta", "Alpha" (deleted) and "Gamma" give
                // beta, Gamma. Because the id is checked in the filter, the .Value below cannot
                // throw.
                return tags
                    .Where(t => t is { TagId: not null } && !t.IsDeleted)
                    .OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
                    .Select(t => new LightTag
                    {
                        TagId = t.TagId!.Value,
                        Name = t.Name
                    })
                    .ToList();
            }
            
            // Null input gives a new empty list, so callers never get a null tag collection.
            return [];
        }

        /// <summary>
        /// Creates the light user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>LightUser.</returns>
        public static LightUser CreateLightUser(Gallerel.Libraries.Model.Config.User user)
        {
            LightUser lightUser = null;

            if (user != null)
            {
                // The light user's Name is taken from DomainUserName, and UserId must have a value
                // or .Value throws InvalidOperationException.
                lightUser = new LightUser
                {
                    UserId = user.UserId!.Value,
                    Name = user.DomainUserName,
                    Description = user.Description,
                    MailAddress = user.MailAddress
                };
            }

            return lightUser;
        }

        /// <summary>
        /// Creates the light monitor status code.
        /// </summary>
        /// <param name="statusCode">The status code.</param>
        /// <returns>LightMonitorStatusCode.</returns>
        public static LightMonitorStatusCode CreateLightMonitorStatusCode(Gallerel.Libraries.Model.Config.MonitorStatusCode statusCode)
        {
            LightMonitorStatusCode lightMonitorStatusCode = null;

            // StatusCode is the enum's underlying integer and Name is its member name from
            // Enum.GetName. A value that the enum does not define gives a numeric StatusCode with
            // a null Name.
            lightMonitorStatusCode = new LightMonitorStatusCode
            {
                StatusCode = (int)statusCode,
                Name = Enum.GetName(typeof(Gallerel.Libraries.Model.Config.MonitorStatusCode), statusCode)
            };

            return lightMonitorStatusCode;
        }

        /// <summary>
        /// Creates the light integration.
        /// </summary>
        /// <param name="integration">The integration.</param>
        /// <param name="monitorView">The monitor view.</param>
        /// <returns>LightIntegration.</returns>
        public static LightIntegration CreateLightIntegration(Gallerel.Libraries.Model.Config.Integration integration, Gallerel.Libraries.Model.Config.MonitorView monitorView)
        {
            LightIntegration lightIntegration = null;

            if (integration != null)
            {
                // CustomFields always starts as an empty list here; only the integration's custom
                // metadata is mapped, and a null metadata collection becomes an empty list.
                lightIntegration = new LightIntegration
                {
                    IntegrationId = integration.IntegrationId!.Value,
                    Name = integration.Name,
                    Description = integration.Description,
                    WebSite = integration.WebSite,
                    CustomFields = new List<LightCustomField>(),
                    CustomMetaDatas = integration.CustomMetaDatas != null ? integration.CustomMetaDatas.Select(x => CreateLightCustomMetaData(x)).ToList() : new List<LightCustomMetaData>()
                };
            }

            return lightIntegration;
        }

        /// <summary>
        /// Creates the light application.
        /// </summary>
        /// <param name="application">The application.</param>
        /// <returns>LightApplication.</returns>
        public static LightApplication CreateLightApplication(Gallerel.Libraries.Model.Config.Application application)
        {
            LightApplication lightApplication = null;

            if (application != null)
            {
                // ApplicationId must have a value, and the other fields are copied unchanged.
                lightApplication = new LightApplication
                {
                    ApplicationId = application.ApplicationId!.Value,
                    Name = application.Name,
                    Description = application.Description,
                    WebSite = application.WebSite
                };
            }

            return lightApplication;
        }

        /// <summary>
        /// Creates the light category.
        /// </summary>
        /// <param name="category">The category.</param>
        /// <returns>LightCategory.</returns>
        public static LightCategory CreateLightCategory(Gallerel.Libraries.Model.Config.Category category)
        {
            LightCategory lightCategory = null;

            if (category != null)
            {
                // CategoryId must have a value, and the other fields are copied unchanged.
                lightCategory = new LightCategory
                {
                    CategoryId = category.CategoryId!.Value,
                    Name = category.Name,
                    Description = category.Description,
                    WebSite = category.WebSite
                };
            }

            return lightCategory;
        }

        /// <summary>
        /// Creates the light custom field.
        /// </summary>
        /// <param name="customField">The custom field.</param>
        /// <returns>LightCustomField.</returns>
        public static LightCustomField CreateLightCustomField(Gallerel.Libraries.Model.Config.CustomField customField)
        {
            LightCustomField lightCustomField = null;

            if (customField != null)
            {
                // ValueType is mapped by CreateLightCustomFieldType and is null when the field has
                // none; a null CustomValues collection becomes an empty list.
                lightCustomField = new LightCustomField
                {
                    CustomFieldId = customField.CustomFieldId!.Value,
                    Name = customField.Name,
                    Description = customField.Description,
                    WebSite = customField.WebSite,
                    ValueType = CreateLightCustomFieldType(customField.ValueType),
                    CustomValues = customField.CustomValues != null ? customField.CustomValues.Select(x => CreateLightCustomValue(x)).ToList() : new List<LightCustomValue>()
                };
            }

            return lightCustomField;
        }

        /// <summary>
        /// Creates the light custom meta data.
        /// </summary>
        /// <param name="customMetaData">The custom meta data.</param>
        /// <returns>LightCustomMetaData.</returns>
        static LightCustomMetaData CreateLightCustomMetaData(Gallerel.Libraries.Model.Config.CustomMetaData customMetaData)
        {
            LightCustomMetaData lightCustomMetaData = null;

            if (customMetaData != null)
            {
                // DataType is converted between the two enum types by an explicit cast, so the
                // mapping goes by underlying numeric value, not by member name.
                lightCustomMetaData = new LightCustomMetaData
                {
                    CustomMetaDataId = customMetaData.CustomMetaDataId!.Value,
                    Name = customMetaData.Name,
                    Description = customMetaData.Description,
                    WebSite = customMetaData.WebSite,
                    DataType = (Gallerel.Libraries.Plugins.Core.Alarms.Models.LightCustomMetaDataType)customMetaData.DataType,
                    CustomValues = customMetaData.CustomValues != null ? customMetaData.CustomValues.Select(x => CreateLightCustomValue(x)).ToList() : new List<LightCustomValue>()
                };
            }

            return lightCustomMetaData;
        }

        /// <summary>
        /// Creates the custom field type.
        /// </summary>
        /// <param name="customFieldType">The custom field type.</param>
        /// <returns>CustomFieldType.</returns>
        public static LightCustomFieldType CreateLightCustomFieldType(Gallerel.Libraries.Model.Config.CustomFieldType customFieldType)
        {
            LightCustomFieldType lightCustomFieldType = null;

            if (customFieldType != null)
            {
                // CustomFieldTypeId must have a value, and a null type gives a null result, which
                // CreateLightCustomField and CreateLightCustomValue pass on.
                lightCustomFieldType = new LightCustomFieldType
                {
                    CustomFieldTypeId = customFieldType.CustomFieldTypeId!.Value,
                    Name = customFieldType.Name,
                    Description = customFieldType.Description,
                    WebSite = customFieldType.WebSite
                };
            }

            return lightCustomFieldType;
        }

        /// <summary>
        /// Creates the custom value.
        /// </summary>
        /// <param name="customValue">The custom value.</param>
        /// <returns>LightCustomValue.</returns>
        public static LightCustomValue CreateLightCustomValue(Gallerel.Libraries.Model.Config.CustomValue customValue)
        {
            LightCustomValue lightCustomValue = null;

            if (customValue != null)
            {
                // Unlike the other mappers, a missing CustomValueId does not throw but becomes 0,
                // and a missing ValueType stays null.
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
}
