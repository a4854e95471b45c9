using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Permissions;
using Gallerel.Libraries.Model.Config.Types;
using Gallerel.Libraries.Model.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config
{
    /// <summary>
    /// Represents a Permission.
    /// </summary>
    public class Permission : ConfigCreatedChangedItem
    {

        /// <summary>
        /// The constructor
        /// </summary>
        public Permission()
        {

        }

        /// <summary>
        /// The Unique PermissionId for the object
        /// </summary>
        public Int32? PermissionId { get; set; }

        /// <summary>
        /// The unique PermissionId of the Parent (only in API calls)
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public Int32? ParentPermissionId { get; set; }

        /// <summary>
        /// The Unique Id of the Role
        /// </summary>
        public Int32? RoleId { get; set; }

        /// <summary>
        /// ReturnType of Object this permission are related to.
        /// </summary>
        public PermissionObjectTypes ObjectType { get; set; }

        /// <summary>
        /// The Unique Id for the object
        /// </summary>
        public Int32? ObjectId { get; set; }

        /// <summary>
        /// The Actual Object (expanded based on permission config)
        /// </summary>
        public object? Object { get; set; }

        /// <summary>
        /// Describes if this permission allow global permissions for a specific <see cref="ObjectType"/> type.
        /// </summary>
        public bool CanHaveGlobalPermission
        {
            // Reads the enum attribute each time, so it changes with ObjectType.
            get
            {
                // True when ObjectType's attribute lists at least one global parent type.
                return this.GlobalPermissions.Count > 0;
            }
        }

        /// <summary>
        /// Describes USER GlobalObjectTypes that are allowed as Global parent.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<PermissionObjectTypes> GlobalPermissions
        {
            get
            {
                // Looks up the PermissionCanHaveGlobal attribute on the current ObjectType value.
                var _attribute = Enums.GetAttributeOfType<PermissionCanHaveGlobal>(this.ObjectType);
                if (_attribute == null)
                {
                    // A missing attribute means no global parents and gives an empty list, never
                    // null.
                    return new List<PermissionObjectTypes>();
                }

                if (_attribute.GlobalObjectTypes.Length == 0)
                {
                    return new List<PermissionObjectTypes>();
                }

                // Returns a new list each call, so changing it has no effect on the permission.
                return _attribute.GlobalObjectTypes.ToList();
            }
        }

        /// <summary>
        /// Describes if this permission allow child permission on a parent objects.
        /// </summary>
        public bool CanHaveChildPermission
        {
            get
            {
                return this.ChildPermissions.Count > 0;
            }
        }

        /// <summary>
        /// Describes USER ChildrenObjectTypes that are allowed as Child parent.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public List<PermissionObjectTypes> ChildPermissions
        {
            get
            {
                // Looks up the PermissionChildren attribute on the current ObjectType value.
                var _attribute = Enums.GetAttributeOfType<PermissionChildren>(this.ObjectType);
                if (_attribute == null)
                {
                    // A missing attribute gives an empty list, never null.
                    return new List<PermissionObjectTypes>();
                }

                if (_attribute.ChildrenObjectTypes.Length == 0)
                {
                    return new List<PermissionObjectTypes>();
                }

                // A new list on every call; callers' changes are not kept.
                return _attribute.ChildrenObjectTypes.ToList();
            }
        }

        /// <summary>
        /// Represents one or more child custom Permissions.
        /// </summary>
        public List<Permission> Permissions { get; set; }

        /// <summary>
        /// Describes current permission state.
        /// </summary>
        public bool Permitted { get; set; }

        /// <summary>
        /// True when a role denies this object (not merely no permission row).
        /// </summary>
        public bool DeniedByRole { get; set; }

        /// <summary>
        /// The effective permission node for an object: permitted only when the parent is permitted and the rows permit it.
        /// </summary>
        public static Permission Effective(List<Permission> permissions, PermissionObjectTypes objectType, bool parentPermitted, int? objectId = null)
        {
            var _state = ResolvePermitted(permissions, objectType, objectId);
            return new Permission { ObjectType = objectType, ObjectId = objectId, Permitted = parentPermitted && _state == true, DeniedByRole = _state == false };
        }

        /// <summary>
        /// Gets the unique item identifier for this configuration item.
        /// </summary>
        /// <returns>
        /// The unique item identifier for this configuration item.
        /// </returns>
        public override Int32? GetItemId()
        {
            return this.PermissionId;
        }

        /// <summary>
        /// Gets the ConfigItemTypes of this item.
        /// </summary>
        /// <returns>
        /// The ConfigItemTypes of this item.
        /// </returns>
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.Permission;
        }

        /// <summary>
        /// Checks if a user is permitted to a object.
        /// </summary>
        /// <param name="permissions">A list of all user permissions by id or global.</param>
        /// <param name="objectType">The object to check for permissions in regards to.</param>
        /// <param name="objectId">Component Unique Id.</param>
        /// <returns></returns>
        public static bool IsPermitted(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null)
        {
            // No matching permission, the null case, counts as denied.
            var _state = ResolvePermitted(permissions, objectType, objectId);
            return _state ?? false;
        }

        /// <summary>
        /// Checks what state a user are have in regards to a permission object.
        /// </summary>
        /// <param name="permissions">A list of all user permissions by id or global.</param>
        /// <param name="objectType">The object to check for permissions in regards to.</param>
        /// <param name="objectId">Component Unique Id.</param>
        /// <returns>negative is represented as false, no permissions is represented as null.</returns>
        public static bool? ResolvePermitted(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId = null)
        {
            // A null list means no permission data and gives null, not false.
            if (permissions == null)
            {
                return null;
            }

            var _hasDirectPermission = IsPermittedRecursive(permissions, objectType, objectId);
            return _hasDirectPermission;
        }

        /// <summary>
        /// Walks the whole tree: any matching false at any depth wins, and otherwise the last true
        /// found is kept.
        /// </summary>
        private static bool? IsPermittedRecursive(List<Permission> permissions, PermissionObjectTypes objectType, int? objectId)
        {
            bool? _currentState = null;

            if (permissions != null)
            {
                if (objectId.HasValue)
                {
                    // A null ObjectId matches every id of that type; ordering by Permitted puts
                    // false before true, so a deny wins over an allow.
                    var _permission = permissions.Where(p => p.ObjectType == objectType && (p.ObjectId == objectId || p.ObjectId == null)).OrderBy(p => p.Permitted).FirstOrDefault();

                    if (_permission != null)
                    {
                        _currentState = _permission.Permitted;
                    }
                }
                else
                {
                    // Without an id, any permission of this type counts, with a deny taking
                    // precedence.
                    var _permission = permissions.Where(p => p.ObjectType == objectType).OrderBy(p => p.Permitted).FirstOrDefault();

                    if (_permission != null)
                    {
                        _currentState = _permission.Permitted;
                    }
                }

                if (_currentState.HasValue)
                {
                    // Negative value is stronger. Return
                    if (_currentState == false)
                    {
                        // A deny at this level stops the walk before any child is read.
                        return false;
                    }
                }


                // Every entry's children are searched, whether or not the entry matched.
                foreach (var _permission in permissions)
                {
                    // A null child list comes back null and does not change the state.
                    var _newState = IsPermittedRecursive(_permission.Permissions, objectType, objectId);
                    if (_newState.HasValue)
                    {
                        // Negative value is stronger. Return
                        if (_newState == false)
                        {
                            return false;
                        }
                        // A true from a child replaces the state of this level; a null leaves it
                        // unchanged.
                        _currentState = _newState;
                    }
                }
            }

            return _currentState;
        }
    }
}
