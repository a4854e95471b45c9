using Gallerel.Libraries.Plugins.Core.SearchFieldExpressionTypes;
using Newtonsoft.Json.Linq;
using System;

namespace Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContext.Models
{
    /// <summary>
    /// Class SettingsModel_RegExWithCapturingGroups.
    /// </summary>
    [Serializable]
    public class SettingsModel_RegExWithCapturingGroups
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
    }
}
