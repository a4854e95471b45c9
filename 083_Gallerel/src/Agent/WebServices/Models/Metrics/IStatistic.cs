/*
 * A statistic identified by its settable log date and time.
 */
namespace Gallerel.Agent.WebServices.Models.Metrics;

public interface IStatistic
{
	public DateTime LogDateTime { get; set; }
}
