/*
 * Models a configuration user identified by a domain and an account name, and adds equality
 * comparers for user collections. DomainUserName joins Domain and Name with "@" when the domain
 * contains a dot and with a backslash when it is NetBIOS-style. Its setter splits either form back
 * apart through the shared regex. CacheKey falls back to the numeric UserId and appends a suffix
 * for iframe users. User_DomainUserNameComparer matches users by the combined name ignoring case,
 * while User_DataComparer compares name, description, mail address and role names with case taken
 * into account.
 */
using System.ComponentModel.DataAnnotations;
using Gallerel.Libraries.Model.Config.Comparers;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Gallerel.Libraries.Model.Config
{
    [Serializable]
    public class User : ConfigActiveDeletedItem
    {
        /// <summary>
        /// Abstract user shape whose Roles property hides the inherited collection with role
        /// references in place of full Role objects.
        /// </summary>
        public abstract class ApiSave_User : User
        {
            public ICollection<Role.Api_Role_Ref>  Roles { get; set; }

        }
        /// <summary>
        /// Abstract reference carrying only a non-nullable user id; unlike User it does not derive
        /// from the config item base class.
        /// </summary>
        public abstract class Api_User_Ref
        {
            public int UserId { get; set; }

        }

        /// <summary>
        /// Cached result of IsDomainNetBIOS for the current Domain; it stays null until
        /// DomainUserName is read with a domain set or is successfully assigned.
        /// </summary>
        private bool? userNameIsNetBIOS;

        /// <summary>
        /// //User is fake and created by IFrame
        /// </summary>

        [JsonIgnore]
        public bool IsIframeUser = false;

        /// <summary>
        /// New users start active.
        /// </summary>
        public User()
        { 
            IsActive = true;
        }

        public int? UserId { get; set; }

        [Required]
        [StringLength(256)]
        public string Domain { get; set; }

        [Required]
        [StringLength(256)]
        public string Name { get; set; }

        public string Description { get; set; }

        public string MailAddress { get; set; }
      

        public virtual ICollection<Role> Roles { get; set; }

        /// <summary>
        /// Treats null and a lone "." as NetBIOS, and otherwise any domain without a dot; for
        /// example "CORP" gives true and "corp.local" gives false.
        /// </summary>
        public static bool IsDomainNetBIOS(string domain)
        {
            if (domain == null || (domain.Length == 1 && domain.Equals(".") == true))
                return true;

            return !domain.Contains(".");
        }

        /// <summary>
        /// Pattern to use with Regex parsing of "Domain@User" and "Domain\User" string. 
        /// </summary>
        private static readonly Regex regex = new Regex(
            pattern: @"^(?:(?<domain>[^\\@]+)\\(?<username>[^\\@]+)|(?<username>[^\\@]+)@(?<domain>[^\\@]+))$",
            options: RegexOptions.Compiled);

        /// <summary>
        /// Tries to parse the provided DomainUserName using the correct separator. Supports BackSlashSeparator, "\" and "@".
        /// NOTE* Does NOT set the userNameIsNetBIOS!!
        /// </summary>
        /// <param name="domainUserName"></param>
        /// <param name="domain"></param>
        /// <param name="username"></param>
        /// <returns>True is parsing succeeded</returns>
        public static bool ParseDomainUserName(string domainUserName, out string domain, out string username)
        {
            domain = null; username = null;

            // Check with Regex.
            var match = regex.Match(domainUserName);

            if (match.Success)
            {
                domain = match.Groups["domain"].Value;
                username = match.Groups["username"].Value;

                return true;
            }

            return false;
        }

        private void DetermineDomainType()
        {
            this.userNameIsNetBIOS = User.IsDomainNetBIOS(this.Domain);
        }

        [Required]
        public virtual string DomainUserName
        {
            get
            {
                // Without a domain the bare Name is returned and the cached flag keeps its
                // previous value.
                if (this.Domain == null)
                    return this.Name;

                //Determine from the current domain.
                DetermineDomainType();

                //No backslash. "Samaccountname"@Domain.
                if (this.userNameIsNetBIOS == false)
                { 
                    return this.Name + "@" + this.Domain;
                }
   

                //Backslash. "Domain"\Samaccountname
                return this.Domain + "\\" + this.Name;

            }
            set
            {
                // Null is ignored, and a value that fails to parse leaves Domain and Name
                // unchanged instead of throwing.
                if (value == null) return;

                string domain, username;

                if (ParseDomainUserName(value, out domain, out username))
                {
                    this.Domain = domain;
                    this.Name = username;

                    DetermineDomainType();
                }
            }
        }

        private string _cacheKey;
        public string CacheKey
        {
            get
            {
                // The iframe suffix is added to both the explicit key and the id-based key, so the
                // same user gets distinct keys for iframe and normal use.
                var iframeIdentifier = this.IsIframeUser==true ? "_iframeuser" : String.Empty;

                if (this._cacheKey == null)
                {
                    // With no explicit key, UserId 42 becomes "42" or "42_iframeuser". If UserId
                    // is also null, execution falls through and returns only the suffix, because a
                    // null string concatenates as empty.
                    if (this.UserId.HasValue)
                        return this.UserId.Value.ToString() + iframeIdentifier;
                }

                return this._cacheKey + iframeIdentifier;
            }
            set
            {
                this._cacheKey = value;
            }
        }

        /// <summary>
        /// Unsaved users report a null item id.
        /// </summary>
        public override int? GetItemId()
        {
            return this.UserId;
        }
        public override ConfigItemTypes GetConfigItemType()
        {
            return ConfigItemTypes.User;
        }

    }

    /// <summary>
    /// Marked obsolete with the error flag, so any use fails to compile; it adds nothing to
    /// User_Id_Comparer.
    /// </summary>
    [Obsolete("Use User_Id_Comparer instead", true)]
    public class User_IdComparer : User_Id_Comparer
    { 
        
    }

    public class User_DomainUserNameComparer : IEqualityComparer<User>
    {
        public bool Equals(User x, User y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;


            // Compares the composed names with case ignored under the current culture, so
            // "CORP\JDoe" equals "corp\jdoe"; users without a Domain compare by Name alone.
            return string.Compare(x.DomainUserName, y.DomainUserName,true) == 0;
        }

        public int GetHashCode(User user)
        {
           return StringComparer.CurrentCultureIgnoreCase.GetHashCode(user.DomainUserName);
        }
    }


    /// <summary>
    /// Compares editable user data, not identity: Domain and UserId are never checked.
    /// </summary>
    public class User_DataComparer : IEqualityComparer<User>
    {
        public bool Equals(User x, User y)
        {
            //Check whether the compared objects reference the same data.
            if (ReferenceEquals(x, y))
                return true;

            //Check whether any of the compared objects is null.
            if (x is null || y is null)
                return false;


            // These comparisons are case-sensitive and culture-aware, and a null equals only
            // another null.
            if (string.Compare(x.Name,y.Name,false) !=0)
                return false;
            
            if (string.Compare(x.Description,y.Description,false) != 0)
                return false;
            
            if (string.Compare(x.MailAddress,y.MailAddress,false) != 0)
                return false;

            if (y.Roles != null && x.Roles != null)
            {
                //Check collection
                Role_NameComparer roleNameComparer = new Role_NameComparer();

                // Set differences in both directions by role name, so order and duplicates do not
                // matter: {A,B} equals {B,A,A}.
                var differences1 = x.Roles.Except(y.Roles, roleNameComparer);
                var differences2 = y.Roles.Except(x.Roles, roleNameComparer);

                if (differences1.Count() > 0 || differences2.Count() > 0)
                    return false;
            }
            else
            {

                // A null role collection differs even from an empty one, while two nulls are
                // equal.
                if (x.Roles == null && y.Roles!=null)
                    return false;
                if (y.Roles == null && x.Roles!=null)
                    return false;
            }

            return true;
        }

        public int GetHashCode(User obj)
        {
            StringBuilder sb = new StringBuilder();

            // The fields are concatenated without separators, so "ab"+"c" and "a"+"bc" hash alike,
            // which a hash may allow.
            sb.Append($"{obj.Name}{obj.Description ?? String.Empty}{obj.MailAddress ?? String.Empty}");

            int rolesHash = 0;
            if (obj.Roles != null && obj.Roles.Count > 0)
            {
                Role_NameComparer roleNameComparer = new Role_NameComparer();
                // Roles are de-duplicated by name and XORed, which keeps the hash independent of
                // order and duplicates as Equals is; a null or empty collection contributes 0.
                foreach (var item in obj.Roles.Distinct(roleNameComparer))
                {
                    rolesHash ^= roleNameComparer.GetHashCode(item);
                }
            }

            return sb.ToString().GetHashCode() ^ rolesHash;
        }
    }


}
