/*
 * Bar data set options on top of the legend label, each colour kept as a string.
 */
namespace Gallerel.Libraries.Models.Generic.Metrics.Interfaces;

public interface IGraphDataSetBar : IGraphDataSet
{
	// https://www.chartjs.org/docs/latest/charts/bar.html
	
	string backgroundColor { get; set; }
	string hoverBackgroundColor { get; set; }
	string hoverBorderColor { get; set; } // string | Array.<string>
	string borderColor { get; set; }
}
