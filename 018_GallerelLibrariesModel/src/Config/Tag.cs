/*
 * Named tag item whose Name is marked Required for DataAnnotations validation. Its overrides
 * report TagId and ConfigItemTypes.Tag to the ConfigActiveDeletedItem base.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.ComponentModel.DataAnnotations;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class Tag : ConfigActiveDeletedItem {
      public int? TagId { get; set; }

      [Required]
      public string Name { get; set; }
   
      public override int? GetItemId() {
         return TagId;
      }

      public override ConfigItemTypes GetConfigItemType() {
         return ConfigItemTypes.Tag;
      }
   }
}
