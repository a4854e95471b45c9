/*
 * Metric value kinds; Undefined is 0, so an unset value reads as Undefined.
 */
namespace Gallerel.Libraries.Models.Generic.Metrics.Storage;

public enum MetricDataTypes
{
	Undefined,
	Integer,
	Long,
	UnsignedFloat,
	Double,
	DateTime,
	String,
	Boolean,
    Decimal
}
