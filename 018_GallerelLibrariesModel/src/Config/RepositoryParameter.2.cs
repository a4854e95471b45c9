using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represent one Parameter for a specfic Repository.
    /// </summary>
    public class RepositoryParameter : Gallerel.Libraries.Model.Config.Interfaces.Parameter
    {
        /// <summary>
        /// GetField the unique Id of the RepositoryParameterId parameter.
        /// </summary>
        /// <returns></returns>
        public Int32? RepositoryParameterId { get; set; }


        /// <summary>
        /// GetField the unique item id
        /// </summary>
        /// <returns></returns>
        public override Int32? GetItemId()
        {
            // Null until the parameter has been stored.
            return RepositoryParameterId;
        }

        /// <summary>
        /// GetField the ConfigItemTypes.
        /// </summary>
        /// <returns></returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            // Identifies this item as a repository parameter.
            return ConfigItemTypes.RepositoryParameter;
        }
    }
}
