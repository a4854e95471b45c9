/*
 * A value for one user-defined field on one message detail, linked by MessageDetailId and
 * UserDefinedFieldId, with creation and change audit fields using DateTime and a Timestamp byte
 * array.
 */
using Gallerel.Libraries.Model.Config;
using System;

namespace Gallerel.Libraries.Model.Log;

public class UserDefinedFieldValue
{
	public Guid UserDefinedFieldValueId { get; set; }

	public Guid MessageDetailId { get; set; }
	public int UserDefinedFieldId { get; set; }
	public string Value { get; set; }
	public string CreatedBy { get; set; }
	public DateTime Created { get; set; }
	public string ChangedBy { get; set; }
	public DateTime Changed { get; set; }
	public byte[] Timestamp { get; set; }
	public string Name { get; set; }

	public UserDefinedField UserDefinedField { get; set; }
}
