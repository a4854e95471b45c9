/*
 * Equality comparers for User: an obsolete alias, one that matches accounts by DomainUserName, and
 * one that compares editable data and role sets. Each pairs Equals with a GetHashCode, as hashed
 * collections and LINQ set operations require.
 */
using Gallerel.Libraries.Model.Config.Comparers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallerel.Libraries.Model.Config {
   /// <summary>
   /// The error flag makes any use a compile error; User_Id_Comparer takes its place.
   /// </summary>
   [Obsolete("Use User_Id_Comparer instead", true)]
   public class User_IdComparer : User_Id_Comparer {
   }

   /// <summary>
   /// Compares only DomainUserName, so e.g. descriptions will be overwritten.
   /// </summary>
   public class User_DomainUserNameComparer: IEqualityComparer<User> {
      public bool Equals(User x, User y) {
			if (object.ReferenceEquals(x, y)) {
				return true;
			}

			if (ReferenceEquals(x, null) || ReferenceEquals(y, null)) {
				return false;
			}

			return string.Compare(x.DomainUserName, y.DomainUserName, true)==0;
      }

      public int GetHashCode(User user) {
			return StringComparer.CurrentCultureIgnoreCase.GetHashCode(user.DomainUserName);
		}
	} // class

   public class User_DataComparer : IEqualityComparer<User> {
      /// <summary>
      /// Compares Name, Description and MailAddress case-sensitively, where null equals only null.
      /// Roles are then compared as sets by Role_NameComparer using Except in both directions, so
      /// order and duplicates are ignored. Domain is not compared, and a null role collection
      /// differs from an empty one.
      /// </summary>
      public bool Equals(User x, User y) {
         if (object.ReferenceEquals(x, y)) {
            return true;
         }

         if (x == null || y == null) {
            return false;
         }

         if (string.Compare(x.Name, y.Name, false) != 0) {
            return false;
         }

         if (string.Compare(x.Description, y.Description, false) != 0) {
            return false;
         }

         if (string.Compare(x.MailAddress, y.MailAddress, false) != 0) {
            return false;
         }

         if (y.Roles != null && x.Roles != null) {

            var comparerRoleById = new Role_NameComparer();

            if (x.Roles.Except(y.Roles, comparerRoleById).Count() > 0) {
               return false;
            }
            if (y.Roles.Except(x.Roles, comparerRoleById).Count() > 0) {
               return false;
            }

         } else
         if (x.Roles == null && y.Roles != null) {
            return false;
         } else {
            if (y.Roles == null && x.Roles != null) {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Hashes Name, Description, MailAddress and the distinct role hashes from Role_NameComparer,
      /// combined independently of collection order.
      /// </summary>
      public int GetHashCode(User obj) {
         var stringBuilder = new global::System.Text.StringBuilder();

         stringBuilder.Append($"{obj.Name}{obj.Description ?? string.Empty}{obj.MailAddress ?? string.Empty}");

         if (obj.Roles != null && obj.Roles.Count > 0) {
            var comparerRoleById = new Role_NameComparer();
            stringBuilder.Append(obj.Roles.Select(role => comparerRoleById.GetHashCode(role)).Distinct().Aggregate(0, (hash, next) => hash ^ next));
         }

         return stringBuilder.ToString().GetHashCode();
      }
   }
} // namespace
