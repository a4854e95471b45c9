using Newtonsoft.Json.Linq;
using System;


namespace Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContextWithCapturingGroups.Models
{
    /// <summary>
    /// Class SettingsModel_RegExOnMessageContextWithCapturingGroups.
    /// </summary>
    [Serializable]
    public class SettingsModel_RegExOnMessageContextWithCapturingGroups
    {
        /// <summary>
        /// Gets or sets the key.
        /// </summary>
        /// <value>The key.</value>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets the reg ex.
        /// </summary>
        /// <value>The reg ex.</value>
        public string RegEx { get; set; }

        /// <summary>
        /// Gets or sets the reg ex groups.
        /// </summary>
        /// <value>The reg ex groups.</value>
        public string RegExGroups { get; set; }

        /// <summary>
        /// Gets or sets the reg ex global.
        /// </summary>
        /// <value>The reg ex global.</value>
        public bool RegExGlobal { get; set; }

        /// <summary>
        /// Gets or sets the reg ex multi line.
        /// </summary>
        /// <value>The reg ex multi line.</value>
        public bool RegExMultiLine { get; set; }
    }
}
