using System;
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.NonEvents
{
    /// <summary>
    /// Class EventGroupListResult.
    /// </summary>
    public class EventGroupListResult
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EventGroupListResult" /> class.
        /// </summary>
        public EventGroupListResult()
        {
            // Only IgnoreDates starts as an empty list, so callers can call Add or enumerate it
            // straight after construction without a null check. Groups, Settings, SearchTimeSpan
            // and the string properties are not set here and stay null until something assigns
            // them, so code reading them must handle null. The public setter can still replace
            // IgnoreDates with null or with another list, so this empty start holds only until the
            // first assignment. The Index carried by each IgnoreDate is never set or checked
            // against its position in the list, so duplicates or gaps are possible unless the code
            // that fills the list prevents them.
            IgnoreDates = new List<IgnoreDate>();
        }
        /// <summary>
        /// Gets or sets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the search time span.
        /// </summary>
        /// <value>The search time span.</value>
        public SearchTimeSpan SearchTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the number of events.
        /// </summary>
        /// <value>The number of events.</value>
        public int NumberOfEvents { get; set; }

        /// <summary>
        /// Gets or sets the name of the search field.
        /// </summary>
        /// <value>The name of the search field.</value>
        public string SearchFieldName { get; set; }

        /// <summary>
        /// Gets or sets the groups.
        /// </summary>
        /// <value>The groups.</value>
        public List<GroupDetails> Groups { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [show end point].
        /// </summary>
        /// <value><c>true</c> if [show end point]; otherwise, <c>false</c>.</value>
        public bool ShowEndPoint { get; set; }
        /// <summary>
        /// Gets or sets the col span.
        /// </summary>
        /// <value>The col span.</value>
        public int ColSpan { get; set; }
        /// <summary>
        /// Gets or sets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public List<object> Settings { get; set; }
        /// <summary>
        /// Gets or sets the log view identifier href query.
        /// </summary>
        /// <value>The log view identifier href query.</value>
        public string LogViewIdHrefQuery { get; set; }
        /// <summary>
        /// Gets or sets the log view identifier href.
        /// </summary>
        /// <value>The log view identifier href.</value>
        public string LogViewIdHref { get; set; }
        /// <summary>
        /// Gets or sets the maximum number of groups.
        /// </summary>
        /// <value>The maximum number of groups.</value>
        public int MaxNumberOfGroups { get; set; }
        /// <summary>
        /// Gets or sets the name of the log view.
        /// </summary>
        /// <value>The name of the log view.</value>
        public string LogViewName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether [show information message].
        /// </summary>
        /// <value><c>true</c> if [show information message]; otherwise, <c>false</c>.</value>
        public bool ShowInfoMessage { get; set; }
        /// <summary>
        /// Gets or sets the clear date time UTC.
        /// </summary>
        /// <value>The clear date time UTC.</value>
        public string ClearDateTimeUTC { get; set; }
        /// <summary>
        /// Gets or sets the grace information.
        /// </summary>
        /// <value>The grace information.</value>
        public string GraceInfo { get; set; }
        /// <summary>
        /// Gets or sets the grace time span.
        /// </summary>
        /// <value>The grace time span.</value>
        public string GraceTimeSpan { get; set; }
        /// <summary>
        /// Gets or sets the ignore dates.
        /// </summary>
        /// <value>The ignore dates.</value>
        public List<IgnoreDate> IgnoreDates { get; set; }
        /// <summary>
        /// Class IgnoreDate.
        /// </summary>
        public class IgnoreDate
        {
            /// <summary>
            /// Gets or sets the index.
            /// </summary>
            /// <value>The index.</value>
            public int Index { get; set; }
            /// <summary>
            /// Gets or sets the date.
            /// </summary>
            /// <value>The date.</value>
            public string Date { get; set; }
        }
    }
}
