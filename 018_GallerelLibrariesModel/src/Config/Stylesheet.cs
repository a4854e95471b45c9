/*
 * Stylesheet item holding template text with its template type and rendering flags, linked to
 * message types through StylesheetsInMessageTypes rows. New stylesheets start active and
 * ContentIsJson defaults to true. GetItemId reports StylesheetId, which is null until assigned.
 */
using Gallerel.Libraries.Model.Config.Interfaces;
using Gallerel.Libraries.Model.Config.Types;
using System;
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Config {
   [Serializable]
   public class Stylesheet : ConfigActiveDeletedItem {
      public Stylesheet() {
         IsActive = true;
      }

      public int? StylesheetId { get; set; }
      public string Name { get; set; }
      public string Description { get; set; }
      public string Template { get; set; }
      public StylesheetTemplateType TemplateType { get; set; }
      public bool RenderAsHTML { get; set; }
      public bool IsSystem { get; set; }
      public bool ContentIsJson { get; set; } = true;
      public List<StylesheetsInMessageTypes> MessageTypes { get; set; }

      public override ConfigItemTypes GetConfigItemType() {
         return ConfigItemTypes.Stylesheet;
      }

      public override int? GetItemId() {
         return StylesheetId;
      }      
   }
}
