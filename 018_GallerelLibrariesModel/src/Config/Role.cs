/*
 * Defines a role with name, description, users, Active Directory groups, policies and
 * per-repository permissions, plus message view and C4 diagram set ids. Nested abstract types
 * shape the API: ApiSave_Role extends Role with reference collections for saving, and Api_Role_Ref
 * carries only RoleId. A new role starts active, and a RoleId of 0 makes IsSystemProperty true.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class Role : ConfigActiveDeletedItem
    {
        #region Api

        public abstract class ApiSave_Role : Role
        {
            /// <summary>
            /// Same name as Role.Users but a different type, so on ApiSave_Role this hides the
            /// inherited collection and holds only user references.
            /// </summary>
            public ICollection<User.Api_User_Ref> Users { get; set; }
            public ICollection<ActiveDirectoryGroup.Api_ActiveDirectoryGroup_Ref> ActiveDirectoryGroups { get; set; }
        }

        public abstract class Api_Role_Ref
        {
            public int RoleId { get; set; }
        }

        #endregion

        public Role()
        {
            this.IsActive = true;
        }


        public int? RoleId { get; set; }

        [Required]
        public string Name { get; set; }

        public string Description { get; set; }

        public virtual ICollection<User> Users { get; set; }
        public virtual ICollection<ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }
        public virtual ICollection<Policy> Policies { get; set; }

        /// <summary>
        /// Permissions for this Role on the different Repository-objects.
        /// </summary>
        public List<Permission> Permissions { get; set; }

        /// <summary>
        /// Using context for a correct comparer. Not to be used in this context.
        /// </summary>
        [JsonIgnore]
        public bool IsSystemProperty => RoleId == 0;

        public override int? GetItemId()
        {
            return this.RoleId;
        }

        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Role;
        }

        public List<int> MessageViewIds { get; set; }

        public List<int> C4DiagramSetIds { get; set; }
    }
}
