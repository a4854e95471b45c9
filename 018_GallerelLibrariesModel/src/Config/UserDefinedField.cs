/*
 * Definition of a user-defined field with an Xpath, a RegEx, its linked message types and its
 * values. New fields start active.
 */
using Gallerel.Libraries.Model.Log;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class UserDefinedField {
      public UserDefinedField() {
         IsActive = true;
      }

      public int? UserDefinedFieldId { get; set; }

      [Required]
      public string Name { get; set; }

      public string Description { get; set; }
      public string Xpath { get; set; }
      public string RegEx { get; set; }
      public bool IsActive { get; set; }
      public bool IsDeleted { get; set; }
      /// <summary>
      /// Audit fields have internal setters, so only code in this assembly can set them.
      /// </summary>
      public string CreatedBy { get; internal set; }
      public DateTime Created { get; internal set; }
      public string ChangedBy { get; internal set; }
      public DateTime Changed { get; internal set; }
      public IList<MessageType> MessageTypes { get; set; }
      public UserDefinedFieldType UserDefinedFieldType { get; set; }
      /// <summary>
      /// Write-only numeric input for UserDefinedFieldType. Enum.Parse on the digits keeps numbers
      /// with no named member instead of throwing.
      /// </summary>
      public int UserDefinedFieldTypeValue {
         set {
            UserDefinedFieldType = (UserDefinedFieldType)Enum.Parse(typeof(UserDefinedFieldType), value.ToString());
         }
      }
      public IList<UserDefinedFieldValue> UserDefinedFieldValues { get; set; }
   }
}
