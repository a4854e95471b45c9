/*
 * User account model whose identity is a domain plus a name, exposed as one DomainUserName string.
 * That string takes either NetBIOS form (DOMAIN\name) or name@domain form, and IsDomainNetBIOS
 * decides which. ParseDomainUserName splits incoming strings with a shared compiled regex, and the
 * setter writes Domain and Name back. CacheKey builds a key from the sorted role ids, prefixed by
 * an assigned key or by UserId.
 */
using Gallerel.Libraries.Model.Config.Extensions;
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.RegularExpressions;
using System.Linq;
using Newtonsoft.Json;

namespace Gallerel.Libraries.Model.Config {
	[Serializable]
	public class User : ConfigActiveDeletedItem {
		public User() {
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

      /// <summary>
      /// Holds the IsDomainNetBIOS result; the DomainUserName getter and setter refresh it from the
      /// current Domain.
      /// </summary>
      private bool? userNameIsNetBIOS = null;

      /// <summary>
      /// Newtonsoft.Json skips this field; within this class it only affects CacheKey.
      /// </summary>
      [JsonIgnore]
      public bool IsIframeUser = false;

      // Lazy load
      public virtual ICollection<Role> Roles { get; set; }

      /// <summary>
      /// Null, a single dot or any name without a dot counts as NetBIOS: "CORP" gives true and
      /// "corp.example" gives false.
      /// </summary>
      public static bool IsDomainNetBIOS(string domain) {
         if (domain == null || (domain.Length == 1 && domain.Equals("."))) {
            return true;
         }

         return domain.Contains(".") ? false : true;
      }

      static readonly Regex regex = new Regex(@"^(?:(?<domain>[^\\@]+)\\(?<username>[^\\@]+)|(?<username>[^\\@]+)@(?<domain>[^\\@]+))$", RegexOptions.Compiled);

      public static bool ParseDomainUserName(string domainUserName, out string domain, out string username) {
         domain = null;
         username = null;

         var match = regex.Match(domainUserName);

         if (match.Success) {
            domain = match.Groups["domain"].Value;
            username = match.Groups["username"].Value;

            return true;
         }

         return false;
      }

      void DetermineDomainType() {
         userNameIsNetBIOS = IsDomainNetBIOS(this.Domain);
      }

      [Required]
      public virtual string DomainUserName {
         get {
            if (this.Domain == null) {
               return Name;
            }

            DetermineDomainType();

            return userNameIsNetBIOS.Value ? (this.Domain + "\\" + Name) : (Name + "@" + this.Domain);
         }
         set {
            if (value != null) {
               string parsedDomain;
               string parsedUsername;

               if (ParseDomainUserName(value, out parsedDomain, out parsedUsername)) {
                  Domain = parsedDomain;
                  Name = parsedUsername;
                  DetermineDomainType();
               }
            }
         }
      }

      string _cacheKey = null;

      /// <summary>
      /// Must be set to be accurate to be useful between systems.
      /// </summary>
      public string CacheKey {
         get {
            var sortedRoles = Roles?.GetUniqueItemIds().OrderBy(id => id);

            var roleIds = sortedRoles ?? Enumerable.Empty<int>();

            var cacheKey = "roles:" + string.Join(",", roleIds);

            if (!string.IsNullOrEmpty(_cacheKey)) {
               cacheKey = _cacheKey + "|" + cacheKey;
            } else if (this.UserId.HasValue) {
               cacheKey = $"{this.UserId}|{cacheKey}";
            }

            if (IsIframeUser) {
               cacheKey += "_iframeuser";
            }

            return cacheKey;
         }
         set { _cacheKey = value; }
      }

      public abstract class Api_User_Ref {
         public int UserId { get; set; }
      }

      /// <summary>
      /// Its Roles hides the inherited Roles with a collection of Role.Api_Role_Ref.
      /// </summary>
      public abstract class ApiSave_User : User {
         public ICollection<Role.Api_Role_Ref> Roles { get; set; }
      }

      public override int? GetItemId() {
			return UserId;
		}

      public override ConfigItemTypes GetConfigItemType() {
			return ConfigItemTypes.User;
      }
   } // class
} // namespace
