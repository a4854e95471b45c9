using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;

using LazyCache;
using Gallerel.Libraries.Common.Cache;

using Gallerel.Libraries.Contracts.ServiceContracts;
using Gallerel.Libraries.Models.Generic.Api.Collection_Json;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes;
using Gallerel.Libraries.Models.Generic.AutoFields.Attributes.Interfaces;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas;

namespace Gallerel.MonitoringAgent.NonEvents
{
    #region AutoFields Helpers

    namespace Helpers
    {
        /// <summary>
        /// Attributes for Web GUI with accordion controls. Works if expression evaluates to true
        /// </summary>
        public class SchemaAccordionAttrIfOnSelect : SchemaAcordion
        {
            public SchemaAccordionAttrIfOnSelect(string property, string name, string select, string selectValue) : base(property, name)
            {
                // The accordion entry carries a show-on-select attribute, so the section's
                // visibility depends on the selected value.
                this.attr = new AttributeShowOnSelect(select, selectValue);
            }

            /// <summary>
            /// Gets or sets the attribute.
            /// Gets instance of a class that sets certain props to true if the select evaluates to true
            /// </summary>
            /// <value>
            /// The attribute.
            /// </value>
            public IAttribute attr { get; set; }
        }

        /// <summary>
        /// Attribute for Web GUI control. Show required fields on list page.
        /// </summary>
        public class AttrShowRequiredOnIndex : AttributeRequired
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AttrShowRequiredOnIndex"/> class.
            /// </summary>
            /// <param name="showOn">The show on.</param>
            public AttrShowRequiredOnIndex(string showOn)
            {
                // The list-page visibility expression is stored as given and is evaluated by the
                // client.
                this.ngShow = showOn;
                // The field is always marked required here, whatever showOn holds; showOn only
                // controls where it is shown.
                base.Required = true;
            }

            /// <summary>
            /// The lower-case name is kept as it stands, since it becomes the client attribute name
            /// when serialized.
            /// </summary>
            public string ngShow { get; set; }
        }

        /// <summary>
        /// Disable the field for editing in the Web GUI control..
        /// </summary>
        public class AttributeDisabled : IAttribute
        {
            /// <summary> Initializes a new instance of the <see cref="AttributeDisabled"/> class. </summary>
            public AttributeDisabled()
            {
                // Every instance starts disabled; the setter is the only way to turn it back on.
                this.ngDisabled = true;
            }

            /// <summary>
            /// The lower-case name is kept as it stands, since it becomes the client attribute name
            /// when serialized.
            /// </summary>
            public bool ngDisabled { get; set; }
        }

        /// <summary>
        /// Attributes for Web GUI Show on select control.
        /// </summary>
        public class AttributeIfOnSelect : IAttribute
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="AttributeIfOnSelect"/> class.
            /// </summary>
            /// <param name="select">The select.</param>
            /// <param name="selectValue">The select value.</param>
            public AttributeIfOnSelect(string select, string selectValue)
            {
                // Builds a client-side expression from the raw arguments, with no quoting. With
                // select "Type" and selectValue "1" this gives "$data.Type == 1"; a string value
                // must arrive already quoted to compare as text.
                this.ngShow = "$data." + select + " == " + selectValue;
                // The same expression drives both visibility and the required flag, so a field is
                // required exactly when it is shown.
                this.ngRequired = this.ngShow;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="AttributeIfOnSelect" /> class.
            /// </summary>
            /// <param name="select">The select.</param>
            /// <param name="selectValue">The select value.</param>
            /// <param name="selectValue2">The select value2.</param>
            public AttributeIfOnSelect(string select, string selectValue, string selectValue2)

            {
                // Two values are joined with "||". With "Type", "1" and "2" this gives "$data.Type
                // == 1 || $data.Type == 2".
                this.ngShow = "$data." + select + " == " + selectValue + " || $data." + select + " == " + selectValue2;
                // Required follows the same two-value condition as visibility.
                this.ngRequired = this.ngShow;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="AttributeIfOnSelect"/> class.
            /// </summary>
            /// <param name="select">The select.</param>
            /// <param name="selectValue">The select value.</param>
            /// <param name="selectValue2">The select value2.</param>
            /// <param name="selectValue3">The select value3.</param>
            public AttributeIfOnSelect(string select, string selectValue, string selectValue2, string selectValue3)
            {
                // Three values are joined the same way, for example "$data.Type == 1 || $data.Type
                // == 2 || $data.Type == 3".
                this.ngShow = "$data." + select + " == " + selectValue + " || $data." + select + " == " + selectValue2 + " || $data." + select + " == " + selectValue3;
                // Required follows the same three-value condition as visibility.
                this.ngRequired = this.ngShow;
            }

            /// <summary>
            /// Gets or sets the ng show.
            /// </summary>
            /// <value>
            /// The ng show.
            /// </value>
            public string ngShow { get; set; }

            /// <summary>
            /// Gets or sets the ng required.
            /// </summary>
            /// <value>
            /// The ng required.
            /// </value>
            public string ngRequired { get; set; }
        }
    }
    #endregion
}

