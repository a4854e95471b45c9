using Gallerel.Plugin.SearchField.RegEx.RegExWithCapturingGroups.Models;
using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;

namespace Gallerel.Plugin.SearchField.RegEx.RegExWithCapturingGroups.Helpers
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
        public SettingsModel_RegExWithCapturingGroups Default = new()
        {

        };

    }
}
