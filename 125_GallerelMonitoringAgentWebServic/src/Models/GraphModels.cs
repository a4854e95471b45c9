/*
 * Defines the request and response shapes for charts. A GraphAction names a GraphType, the
 * resources to plot by name, category and application, and options such as a name and time range.
 * Bar and line responses each carry labels and datasets, and each response class fixes its own
 * GraphType. Line datasets come in int and double forms that share ILineDataSet, so one
 * GraphLineResponse can hold both, while bar datasets hold int data only. The values themselves
 * live in the IntDataSet and DoubleDataSet base classes.
 */
using System.Collections.Generic;

namespace Gallerel.MonitoringAgent.WebServices.Models
{
    public class SimpleResource
    {
        public string Name { get; set; }
        public string CategoryName { get; set; }
        public string ApplicationName { get; set; }
    }
    
    public class GraphAction
    {
        public GraphType GraphType { get; set; }
        public List<SimpleResource> Resources { get; set; }

        public GraphOptions Options { get; set; }
    }

    public class GraphOptions
    {
        public string Name { get; set; }
        public string TimeRange { get; set; }
    }

    public class GraphBarResponse
    {
        public string Name { get; set; }
        /// <summary>
        /// Read-only and fixed to Bar, so every bar response reports its type without being set.
        /// </summary>
        public GraphType GraphType => GraphType.Bar;
        public List<string> Labels { get; set; }
        public List<BarIntDataSet> Datasets { get; set; }
    }
    
    public class GraphLineResponse
    {
        public string Name { get; set; }
        public GraphType GraphType => GraphType.Line;
        /// <summary>
        /// Line labels are numbers, unlike the string labels of the bar response.
        /// </summary>
        public List<double> Labels { get; set; }
        public List<ILineDataSet> Datasets { get; set; }
        /// <summary>
        /// Options is an untyped object, so any option shape can be attached to a line chart.
        /// </summary>
        public object Options { get; set; }
    }

    /// <summary>
    /// The style members are repeated in LineDoubleDataSet, so a change to one set has to be made
    /// in the other to keep int and double series alike.
    /// </summary>
    public class LineIntDataSet : IntDataSet, ILineDataSet
    {
        /// <summary>
        /// The lowercase names differ from the PascalCase used elsewhere, and renaming them changes
        /// the member names a serializer writes out.
        /// </summary>
        public string label { get; set; }
        public bool fill { get; set; }
        public float lineTension { get; set; }
        public int borderWidth { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public string borderCapStyle { get; set; }
        public List<string> borderDash { get; set; }
        public float borderDashOffset { get; set; }
        public string borderJoinStyle { get; set; }
        public string pointBorderColor { get; set; }
        public string pointBackgroundColor { get; set; }
        public int pointBorderWidth { get; set; }
        public int pointHoverRadius { get; set; }
        public string pointHoverBackgroundColor { get; set; }
        public string pointHoverBorderColor { get; set; }
        public int pointHoverBorderWidth { get; set; }
        public int pointRadius { get; set; }
        public int pointHitRadius { get; set; }
    }

    /// <summary>
    /// Same line style members as LineIntDataSet, over double values.
    /// </summary>
    public class LineDoubleDataSet : DoubleDataSet, ILineDataSet
    {
        public string label { get; set; }
        public bool fill { get; set; }
        public float lineTension { get; set; }
        public int borderWidth { get; set; }
        public string backgroundColor { get; set; }
        public string borderColor { get; set; }
        public string borderCapStyle { get; set; }
        public List<string> borderDash { get; set; }
        public float borderDashOffset { get; set; }
        public string borderJoinStyle { get; set; }
        public string pointBorderColor { get; set; }
        public string pointBackgroundColor { get; set; }
        public int pointBorderWidth { get; set; }
        public int pointHoverRadius { get; set; }
        public string pointHoverBackgroundColor { get; set; }
        public string pointHoverBorderColor { get; set; }
        public int pointHoverBorderWidth { get; set; }
        public int pointRadius { get; set; }
        public int pointHitRadius { get; set; }
    }

    /// <summary>
    /// Bar datasets take int values only, with their own fill, stroke and highlight colour
    /// settings.
    /// </summary>
    public class BarIntDataSet : IntDataSet
    {
        public string label { get; set; }
        public string fillColor { get; set; }
        public string strokeColor { get; set; }
        public string highlightFill { get; set; }
        public string highlightStroke { get; set; }
    }
    
    public class IntDataSet
    {
        /// <summary>
        /// The series values, which stay null until assigned.
        /// </summary>
        public List<int> data { get; set; }
    }
    
    public class DoubleDataSet
    {
        /// <summary>
        /// The series values as doubles, which stay null until assigned.
        /// </summary>
        public List<double> data { get; set; }
    }
}
