/*
 * Wraps one incoming remote action request: it records the calling method's name and the resource,
 * category and application names after ServiceApiBase.StandardUrlEncoded has handled them, then
 * routes the request through an authorization gate, a category check, a configuration lookup and a
 * supplied action delegate. The outcome lives in Response and Status, which the Process overloads
 * and the Cancel, Fail and Succeed helpers set together. Callers assign AcceptedCategory or
 * AcceptedCategories and, where needed, call IsAuthenticated before Process.
 */
using Gallerel.Libraries.Contracts.DataContracts;
using Gallerel.Libraries.Service;
using Gallerel.Libraries.Service.Contracts;
using Gallerel.MonitoringAgent.Database.Helpers;
using Gallerel.MonitoringAgent.Database.Models.Settings.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using log4net;
using Gallerel.MonitoringAgent.Database.Models.Settings;

namespace Gallerel.MonitoringAgent.Database.Models
{
    /// <summary>
    /// Stores the settings given at construction for subclasses to pass on to their actions.
    /// </summary>
    public abstract class RemoteActionExecutionBase<TS>
        where TS : IServiceSettings
    {
        /// <summary>
        /// Static in a generic class, so each closed type gets its own field, all using the same
        /// logger name.
        /// </summary>
        protected static readonly ILog _log = LogManager.GetLogger("Remote Action Execution");


        protected readonly TS _settings;

        public RemoteActionExecutionBase(TS settings)
        {
            _settings = settings;
        }
    }

    /// <summary>
    /// Represents a unit of work when calling incoming setting HTTP REST API requests
    /// </summary>
    public class RemoteActionExecution : RemoteActionExecutionBase<ExtendedServiceSettings>
    {


        /// <summary>
        /// Frame 1 of the new stack trace is the method that called this constructor, so ActionName
        /// holds that caller's method name rather than a passed-in value.
        /// </summary>
        public RemoteActionExecution(ServiceApiBase serviceApiBase, ExtendedServiceSettings settings, string resourceName, string categoryName, string applicationName) : base(settings)
        {
            ActionName = new StackTrace().GetFrame(1).GetMethod().Name;
            ServiceApiBase = serviceApiBase;
            // The three names go by reference so StandardUrlEncoded can replace them; the
            // properties keep whatever values it leaves.
            ServiceApiBase.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            ResourceName = resourceName;
            CategoryName = categoryName;
            ApplicationName = applicationName;
        }

        /// <summary>
        /// Same as the constructor above but also keeps the passed Json text; the other constructor
        /// leaves Json null.
        /// </summary>
        public RemoteActionExecution(ServiceApiBase serviceApiBase, ExtendedServiceSettings settings, string resourceName, string categoryName, string applicationName, string json) : base(settings)
        {
            ActionName = new StackTrace().GetFrame(1).GetMethod().Name;
            ServiceApiBase = serviceApiBase;
            ServiceApiBase.StandardUrlEncoded(ref resourceName, ref categoryName, ref applicationName);
            ResourceName = resourceName;
            CategoryName = categoryName;
            ApplicationName = applicationName;
            Json = json;
        }

        /// <summary>
        /// Return the API instance being used for this request
        /// </summary>
        public ServiceApiBase ServiceApiBase { get; }

        /// <summary>
        /// Name of method in the API
        /// </summary>
        public string ActionName { get; }

        /// <summary>
        /// Who's calling
        /// </summary>
        public string ResourceName { get; }

        /// <summary>
        /// The expected Category the call should be for
        /// </summary>
        public string CategoryName { get; }

        /// <summary>
        /// For reference
        /// </summary>
        public string ApplicationName { get; }


        /// <summary>
        /// Passed data as Json
        /// </summary>
        public string Json { get; }

        /// <summary>
        /// Keep track on Response status
        /// </summary>
        public RemoteActionExecutionStatus Status { get; set; }

        public RemoteActionExecutionResponse Response { get; set; }

