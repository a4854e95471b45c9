using Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContextWithCapturingGroups.Models;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContextWithCapturingGroups.Helpers
{
    /// <summary>
    /// Class StaticValues.
    /// Implements the <see cref="Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues" />
    /// </summary>
    /// <seealso cref="Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces.IValues" />
    public class StaticValues : IValues
    {       

        /// <summary>
        /// The default
        /// </summary>
        public SettingsModel_RegExOnMessageContextWithCapturingGroups Default = new()
        {

        };

    }
}
