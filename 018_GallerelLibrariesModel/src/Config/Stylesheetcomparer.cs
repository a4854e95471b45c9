/*
 * Obsolete alias of Stylesheet_Id_Comparer; the error flag makes any use fail compilation.
 */
using Gallerel.Libraries.Model.Config.Comparers;
using System;

namespace Gallerel.Libraries.Model.Config {
   [Obsolete("Use Stylesheet_Id_Comparer instead", true)]
   public class StylesheetComparer: Stylesheet_Id_Comparer {
   }
}
