/*
 * Carries one message body for processing as SQL binary data, with its size and fragmentation
 * flag.
 */
using System.Data.SqlTypes;

namespace Gallerel.Libraries.Model.Log.MessageProcessing;

public class BodyToProcess
{
	public int BodyId { get; set; }
	public bool IsFragmented { get; set; }
	public long? Size { get; set; }
	public SqlBinary Body { get; set; }
}
