namespace Gallerel.Libraries.Models.Generic.File;

// Values are Content-Type in HTTP header

public enum FileFormat // https://en.wikipedia.org/wiki/Media_type
{
	/// <summary>
	/// Order gives RAW 0 and ZIP 1.
	/// </summary>
	RAW, // application/octet-stream
	ZIP,	 // application/zip
	Zip = ZIP,
	GZip,   // application/gzip
	XML,    // application/xml
	Stream  // application/octet-stream, read as a stream
}
