/*
 * Equates message details by MessageDetailId alone, so instances with different contents but the
 * same id count as equal.
 */
using System.Collections.Generic;

namespace Gallerel.Libraries.Model.Log;

public class MessageDetailComparer : IEqualityComparer<MessageDetail>
{
	public bool Equals(MessageDetail x, MessageDetail y)
	{
		if (ReferenceEquals(x, y)) return true;
		if (x == null || y == null) return false;
		return x.MessageDetailId == y.MessageDetailId;
	}

	public int GetHashCode(MessageDetail obj)
	{
		return obj.MessageDetailId.GetHashCode();
	}
}
