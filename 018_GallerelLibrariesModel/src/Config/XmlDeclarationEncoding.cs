/*
 * Encoding read from an XML declaration: a known MessageEncodingType or an unsupported name; None
 * leaves both unset.
 */
namespace Gallerel.Libraries.Model.Config {
   public class XmlDeclarationEncoding {

      public static readonly XmlDeclarationEncoding None = new XmlDeclarationEncoding();

      public MessageEncodingType? MessageEncodingType { get; set; }
      public string UnsupportedName { get; set; }
   }
}
