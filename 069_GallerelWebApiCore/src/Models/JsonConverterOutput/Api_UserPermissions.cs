/*
 * Converts a list of Permission into Api_Permission output items, one per entry, kept in list
 * order.
 */
using Gallerel.Libraries.Model.Config;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.WebAPICore.Models.JsonConverterOutput
{
    public class Api_UserPermissions
    {
        /// <summary>
        /// Create OutPut from Permission
        /// </summary>
        public Api_UserPermissions(List<Permission> value)
        {
            // A null list leaves UserPermissions null, while an empty list gives an empty list.
            if (value != null)
            {
                UserPermissions = value.Select(v => new Api_Permission(v)).ToList();
            }
        }

        /// <summary>
        /// Main Output Object
        /// </summary>
        public List<Api_Permission> UserPermissions { get; private set; }
    }
}
