/*
 * Three past periods: an hour, a day or a week.
 */
namespace Gallerel.Agent.WebServices.Models.Metrics
{
	public enum PastType
	{
		Hour,
		Day,
		Week
	}
}
