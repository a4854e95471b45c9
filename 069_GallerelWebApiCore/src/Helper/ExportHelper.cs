/*
 * Prepares configuration entities for export. Some methods fill in content the incoming objects
 * lack by reading it through the managers: file bytes as Base64, table defaults, log view
 * relations, full log agents and article content. Others null out relations and file payloads so
 * the exported object graph stays shallow. Each public Complement method walks its input list and
 * handles each item. Most collect the same instances they were given into a new list, so the
 * caller's objects are changed in place. The shared CleanupCustomFieldInItem helper does the
 * custom-value stripping for every RepositoryItem-based type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Contracts.LogRestApi;
using Gallerel.Libraries.Core;
using Gallerel.Libraries.Model.Config;
using Gallerel.Libraries.Model.Config.Interfaces;

namespace Gallerel.WebApiCore.Helper
{
    /// <summary>
    /// Holds no state of its own beyond the injected logger and managers, so the public methods do
    /// not depend on being called in any order.
    /// </summary>
    public class ExportHelper
    {
        private readonly ILogger<ExportHelper> _logger;
        private readonly CustomValueManager _customValueManager;
        private readonly LogViewManager _logViewManager;
        private readonly RoleManager _roleManager;
        private readonly DisplayFieldManager _displayFieldManager;
        private readonly DisplayFieldConfigurationManager _displayFieldConfigurationManager;
        private readonly EndPointManager _endPointManager;
        private readonly MessageTypeManager _messageTypeManager;
        private readonly ServiceManager _serviceManager;
        private readonly IntegrationManager _integrationManager;
        private readonly LogAgentManager _logAgentManager;
        private readonly SystemManager _systemManager;
        private readonly ArticleManager _articleManager;


        /// <summary>
        /// Stores each dependency as given, with no null checks, so a missing manager only shows up
        /// when a method that uses it runs.
        /// </summary>
        public ExportHelper(
            ILogger<ExportHelper> logger,
            CustomValueManager customValueManager,
            LogViewManager logViewManager,
            RoleManager roleManager,
            DisplayFieldManager displayFieldManager,
            DisplayFieldConfigurationManager displayFieldConfigurationManager,
            EndPointManager endPointManager,
            MessageTypeManager messageTypeManager,
            ServiceManager serviceManager,
            IntegrationManager integrationManager,
            LogAgentManager logAgentManager,
            SystemManager systemManager,
            ArticleManager articleManager)
        {

            this._logger = logger;
            this._customValueManager = customValueManager;
            this._logViewManager = logViewManager;
            this._roleManager = roleManager;
            this._displayFieldManager = displayFieldManager;
            this._displayFieldConfigurationManager = displayFieldConfigurationManager;
            this._endPointManager = endPointManager;
            this._messageTypeManager = messageTypeManager;
            this._serviceManager = serviceManager;
            this._integrationManager = integrationManager;
            this._logAgentManager = logAgentManager;
            this._systemManager = systemManager;
            this._articleManager = articleManager;

            this._logger.LogDebug("Init Export Handler");

        }

        #region CustomField
        /// <summary>
        /// Builds a new list holding the same CustomField instances, each passed through
        /// ComplementCustomField; an empty input gives an empty result.
        /// </summary>
        public IEnumerable<CustomField> ComplementCustomFields(List<CustomField> customFields)
        {
            _logger.LogDebug("Started Complement of Custom Fields");

            var _complementedCustomFields = new List<CustomField>();

            foreach (var customField in customFields)
            {
                _complementedCustomFields.Add(ComplementCustomField(customField));
            }

            _logger.LogDebug("Completed Complement of Custom Fields");
            return _complementedCustomFields;
        }


        /// <summary>
        /// Only File-typed fields change. Each of their values gets its bytes reloaded from the
        /// stored record by CustomValueId and turned into Base64 text. A null CustomValueId makes
        /// .Value throw InvalidOperationException. Stored bytes { 1, 2, 3 } would become "AQID".
        /// </summary>
        private CustomField ComplementCustomField(CustomField customField)
        {
            _logger.LogDebug($"Start Complement of Custom Field, CustomFieldId={customField.CustomFieldId}");

            // Complement the file content
            if (customField.ValueType.CustomFieldTypeId == (int)CustomFieldType.File)
            {
                foreach (var item in customField.CustomValues)
                {
                    item.FileChanged = true;

                    var _curr = _customValueManager.GetCustomValueById(item.CustomValueId.Value);
                    // The Base64 text comes from the stored record, not from the incoming item,
                    // and the raw byte array is then dropped so the value carries the file only as
                    // text.
                    item.FileBase64 = Convert.ToBase64String(_curr.File);
                    item.File = null;
                }
            }

            _logger.LogDebug($"Completed Complement of Custom Field, CustomFieldId={customField.CustomFieldId}");
            return customField;
        }

        #endregion

        #region CustomMetaData
        /// <summary>
        /// Same shape as ComplementCustomFields: a new list of the same instances, each handled by
        /// ComplementCustomMetaData.
        /// </summary>
        public IEnumerable<CustomMetaData> ComplementCustomMetaDatas(List<CustomMetaData> customMetaDatas)
        {
            _logger.LogDebug("Started Complement of Custom Metadata");

            var _complementedCustomMetaDatas = new List<CustomMetaData>();

            foreach (var customMetaData in customMetaDatas)
            {
                _complementedCustomMetaDatas.Add(ComplementCustomMetaData(customMetaData));
            }

            _logger.LogDebug("Completed Complement of Custom Metadata");
            return _complementedCustomMetaDatas;
        }

        /// <summary>
        /// File-typed metadata gets the same Base64 treatment as custom fields. Table-typed
        /// metadata has its whole CustomValues collection replaced with the defaults stored for
        /// that metadata id, discarding whatever values came in. Any other data type is returned
        /// untouched.
        /// </summary>
        private CustomMetaData ComplementCustomMetaData(CustomMetaData customMetaData)
        {
            _logger.LogDebug($"Start Complement of Custom Field, CustomMetaDataId={customMetaData.CustomMetaDataId}");

            // Complement the file content
            if (customMetaData.DataType == CustomMetaDataType.File)
            {
                foreach (var item in customMetaData.CustomValues)
                {
                    item.FileChanged = true;

                    var _curr = _customValueManager.GetCustomValueById(item.CustomValueId.Value);
                    item.FileBase64 = Convert.ToBase64String(_curr.File);
                    item.File = null;
                }
            }
            // Complement the TableValues
            else if (customMetaData.DataType == CustomMetaDataType.Table)
            {
                // The assignment replaces the list rather than merging, and CustomMetaDataId must
                // be set or .Value throws.
                customMetaData.CustomValues = _customValueManager.GetDefaultTableValueByCustomMetaDataId(customMetaData.CustomMetaDataId.Value);
            }

            _logger.LogDebug($"Completed Complement of Custom Field, CustomMetaDataId={customMetaData.CustomMetaDataId}");
            return customMetaData;
        }
        #endregion

        #region LogViews
        /// <summary>
        /// Only MessageViewId is read from each incoming view. The result holds freshly loaded
        /// LogView objects, so the input objects themselves are left as they were.
        /// </summary>
        public List<LogView> ComplementLogViews(List<LogView> logViews)
        {
            _logger.LogDebug("Started Complement of Log Views");

            var _complementedLogViews = new List<LogView>();

            foreach (LogView item in logViews)
            {
                _complementedLogViews.Add(this.ComplementLogView(item.MessageViewId.Value));
            }


            _logger.LogDebug("Completed Complement of Log Views");
            return _complementedLogViews;
        }

        /// <summary>
        /// Loads one log view by id and attaches its active roles, column setup, group-by fields,
        /// systems, message types, services, integrations and log agents. ComplementLogViews calls
        /// it once per view, so the cache is invalidated once for each view.
        /// </summary>
        public LogView ComplementLogView(int logViewId)
        {
            _logger.LogDebug($"Start Complement of Log View, MessageViewId={logViewId}");

            // Invalidating first makes GetById and the later lookups read current data instead of
            // a cached copy of the view.
            this._logViewManager.InvalidateCache();

            var currentLogView = this._logViewManager.GetById(logViewId);

            var roles = _roleManager.GetAllActiveByMessageViewId(logViewId).ToList();

            roles.ForEach(r => r.Users = new List<User>()); // Return empty List so User connection isn't available

            currentLogView.Roles = roles;

            // Only one column property is filled, chosen by the view's mode; any other mode leaves
            // both as GetById returned them.
            if (currentLogView.ShowCustomizedColumns == CustomizedColumsConfigurationType.Customized)
            {
                currentLogView.CustomizedColumns = this._displayFieldManager.GetByMessageViewId(logViewId);
            }
            else if (currentLogView.ShowCustomizedColumns == CustomizedColumsConfigurationType.ConfigurationSet)
            {
                currentLogView.CustomizedColumnsDisplayFieldConfiguration = this._displayFieldConfigurationManager.GetByMessageViewId(logViewId);
            }

            var allEndPoints = this._endPointManager.GetAllActiveByMessageViewId(logViewId).ToList();

            currentLogView.GroupByFields = this._displayFieldManager.GetLogViewGroupBy(logViewId);

            // Systems come through the private NewMethod wrapper, which returns the same
            // active-by-view list the other relations use.
            currentLogView.Systems = NewMethod(logViewId);
            currentLogView.MessageTypes = this._messageTypeManager.GetAllActiveByMessageViewId(logViewId).ToList();
            currentLogView.Services = this._serviceManager.GetAllActiveByMessageViewId(logViewId).ToList();
            currentLogView.Integrations = this._integrationManager.GetAllActiveByMessageViewId(logViewId).ToList();
            currentLogView.LogAgents = this._logAgentManager.GetAllActiveByLogViewId(logViewId).ToList();

            _logger.LogDebug($"Completed Complement of Log View, MessageViewId={logViewId}");
            return currentLogView;

        }

        /// <summary>
        /// Reads the systems active for the given view id and materialises them into a List.
        /// </summary>
        private List<Gallerel.Libraries.Model.Config.System> NewMethod(int logViewId)
        {
            return this._systemManager.GetAllActiveByMessageViewId(logViewId).ToList();
        }


        /// <summary>
        /// Copies the view's integrations into a new list; a null or empty Integrations collection
        /// yields an empty list rather than null.
        /// </summary>
        private List<Integration> CollectAllIntegrations(LogView currentLogView)
        {
            var _integrations = new List<Integration>();

            if (currentLogView.Integrations != null && currentLogView.Integrations.Count > 0)
            {
                foreach (var item in currentLogView.Integrations)
                {
                    _integrations.Add(item);
                }
            }

            return _integrations;
        }
        #endregion

        #region Integrations
        /// <summary>
        /// Strips file payloads from each integration's custom values. The cast back to Integration
        /// holds because CleanupCustomFieldInItem returns the very object it was given.
        /// </summary>
        public IEnumerable<Integration> ComplementIntegrations(List<Integration> integrations)
        {
            _logger.LogDebug("Started Complement of Integrations");

            var _complementedIntegrations = new List<Integration>();

            foreach (var integration in integrations)
            {
                _complementedIntegrations.Add((Integration)CleanupCustomFieldInItem(integration));
            }

            _logger.LogDebug("Completed Complement of Integrations");
            return _complementedIntegrations;
        }
        #endregion

        #region Service
        /// <summary>
        /// For each service, drops its Integrations and Contracts, strips custom-field file
        /// payloads, and clears TransportContracts on its inbound and outbound relations. All steps
        /// act on the same instance, so the order of the two helper calls does not change the
        /// result.
        /// </summary>
        public IEnumerable<Service> ComplementServices(List<Service> services)
        {
            _logger.LogDebug("Started Complement of Services");

            var _complementedServices = new List<Service>();

            foreach (var service in services)
            {

                // Remove "deep" relation that as not needed
                service.Integrations = null;
                service.Contracts = null;

                Service _currentService = (Service)CleanupCustomFieldInItem(service);

                _currentService = CleanupInboundOutboundService(_currentService);

                _complementedServices.Add(_currentService);
            }

            _logger.LogDebug("Completed Complement of Services");
            return _complementedServices;
        }
        #endregion

        #region Transport Contracts
        /// <summary>
        /// Each contract loses its Integrations and its custom-field file payloads; the returned
        /// list holds the same contract objects.
        /// </summary>
        public IEnumerable<Contract> ComplementContracts(List<Contract> contracts)
        {
            _logger.LogDebug("Started Complement of Contracts");

            var _complementedContracts = new List<Contract>();

            foreach (var contract in contracts)
            {
                contract.Integrations = null; // Remove all Integrations so not to much information is EXPORTED.

                var _complementedContract = (Contract)CleanupCustomFieldInItem(contract);
                _complementedContracts.Add(_complementedContract);
            }

            _logger.LogDebug("Completed Complement of Contracts");
            return _complementedContracts;
        }
        #endregion

        #region Message Types
        /// <summary>
        /// Services is nulled after the item is added, which still takes effect because the list
        /// holds the same instance the loop is changing.
        /// </summary>
        public IEnumerable<MessageType> ComplementMessageTypes(List<MessageType> messageTypes)
        {
            _logger.LogDebug("Started Complement of Message Types");

            var _complementedMessageTypes = new List<MessageType>();

            foreach (var messageType in messageTypes)
            {
                _complementedMessageTypes.Add((MessageType)CleanupCustomFieldInItem(messageType));

                // Clear the Services connection...
                messageType.Services = null;
            }

            _logger.LogDebug("Completed Complement of Message Types");
            return _complementedMessageTypes;
        }
        #endregion

        #region Endpoint
        /// <summary>
        /// Besides stripping file payloads and nulling Services, an endpoint that carries a
        /// LogAgent has it swapped for the full agent read by LogAgentId. An endpoint without one
        /// keeps null.
        /// </summary>
        public IEnumerable<EndPoint> ComplementEndPoints(List<EndPoint> endPoints)
        {
            _logger.LogDebug("Started Complement of End Points");

            var _complementedEndPoints = new List<EndPoint>();

            foreach (var endPoint in endPoints)
            {
                _complementedEndPoints.Add((EndPoint)CleanupCustomFieldInItem(endPoint));

                // Clear the Services connection...
                endPoint.Services = null;

                // Read complete LogAgent
                if (endPoint.LogAgent != null)
                {
                    endPoint.LogAgent = this._logAgentManager.GetById(endPoint.LogAgent.LogAgentId.Value);
                }
            }

            _logger.LogDebug("Completed Complement of End Points");
            return _complementedEndPoints;
        }
        #endregion

        #region Systems
        /// <summary>
        /// Each system loses its file payloads, Services and Contracts; as with the other types,
        /// nulling after the Add still affects the returned object.
        /// </summary>
        public IEnumerable<Gallerel.Libraries.Model.Config.System> ComplementSystems(List<Gallerel.Libraries.Model.Config.System> systems)
        {
            _logger.LogDebug("Started Complement of Systems");

            var _complementedSystems = new List<Gallerel.Libraries.Model.Config.System>();

            foreach (var system in systems)
            {
                _complementedSystems.Add((Gallerel.Libraries.Model.Config.System)CleanupCustomFieldInItem(system));

                // Clear the Services connection...
                system.Services = null;
                system.Contracts = null;
            }

            _logger.LogDebug("Completed Complement of Systems");
            return _complementedSystems;
        }
        #endregion


        #region Helper methods

        /// <summary>
        /// Both relation collections must be non-null, otherwise the foreach throws
        /// NullReferenceException. Each relation's TransportContracts is set to null in place.
        /// </summary>
        private Service CleanupInboundOutboundService(Service currentService)
        {
            // Clear InBound Services
            foreach (var item in currentService.ServiceRelationsInbound)
            {
                item.TransportContracts = null;
            }
            // Clear OutBound Services
            foreach (var item in currentService.ServiceRelationsOutbound)
            {
                item.TransportContracts = null;
            }

            return currentService;
        }

        /// <summary>
        /// Nulls File and FileBase64 on every value of every custom field and returns the same
        /// object, which is why callers can cast the result back to their own type. CustomFields
        /// and each CustomValues must be non-null for the loops to run.
        /// </summary>
        private RepositoryItem CleanupCustomFieldInItem(RepositoryItem item)
        {
            foreach (var customField in item.CustomFields)
            {
                foreach (var item_customValue in customField.CustomValues)
                {
                    item_customValue.File = null; // Remove unused heavy content
                    item_customValue.FileBase64 = null; // Remove unused heavy content
                }
            }

            return item;
        }
        #endregion


        #region LogAgent
        /// <summary>
        /// An agent that already has LogStatusCodes is kept as passed in. One with null codes is
        /// replaced by the full agent loaded by LogAgentId. The two checks are mutually exclusive,
        /// so each input adds exactly one entry and order is kept. For example, [A with codes, B
        /// without] becomes [A, freshly loaded B].
        /// </summary>
        public IEnumerable<LogAgent> ComplementLogAgents(List<LogAgent> logAgents)
        {
            _logger.LogDebug("Started Complement of Log Agents");

            var _complementedLogAgents = new List<LogAgent>();

            foreach (var item in logAgents)
            {
                if (item.LogStatusCodes != null) { _complementedLogAgents.Add(item); }

                if (item.LogStatusCodes == null)
                {
                    //Read complete  Log agent from Database
                    _complementedLogAgents.Add(this._logAgentManager.GetById(item.LogAgentId.Value));
                }
            }

            _logger.LogDebug("Completed Complement of Log Agents");
            return _complementedLogAgents;
        }
        #endregion

        #region Articles

        /// <summary>
        /// Mutates and returns the caller's own list rather than a new one. Only Content is copied
        /// from the stored article; every other field stays as it came in.
        /// </summary>
        public IEnumerable<Article> ComplementArticles(List<Article> articles)
        {
            foreach (var article in articles)
            {
                // Get Content
                article.Content = this._articleManager.GetById(article.ArticleId.Value).Content;
            }

            return articles;
        }

        /// <summary>
        /// Returns the same list untouched.
        /// </summary>
        public IEnumerable<ArticleTag> ComplementArticleTag(List<ArticleTag> articleTags)
        {
            // Nothing to do here, all info needed is in the object...
            return articleTags;
        }
        #endregion
    }
}
