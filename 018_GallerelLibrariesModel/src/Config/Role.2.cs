using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Newtonsoft.Json;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config
{
	/// <inheritdoc />
	/// <seealso cref="T:System.IEquatable`1" />
	/// <seealso cref="T:System.IComparable`1" />
	/// <summary>
	/// Note: Policy can exist for a role without access to any views and vice-versa
	/// </summary>
	[Serializable]
	public class Role : ConfigActiveDeletedItem
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Role" /> class.
		/// </summary>
		public Role()
		{
			// Avoid desactivate.
			IsActive = true;
		}

		public int? RoleId { get; set; }

		[Required]
		public string Name { get; set; }

		public string Description { get; set; }

		public virtual ICollection<User> Users { get; set; }

		public virtual ICollection<ActiveDirectoryGroup> ActiveDirectoryGroups { get; set; }

		public virtual ICollection<Policy> Policies { get; set; }

		public List<Permission> Permissions { get; set; }

		[JsonIgnore]
		public bool IsSystemProperty => RoleId == 0;

        /// <summary>
        /// Gets the role identifier.
        /// </summary>
        /// <returns></returns>
        public override int? GetItemId()
		{
			return RoleId;
		}

		/// <summary>
		/// Gets the type of the configuration item.
		/// </summary>
		/// <returns></returns>
		public override ConfigItemTypes GetConfigItemType()
		{
			return ConfigItemTypes.Role;
		}

		/// <summary>
		/// [NOT USED CURRENTLY] - Support to add specific Message View Ids to a role.
		/// </summary>
		/// <value>
		/// The message view ids.
		/// </value>
		public List<int> MessageViewIds { get; set; }

		/// <summary>
		/// [NOT USED CURRENTLY] - Support to add specific C4 Diagrams Ids to a role.
		/// </summary>
		/// <value>
		/// The C4 diagram set ids.
		/// </value>
		public List<int> C4DiagramSetIds { get; set; }

		/// <summary>
		/// Represents a Role as it would be received from the Portal API (content sent to API for saving)
		/// </summary>
		public abstract class ApiSave_Role : Role
		{
			/// <inheritdoc cref="User" />
			public ICollection<User.Api_User_Ref> Users { get; set; }

			/// <inheritdoc cref="ActiveDirectoryGroup" />
			public ICollection<ActiveDirectoryGroup.Api_ActiveDirectoryGroup_Ref> ActiveDirectoryGroups { get; set; }
		}

        /// <summary>
        /// Represents a Role as it would be sent the Portal API (content read by the API for deleting)
        /// </summary>
        public abstract class Api_Role_Ref
		{
			public int RoleId { get; set; }
		}
	}
}
