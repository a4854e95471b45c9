namespace Gallerel.MonitoringAgent.MessageQueue.ServiceBus.Models.Settings
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using Gallerel.Libraries.Azure.Models.ServiceBus.Namespaces;
    using Gallerel.Libraries.Azure.Models.ServiceBus.ServiceBusPolicies;
    using Newtonsoft.Json;

    /// <summary>
    /// Class ResourceGroupSettings.
    /// </summary>
    public class ResourceGroupSettings
    {
        /// <summary>
        /// The namespaces
        /// </summary>
        // ReSharper disable once NotAccessedField.Local
        [JsonIgnore]
        private List<Namespace> namespaces;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceGroupSettings"/> class.
        /// </summary>
        public ResourceGroupSettings()
        {
            // Starts enabled with an empty policy list; policies and namespaces are excluded from
            // JSON.
            this.ServiceBusPolicies = new List<ServiceBusPolicy>();
            this.Enabled = true;
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ResourceGroupSettings"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        public bool Enabled { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the service bus policies.
        /// </summary>
        /// <value>The service bus policies.</value>
        [JsonIgnore]
        public List<ServiceBusPolicy> ServiceBusPolicies { get; set; }

        /// <summary>
        /// Gets or sets the namespaces.
        /// </summary>
        /// <value>The namespaces.</value>
        [JsonIgnore]
        public List<Namespace> Namespaces
        {
            get
            {
                // Blocks the caller, polling every 25 ms until another thread assigns the
                // namespaces or 120 seconds pass.
                var stopwatch = new Stopwatch(); // Stops working after 120 seconds 
                stopwatch.Start();

                while (this.namespaces == null)
                {
                    if (this.namespaces != null)
                    {
                        break;
                    }

                    // Past 120 seconds with nothing assigned, the wait ends with an exception
                    // instead of hanging.
                    if (stopwatch.Elapsed.TotalSeconds > 120)
                    {
                        throw new System.Exception("Timeout while waiting for the internal namespaces, waited for more than 120 seconds");
                    }

                    Thread.Sleep(25);
                }

                return this.namespaces;
            }

            // Assigning null makes later reads wait again.
            set => this.namespaces = value;
        }
    }
}
