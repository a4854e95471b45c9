/*
 * Obsolete alias of Stylesheet_Data_Comparer; the error flag makes any use fail compilation.
 */
using Gallerel.Libraries.Model.Config.Comparers;
using System;

namespace Gallerel.Libraries.Model.Config {
   [Obsolete("Use Stylesheet_Data_Comparer instead", true)]
   public class StylesheetDataComparer : Stylesheet_Data_Comparer {
   }
}