        public delegate RemoteActionExecutionResponse RemoteActionExecute(RemoteActionExecution x, ExtendedServiceSettings tSettings);
        /// <summary>
        /// Action run by the first Process overload; it receives this execution, the settings given
        /// to the constructor and the connection produced by GetConfiguration.
        /// </summary>
        public delegate RemoteActionExecutionResponse RemoteActionExecuteConnection(RemoteActionExecution x, ExtendedServiceSettings tSettings, ConnectionBase connection);
        /// <summary>
        /// Resolves the connection for the first Process overload; returning a non-null response
        /// ends processing before the action runs.
        /// </summary>
        public delegate RemoteActionExecutionResponse GetConfiguration(RemoteActionExecution x, out ConnectionBase connection);

        /// <summary>
        /// Callback handed to the edit action so that action can persist a changed settings model.
        /// </summary>
        public delegate void SaveConfiguration(SettingsModel settingsModel);
        public delegate RemoteActionExecutionResponse RemoteActionExecuteEditConnection(
            RemoteActionExecution x, ExtendedServiceSettings tSettings,
            SettingsModel settingsModel, ConnectionBase connection, SaveConfiguration saveConfiguration);
        /// <summary>
        /// Edit counterpart of GetConfiguration, producing both the settings model and the
        /// connection; a non-null return ends processing.
        /// </summary>
        public delegate RemoteActionExecutionResponse EditConfiguration(RemoteActionExecution x, out SettingsModel settingsModel, out ConnectionBase connection);


        public DatabaseCategoryId AcceptedCategory
        {
            set
            {
                // Assigning one category replaces the whole accepted set with a one-element set;
                // there is no getter.
                AcceptedCategories = new HashSet<DatabaseCategoryId>() { value };
            }
        }
        /// <summary>
        /// Process calls Contains on this set once the category resolves, so it must be assigned,
        /// directly or through AcceptedCategory, before Process runs.
        /// </summary>
        public HashSet<DatabaseCategoryId> AcceptedCategories { get; set; }

        public ILog Log
        {
            get { return _log; }
        }

        /// <summary>
        /// Only a false argument changes Status, to Unauthorized; true leaves it as it was. Both
        /// Process overloads then do nothing, so this call belongs before Process.
        /// </summary>
        public void IsAuthenticated(bool isAuthenticated)
        {
            if (!isAuthenticated)
                Status = RemoteActionExecutionStatus.Unauthorized;
        }

        /// <summary>
        /// Cache for DatabaseCategory; stays null while CategoryName has no match.
        /// </summary>
        private DatabaseCategoryId? databaseCategoryId;

        /// <summary>
        /// Convert Category name to DatabaseCategoryId
        /// </summary>
        public DatabaseCategoryId? DatabaseCategory
        {
            get
            {
                // The lookup in CategoriesHelper.Categories is cached only when it succeeds; an
                // unmatched CategoryName returns null and is looked up again on every read.
                if (!databaseCategoryId.HasValue)
                {
                    if (CategoriesHelper.Categories.TryGetValue(CategoryName, out DatabaseCategoryId databaseCategoryIdTemp))
                        databaseCategoryId = databaseCategoryIdTemp;
                    else
                        return null;
                }

                return databaseCategoryId;
            }
        }

        /// <summary>
        /// Runs a connection-based action. When Status is Unauthorized nothing happens and Response
        /// keeps its earlier value, null if never set. Otherwise the category must resolve and be
        /// accepted, getConfiguration supplies the connection, and the action's return value
        /// becomes Response; on success Status is whatever the action left it.
        /// </summary>
        public void Process(RemoteActionExecuteConnection action, GetConfiguration getConfiguration)
        {
            if (Status != RemoteActionExecutionStatus.Unauthorized)
            {
                // Both a resolvable category and membership in the accepted set are needed;
                // failing either goes to the Canceled branch below.
                if (DatabaseCategory != null && AcceptedCategories.Contains((DatabaseCategoryId)DatabaseCategory))
                {
                    var response = getConfiguration(this, out var connection);
                    // A non-null configuration response becomes Response and the action is
                    // skipped, with Status unchanged.
                    if (response != null)
                    {
                        Response = response;
                        return;
                    }

                    try
                    {
                        Response = action(this, _settings, connection);

                    }
                    catch (Exception e)
                    {
                        // An exception from the action becomes Failed status and a response
                        // carrying the same text in Message and in an anonymous ViewModel; unlike
                        // the edit overload, nothing is logged here.
                        var msg = $"Failed to perform action {e.Message}. Resource: {ResourceName}, Category: {CategoryName} Application: {ApplicationName}";

                        Status = RemoteActionExecutionStatus.Failed;
                        Response = new RemoteActionExecutionResponse
                        {
                            Message = msg,
                            ViewModel = new { message = msg },
                        };
                    }
                }
                else
                {
                    // An unknown or unaccepted category sets Canceled and a response whose Message
                    // and ViewModel hold the same text.
                    var msgError = $"The category ({CategoryName}) does not match any of the categories implementing this Action";

                    Status = RemoteActionExecutionStatus.Canceled;

                    Response = new RemoteActionExecutionResponse
                    {
                        Message = msgError,
                        ViewModel = new { message = msgError },
                    };
                }
            }
        }


