// ReSharper disable StyleCop.SA1402

namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.ViewModels
{
    using Flurl;
    using Gallerel.Libraries.Contracts.DataContracts;
    using Gallerel.Libraries.Models.Generic.Mustache.ViewModels;
    using System;
    using System.Collections.Generic;
    using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;


    /// <summary>
    /// List Messages Row ViewModel.
    /// </summary>
    public class ListMessagesRowViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether [action delete].
        /// </summary>
        /// <value><c>true</c> if [action delete]; otherwise, <c>false</c>.</value>
        public bool ActionDelete { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [action resubmit].
        /// </summary>
        /// <value><c>true</c> if [action resubmit]; otherwise, <c>false</c>.</value>
        public bool ActionResubmit { get; set; }

        /// <summary>
        /// Gets or sets the correlation identifier.
        /// </summary>
        /// <value>The correlation identifier.</value>
        public string CorrelationId { get; set; }

        /// <summary>
        /// Gets or sets the date time.
        /// </summary>
        /// <value>The date time.</value>
        public DateTime DateTime { get; set; }

        /// <summary>
        /// Gets the expires at.
        /// </summary>
        /// <value>The expires at.</value>
        public string ExpiresAt
        {
            get
            {
                // DateTime takes the clock time as it stands in the offset. The "u" pattern then
                // writes it as yyyy-MM-dd HH:mm:ssZ and does not convert it.
                return this.ExpiresAtUtc.DateTime.ToString("u");
            }
        }

        /// <summary>
        /// Gets the expires at title.
        /// </summary>
        /// <value>The expires at title.</value>
        public string ExpiresAtTitle
        {
            get
            {
                // Uses the current culture's general format, so the tooltip text changes with the
                // thread culture.
                return this.ExpiresAtUtc.DateTime.ToString();
            }
        }

        /// <summary>
        /// Gets or sets the expires at UTC.
        /// </summary>
        /// <value>The expires at UTC.</value>
        public DateTimeOffset ExpiresAtUtc { get; set; }

        /// <summary>
        /// Gets or sets the label.
        /// </summary>
        /// <value>The label.</value>
        public string Label { get; set; }

        /// <summary>
        /// Gets or sets the log text.
        /// </summary>
        /// <value>The log text.</value>
        public string LogText { get; set; }

        /// <summary>
        /// Gets or sets the message identifier.
        /// </summary>
        /// <value>The message identifier.</value>
        public string MessageId { get; set; }

        /// <summary>
        /// Gets the message identifier encoded.
        /// </summary>
        /// <value>The message identifier encoded.</value>
        public string MessageIdEncoded
        {
            get
            {
                // The false argument makes Flurl encode spaces as %20 rather than '+'. A MessageId
                // with a space, such as "a b", becomes "a%20b".
                return Url.Encode(this.MessageId, false);
            }
        }

        /// <summary>
        /// Gets the message identifier json friendly.
        /// </summary>
        /// <value>The message identifier json friendly.</value>
        public string MessageIdJsonFriendly
        {
            get
            {
                // JsonSafe calls Replace on the text, so a null MessageId throws here.
                return JsonSafe(this.MessageId);
            }
        }

        /// <summary>
        /// Gets a value indicating whether [never expires].
        /// </summary>
        /// <value><c>true</c> if [never expires]; otherwise, <c>false</c>.</value>
        public bool NeverExpires
        {
            get
            {
                // A year of 9999 counts as "never expires", as with DateTimeOffset.MaxValue. Any
                // earlier date is treated as a real expiry.
                return this.ExpiresAtUtc.DateTime.Year == 9999;
            }
        }

        /// <summary>
        /// Gets or sets the overtime.
        /// </summary>
        /// <value>The overtime.</value>
        public string Overtime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ListMessagesRowViewModel" /> is persistent.
        /// </summary>
        /// <value><c>true</c> if persistent; otherwise, <c>false</c>.</value>
        public bool Persistent { get; set; }

        /// <summary>
        /// Gets or sets the priority.
        /// </summary>
        /// <value>The priority.</value>
        public int Priority { get; set; }

        /// <summary>
        /// Gets or sets the name of the queue.
        /// </summary>
        /// <value>The name of the queue.</value>
        public string ReplyTo { get; set; }

        /// <summary>
        /// Gets or sets the Message SequenceNumber.
        /// </summary>
        /// <value>The Message SequenceNumber.</value>
        public string SequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the size.
        /// </summary>
        /// <value>The size.</value>
        public string Size { get; set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        /// <value>The state.</value>
        public string State
        {
            get
            {
                // Only Warning, Error and Unavailable get a label. OK and every other status
                // return an empty string.
                if (this.StatusCode == ResourceStatusCode.Warning)
                {
                    return "Warning";
                }

                if (this.StatusCode == ResourceStatusCode.Error)
                {
                    return "Error";
                }

                if (this.StatusCode == ResourceStatusCode.Unavailable)
                {
                    return "Unavailable";
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets or sets the status code.
        /// </summary>
        /// <value>The status code.</value>
        public ResourceStatusCode StatusCode { get; set; }

        /// <summary>
        /// Gets or sets the type.
        /// </summary>
        /// <value>The type.</value>
        public string Type { get; set; }

        /// <summary>
        /// Gets the time.
        /// </summary>
        /// <value>The time.</value>
        public string Time
        {
            get
            {
                // Same "u" pattern as ExpiresAt. No conversion is done, so the value is written
                // with a trailing Z whatever its Kind.
                return this.DateTime.ToString("u");
            }
        }

        /// <summary>
        /// Gets the time UTC.
        /// </summary>
        /// <value>The time UTC.</value>
        public string TimeUTC
        {
            get
            {
                // Despite the name, this uses the current culture's general format and does not
                // convert to UTC.
                return this.DateTime.ToString();
            }
        }

        /// <summary>
        /// Jsons the safe.
        /// </summary>
        /// <param name="text">The text.</param>
        /// <returns>A string safe to use for Json parsing.</returns>
        private static string JsonSafe(string text)
        {
            // The order of these replacements matters. Backslashes are doubled first, so the
            // backslash added before a quote later is not doubled again: a'b becomes a\'b, not
            // a\\'b. "\r\n" is replaced before the lone "\r" and "\n", so one Windows line break
            // becomes one space, not two.
            return text.
                Replace("\\", "\\\\").
                Replace("\r\n", " ").
                Replace("\r", " ").
                Replace("\n", " ").
                Replace("'", "\\'").
                Replace("\"", "&quot;").
                Replace("<", "&lt;").
                Replace(">", "&gt;");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListMessagesRowViewModel"/> class.
        /// </summary>
        public ListMessagesRowViewModel()
        {
        }
    }

    /// <summary>
    /// List Messages ViewModel.
    /// </summary>
    public class ListMessagesViewModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListMessagesViewModel"/> class.
        /// </summary>
        public ListMessagesViewModel()
        {
            // Pagination starts non-null, so templates can read it without a null check.
            this.Pagination = new PaginationViewModel();
        }

        /// <summary>
        /// Gets or sets the accessed time formatted.
        /// </summary>
        /// <value>The accessed time formatted.</value>
        public string AccessedTimeFormatted { get; set; }

        /// <summary>
        /// Gets or sets the accessed time formatted utc.
        /// </summary>
        /// <value>The accessed time formatted utc.</value>
        public string AccessedTimeFormattedUTC { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [action resubmit].
        /// </summary>
        /// <value><c>true</c> if [action resubmit]; otherwise, <c>false</c>.</value>
        public bool ActionResubmit { get; set; }

        /// <summary>
        /// Gets or sets the active100.
        /// </summary>
        /// <value>The active100.</value>
        public string Active100 { get; set; }

        /// <summary>
        /// Gets or sets the active200.
        /// </summary>
        /// <value>The active200.</value>
        public string Active200 { get; set; }

        /// <summary>
        /// Gets or sets the active25.
        /// </summary>
        /// <value>The active25.</value>
        public string Active25 { get; set; }

        /// <summary>
        /// Gets or sets the active50.
        /// </summary>
        /// <value>The active50.</value>
        public string Active50 { get; set; }

        /// <summary>
        /// Gets or sets the active500.
        /// </summary>
        /// <value>The active500.</value>
        public string Active500 { get; set; }

        /// <summary>
        /// Gets or sets the active count.
        /// </summary>
        /// <value>The active count.</value>
        public long ActiveCount { get; set; }

        /// <summary>
        /// Gets or sets the address.
        /// </summary>
        /// <value>The address.</value>
        public string Address { get; set; }

        /// <summary>
        /// Gets or sets the count of the all active messages.
        /// </summary>
        /// <value>The count of the all active messages.</value>
        public long AllActiveMessagesCount { get; set; }

        /// <summary>
        /// Gets or sets the all dlq message count.
        /// </summary>
        /// <value>The all dlq message count.</value>
        public long AllDLCountMessagesCount { get; set; }

        /// <summary>
        /// Gets or sets the count of the all queue messages.
        /// </summary>
        /// <value>The count of the all queue messages.</value>
        public long AllQueueMessagesCount { get; set; }

        /// <summary>
        /// Gets or sets the count of the all scheduled messages.
        /// </summary>
        /// <value>The count of the all scheduled messages.</value>
        public long AllScheduledMessagesCount { get; set; }

        /// <summary>
        /// Gets or sets the count of the subscription all messages.
        /// </summary>
        /// <value>The count of the subscription all messages.</value>
        public long AllSubscriptionMessagesCount { get; set; }

        /// <summary>
        /// Gets or sets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string ApplicationName { get; set; }

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>The name of the category.</value>
        public string CategoryName { get; set; }

        /// <summary>
        /// Gets or sets the changed time formatted.
        /// </summary>
        /// <value>The changed time formatted.</value>
        public string ChangedTimeFormatted { get; set; }

        /// <summary>
        /// Gets or sets the changed time formatted utc.
        /// </summary>
        /// <value>The changed time formatted utc.</value>
        public string ChangedTimeFormattedUTC { get; set; }

        /// <summary>
        /// Gets or sets the created time formatted.
        /// </summary>
        /// <value>The created time formatted.</value>
        public string CreatedTimeFormatted { get; set; }

        /// <summary>
        /// Gets or sets the created time formatted utc.
        /// </summary>
        /// <value>The created time formatted utc.</value>
        public string CreatedTimeFormattedUTC { get; set; }

        /// <summary>
        /// Gets or sets the size of the current.
        /// </summary>
        /// <value>The size of the current.</value>
        public string CurrentSize { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [disable post].
        /// </summary>
        /// <value><c>true</c> if [disable post]; otherwise, <c>false</c>.</value>
        public bool DisablePost { get; set; }

        /// <summary>
        /// Gets or sets the dlq tab active.
        /// </summary>
        /// <value>The dlq tab active.</value>
        public string DLTabActive { get; set; }

        /// <summary>
        /// Gets or sets the dlq count.
        /// </summary>
        /// <value>The dlq count.</value>
        public long DLCount { get; set; }

        /// <summary>
        /// Gets or sets the error percent.
        /// </summary>
        /// <value>The error percent.</value>
        public double ErrorPercent { get; set; }

        /// <summary>
        /// Gets or sets the error limit.
        /// </summary>
        /// <value>The error limit.</value>
        public int ErrorLimit { get; set; }

        /// <summary>
        /// Gets or sets the error quota.
        /// </summary>
        /// <value>The error quota.</value>
        public int ErrorQuota { get; set; }

        /// <summary>
        /// Gets or sets the error time span.
        /// </summary>
        /// <value>The error time span.</value>
        public string ErrorTimeSpan { get; set; }

        /// <summary>
        /// Gets or sets the type of the evaluation.
        /// </summary>
        /// <value>The type of the evaluation.</value>
        public EvaluationType EvaluationType { get; set; }

        /// <summary>
        /// Gets or sets the forward dead lettered messages to.
        /// </summary>
        /// <value>The forward dead lettered messages to.</value>
        public string ForwardDeadLetteredMessagesTo { get; set; }

        /// <summary>
        /// Gets or sets the forward dead lettered messages to title.
        /// </summary>
        /// <value>The forward dead lettered messages to title.</value>
        public string ForwardDeadLetteredMessagesToTitle { get; set; }

        /// <summary>
        /// Gets or sets for forward to.
        /// </summary>
        /// <value>For forward to.</value>
        public string ForwardTo { get; set; }

        /// <summary>
        /// Gets or sets the forward to status.
        /// </summary>
        /// <value>The forward to status.</value>
        public string ForwardToStatus { get; set; }

        /// <summary>
        /// Gets or sets the forward to status icon.
        /// </summary>
        /// <value>The forward to status icon.</value>
        public string ForwardToStatusIcon { get; set; }

        /// <summary>
        /// Gets or sets the forward to title.
        /// </summary>
        /// <value>The forward to title.</value>
        public string ForwardToTitle { get; set; }

        /// <summary>
        /// Gets or sets the fwd dead letter icon.
        /// </summary>
        /// <value>The fwd dead letter icon.</value>
        public string FwdDLQIcon { get; set; }

        /// <summary>
        /// Gets or sets the fwd dead letter status.
        /// </summary>
        /// <value>The fwd dead letter status.</value>
        public string FwdDLQStatus { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance queue.
        /// </summary>
        /// <value><c>true</c> if this instance queue; otherwise, <c>false</c>.</value>
        public bool IsQueue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance system queue.
        /// </summary>
        /// <value><c>true</c> if this instance system queue; otherwise, <c>false</c>.</value>
        public bool IsSystemQueue { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance transactional.
        /// </summary>
        /// <value><c>true</c> if this instance transactional; otherwise, <c>false</c>.</value>
        public bool IsTransactional { get; set; }

        /// <summary>
        /// Gets or sets the value of [is transactional disabled].
        /// </summary>
        /// <value><c>{Disabled}</c> if [is transactional disabled]; otherwise, empty.</value>
        public string IsTransactionalDisabled { get; set; }

        /// <summary>
        /// Gets or sets the status on the Journal (TAB).
        /// </summary>
        /// <value>The status.</value>
        public ResourceStatusCode JournalTabStatus { get; set; }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public string Location { get; set; }

        /// <summary>
        /// Gets or sets the max size in mb.
        /// </summary>
        /// <value>The max size in mb.</value>
        public long MaxSizeInMegaBytes { get; set; }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the message bus tab active.
        /// </summary>
        /// <value>The message bus tab active.</value>
        public string MessageTabActive { get; set; }

        /// <summary>
        /// Gets or sets the status on the Message Queue (TAB).
        /// </summary>
        /// <value>The status.</value>
        public ResourceStatusCode MessageQueueTabStatus { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the namespace.
        /// </summary>
        /// <value>The namespace.</value>
        public string Namespace { get; set; }

        /// <summary>
        /// Gets or sets the pagination.
        /// </summary>
        /// <value>The pagination.</value>
        public PaginationViewModel Pagination { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [requires session].
        /// </summary>
        /// <value><c>true</c> if [requires session]; otherwise, <c>false</c>.</value>
        public bool RequiresSession { get; set; }

        /// <summary>
        /// Gets or sets the scheduled count.
        /// </summary>
        /// <value>The scheduled count.</value>
        public long ScheduledCount { get; set; }

        /// <summary>
        /// Gets or sets the scheduled tab active.
        /// </summary>
        /// <value>The scheduled tab active.</value>
        public string ScheduledTabActive { get; set; }

        /// <summary>
        /// Gets a value indicating whether [scheduled tab is active].
        /// </summary>
        /// <value><c>true</c> if [scheduled tab is active]; otherwise, <c>false</c>.</value>
        public bool ScheduledTabIsActive
        {
            get
            {
                // Ordinal, case-sensitive comparison: "scheduled" does not match.
                return this.Tab == "Scheduled";
            }
        }

        /// <summary>
        /// Gets a value indicating whether [active tab is active].
        /// </summary>
        /// <value><c>true</c> if [active tab is active]; otherwise, <c>false</c>.</value>
        public bool ActiveTabIsActive
        {
            get
            {
                // Ordinal, case-sensitive comparison: "active" does not match.
                return this.Tab == "Active";
            }
        }

        /// <summary>
        /// Gets or sets the name of the server.
        /// </summary>
        /// <value>The name of the server.</value>
        public string ServerName { get; set; }

        /// <summary>
        /// Gets or sets the order.
        /// </summary>
        /// <value>The order.</value>
        public Order Sort { get; set; }

        /// <summary>
        /// Gets the order icon.
        /// </summary>
        /// <value>The order icon.</value>
        public string OrderIcon
        {
            get
            {
                // Only ASC gives the up icon. DESC, and any other value cast into Order, give the
                // down icon.
                if (this.Sort == Order.ASC)
                {
                    return "fa-sort-up";
                }

                return "fa-sort-down";
            }
        }

        /// <summary>
        /// Gets or sets the tab.
        /// </summary>
        /// <value>The tab.</value>
        public string Tab { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [timed out].
        /// </summary>
        /// <value><c>true</c> if [timed out]; otherwise, <c>false</c>.</value>
        public bool TimedOut { get; set; }

        /// <summary>
        /// Gets or sets the time stamp header.
        /// </summary>
        /// <value>The time stamp header.</value>
        public string TimeStampHeader { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [use journal queue].
        /// </summary>
        /// <value><c>true</c> if [use journal queue]; otherwise, <c>false</c>.</value>
        public bool UseJournalQueue { get; set; }

        /// <summary>
        /// Gets or sets the warning limit.
        /// </summary>
        /// <value>The warning limit.</value>
        public int WarningLimit { get; set; }

        /// <summary>
        /// Gets or sets the warning quota.
        /// </summary>
        /// <value>The warning quota.</value>
        public int WarningQuota { get; set; }

        /// <summary>
        /// Gets or sets the warning time span.
        /// </summary>
        /// <value>The warning time span.</value>
        public string WarningTimeSpan { get; set; }
    }
}
