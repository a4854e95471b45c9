/*
 * Link row joining one stylesheet to one message type by id, with the message type name carried
 * along. Its overrides report its own id and item type to the ConfigCreatedChangedItem base.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;

namespace Gallerel.Libraries.Model.Config {
   // Many to Many support.
   public class StylesheetsInMessageTypes : ConfigCreatedChangedItem {
      public int? StylesheetsInMessageTypesId { get; set; }
      public int? StylesheetId { get; set; }
      public int? MessageTypeId { get; set; }
      public string MessageTypeName { get; set; }
      public override ConfigItemTypes GetConfigItemType() {
         return ConfigItemTypes.StylesheetsInMessageTypes;
      }

      public override int? GetItemId() {
         return StylesheetsInMessageTypesId;
      }
   }
}
