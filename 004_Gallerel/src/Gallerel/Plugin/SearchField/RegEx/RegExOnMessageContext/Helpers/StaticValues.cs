using Gallerel.Libraries.Models.Generic.AutoFields.Schemas.Interfaces;
using Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContext.Models;

namespace Gallerel.Plugin.SearchField.RegEx.RegExOnMessageContext.Helpers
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