        /// <summary>
        /// Edit variant with the same Unauthorized and category gates. EditConfiguration yields
        /// both the settings model and the connection, and saveConfiguration goes to the action
        /// unchanged, so the action decides whether to persist. Failures are logged and answered
        /// with CommonTemplateError responses through Fail500 and Cancel500, which set Status to
        /// New rather than Failed or Canceled.
        /// </summary>
        public void Process(RemoteActionExecuteEditConnection action, EditConfiguration getConfiguration, SaveConfiguration saveConfiguration)
        {
            if (Status != RemoteActionExecutionStatus.Unauthorized)
            {

                if (DatabaseCategory != null && AcceptedCategories.Contains((DatabaseCategoryId)DatabaseCategory))
                {
                    // A non-null response from the configuration step becomes Response and ends
                    // the run; Status is left unchanged.
                    var response2 = getConfiguration(this, out SettingsModel settingsModel, out var connection);
                    if (response2 != null)
                    {
                        Response = response2;
                        return;
                    }

                    try
                    {
                        Response = action(this, _settings, settingsModel, connection, saveConfiguration);
                    }
                    catch (Exception e)
                    {
                        var msg = $"Failed to perform action {e.Message}. Resource: {ResourceName}, Category: {CategoryName} Application: {ApplicationName}";
                        Log.Error(msg, e);
                        Fail500(new RemoteActionExecutionResponse.CommonTemplateError("Exception", msg));

                    }

                }
                else
                {
                    // The text names ActionName, the calling method captured in the constructor,
                    // to show which action rejected the category.
                    var msg2 = $"The category ({CategoryName}) did no match the categories allowed for this Action ({ActionName})";
                    Log.Error(msg2);
                    Cancel500(new RemoteActionExecutionResponse.CommonTemplateError("Bad category", msg2));
                }
            }
        }

        /// <summary>
        /// Each helper below sets Status and Response together and returns the same response, so an
        /// action can end with a single statement such as return x.Succeed(response).
        /// </summary>
        internal RemoteActionExecutionResponse Cancel(RemoteActionExecutionResponse response)
        {
            Status = RemoteActionExecutionStatus.Canceled;
            Response = response;
            return response;
        }


        /// <summary>
        /// Cancel500 and Fail500 both set Status to New; that status is the only way they differ
        /// from Cancel and Fail.
        /// </summary>
        internal RemoteActionExecutionResponse Cancel500(RemoteActionExecutionResponse response)
        {
            Status = RemoteActionExecutionStatus.New;
            Response = response;
            return response;
        }

        internal RemoteActionExecutionResponse Fail(RemoteActionExecutionResponse response)
        {
            Status = RemoteActionExecutionStatus.Failed;
            Response = response;
            return response;
        }

        internal RemoteActionExecutionResponse Fail500(RemoteActionExecutionResponse response)
        {
            Status = RemoteActionExecutionStatus.New;
            Response = response;
            return response;
        }

        internal RemoteActionExecutionResponse Succeed(RemoteActionExecutionResponse response)
        {
            Status = RemoteActionExecutionStatus.Succeeded;
            Response = response;
            return response;
        }
    }
}
