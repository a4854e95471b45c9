namespace Gallerel.MonitoringAgent.MessageQueue.Base.Models.Data
{
    /// <summary>
    /// Message Queue Message Property.
    /// </summary>
    public class QueueMessageProperty
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public object Value { get; set; }

        /// <summary>
        /// Gets the type of the data.
        /// </summary>
        /// <value>The type of the data.</value>
        public string DataType
        {
            get
            {
                // A null Value gives a null DataType. Otherwise this is the short runtime type
                // name, such as "Int32".
                return this.Value?.GetType().Name;
            }
        }
    }
}
