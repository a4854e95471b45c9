namespace Gallerel.MonitoringAgent.RabbitMQ.Models.ViewModels
{
	/// <summary>
	/// One row of ListMessagesViewModel.Messages; nothing reads a member of it yet.
	/// </summary>
	public class ListMessagesRowViewModel
	{
	}
}
