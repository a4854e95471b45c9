/*
 * Two plain records: a message encoding type paired with a name, and an encoding resolution that
 * holds the chosen type, its source and two optional text values.
 */
namespace Gallerel.Libraries.Model.Config;

public class MessageEncodingInfo
{
	public MessageEncodingType MessageEncodingType { get; set; }

	public string Name { get; set; }
}

public class MessageEncodingResolution
{
	public MessageEncodingType MessageEncodingType { get; set; }

	public MessageEncodingSource Source { get; set; }

	public string InvalidContextValue { get; set; }

	public string UnsupportedXmlDeclarationEncoding { get; set; }
}
