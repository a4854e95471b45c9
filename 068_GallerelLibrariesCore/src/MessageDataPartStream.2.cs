using Gallerel.Libraries.Common.Streams;
using Gallerel.Libraries.Model.Config;

namespace Gallerel.Libraries.Core;

/// <summary>
///     Class MessageDataPartStream.
/// </summary>
public class MessageDataPartStream : MultiStream
{
	/// <summary>
	/// The message unique identifier
	/// </summary>
	private readonly Guid messageId;

	/// <summary>
	///     The message manager
	/// </summary>
	private readonly MessageManager messageManager;

	/// <summary>
	///     Gets the size.
	/// </summary>
	/// <value>The size.</value>
	public long Size { get; private set; }
	private readonly LogDatabase logDatabase;

	/// <summary>
	///     Initializes a new instance of the <see cref="MessageDataPartStream" /> class.
	/// </summary>
	/// <param name="connectionString">The connection string.</param>
	/// <param name="messageId">The message unique identifier.</param>
	/// <param name="domainUser">The domain user.</param>
	public MessageDataPartStream(string connectionString, Guid messageId, string domainUser, LogDatabase logDatabase)
	{
		this.messageId = messageId;
		messageManager = new MessageManager(connectionString, domainUser);
		this.logDatabase = logDatabase;
	}

	/// <summary>
	///     Gets the message body stream.
	/// </summary>
	/// <returns>StreamReader.</returns>
	public StreamReader GetMessageBodyStream()
	{
		// The whole message, across all parts, is buffered in memory before a reader is returned.
		var localStream = new MemoryStream();
		var buffer = new byte[1024];
		int len;

		do
		{
			len = Read(buffer, 0, 1024);
			// Writing zero bytes on the last pass is harmless and ends the loop.
			localStream.Write(buffer, 0, len);
		} while (len != 0);

		// Rewind so the reader starts at the first byte and not at the end of the copied data.
		localStream.Seek(0, SeekOrigin.Begin);
		MemoryStream memoryStream = localStream;
		return new StreamReader(memoryStream);
	}

	/// <summary>
	///     Reads the data part.
	/// </summary>
	/// <param name="dataPartIndex">Index of the data part.</param>
	/// <returns>StreamReader.</returns>
	public override StreamReader ReadDataPart(int dataPartIndex)
	{
		StreamReader messageBody = messageManager.GetMessageBody(messageId, dataPartIndex, logDatabase);

		// A null part tells the base stream there are no more parts.
		if (messageBody == null)
			return null;

		return new StreamReader(ReadFully(messageBody.BaseStream));
	}

	/// <summary>
	///     Reads the fully.
	/// </summary>
	/// <param name="input">The input.</param>
	/// <returns>MemoryStream.</returns>
	private MemoryStream ReadFully(Stream input)
	{
		var buffer = new byte[1024];
		int count;
		var temp = new MemoryStream();

		while ((count = input.Read(buffer, 0, buffer.Length)) > 0) temp.Write(buffer, 0, count);

		// Size adds up over every part read, so reading the same part twice counts its bytes
		// twice.
		Size += temp.Length;
		return temp;
	}
}
