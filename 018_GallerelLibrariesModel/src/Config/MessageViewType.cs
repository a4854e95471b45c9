namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// <para>Describes different roles for a <see cref="MessageView">MessageView</see> object.</para>
    /// </summary>
    [Serializable]
    public enum MessageViewType
    {
        /// <summary>
        /// Used when the view is part of a Log instance (e.g., <see cref="Event">Event</see> object).
        /// </summary>
        LogView, 

        /// <summary>
        /// Used when the view is part of an original input message involved with an Error instance (e.g., <see cref="Event">Event</see> object).
        /// </summary>
        ErrorView, 

        /// <summary>
        /// Used when the view is part of an original input message involved with a Monitoring instance (e.g., <see cref="Event">Event</see> object), such as maintained in the MessagePump and shown within a Monitor Alert.
        /// </summary>
        MonitorView,
        Log = LogView,
        Monitor = MonitorView,
        Monitoring = MonitorView
    }
}