namespace Gallerel.MonitoringAgent.NonEvents.Extensions
{
    /// <summary>
    /// Extension methods on IAppCache, used to drop groups of entries that share a key prefix.
    /// </summary>
    public static class CachingServiceExtension
    {
        /// <summary>
        /// Uses the keys to invalidate the key starting with the filter.
        /// </summary>
        /// <param name="cache">The cache.</param>
        /// <param name="filterStart">The filter start.</param>
        public static void Invalidate(this IAppCache cache, string filterStart)
        {
            // The keys are copied into a list before any removal, so the cache is not changed
            // while its own enumeration is still running. Matching is a plain StartsWith with the
            // current culture and case, so an empty filter matches every key and clears the whole
            // cache.
            foreach (var key in ((KeyedMemoryCacheProvider)cache.CacheProvider).Keys.Where(k => k.StartsWith(filterStart)).ToList())
            {
                // Each matching key is removed one at a time; a key that expires or is removed
                // elsewhere between the snapshot and this call is simply not found.
                cache.Remove(key);
            }
        }
    }
}

namespace Gallerel.MonitoringAgent.NonEvents.Contracts
{
    /// <summary>
    /// Non Events Service Contract.
    /// </summary>
    [ServiceContract]
    public interface INonEventContract : IMonitorAgentService
    {
        #region Ack

