namespace Gallerel.Libraries.Models.Generic.AutoFields
{
    using System;

    /// <summary>
    /// Remote configuration class, combining schema (property names, properties, labels etc) and setting (the actual values)
    /// </summary>
    [Serializable]
    public class RemoteConfiguration
    {
        /// <summary>
        /// Gets or sets the model/Schema information.
        /// </summary>
        /// <value>
        /// The schema.
        /// </value>
        public string Schema { get; set; }

        /// <summary>
        /// Gets or sets the settings (actual values).
        /// </summary>
        /// <value>The schema.</value>
        public string Settings { get; set; }
    }
}
