/*
 * Carries one message context as SQL binary data, flagged when compressed.
 */
using System.Data.SqlTypes;

namespace Gallerel.Libraries.Model.Log.MessageProcessing;

public class ContextToProcess
{
	public bool IsCompressed { get; set; }
	public SqlBinary Context { get; set; }
}
