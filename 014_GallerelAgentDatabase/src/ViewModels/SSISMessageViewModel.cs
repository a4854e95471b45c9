namespace Gallerel.Agent.Database.ViewModels;
/// <summary>
/// Represents an SSIS message view model.
/// </summary>
public class SSISMessageViewModel
{
	/// <summary>
	/// Gets or sets the event message ID.
	/// </summary>
	public long? EventMessageId { get; set; }

	/// <summary>
	/// Gets or sets the operation ID.
	/// </summary>
	public long OperationId { get; set; }

	/// <summary>
	/// Gets or sets the message type.
	/// </summary>
	public short MessageType { get; set; }

	/// <summary>
	/// Gets the message type text as a string.
	/// </summary>
	public string MessageTypeText
	{
		get
		{
			// A code that is not a defined SSISMessageTypes member prints as its number.
			return ((SSISMessageTypes)MessageType).ToString();
		}
	}

	/// <summary>
	/// Gets the status icon based on the message type.
	/// </summary>
	public string StatusIcon
	{
		get
		{
			// Only warnings and errors get an icon; every other message type returns an empty
			// string.
			switch ((SSISMessageTypes)MessageType)
			{
				case SSISMessageTypes.OnWarning:
					return "far fa-fw fa-exclamation-triangle text-warning";
				case SSISMessageTypes.OnError:
					return "far fa-fw fa-times-circle text-danger";
			}

			return "";
		}
	}

	/// <summary>
	/// Gets or sets the message time.
	/// </summary>
	public DateTimeOffset MessageTime { get; set; }

	/// <summary>
	/// Gets or sets the message.
	/// </summary>
	public string Message { get; set; }

	/// <summary>
	/// Gets or sets the message source name.
	/// </summary>
	public string MessageSourceName { get; set; }

	/// <summary>
	/// Gets or sets the subcomponent name.
	/// </summary>
	public string SubcomponentName { get; set; }

	/// <summary>
	/// Gets or sets the execution path.
	/// </summary>
	public string ExecutionPath { get; set; }

	/// <summary>
	/// Gets or sets the message code.
	/// </summary>
	public int? MessageCode { get; set; }

	/// <summary>
	/// Gets or sets my property.
	/// </summary>
	public int MyProperty { get; set; }
}
