using Gallerel.MonitoringAgent.MessageQueue.Base.Models.Settings;

namespace Gallerel.MonitoringAgent.MessageQueue.ActiveMq.Models.Settings
{
	public class ActiveMQOption : TimeLimit
	{
		public ActiveMQOption()
		{
			// Queue monitoring stays on unless configuration explicitly disables it.
			this.Enabled = true;
		}
	}
}