        /// <summary>
        /// Ack details.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection Details(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Clear current errors. Set the clear time to NOW. Don't bother about earlier errors.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection Clear(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Clear all failed instances. Sets the ClearTime to the current date.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json collection object.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearAllFailed(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Clears all failed Ack instances that was executed today only. Sets the clear time to the END of this day, so no new errors will come up, unless back in time.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="categoryName">Name of the category.</param>
        /// <param name="applicationName">Name of the application.</param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest)]
        ApiCollection ClearAllFailedToday(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Show ACK instances that has no matching NAK instances with Id.
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ShowMissingAckNaks(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Show ACK instances that has no matching NAK instances with time stamp.
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ShowDelayedAckNaks(string resourceName, string categoryName, string applicationName);

        #endregion

        /// <summary>
        /// Full Interval, details.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection DetailsFullInterval(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Full Interval, edit.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection EditFullInterval(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Full Interval, save.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json,
            ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveFullInterval(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Partial Interval, details.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection DetailsPartialInterval(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Partial Interval, edit.
        /// </summary>.
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection EditPartialInterval(string resourceName, string categoryName, string applicationName);

        /// <summary>
        /// Partial Interval, save.
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <param name="data">
        /// Data.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SavePartialInterval(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Monthly Monitoring Time Window.
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <param name="data">
        /// Data.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection EditMonthlyInterval(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Save the Monthly Monitoring Time Window.
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <param name="data">
        /// Data.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ApiCollection SaveMonthlyInterval(string resourceName, string categoryName, string applicationName, string data);

        /// <summary>
        /// Shows log view from configuration.
        /// </summary>
        /// <param name="resourceName">
        /// Name of the resource.
        /// </param>
        /// <param name="categoryName">
        /// Name of the category.
        /// </param>
        /// <param name="applicationName">
        /// Name of the application.
        /// </param>
        /// <returns>Return a Json object.</returns>
        [OperationContract]
        [WebGet]
        ApiCollection ShowLogView(string resourceName, string categoryName, string applicationName);
    }
}

namespace Gallerel.MonitoringAgent.NonEvents.Models
{
    /// <summary>
    /// Contains general constants
    /// </summary>
    internal static class Constants
    {
        /// <summary>
        /// This text starts with a period and a space, so it is appended directly after a message
        /// that has no final punctuation.
        /// </summary>
        internal const string FURTHER_DETAILS_MSG = ". Please review the diagnostics files for additional information or contact the System Administrator";
        internal const string ERROR_TITLE = "Error";
        internal const string DISABLED = "Disabled";
        internal const string ENABLED = "Enabled";
        internal const string CHECKED = "checked";
        internal const string INVALID_CONFIGURATION = "Invalid configuration";
        internal const string INVALID_DATE = "Invalid date";
        internal const string DESCRIPTION = "Description";
        /// <summary>
        /// This value is used as a name for a setting, so renaming it changes what is matched.
        /// </summary>
        internal const string FULL_INTERVAL_EVALUATION_ENABLED = "FullIntervalEvaluationEnabled";

        #region constants for th userid settings of schemas

        /// <summary>
        /// A client select expression that reads its options from the DayOfWeek values list; the
        /// list name must match the schema values.
        /// </summary>
        internal const string DAY_OF_WEEK_SELECT_EXPRESSION = "item.value as item.label for item in $AutoField.values.DayOfWeek";

        #endregion

        #region Constants for use with Datetime.ToString

        /// <summary>
        /// A fixed date format for DateTime.ToString, giving for example "2020-03-07" whatever the
        /// current culture.
        /// </summary>
        internal const string DATE_FORMAT_YYYY_MM_DD = "yyyy-MM-dd";

        #endregion

        #region Constant variables

        #region Template names

        /// <summary>
        /// Template names are looked up as given, so each must match an existing template name
        /// exactly.
        /// </summary>
        internal const string TEMPLATE_COMMON_SCRIPTS = "_CommonScripts";
        internal const string TEMPLATE_NAVIGATE = "Navigate";
        internal const string TEMPLATE_AGENT = "Agent";
        internal const string TEMPLATE_ACK_NAK_DETAILS = "AckNakDetails";
        internal const string TEMPLATE_FULL_INTERVAL_DETAILS = "FullIntervalDetails";
        internal const string TEMPLATE_FULL_INTERVAL_EDIT = "FullIntervalEdit";
        internal const string TEMPLATE_PARTIAL_INTERVAL_DETAILS = "PartialIntervalDetails";
        internal const string TEMPLATE_PARTIAL_INTERVAL_EDIT = "PartialIntervalEdit";
        internal const string TEMPLATE_MONTHLY_INTERVAL_DETAILS = "MonthlyIntervalDetails";
        internal const string TEMPLATE_MONTHLY_INTERVAL_EDIT = "MonthlyIntervalEdit";
        internal const string TEMPLATE_ACK_NAK_MISSING_EVENTS = "AckNakMissingEvents";
        internal const string TEMPLATE_ACK_NAK_DELAYED_EVENTS = "AckNakDelayedEvents";
        internal const string TEMPLATE_EXCEPTION = "Exception";

        #endregion

        #region Icon names

        /// <summary>
        /// Icon values are CSS class lists placed straight on the element: the icon, its fixed
        /// width and the color.
        /// </summary>
        internal const string ICON_ERROR = "far fa-fw fa-times-circle text-danger";
        internal const string ICON_WARNING = "far fa-fw fa-triangle-exclamation text-warning";
        internal const string ICON_PENDING = "far fa-fw fa-hourglass text-primary";

        #endregion

        #region Action names

        /// <summary>
        /// Action names must stay equal to the operation names of INonEventContract, since they
        /// name the operations to call.
        /// </summary>
        internal const string ACTION_NAME_CLEAR = "Clear";
        internal const string ACTION_NAME_CLEAR_ALL_FAILED = "ClearAllFailed";
        internal const string ACTION_NAME_CLEAR_ALL_FAILED_TODAY = "ClearAllFailedToday";
        internal const string ACTION_NAME_DETAILS = "Details";
        internal const string ACTION_NAME_DETAILS_FULL_INTERVAL = "DetailsFullInterval";
        internal const string ACTION_NAME_DETAILS_PARTIAL_INTERVAL = "DetailsPartialInterval";
        internal const string ACTION_NAME_EDIT_FULL_INTERVAL = "EditFullInterval";
        internal const string ACTION_NAME_EDIT_MONTHLY_INTERVAL = "EditMonthlyInterval";
        internal const string ACTION_NAME_EDIT_PARTIAL_INTERVAL = "EditPartialInterval";
        internal const string ACTION_NAME_SHOW_DELAYED_ACK_NAKS = "ShowDelayedAckNaks";
        internal const string ACTION_NAME_SHOW_LOG_VIEW = "ShowLogView";
        internal const string ACTION_NAME_SHOW_MISSING_ACK_NAKS = "ShowMissingAckNaks";

        #endregion

        #region Action displayNames

        /// <summary>
        /// Display names are the labels the user sees; changing them does not affect which
        /// operation runs.
        /// </summary>
        internal const string ACTION_DISPLAYNAME_CLEAR_STATISTICS = "Clear statistics";
        internal const string ACTION_DISPLAYNAME_CLEAR_THE_ALERT = "Clear the alert";
        internal const string ACTION_DISPLAYNAME_DETAILS = "Details";
        internal const string ACTION_DISPLAYNAME_EDIT = "Edit";
        internal const string ACTION_DISPLAYNAME_IGNORE_FOR_TODAY = "Ignore for today";
        internal const string ACTION_DISPLAYNAME_IGNORE_ERRORS_UNTIL_NEXT_PERIOD = "Ignore errors until next period";
        internal const string ACTION_DISPLAYNAME_IGNORE_PREVIOUS_ERRORS= "Ignore previous errors";
        internal const string ACTION_DISPLAYNAME_SHOW_DELAYED_EVENTS = "Show delayed events";
        internal const string ACTION_DISPLAYNAME_SHOW_LOG_VIEW = "Show Log View";
        internal const string ACTION_DISPLAYNAME_SHOW_MISSING_EVENTS = "Show missing events";

        #endregion

        #region Action descriptions

        /// <summary>
        /// Descriptions are the help texts shown with the actions.
        /// </summary>
        internal const string ACTION_DESCRIPTION_NAVIGATE_TO_LOG_VIEW = "Navigate to the Log View for this configuration";
        internal const string ACTION_DESCRIPTION_SET_CLEAR_TIME_TO_CURRENT = "Set the clear time to the current time. Disable Monitoring of Log Events older than the clear time.";
        internal const string ACTION_DESCRIPTION_SET_CLEAR_TIME_TO_END_OF_TODAY = "Set the clear time to the end of today. Disable Monitoring of Log Events for the remainder of the day.";
        internal const string ACTION_DESCRIPTION_SHOW_RUNTIME_DETAILS = "Show runtime details for the current Agent";
        internal const string ACTION_DESCRIPTION_CLEAR_STATISTICS = "Clear the statistics. This operation also removes the high-water mark (Max duration).";
        internal const string ACTION_DESCRIPTION_SHOW_DETAILS_FULL_INTERVAL = "Show details for the 'Full Interval' configuration.";
        internal const string ACTION_DESCRIPTION_EDIT_THRESHOLDS_FULL_INTERVAL = "Edit thresholds for the 'Full Interval' configuration.";
        internal const string ACTION_DESCRIPTION_SHOW_DETAILS_PARTIAL_INTERVAL = "Show details for the 'Partial Interval' configuration.";
        internal const string ACTION_DESCRIPTION_EDIT_PARTIAL_INTERVAL = "Edit the 'Partial Interval' configuration.";
        internal const string ACTION_DESCRIPTION_SHOW_DETAILS_MONTHLY_INTERVAL = "Show details for the 'Monthly Interval' configuration.";
        internal const string ACTION_DESCRIPTION_EDIT_MONTHLY_INTERVAL = "Edit the 'Monthly Interval' configuration";
        internal const string ACTION_DESCRIPTION_DISABLE_MONITORING_REMAINDER_PERIOD = "Disable Monitoring of Log Events for the remainder of the period.";
        internal const string ACTION_DESCRIPTION_DISPLAY_ACK_NAK_INFO = "Display essential information about this ACK/NAK configuration.";
        internal const string ACTION_DESCRIPTION_SHOW_MISSING_NAKS = "Show a limited list of missing NAKs (ACKs must exist).";
        internal const string ACTION_DESCRIPTION_SHOW_DELAYED_NAKS = "Show a limited list of delayed NAKs for existing ACKs.";
        internal const string ACTION_DESCRIPTION_UPDATE_IGNORE_PREVIOUS_ERRORS = "Update the configuration to ignore previous errors.";

        #endregion
        #endregion
    }

    /// <summary>
    /// Contains constants used "everywhere".
    /// </summary>
    public static class NonEventsCategoryName
    {
        /// <summary>
        /// Category names are compared as text, so spacing and case must stay exactly as written.
        /// </summary>
        public const string NONEVENTS = "Non-Events";
        public const string FULLINTERVAL = "Full Interval";
        public const string PARTIALINTERVAL = "Partial Interval";
        public const string PARTIALINTERVAL_MULTIPLE_DAYS = "Partial Interval - Multiple Days";
        public const string PARTIAL_INTERVAL_SLIDING_WINDOW = "Partial Interval - Sliding Window";
        public const string PARTIAL_INTERVAL_SLIDING_WINDOW_MULTIPLE_DAYS = "Partial Interval - Sliding Window - Multiple Days";
        public const string MONTHLYINTERVAL = "Monthly Interval";
        public const string ACKNAK = "ACK/NAK";
    }
}
